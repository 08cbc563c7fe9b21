/*
 * Builds and connects the controllers once SqlDataBootstrap reports that it is initialized, then
 * passes the fixed user's workspace to the workspace controller. Start creates objects in
 * dependency order, gives controllers to the scene components through their Init methods and
 * subscribes to their events, with the handlers kept in the Join and Open helpers. The
 * _loadedEvents set is shared by OpenEvent and the play button handler, so an event's content is
 * appended only on its first load from either path. Opening the workspace comes last, after every
 * subscription is in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using MVC.Entity;
using MVC.EntityProperty;
using MVC.EntityProperty.Object3D.Properties;
using ObjectsBrowser.Scripts.Controller;
using ObjectsBrowser.Scripts.View;
using PeldarenGIS.Geointerface;
using UnityEngine;

/// <summary>
/// The start of the main window: waits for the database, loads the workspace, creates the
/// controllers with the scene's views, joins them and opens the workspace.
/// </summary>
public class UiBootstrap : MonoBehaviour
{
    /// <summary>
    /// Fixed id used for both the workspace load and the user lookup.
    /// </summary>
    private const int UserId = 1;

    [SerializeField] private WorkspaceView workspaceView;
    [SerializeField] private EventView eventView;
    [SerializeField] private ClipView clipView;
    [SerializeField] private ExplorerPanelSwitcher panelSwitcher;
    [SerializeField] private TopBarView topBarView;
    [SerializeField] private PropPanelView propPanelView;
    [SerializeField] private SaveConfirmView saveConfirmView;
    [SerializeField] private MapMover mapMover;
    [SerializeField] private HPTransform mapCamera;
    [SerializeField] private MapUpdater mapUpdater;
    [SerializeField] private ElevationHelper elevationHelper;
    [SerializeField] private SceneEntitiesController sceneEntitiesController;
    [SerializeField] private TrackBuilder trackBuilder;
    [SerializeField] private RecorderController recorderController;
    [SerializeField] private TimelineHoverDetector timelineHoverDetector;
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private FocusCameraJumper focusCameraJumper;
    [SerializeField] private FileManager fileManager;
    [SerializeField] private TimelineCursorController timelineCursorController;
    [SerializeField] private TrackAnimator trackAnimator;
    [SerializeField] private GlobalLineScaler globalLineScaler;
    [SerializeField] private AutoTrackRebaseController autoTrackRebaseController;
    [SerializeField] private TrackFollowingProcessing trackFollowingProcessing;
    [SerializeField] private CirclingAroundProcessing circlingAroundProcessing;
    [SerializeField] private PoitToPointProcessing pointToPointProcessing;
    [SerializeField] private ContextMenuController contextMenuController;
    [SerializeField] private ContextMenuInputHandler contextMenuInputHandler;
    [SerializeField] private ProcessingSettingsContainer processingSettings;
    [SerializeField] private ObjectBrowserView objectBrowserView;
    [SerializeField] private PointToPointBuilder pointToPointBuilder;

    /// <summary>
    /// Events whose content has already been loaded and appended; removing an event from the
    /// workspace also drops it from this set.
    /// </summary>
    private readonly HashSet<EventContext> _loadedEvents = new();
    private ContextDataLoader _loader;
    private EventController _eventController;

    private async void Start()
    {
        var data = SqlDataBootstrap.Instance;
        // The loader and saver are read only after initialization completes.
        await data.WaitForInitializationAsync();
        _loader = data.ContextDataLoader;
        var saver = data.ContextDataSaver;
        var workspace = await _loader.LoadWorkspaceContextAsync(UserId);
        var user = await _loader.GetUserAsync(UserId);

        // The upload provider is built before the controllers that take it, and it receives those
        // controllers later through Init.
        var uploadProvider = new EntityUploadProvider(saver, new TrackAltitudeUpdater(elevationHelper), mapUpdater);
        var propPanelController = new PropPanelController(propPanelView, saveConfirmView);
        var creatorFactory = new EntityCreatorFactory(uploadProvider, propPanelController);
        var clipboard = new ClipboardService();
        var workspaceController = new WorkspaceController(workspaceView);
        _eventController = new EventController(eventView, mapMover, mapCamera, saver, uploadProvider, clipboard, creatorFactory);
        var clipController = new ClipController(_eventController, clipView, processingSettings, uploadProvider, trackBuilder,
            clipboard, saver, recorderController, timelineHoverDetector, videoPlayer, creatorFactory);
        uploadProvider.Init(_eventController, clipController);
        var tracker = new ContextChangeTracker(data.DataMaintenance, saver, _loader, workspaceController, _eventController, clipController);
        focusCameraJumper.Init(_eventController, clipController, sceneEntitiesController);
        new EntityLinker(workspaceController, _eventController, clipController, sceneEntitiesController, timelineHoverDetector,
            videoPlayer, new MapZoomController(), propPanelController, tracker, focusCameraJumper, new SelectionManager());

        videoPlayer.Init(clipController, trackFollowingProcessing, circlingAroundProcessing, pointToPointProcessing);
        timelineCursorController.Init(_eventController, clipController);
        recorderController.Init(clipController);
        trackAnimator.Init(sceneEntitiesController, clipController);
        globalLineScaler.Init(_eventController, sceneEntitiesController);
        autoTrackRebaseController.Init(_eventController, clipController, recorderController);
        contextMenuInputHandler.Init(contextMenuController, new ExplorerControllers(workspaceController, _eventController, clipController));
        // JoinObjectsBrowser is async void and is not awaited, so Start continues while the
        // catalogue loads.
        JoinEntityHotkeys(clipController);
        JoinObjectsBrowser(uploadProvider);

        workspaceView.Init();
        eventView.Init();
        // Init subscribes to the switcher and shows the Workspace button state before any panel
        // switch.
        topBarView.Init(panelSwitcher);
        topBarView.OnAddEventButtonClick += workspaceController.HandleCreateEventClicked;
        fileManager.Init(uploadProvider);
        topBarView.OnImportButtonClick += () => fileManager.OpenFiles(KMLDataMode.None);

        workspaceController.OnEventUIClicked += OpenEvent;
        workspaceController.OnEventRemoved += context => _loadedEvents.Remove(context);
        // Quitting an event returns the explorer to the workspace panel and rebuilds the
        // workspace's scene objects.
        _eventController.OnEventQuit += _ =>
        {
            panelSwitcher.Switch(ExplorerPanelType.Workspace);
            sceneEntitiesController.InitWorkspaceObjects();
        };

        JoinClips(clipController);
        JoinPlayback(clipController);
        JoinRecording(clipController);

        // Runs after all subscriptions, so handlers such as OpenEvent are attached before the
        // workspace opens; a missing user passes a null last event id.
        workspaceController.Open(workspace, user?.LastEventId);
    }

    // The hotkeys of the event and clip panels.
    private void JoinEntityHotkeys(ClipController clipController)
    {
        HotkeyRouter.RegisterContext(new EntityPanelHotkeys(_eventController, clipController));
    }

    // The 3D browser places the model picked from the server's catalogue; without the server its catalogue stays empty.
    private async void JoinObjectsBrowser(EntityUploadProvider uploadProvider)
    {
        try
        {
            await new ObjectsBrowserController().InitAsync(objectBrowserView, uploadProvider, mapCamera.GetComponent<ArcGISLocationComponent>());
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[ObjectsBrowser] Catalogue not loaded: {e.Message}");
        }
    }

    // A clip opens when it is created or double-clicked in the event; its quit returns to the event.
    private void JoinClips(ClipController clipController)
    {
        // Maps each clip type to its processing component; any other type yields null.
        clipController.SetProcessingResolver(type => type switch
        {
            ClipType.TrackFollowing => trackFollowingProcessing,
            ClipType.CirclingAround => circlingAroundProcessing,
            ClipType.PointToPoint => pointToPointProcessing,
            _ => null
        });
        trackFollowingProcessing.Init(clipController);
        trackFollowingProcessing.SetVersionView(clipView.TrackFollowingView);
        circlingAroundProcessing.Init(clipController);
        pointToPointProcessing.Init(clipController, clipView.PointToPointView);
        // A newly created clip opens with isNew true, which makes OpenClip skip the database load.
        _eventController.OnClipCreated += clip => OpenClip(clipController, clip, true);
        _eventController.OnEntityUIClicked += entity =>
        {
            if (entity is ClipContext clip) OpenClip(clipController, clip, false);
        };
        // Leaving a clip switches the explorer back to the event panel and reopens the event held
        // by the event controller.
        clipController.OnQuitButtonClicked += () =>
        {
            panelSwitcher.Switch(ExplorerPanelType.Event);
            _eventController.Open(_eventController.GetContext);
        };
    }

    // A saved clip's content is loaded from the database once its last save is done; a new one shows the
    // event's entities.
    private async void OpenClip(ClipController clipController, ClipContext clip, bool isNew)
    {
        await ContextDataSaver.CurrentSaveTask;
        // The loader receives the current event's entities that implement IEntityClipContext as
        // the pool for the clip's content.
        var pool = _eventController.GetContext.Entities.OfType<IEntityClipContext>().ToList();
        var context = isNew ? clip : await _loader.LoadClipContentAsync(clip, pool);
        panelSwitcher.Switch(ExplorerPanelType.Clip);
        await clipController.Open(context, isNew);
    }

    // A point-to-point clip flies between the map objects of its keys; an event's play button plays its last
    // used clip (else its first) without opening the panels, and shows the playing state until the playback ends.
    private void JoinPlayback(ClipController clipController)
    {
        // Markers are rebuilt when a clip opens, when its key panel changes and when one of its
        // entities is deleted.
        clipController.OnClipOpened += LoadPointToPointMarkers;
        clipController.OnKeyPanelChanged += () => LoadPointToPointMarkers(clipController.GetContext);
        clipController.OnEntityDeleted += _ => LoadPointToPointMarkers(clipController.GetContext);
        // Captured by both handlers below, this holds the event whose play button shows the
        // playing state, or null.
        EventContext playing = null;
        workspaceView.OnEventPlayButtonClicked += async (context, isPlaying) =>
        {
            // Any press first stops the previous playback and clears its state, so at most one
            // event shows as playing. A press that turns playing off ends here.
            if (playing != null)
            {
                workspaceView.SetEventPlayingState(playing, false);
                playing = null;
                if (VideoPlayer.IsPlaying) videoPlayer.StopPlaybackAtEnd();
            }
            if (!isPlaying) return;
            // HashSet.Add is true only for an event not yet in the set. Its content is therefore
            // loaded and appended once, whether this handler or OpenEvent comes first.
            if (_loadedEvents.Add(context))
                context.Entities.AddRange((await _loader.LoadEventContentAsync(context.EventTable)).Entities);
            var clips = context.Entities.OfType<ClipContext>().ToList();
            // The clip whose id and entity type both match the event's last entity is chosen; with
            // no match, the first clip plays.
            var clip = clips.FirstOrDefault(c => c.Table.Id == context.EventTable.LastEntityId
                && ExplorerConverter.GetEntityType(c.Table) == context.EventTable.LastEntityType) ?? clips.FirstOrDefault();
            // An event without clips resets its button state and plays nothing.
            if (clip == null)
            {
                workspaceView.SetEventPlayingState(context, false);
                return;
            }
            playing = context;
            _eventController.Open(context, false, true);
            // The clip's content is loaded only after pending saves finish.
            await ContextDataSaver.CurrentSaveTask;
            var pool = context.Entities.OfType<IEntityClipContext>().ToList();
            await clipController.Open(await _loader.LoadClipContentAsync(clip, pool), false, true);
        };
        videoPlayer.OnPlaybackComplete += () =>
        {
            // A completion with no event marked as playing is ignored.
            if (playing == null) return;
            workspaceView.SetEventPlayingState(playing, false);
            playing = null;
        };
    }

    // The record button records with the open clip's processing.
    private void JoinRecording(ClipController clipController)
    {
        clipController.OnClipProcessingChanged += processing =>
        {
            if (processing is IRecordable recordable) recorderController.UpdateProcessing(recordable);
        };
    }

    private void LoadPointToPointMarkers(ClipContext context)
    {
        // Other clip types leave the current markers untouched.
        if (context.Type != ClipType.PointToPoint) return;
        pointToPointBuilder.Markers.Clear();
        var storage = sceneEntitiesController.SceneObjectsStorage;
        // Each key is looked up in the scene storage. Keys without a scene object are dropped, and
        // routes and points start as empty lists.
        pointToPointBuilder.Init(context.Keys.Select(k => storage.TryGetEntity(k, out var c) ? c.SceneObject.gameObject : null)
            .Where(m => m != null).ToList(), new List<RouteData>(), new List<Unity.Mathematics.double3>());
    }

    // The event's content is loaded the first time it opens.
    private async void OpenEvent(EventContext context)
    {
        // Add returning true marks the first opening, and that flag also goes to the event
        // controller as Open's second argument.
        bool isFirstOpening = _loadedEvents.Add(context);
        if (isFirstOpening)
        {
            var loaded = await _loader.LoadEventContentAsync(context.EventTable);
            context.Entities.AddRange(loaded.Entities);
        }
        // The panel switches only after any needed content has been appended.
        panelSwitcher.Switch(ExplorerPanelType.Event);
        _eventController.Open(context, isFirstOpening);
    }
}
