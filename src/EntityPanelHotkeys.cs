/*
 * Picks the hotkey table of whichever explorer panel is open, event or clip, for HotkeyRouter to
 * poll. The router first reads IsHotkeyEnabled, then asks GetHotkeys for a fresh map each frame.
 * It fires every entry whose key was pressed this frame and whose Ctrl flag matches the Ctrl state
 * exactly. Both controllers are held from construction, but each call uses only one of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hotkeys of the event and clip panels, the ones their menus advertise, sent to the controller
/// of the open panel.
/// </summary>
public class EntityPanelHotkeys : IHotkeyContext
{
    private readonly EventController _eventController;
    private readonly ClipController _clipController;

    public EntityPanelHotkeys(EventController eventController, ClipController clipController)
    {
        _eventController = eventController;
        _clipController = clipController;
    }

    /// <summary>
    /// This parses as (panel is Event or Clip) &amp;&amp; no message box. Workspace, None or an
    /// open message box turn every entry off.
    /// </summary>
    public bool IsHotkeyEnabled =>
        ExplorerPanelSwitcher.CurrentPanel is ExplorerPanelType.Event or ExplorerPanelType.Clip && !SystemBoxView.IsMessageBoxEnabled;

    public Dictionary<Hotkey, Action> GetHotkeys()
    {
        // Any panel other than Event falls through to the clip map. IsHotkeyEnabled limits that to
        // Clip when the router calls.
        if (ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Event)
            return new()
            {
                { new Hotkey { Key = KeyCode.A, Ctrl = true }, _eventController.SelectAllEntities },
                { new Hotkey { Key = KeyCode.UpArrow }, () => _eventController.MoveNavigationSelection(NavigationDirection.Previous) },
                { new Hotkey { Key = KeyCode.DownArrow }, () => _eventController.MoveNavigationSelection(NavigationDirection.Next) },
                { new Hotkey { Key = KeyCode.X, Ctrl = true }, _eventController.CutSelectedEntities },
                { new Hotkey { Key = KeyCode.C, Ctrl = true }, _eventController.CopySelectedEntities },
                { new Hotkey { Key = KeyCode.V, Ctrl = true }, async () => await _eventController.PasteEntities() },
                { new Hotkey { Key = KeyCode.Delete, Ctrl = true }, _eventController.DeleteSelectedEntities }
            };

        // The clip map adds plain F and plain V. Since Ctrl must match exactly, Ctrl+V only pastes
        // and V alone only inverts visibility. Paste is wrapped in an async lambda because an
        // Action cannot return the Task.
        return new()
        {
            { new Hotkey { Key = KeyCode.A, Ctrl = true }, _clipController.SelectAllEntities },
            { new Hotkey { Key = KeyCode.UpArrow }, () => _clipController.MoveNavigationSelection(NavigationDirection.Previous) },
            { new Hotkey { Key = KeyCode.DownArrow }, () => _clipController.MoveNavigationSelection(NavigationDirection.Next) },
            { new Hotkey { Key = KeyCode.X, Ctrl = true }, _clipController.CutSelectedEntities },
            { new Hotkey { Key = KeyCode.C, Ctrl = true }, _clipController.CopySelectedEntities },
            { new Hotkey { Key = KeyCode.V, Ctrl = true }, async () => await _clipController.PasteEntities() },
            { new Hotkey { Key = KeyCode.Delete, Ctrl = true }, _clipController.DeleteSelectedEntities },
            { new Hotkey { Key = KeyCode.F }, _clipController.ToggleFlashlight },
            { new Hotkey { Key = KeyCode.V }, _clipController.HandleInvertVisibilitySelectedEntities }
        };
    }
}
