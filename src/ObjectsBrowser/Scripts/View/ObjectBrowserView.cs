/*
 * Object browser window: wires the close and select buttons to dispatcher messages, toggles the
 * canvas, and hides the content by scaling it.
 */
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ScrollRect = UnityEngine.UI.ScrollRect;

namespace ObjectsBrowser.Scripts.View
{
    public class ObjectBrowserView : MonoBehaviour
    {
        private Canvas _canvas;


        [FormerlySerializedAs("_contentRect")]
        public RectTransform contentRect;

        [FormerlySerializedAs("_filterInput")]
        public TMP_InputField filterInput;

        [FormerlySerializedAs("_itemPrefab")]
        public ItemView itemPrefab;

        [FormerlySerializedAs("_categoryNameViewPrefab")]
        public CategoryNameView categoryNameViewPrefab;

        [SerializeField]
        private Button _closeBtn;

        [SerializeField]
        public Button _selectBtn;

        [SerializeField]
        private Button PlacemarkButton;

        /// <summary>
        /// The select button starts non-interactable; _canvas is assigned here, so Show and Hide
        /// need Start to have run.
        /// </summary>
        private void Start()
        {
            _closeBtn.onClick.AddListener(OnClosePressed);
            _selectBtn.onClick.AddListener(OnSelectPressed);
            SetSelectButtonActive(false);

            _canvas = GetComponent<Canvas>();
        }

        /// <summary>
        /// Scaling to zero hides the content but keeps its objects and layout in the hierarchy.
        /// </summary>
        public void HideContent()
        {
            contentRect.localScale = Vector2.zero;
        }
        public void ShowContent()
        {
            contentRect.localScale = Vector3.one;
        }

        private void OnClosePressed()
        {
            Dispatcher.Default.Pub(new Close3DBrowserMsg());
        }
        public void SetSelectButtonActive(bool active)
        {
            _selectBtn.interactable = active;
        }

        private void OnSelectPressed()
        {
            Dispatcher.Default.Pub(new ApplyObjectMsg());
        }

        /// <summary>
        /// Forces a canvas rebuild so the ScrollRect has current sizes before it is scrolled to the
        /// top (1).
        /// </summary>
        public void Show()
        {
            _canvas.enabled = true;
            Canvas.ForceUpdateCanvases();
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
        }

        public void Hide()
        {
            _canvas.enabled = false;
        }

        /// <summary>
        /// Removes every listener on both buttons, including any added elsewhere.
        /// </summary>
        private void OnDestroy()
        {
            _closeBtn.onClick.RemoveAllListeners();
            _selectBtn.onClick.RemoveAllListeners();
        }

    }
}
