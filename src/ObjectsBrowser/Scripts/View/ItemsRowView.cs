/*
 * Row container that keeps its item views in a list and changes its height while keeping its
 * width.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ObjectsBrowser.Scripts.View
{
    public class ItemsRowView : MonoBehaviour
    {
        public List<ItemView> Items = new List<ItemView>();
        private RectTransform _rectTransform;

        public void Clear()
        {
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Needs Awake to have cached the RectTransform; only the height changes.
        /// </summary>
        public void SetHeight(float height)
        {
            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, height);
        }

        public void AddItem(ItemView item)
        {
            Items.Add(item);
        }
    }
}
