/*
 * One tile in the object browser. Initialize fills its sprite, labels, size and default border
 * colour. While the pointer hovers, Update cycles the sprite frames, and leaving resets to the
 * first frame. Select and UnSelect swap the border colour, and clicks publish selection and apply
 * messages through the dispatcher.
 */
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.DTO;
using ObjectsBrowser.Scripts.Messages;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObjectsBrowser.Scripts.View
{
    public class ItemView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        private readonly Color _selectedBorderColor = new (0.3f, 0.3f, 1);

        private Sprite[] _sprites;

        [SerializeField] private Image _image;
        private TextMeshProUGUI _tagsText;
        private TextMeshProUGUI _aliasText;
        private RectTransform _rect;
        private Image _border;

        /// <summary>
        /// Index of the shown frame; Update advances it and wraps to 0, and pointer exit resets it.
        /// </summary>
        private int _currentFrame;

        /// <summary>
        /// Seconds the current frame has been shown; reset when the frame advances.
        /// </summary>
        private float _frameShowTime;

        private bool _isHovered;

        private const float AnimationDelay = .2f;

        [System.NonSerialized]
        public RectTransform RectTransform;
        
        [System.NonSerialized]
        public string ItemName;
        
        private string _itemId;
        private Color _defaultBorderColor;

        [System.NonSerialized]
        public ObjectTypeDTO ItemType;

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            _border = GetComponent<Image>();
        }

        /// <summary>
        /// Must run before any hover or exit event, because OnPointerExit indexes the sprites set
        /// here. Throws unless exactly one child label is named TagsTMP and one AliasTMP, and needs
        /// at least one sprite.
        /// </summary>
        public void Initialize(Sprite[] sprites, string itemId, string itemName, float width, float height,
            Color borderColor, ObjectTypeDTO itemType, string searchPattern)
        {
            _itemId = itemId;
            _currentFrame = 0;
            _tagsText = GetComponentsInChildren<TextMeshProUGUI>()
                .Single(x => x.name.Equals("TagsTMP"));
            _aliasText = GetComponentsInChildren<TextMeshProUGUI>()
                .Single(x => x.name.Equals("AliasTMP"));
            _sprites = sprites;
            _image.sprite = _sprites[_currentFrame];
            ItemName = itemName;
            _tagsText.text = searchPattern;
            _aliasText.text = ItemName;
            _rect = GetComponent<RectTransform>();
            _image.rectTransform.sizeDelta = new Vector2(width, height);
            // Remembered so UnSelect can restore it.
            _defaultBorderColor = borderColor;
            ItemType = itemType;
        }

        // Update is called once per frame
        void Update()
        {
            if (!_isHovered)
            {
                return;
            }

            if (_sprites == null || _sprites.Length == 0)
            {
                return;
            }

            _frameShowTime += Time.deltaTime;

            // Each frame lasts 6 / frame count seconds, so a full cycle takes about 6 seconds: 3
            // sprites show 2 s each, 12 show 0.5 s each.
            if (_frameShowTime > 6f / _sprites.Length)
            {
                _currentFrame++;

                if (_currentFrame > _sprites.Length - 1)
                {
                    _currentFrame = 0;
                }

                _image.sprite = _sprites[_currentFrame];
                _frameShowTime = 0;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving resets to the first frame, so idle tiles always show it.
            _currentFrame = 0;
            _image.sprite = _sprites[_currentFrame];
            _isHovered = false;
        }

        public void Select()
        {
            _border.color = _selectedBorderColor;
        }

        public void UnSelect()
        {
            _border.color = _defaultBorderColor;
        }

        public async void OnPointerClick(PointerEventData eventData)
        {
            // Every click publishes a selection; when clickCount is 2 it also publishes
            // ApplyObjectMsg, so a double click selects and then applies.
            Dispatcher.Default.Pub(new ObjectSelectedMsg{ Id = _itemId});
            if (eventData.clickCount == 2)
            {
                Dispatcher.Default.Pub(new ApplyObjectMsg());
            }
        }
    }
}
