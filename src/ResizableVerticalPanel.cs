/*
 * Lets the user change the panel's height by dragging a thin band along its top edge. A press in
 * that band records the starting pointer y and height. Each drag sets the height from the
 * pointer's vertical travel since that press, and release ends the resize.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ResizableVerticalPanel : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float edgeThickness = 10f;
    public float minHeight = 100f;
    public float maxHeight = 1000f;

    private RectTransform panel;
    private bool isResizing;
    private float initialMouseY;
    private float initialHeight;
    private Canvas canvas;

    private void Awake()
    {
        panel = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector2 mouseLocal = GetLocalMousePosition();
        float top = panel.rect.yMax;

        // Only presses in the top band start a resize: with top 200 and edgeThickness 10, a local
        // y from 190 to 200 qualifies.
        if (mouseLocal.y < top - edgeThickness || mouseLocal.y > top)
            return;

        isResizing = true;

        initialMouseY = eventData.position.y;
        initialHeight = panel.rect.height;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isResizing) return;

        // Screen pixels are divided by the canvas scale factor to get canvas units, so 40 pixels
        // upward at factor 2 adds 20. The result is then clamped to [minHeight, maxHeight].
        float deltaY = (eventData.position.y - initialMouseY) / canvas.scaleFactor;
        float newHeight = Mathf.Clamp(initialHeight + deltaY, minHeight, maxHeight);

        panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isResizing = false;
    }

    private Vector2 GetLocalMousePosition()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(panel, Input.mousePosition, null, out Vector2 localPos);
        return localPos;
    }
}
