using UnityEngine;

/// <summary>
/// A key, and whether Ctrl must be held with it.
/// </summary>
public struct Hotkey
{
    public KeyCode Key;
    public bool Ctrl;
}
