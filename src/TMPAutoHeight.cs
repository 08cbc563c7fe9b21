/*
 * Every frame, sets the object's height from the number of newline-separated lines in its text,
 * plus padding above and below.
 */
using UnityEngine;

public class TMPAutoHeight : MonoBehaviour
{
    [SerializeField] private float lineHeight = 20;
    [SerializeField] private float padding = 12;

    private RectTransform rectTransform;
    private TMPro.TMP_Text tmpText;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        tmpText = GetComponent<TMPro.TMP_Text>();
    }

    private void Start()
    {
        UpdateHeight();
    }

    private void Update()
    {
        UpdateHeight();
    }

    private void UpdateHeight()
    {
        if (rectTransform == null || tmpText == null)
            return;

        // Only explicit newlines count, not wrapped lines, and empty text still counts as one
        // line.
        var lines = tmpText.text.Split('\n').Length;
        // For example, 3 lines with a lineHeight of 20 and padding of 12 give 84.
        float totalHeight = lines * lineHeight + padding * 2f;

        Vector2 size = rectTransform.sizeDelta;
        size.y = totalHeight;
        rectTransform.sizeDelta = size;
    }
}
