/*
 * Takes drops that land on a viewport area and moves the dragged item to the end of
 * targetContainer. It leaves the drop to normal drag handling when another DropContainer is under
 * the pointer or when the item came from the target itself. Otherwise it sets HandledByViewport,
 * so the item's own end of drag skips its placement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ViewportDropCatcher : MonoBehaviour, IDropHandler
{
    [SerializeField] private DropContainer targetContainer;

    public void OnDrop(PointerEventData eventData)
    {
        var item = eventData.pointerDrag?.GetComponent<UIDragReorderItem>();
        if (item != null && targetContainer != null)
        {
            // 1. Проверим, не находится ли под курсором другой DropContainer
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);

            bool foundAnotherContainer = false;

            foreach (var result in raycastResults)
            {
                if (result.gameObject == item.gameObject || result.gameObject == item.placeholder)
                    continue;

                var container = result.gameObject.GetComponentInParent<DropContainer>();
                // A container equal to the item's original parent does not count as another
                // container.
                if (container != null && container.transform != item.originalParent)
                {
                    foundAnotherContainer = true;
                    break;
                }
            }

            if (foundAnotherContainer)
            {
                // Реакция DropContainer уже сработала, ничего не делаем здесь
                return;
            }

            // 2. Иначе вызываем событие дропа вручную
            Transform oldParent = item.originalParent;
            int oldIndex = item.originalIndex;

            if(oldParent == targetContainer.transform)
            {
                return;
            }

            item.HandledByViewport = true;

            item.transform.SetParent(targetContainer.transform);
            item.transform.SetAsLastSibling();

            // The item was just made the last child, so its new index is childCount minus one:
            // with three children it is 2.
            int newIndex = targetContainer.transform.childCount - 1;

            item.InvokeDropEvent(
                oldParent,
                targetContainer.transform,
                oldIndex,
                newIndex
            );

            return;
        }
    }
}
