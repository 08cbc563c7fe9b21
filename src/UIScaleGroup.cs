/*
 * Holds the text and rect elements of one UI part that follow the global scale. Registration skips
 * null and repeated elements and passes new ones to UIScaleManager when an instance exists.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIScaleGroup : MonoBehaviour
{
    public List<TextMeshProUGUI> tmpList = new List<TextMeshProUGUI>();
    public List<RectTransform> rectList = new List<RectTransform>();

    public void RegisterText(TextMeshProUGUI tmp)
    {
        if (tmp == null || tmpList.Contains(tmp)) return;
        tmpList.Add(tmp);
        UIScaleManager.Instance?.RegisterTextElement(tmp);
    }

    public void RegisterRect(RectTransform rect)
    {
        if (rect == null || rectList.Contains(rect)) return;
        rectList.Add(rect);
        UIScaleManager.Instance?.RegisterRectElement(rect);
    }
}
