/*
 * Shows one menu row for a ContextMenuEntry. Init fills in the labels, greys out disabled entries,
 * and wires the button to await the entry's callback and then hide the parent menu. Hovering an
 * entry with sub-items asks the parent to show them. A separator becomes a blank, non-interactive
 * row 10 units high.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContextMenuItem : MonoBehaviour, IPointerEnterHandler
{
    public TextMeshProUGUI Label;
    public TextMeshProUGUI HotkeyLabel;
    public Button Button;

    private ContextMenuController _parentMenu;
    private ContextMenuEntry _entry;

    public void Init(ContextMenuEntry entry, ContextMenuController parent, ContextMenuController subMenuPrefab)
    {
        _entry = entry;
        _parentMenu = parent;

        if (entry is ContextMenuSeparator)
        {
            Button.interactable = false; 
            Label.text = "";
            HotkeyLabel.text = "";
            
            RectTransform rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 10f);
            
            // This clears SubItems on the entry object itself, so OnPointerEnter never opens a
            // sub-menu for it.
            _entry.SubItems = null;
            return;
        }
        
        Label.text = entry.Label;
        HotkeyLabel.text = HotkeyFormatter.Format(entry.Hotkey ?? "");
        Button.interactable = entry.Enabled;

        if (!entry.Enabled)
        {
            Label.color = Color.gray;
            HotkeyLabel.color = Color.gray;
        }

        // Removing the old listeners keeps a repeated Init from stacking click handlers.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(async () =>
        {
            if (!entry.Enabled) return;
            if (_entry.CallbackAsync != null) {
                await _entry.CallbackAsync();
            }
            // Hide runs only after the awaited callback finishes.
            _parentMenu.Hide();
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_entry.SubItems != null && _entry.SubItems.Count > 0)
        {
            _parentMenu.ShowSubMenu(_entry.SubItems);
        }
    }
}
