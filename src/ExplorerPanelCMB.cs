/*
 * Builds the right-click menu for the explorer panel area, choosing entries by whichever panel
 * ExplorerPanelSwitcher reports as current. Each entry pairs a label with a lambda that captures
 * the controller and MapEnviroment given to GetMenu, so the work runs on those instances only when
 * the item is clicked. Workspace gets one event-creation item, Clip gets entity creation and
 * Paste, and Event adds clip creation on top of those.
 */
using System.Collections.Generic;
using Enviroment;

public class ExplorerPanelCMB : ContextMenuBuilder
{
    public override List<ContextMenuEntry> GetMenu(ExplorerControllers controllers, MapEnviroment mapEnviroment)
    {
        // The panel comes from the static switcher rather than from the arguments, and only the
        // controller matching that panel is read from controllers.
        switch (ExplorerPanelSwitcher.CurrentPanel)
        {
            case ExplorerPanelType.Workspace:
                return GetWorkspaceMenu(controllers.WorkspaceController);
            case ExplorerPanelType.Event:
                return GetEventMenu(controllers.EventController, mapEnviroment);
            case ExplorerPanelType.Clip:
                return GetClipMenu(controllers.ClipController, mapEnviroment);
        }
        // Any other panel value yields null rather than an empty list, so callers have to check
        // for null before showing a menu.
        return null;
    }
    private List<ContextMenuEntry> GetWorkspaceMenu(WorkspaceController workspaceController)
    {
        List<ContextMenuEntry> menu = new List<ContextMenuEntry>();

        menu.Add(new ContextMenuEntry("New Event", onClick: () => { workspaceController.HandleCreateEventClicked(); }));

        return menu;
    }
    private List<ContextMenuEntry> GetEventMenu(EventController eventController, MapEnviroment mapEnviroment)
    {
        var menu = new List<ContextMenuEntry>();
        // Clip creation goes through the onClickTask parameter, unlike the other entries, which
        // use onClick.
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
        // CanPaste() runs once while the menu is built and its result is passed as the last
        // argument, so a clipboard change after the menu opens is not reflected in this entry.
        menu.Add(new ContextMenuEntry("Paste", "Ctrl+V",
            onClick: () => eventController.PasteEntities(), eventController.CanPaste()));
        return menu;
    }

    /// <summary>
    /// Same entity-creation and Paste layout as the event menu, without clip creation, routed to
    /// ClipController.
    /// </summary>
    private List<ContextMenuEntry> GetClipMenu(ClipController clipController, MapEnviroment mapEnviroment)
    {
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
        menu.Add(new ContextMenuEntry("Paste", "Ctrl+V", onClick: () => clipController.PasteEntities(),
            clipController.CanPaste()));

        return menu;
    }
}
