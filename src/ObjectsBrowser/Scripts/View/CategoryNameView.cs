/*
 * Category header label in the browser, moved by anchored position and shown or hidden by toggling
 * its GameObject.
 */
using TMPro;
using UnityEngine;

namespace ObjectsBrowser.Scripts.View
{
    public class CategoryNameView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _text;

        private RectTransform _rectTransform;
        private Vector2 _initSize;

        /// <summary>
        /// Caches the RectTransform, so SetPosition works only after Awake has run.
        /// </summary>
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _initSize = _rectTransform.sizeDelta;
        }

        public void SetText(string text)
        {
            _text.text = text;
        }
    
        public void SetPosition(Vector2 pos)
        {
            _rectTransform.anchoredPosition = pos;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    
        public void Show()
        {
            gameObject.SetActive(true);
        }
    
    }
}
