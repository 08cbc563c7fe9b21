using UnityEngine;

/// <summary>
/// A key with the modifiers that must be held with it.
/// </summary>
public struct Hotkey
{
    public KeyCode Key;
    public bool Ctrl;
    public bool Shift;
}
