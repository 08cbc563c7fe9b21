using System.Collections.Generic;
using System.Linq;
using PeldarenGIS.Scripts.UserInput;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Sends each frame's key press to the registered contexts that are enabled, unless text is being
/// typed into a field.
/// </summary>
public class HotkeyRouter : MonoBehaviour
{
    private static readonly List<IHotkeyContext> Contexts = new();

    public static void RegisterContext(IHotkeyContext context)
    {
        if (!Contexts.Contains(context))
            Contexts.Add(context);
    }

    public static void UnregisterContext(IHotkeyContext context) => Contexts.Remove(context);

    private void Update()
    {
        if (IsTyping())
            return;

        bool ctrl = Keyboard.IsCtrlPressed();
        foreach (var context in Contexts.ToList())
        {
            if (!context.IsHotkeyEnabled)
                continue;
            foreach (var pair in context.GetHotkeys())
            {
                if (pair.Key.Ctrl == ctrl && Input.GetKeyDown(pair.Key.Key))
                    pair.Value?.Invoke();
            }
        }
    }

    // The contexts belong to the window's scene and go with it.
    private void OnDestroy() => Contexts.Clear();

    private static bool IsTyping()
    {
        var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        return selected != null && selected.TryGetComponent<TMP_InputField>(out var field) && field.isFocused;
    }
}
