/*
 * Tracks a press that began on this element and lasts until the left mouse button is released
 * anywhere, which Update checks each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MVC.Entity
{
    public class HoldableButton : MonoBehaviour, IPointerDownHandler
    {
        public bool IsPressed { get; private set; }

        private void Update()
        {
            if (IsPressed && Input.GetMouseButtonUp(0))
            {
                IsPressed = false;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            IsPressed = true;
        }
    }
}
