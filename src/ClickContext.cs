/*
 * Plain data record of one click: cursor position, object hit, active panel, current selection,
 * modifier keys, and whether it landed on UI or in 3D.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClickContext
{
    public Vector2 MousePosition;
    public GameObject Target;
    public ExplorerPanelType ActivePanel;

    public IReadOnlyList<IEntityClipContext> Selection;

    public bool IsUI;
    public bool HasSelection => (Selection != null && Selection.Count > 0);
    public bool Is3D => !IsUI;

    public bool Ctrl;
    public bool Shift;
    public bool Alt;
}
