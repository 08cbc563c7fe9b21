using System.Linq;
using UnityEngine;

/// <summary>
/// Shows a hotkey as this platform writes it: Ctrl is Cmd (⌘) on a Mac.
/// </summary>
public static class HotkeyFormatter
{
    public static string Format(string hotkey)
    {
        if (string.IsNullOrEmpty(hotkey)) return hotkey;
        bool mac = Application.platform == RuntimePlatform.OSXPlayer;
        return string.Join("+", hotkey.Split('+').Select(part => mac && part == "Ctrl" ? "⌘" : part));
    }
}
