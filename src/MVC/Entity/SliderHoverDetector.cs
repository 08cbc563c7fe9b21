/*
 * Reports whether the pointer is over this UI element: the event system sets the flag on pointer
 * enter and clears it on pointer exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MVC.Entity
{
    public class SliderHoverDetector : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool IsPointerOver { get; private set; }

        public void OnPointerEnter(PointerEventData eventData)
        {
            IsPointerOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            IsPointerOver = false;
        }
    }
}
