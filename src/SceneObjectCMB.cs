/*
 * Builds the right-click menu for an object in the 3D scene, and only when the Event or Clip panel
 * is current; every other panel yields null. The entries depend on the controller's current
 * selection: a single placemark adds coordinate entries, and in the clip panel a single placemark
 * in a track-following clip also gets track start and finish options. Because GetComponent is
 * called on the builder itself, a TrackObject on the same GameObject cuts the menu short before
 * the coordinate and editing commands. Cut, Copy and Delete are passed no entities, so the
 * controller decides what they act on when clicked.
 */
using System.Collections.Generic;
using System.Linq;
using Enviroment;
using UnityEngine;
using PeldarenGIS.Geointerface;


public class SceneObjectCMB : ContextMenuBuilder
{
    public override List<ContextMenuEntry> GetMenu(ExplorerControllers controllers, MapEnviroment mapEnviroment)
    {
        ExplorerPanelType activePanel = ExplorerPanelSwitcher.CurrentPanel;

        // Starts as null so Workspace and any other panel fall through the switch and return null.
        List<ContextMenuEntry> menu = null;
        switch (activePanel)
        {
            case ExplorerPanelType.Event:
                menu = GetMenuFromEvent(controllers.EventController, mapEnviroment);
                break;

            case ExplorerPanelType.Clip:
                menu = GetMenuFromClip(controllers.ClipController, mapEnviroment);
                break;
        }

        return menu;
    }

    private List<ContextMenuEntry> GetMenuFromEvent(EventController eventController, MapEnviroment mapEnviroment)
    {
        var menu = new List<ContextMenuEntry>();
        menu.Add(new ContextMenuEntry("New Clip Circling Around", onClickTask: () => eventController.HandleCreateClipClicked(ClipType.CirclingAround)));
        menu.Add(new ContextMenuEntry("New Clip Track Following", onClickTask: () => eventController.HandleCreateClipClicked(ClipType.TrackFollowing)));
        menu.Add(new ContextMenuEntry("New Clip Point-to-Point", onClick: () => { }));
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

        // Read once here; the Count and First() checks below see the selection as it was when the
        // menu opened.
        var selection = eventController.SelectionManager.Selected;

        // With a TrackObject on this GameObject, the menu ends after the trailing separator,
        // leaving out the coordinates and Cut, Copy, Paste and Delete.
        if (GetComponent<TrackObject>() != null)
        {
            return menu;
        }

        // Coordinate entries need exactly one selected item that is a PlacemarkContext; the text
        // still comes from mapEnviroment.ArcGISPoint, not from the placemark itself.
        if (selection.Count == 1 && selection.First() is PlacemarkContext)
        {
            string coordinatesDisplayString = GetCoordinatesDisplayString(mapEnviroment);
            string coordinatesFullString = GetCoordinatesFullString(mapEnviroment);
            menu.Add(new ContextMenuEntry(coordinatesDisplayString, onClick: () => CopyToClipboard(coordinatesFullString)));
            menu.Add(new ContextMenuEntry("Direction from here", onClick: () => { }));
            menu.Add(new ContextMenuEntry("Direction to here", onClick: () => { }));
            menu.Add(new ContextMenuEntry("What's here?", onClick: () => { }));
        }

        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry("Cut", "Ctrl+X", onClick: () => eventController.CutSelectedEntities()));
        menu.Add(new ContextMenuEntry("Copy", "Ctrl+C", onClick: () => eventController.CopySelectedEntities()));
        menu.Add(new ContextMenuEntry("Paste", "Ctrl+V", onClick: () => eventController.PasteEntities(), eventController.CanPaste()));
        // Delete takes no argument, so which entities it affects is decided inside the controller,
        // not by the selection list read above.
        menu.Add(new ContextMenuEntry("Delete", "Ctrl+Del", onClick: () => eventController.DeleteSelectedEntities()));

