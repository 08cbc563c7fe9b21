/*
 * Holds the entity context of a clickable scene element, raises OnClicked with that context on a
 * pointer click, and toggles an optional highlight object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldarenGIS.Geointerface
{
    public class SceneObjectInfo : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private GameObject highlightObject;
        public IEntityContext EntityContext { get; private set; }
        public event Action<IEntityContext> OnClicked;

        public void Init(IEntityContext context)
        {
            EntityContext = context;
            // Every Init starts with the highlight off.
            SetHighlight(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClicked?.Invoke(EntityContext);
        }
        
        public void SetHighlight(bool isActive)
        {
            // Without an assigned highlight object, this call does nothing.
            if (highlightObject != null) {
                highlightObject.SetActive(isActive);
            }
        }
    }
}
