/*
 * When clicked, finds the TextMeshPro link under the mouse. If there is one, it copies the
 * component's whole text to the clipboard, opens the link's ID as a URL and raises OnLinkClick.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMPClickable : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI _tmp;

    public event Action OnLinkClick;

    private void Awake()
    {
        _tmp = GetComponent<TextMeshProUGUI>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Passing no camera fits a Screen Space Overlay canvas. A result of -1 means no link was
        // hit, and nothing happens.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_tmp, Input.mousePosition, null);

        if (linkIndex != -1) // Ha egy linkre kattintott
        {
            TMP_LinkInfo linkInfo = _tmp.textInfo.linkInfo[linkIndex];
            string linkID = linkInfo.GetLinkID();

            // Vágólapra másolja a szöveget, és megnyitja a linket
            GUIUtility.systemCopyBuffer = _tmp.text;
            Application.OpenURL(linkID);

            OnLinkClick?.Invoke();
        }
    }
}
