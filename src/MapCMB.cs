/*
 * Builds the right-click menu shown when the map itself is clicked, picking entries by the panel
 * ExplorerPanelSwitcher reports as current. Every panel's menu includes a coordinates item whose
 * label is the clicked map point rounded to five decimals and whose action copies a
 * fourteen-decimal version of the same point to the system clipboard. The point is read from
 * MapEnviroment.ArcGISPoint while the menu is built, so both strings are fixed at that moment and
 * later map movement does not change what gets copied. Event and Clip menus add entity-creation,
 * direction and Paste entries, and Event also offers clip creation.
 */
using System.Collections.Generic;
using Enviroment;
using UnityEngine;

public class MapCMB : ContextMenuBuilder
{
    public override List<ContextMenuEntry> GetMenu(ExplorerControllers controllers, MapEnviroment mapEnviroment)
    {
        // Only the Workspace, Event and Clip panels produce a menu; any other value returns null,
        // which callers must handle.
        switch (ExplorerPanelSwitcher.CurrentPanel)
        {
            case ExplorerPanelType.Workspace:
                return GetWorkspaceMenu(controllers.WorkspaceController, mapEnviroment);
            case ExplorerPanelType.Event:
                return GetEventMenu(controllers.EventController, mapEnviroment);
            case ExplorerPanelType.Clip:
                return GetClipMenu(controllers.ClipController, mapEnviroment);
        }
        return null;
    }
    private List<ContextMenuEntry> GetWorkspaceMenu(WorkspaceController workspaceController, MapEnviroment mapEnviroment)
    {
        // Both strings are computed before the list is built and captured by the copy lambda, so
        // the label and the copied text always describe the same point.
        string coordinatesDisplayString = GetCoordinatesDisplayString(mapEnviroment);
        string coordinatesFullString = GetCoordinatesFullString(mapEnviroment);

        var menu = new List<ContextMenuEntry>();

        menu.Add(new ContextMenuEntry("New Event", onClick: () => { workspaceController.HandleCreateEventClicked(); }));
        menu.Add(new ContextMenuSeparator());
        // The coordinate text doubles as the label, so this entry has no fixed caption and its
        // width varies with the point.
        menu.Add(new ContextMenuEntry(coordinatesDisplayString, onClick: () => CopyToClipboard(coordinatesFullString)));
        menu.Add(new ContextMenuEntry("What's here?", onClick: () => { }));
        return menu;
    }
    private List<ContextMenuEntry> GetEventMenu(EventController eventController, MapEnviroment mapEnviroment)
    {
        string coordinatesDisplayString = GetCoordinatesDisplayString(mapEnviroment);
        string coordinatesFullString = GetCoordinatesFullString(mapEnviroment);

        var menu = new List<ContextMenuEntry>();
        menu.Add(new ContextMenuEntry("New Clip Circling Around",
            onClickTask: () => eventController.HandleCreateClipClicked(ClipType.CirclingAround)));
        menu.Add(new ContextMenuEntry("New Clip Track Following",
            onClickTask: () => eventController.HandleCreateClipClicked(ClipType.TrackFollowing)));
        menu.Add(new ContextMenuEntry("New Clip Point-to-Point",
            onClickTask: () => eventController.HandleCreateClipClicked(ClipType.PointToPoint)));
        menu.Add(new ContextMenuEntry("New Clip Zoom+", onClick: () => { }));
        menu.Add(new ContextMenuEntry("New Clip Zoom-", onClick: () => { }));
        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry("New Point", onClick: () =>
        {
            eventController.CreateEntity(ClipEntityType.Placemark, mapEnviroment);
        }));
        menu.Add(new ContextMenuEntry("New 3D-object", onClick: () =>
        {
            eventController.CreateEntity(ClipEntityType.Object3D, mapEnviroment);
        }));
        menu.Add(new ContextMenuEntry("New Track", onClick: () => { }));
        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry(coordinatesDisplayString, onClick: () => CopyToClipboard(coordinatesFullString)));
        menu.Add(new ContextMenuEntry("Direction from here", onClick: () => { }));
        menu.Add(new ContextMenuEntry("Direction to here", onClick: () => { }));
        menu.Add(new ContextMenuEntry("What's here?", onClick: () => { }));
        menu.Add(new ContextMenuSeparator());
        // CanPaste() is evaluated here, once, and its result is passed as the last argument rather
        // than re-checked on click.
        menu.Add(new ContextMenuEntry("Paste", "Ctrl+V",
            onClick: () => eventController.PasteEntities(), eventController.CanPaste()));
        return menu;
    }

    private List<ContextMenuEntry> GetClipMenu(ClipController clipController, MapEnviroment mapEnviroment)
    {
        string coordinatesDisplayString = GetCoordinatesDisplayString(mapEnviroment);
        string coordinatesFullString = GetCoordinatesFullString(mapEnviroment);

        var menu = new List<ContextMenuEntry>();
        menu.Add(new ContextMenuEntry("New Point", onClick: () =>
        {
            clipController.CreateEntity(ClipEntityType.Placemark, mapEnviroment);
        }));
        menu.Add(new ContextMenuEntry("New 3D-object", onClick: () =>
        {
            clipController.CreateEntity(ClipEntityType.Object3D, mapEnviroment);
        }));
        menu.Add(new ContextMenuEntry("New Track", onClick: () => { }));
        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry(coordinatesDisplayString, onClick: () => CopyToClipboard(coordinatesFullString)));
        menu.Add(new ContextMenuEntry("Direction from here", onClick: () => { }));
        menu.Add(new ContextMenuEntry("Direction to here", onClick: () => { }));
        menu.Add(new ContextMenuEntry("What's here?", onClick: () => { }));
        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry("Paste", "Ctrl+V", onClick: () => clipController.PasteEntities(),
            clipController.CanPaste()));

        return menu;
    }

    /// <summary>
    /// Y comes first, then X, each with F5; for Y = 12.5 and X = -3.25 this gives "12.50000,
    /// -3.25000". ToString uses the current culture, so the decimal separator can be a comma.
    /// </summary>
    private string GetCoordinatesDisplayString(MapEnviroment mapEnviroment)
    {
        return mapEnviroment.ArcGISPoint.Y.ToString("F5") + ", " + mapEnviroment.ArcGISPoint.X.ToString("F5");
    }
    /// <summary>
    /// Same order as the display string but with F14, so 12.5 becomes 12.50000000000000; this is
    /// the text placed on the clipboard.
    /// </summary>
    private string GetCoordinatesFullString(MapEnviroment mapEnviroment)
    {
        return mapEnviroment.ArcGISPoint.Y.ToString("F14") + ", " + mapEnviroment.ArcGISPoint.X.ToString("F14");
    }
    /// <summary>
    /// Writing GUIUtility.systemCopyBuffer replaces the operating system clipboard contents through
    /// Unity.
    /// </summary>
    private void CopyToClipboard(string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }
}
