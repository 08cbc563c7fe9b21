/*
 * Sets a panel's width between a configured minimum and the width the panel had once layout first
 * settled. Initialization waits two frames, records that width as the maximum and applies it.
 * Width calls made before then are ignored.
 */
using UnityEngine;

public class HorizontalPanelController : MonoBehaviour
{
    [SerializeField] private UIScaleController uiScaleController;
    [SerializeField] private RectTransform panel;
    [SerializeField] private float edgeThickness = 10f;
    [SerializeField] private Texture2D resizeCursorTexture;
    [SerializeField] private float minWidth = 300f;

    private float maxWidth;
    private Canvas panelCanvas;
    private bool isResizing = false;
    private float initialMouseX;
    private float initialWidth;
    private bool isOverEdge = false;
    private Vector2 cursorHotspot;
    private bool isInitialized;

    private void Awake()
    {
        panelCanvas = panel.GetComponentInParent<Canvas>();
    }

    private void Start()
    {
        StartCoroutine(DelayedInit());
    }

    private System.Collections.IEnumerator DelayedInit()
    {
        // Várj két frame-et, hogy minden Canvas-Update biztosan lefusson
        yield return null;
        yield return null;

        maxWidth = panel.rect.width;

        isInitialized = true;
        SetWidth(maxWidth);

        Debug.Log($"Max width initialized: {maxWidth}");
    }

    public void SetWidth(float width)
    {
        if (!isInitialized) return;
        // Resizes relative to the current anchors, so with non-stretching anchors the pivot
        // decides which side moves.
        panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    /// <summary>
    /// A scaleT értéke alapján beállítja a panel szélességét.
    /// minWidth és maxWidth közötti interpoláció történik.
    /// </summary>
    /// <param name="scaleT">A scale paraméter (0 = minWidth, 1 = maxWidth)</param>
    public void SetWidthFromScale(float scaleT)
    {
        if (!isInitialized) return;

        // Mathf.Lerp clamps scaleT to 0..1. With widths 300 and 800, a scaleT of 0.5 gives 550 and
        // 2 gives 800.
        float width = Mathf.Lerp(minWidth, maxWidth, scaleT);
        SetWidth(width);
    }

    private void OnDestroy()
    {
        // Restores the system default cursor when this component is destroyed.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