        return menu;
    }

    private List<ContextMenuEntry> GetMenuFromClip(ClipController clipController, MapEnviroment mapEnviroment)
    {
        var selection = clipController.SelectionManager.Selected;


        var menu = new List<ContextMenuEntry>();
        // The visibility toggle is the first entry and is added to every clip-panel menu, whatever
        // the selection.
        menu.Add(new ContextMenuEntry("Visible / Invisible", "V", onClick: () => clipController.HandleInvertVisibilitySelectedEntities()));

        ClipContext clipContext = clipController.GetContext;

        // Track options need one selected PlacemarkContext and a TrackFollowing clip; the && chain
        // short-circuits, so clipContext.Type is read only after the placemark test succeeds.
        if (selection.Count == 1
            && selection.First() is PlacemarkContext placemark

            && clipContext.Type == ClipType.TrackFollowing)
        {
            SegmentType segmentType = placemark.SegmentType;

            // For a StartPoint, opposite is FinishPoint, giving "Cancel Track Start" (sets None)
            // and "Set as Track Finish"; a FinishPoint gives "Cancel Track Finish" and "Set as
            // Track Start".
            if (segmentType != SegmentType.None && segmentType != SegmentType.BreakingPoint)
            {
                var opposite = segmentType == SegmentType.StartPoint ? SegmentType.FinishPoint : SegmentType.StartPoint;
                // The lambdas capture placemark itself, so a click changes the segment type of the
                // entity that was selected when the menu was built.
                menu.Add(new ContextMenuEntry("Cancel Track " + (segmentType == SegmentType.StartPoint ? "Start" : "Finish"), onClick: () => clipController.HandleEntitySegmentTypeChanged(placemark, SegmentType.None)));
                menu.Add(new ContextMenuEntry("Set as Track " + (opposite == SegmentType.StartPoint ? "Start" : "Finish"), onClick: () => clipController.HandleEntitySegmentTypeChanged(placemark, opposite)));
            }
            else
            {
                // None and BreakingPoint both land here and are offered both the start and the
                // finish option.
                menu.Add(new ContextMenuEntry("Set as Track Start", onClick: () => clipController.HandleEntitySegmentTypeChanged(placemark, SegmentType.StartPoint)));
                menu.Add(new ContextMenuEntry("Set as Track Finish", onClick: () => clipController.HandleEntitySegmentTypeChanged(placemark, SegmentType.FinishPoint)));
            }
        }

        // A single selected entity that owns the clip gets a share toggle whose label reflects
        // IsPrivate; SetPrivateValue receives only the new flag, not the entity.
        if (selection.Count == 1 && selection.First() is IEntityClipContext entity)
        {
            if (entity.IsClipOwner)
            {
                menu.Add(new ContextMenuSeparator());

                if (entity.IsPrivate)
                {
                    menu.Add(new ContextMenuEntry("Share this point in Event", onClick: () => clipController.SetPrivateValue(false)));
                }
                else
                {
                    menu.Add(new ContextMenuEntry("Don't share this point in Event", onClick: () => clipController.SetPrivateValue(true)));
                }
            }
        }

        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry("New Point", onClick: () =>
        {
            clipController.CreateEntity(ClipEntityType.Placemark, mapEnviroment);
        }));
        menu.Add(new ContextMenuEntry("New 3D-object", onClick: () =>
        {
            clipController.CreateEntity(ClipEntityType.Object3D, mapEnviroment);
        }));
        menu.Add(new ContextMenuEntry("New Track", onClick: () => {}));

        menu.Add(new ContextMenuSeparator());

        // Same TrackObject cut-off as in the event menu, placed after the visibility, track,
        // sharing and creation entries so those stay available.
        if (GetComponent<TrackObject>() != null)
        {
            return menu;
        }

        if (selection.Count == 1 && selection.First() is PlacemarkContext)
        {
            string coordinatesDisplayString = GetCoordinatesDisplayString(mapEnviroment);
            string coordinatesFullString = GetCoordinatesFullString(mapEnviroment);
            menu.Add(new ContextMenuEntry(coordinatesDisplayString, onClick: () => CopyToClipboard(coordinatesFullString)));
            menu.Add(new ContextMenuEntry("Direction from here", onClick: () => { }));
            menu.Add(new ContextMenuEntry("Direction to here", onClick: () => { }));
            menu.Add(new ContextMenuEntry("What's here?", onClick: () => { }));
        }

        menu.Add(new ContextMenuSeparator());
        menu.Add(new ContextMenuEntry("Cut", "Ctrl+X", onClick: () => clipController.CutSelectedEntities()));
        menu.Add(new ContextMenuEntry("Copy", "Ctrl+C", onClick: () => clipController.CopySelectedEntities()));
        menu.Add(new ContextMenuEntry("Paste", "Ctrl+V", onClick: () => clipController.PasteEntities(), clipController.CanPaste()));
        menu.Add(new ContextMenuEntry("Delete", "Ctrl+Del", onClick: () => clipController.DeleteSelectedEntities()));

        return menu;
    }

    /// <summary>
    /// Same formatting as the map menu: Y then X, five decimals for the label and fourteen for the
    /// clipboard text, both in the current culture.
    /// </summary>
    private string GetCoordinatesDisplayString(MapEnviroment mapEnviroment)
    {
        return mapEnviroment.ArcGISPoint.Y.ToString("F5") + ", " + mapEnviroment.ArcGISPoint.X.ToString("F5");
    }
    private string GetCoordinatesFullString(MapEnviroment mapEnviroment)
    {
        return mapEnviroment.ArcGISPoint.Y.ToString("F14") + ", " + mapEnviroment.ArcGISPoint.X.ToString("F14");
    }
    private void CopyToClipboard(string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }
}
