/*
 * Lets a UI element be dragged out of its layout parent and dropped into the same or another
 * DropContainer at a chosen position. A press records the grab point. A drag that follows lifts
 * the element onto the canvas root, leaves a placeholder in its slot and moves that placeholder as
 * the pointer crosses containers and siblings. On end of drag the element takes the placeholder's
 * parent and index and OnItemDropped reports the old and new parent and index, unless
 * HandledByViewport was set first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class UIDragReorderItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    internal Transform originalParent;
    internal int originalIndex;
    public Transform currentParent;
    /// <summary>
    /// Pointer position in the element's own local space at press time; subtracting it keeps the
    /// same grab point under the pointer while dragging.
    /// </summary>
    private Vector2 pointerOffset;
    private Camera eventCamera;
    public GameObject placeholder;

    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    private Canvas canvas;

    private bool isDragging;
    private bool canDrag;
    private bool pointerDown;

    public event System.Action<UIDragReorderItem, Transform, Transform, int, int> OnItemDropped;
    /// <summary>
    /// ViewportDropCatcher sets this in OnDrop, which Unity's input module sends before OnEndDrag;
    /// it makes OnEndDrag skip its own placement and event, and it is reset at the end of every
    /// drag that started.
    /// </summary>
    public bool HandledByViewport { get; set; } = false;

    public void InvokeDropEvent(Transform oldParent, Transform newParent, int oldIndex, int newIndex)
    {
        OnItemDropped?.Invoke(this, oldParent, newParent, oldIndex, newIndex);
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        canvas = GetComponentInParent<Canvas>();

        if (canvas == null)
        {
            Debug.LogError("Canvas not found in parents of " + gameObject.name);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerDown = true;
        canDrag = true;
        eventCamera = eventData.pressEventCamera;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventCamera, out pointerOffset);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerDown = false;
        // Если перетаскивание не началось - отменяем возможность перетаскивания
        if (!isDragging)
        {
            canDrag = false;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Не начинаем перетаскивание, если нет нажатия или нет разрешения
        if (!canDrag || !pointerDown)
        {
            return;
        }

        isDragging = true;

        originalParent = transform.parent;
        currentParent = originalParent;
        originalIndex = transform.GetSiblingIndex();

        // The placeholder takes the element's slot before the element leaves its parent, so the
        // layout keeps a gap of the same size.
        CreatePlaceholder();

        // As a direct child of the canvas root, the element is under no layout group and moves
        // freely in canvas space.
        transform.SetParent(canvas.transform);

        // With raycasts off, the raycasts during the drag hit what lies under the element rather
        // than the element itself.
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0.7f;

        UpdatePosition(eventData.position);
    }

    private void CreatePlaceholder()
    {
        placeholder = new GameObject("Placeholder", typeof(RectTransform));
        placeholder.transform.SetParent(currentParent);
        placeholder.transform.SetSiblingIndex(originalIndex);

        var layoutElement = placeholder.AddComponent<LayoutElement>();
        var originalElement = GetComponent<LayoutElement>();
        // The preferred size comes from the element's LayoutElement when it has one, else from its
        // current rect. Zero flexibility keeps the layout from stretching the gap.
        layoutElement.preferredWidth = originalElement?.preferredWidth ?? rectTransform.rect.width;
        layoutElement.preferredHeight = originalElement?.preferredHeight ?? rectTransform.rect.height;
        layoutElement.flexibleWidth = 0;
        layoutElement.flexibleHeight = 0;

        var placeholderRect = placeholder.GetComponent<RectTransform>();
        placeholderRect.sizeDelta = rectTransform.sizeDelta;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Игнорируем drag, если перетаскивание не начиналось
        if (!isDragging)
        {
            return;
        }

        UpdatePosition(eventData.position);

        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);

        foreach (var result in results)
        {
            if (result.gameObject == gameObject || result.gameObject == placeholder)
                continue;

            var container = result.gameObject.GetComponentInParent<DropContainer>();
            // The first hit inside a DropContainer other than the current parent moves the
            // placeholder there. The old placeholder is destroyed and a new one is made at
            // originalIndex in the new container, then repositioned by UpdatePlaceholderPosition
            // below.
            if (container != null && container.transform != currentParent)
            {
                currentParent = container.transform;
                Destroy(placeholder);
                CreatePlaceholder();
                break;
            }
        }

        UpdatePlaceholderPosition();
    }

    private void UpdatePosition(Vector2 screenPosition)
    {
        Vector2 localPointerPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            screenPosition,
            eventCamera,
            out localPointerPos);

        // The pointer's canvas-local point minus the grab offset gives the local position; this
        // works because the element is a direct child of the canvas during the drag.
        rectTransform.localPosition = localPointerPos - pointerOffset;
    }

    private void UpdatePlaceholderPosition()
    {
        if (currentParent == null || placeholder == null)
        {
            return;
        }

        // The default target is childCount, the end of the list, which is used when no sibling
        // lies below the element.
        int targetIndex = currentParent.childCount;
        
        for (int i = 0; i < currentParent.childCount; i++)
        {
            Transform child = currentParent.GetChild(i);
            if (child == placeholder.transform)
                continue;

            // The first sibling whose world y is lower than the element's marks the insertion
            // point. The index drops by one when the placeholder sits before that point, because
            // taking the placeholder out shifts later siblings up. Example: A at 0, placeholder at
            // 1, B at 2 below the element gives i = 2. The placeholder's index 1 is less than
            // that, so the target becomes 1 and the placeholder stays between A and B.
            if (rectTransform.position.y > child.position.y)
            {
                targetIndex = i;
                if(placeholder.transform.GetSiblingIndex() >= targetIndex)
                {
                    break;
                }
                targetIndex--;
                break;
            }
        }

        placeholder.transform.SetSiblingIndex(targetIndex);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Игнорируем endDrag, если перетаскивание не начиналось
        if (!isDragging)
        {
            return;
        }

        if (!HandledByViewport)
        {
            // The placeholder's index becomes the new index, with 0 used when there is no
            // placeholder.
            int newIndex = placeholder?.transform.GetSiblingIndex() ?? 0;

            transform.SetParent(currentParent);
            transform.SetSiblingIndex(newIndex);

            OnItemDropped?.Invoke(this, originalParent, currentParent, originalIndex, newIndex);
        }

        // Alpha and raycast blocking are restored whether or not the viewport handled the drop.
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;

        if (placeholder != null)
        {
            Destroy(placeholder);
        }

        isDragging = false;
        canDrag = false;
        pointerDown = false;

        HandledByViewport = false;
    }

    public void ClearAndAddDropHandler(Action<UIDragReorderItem, Transform, Transform, int, int> handler)
    {
        // Removing all earlier subscribers first leaves the given handler as the only one, so
        // repeated calls on the same item do not stack handlers.
        OnItemDropped = null;
        OnItemDropped += handler;
    }
}
