/*
 * Keeps an element's bottom edge at a fixed distance from another panel's bottom edge, measured in
 * the element's parent space. Awake measures the distance once, and Update rewrites only
 * offsetMin.y each frame. As a result, the top edge stays put and the height changes.
 */
using UnityEngine;

/// <summary>
/// Az elem alsó szélét mindig a fő panel aljához igazítja, megtartva a kezdeti eltolást.
/// </summary>
public class StickyBottom : MonoBehaviour
{
    [SerializeField] private RectTransform mainPanel;

    private RectTransform rectTransform;
    private RectTransform parentRect;
    private float compensation;
    private bool isInitialized;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        parentRect = transform.parent as RectTransform;

        if (rectTransform != null && mainPanel != null && parentRect != null)
        {
            Vector3 mainPanelYMinWorld = mainPanel.TransformPoint(new Vector3(0, mainPanel.rect.yMin, 0));
            Vector3 mainPanelYMinInThisParent = parentRect.InverseTransformPoint(mainPanelYMinWorld);

            // Example: an offsetMin.y of 20 with the panel bottom at -100 gives 120. If the panel
            // bottom later sits at -150, Update sets offsetMin.y to -30.
            compensation = rectTransform.offsetMin.y - mainPanelYMinInThisParent.y;

            isInitialized = true;
        }
    }

    private void Update()
    {
        if (!isInitialized || rectTransform == null || mainPanel == null || parentRect == null)
            return;

        Vector3 mainPanelYMinWorld = mainPanel.TransformPoint(new Vector3(0, mainPanel.rect.yMin, 0));
        Vector3 mainPanelYMinInThisParent = parentRect.InverseTransformPoint(mainPanelYMinWorld);

        Vector2 offsetMin = rectTransform.offsetMin;
        offsetMin.y = mainPanelYMinInThisParent.y + compensation;

        rectTransform.offsetMin = offsetMin;
    }
}
