/*
 * Wires the app's controllers together so that selection, property application and scene-object
 * lifetime stay in step. The constructor sorts the controllers by the interfaces they implement
 * and hooks their events. Context changes from any source are rebroadcast to the other open
 * consumers. UI and scene clicks from the event panel, the clip panel and the 3D scene all go
 * through one selection path into the shared SelectionManager. That manager's change event then
 * drives the selection visuals on every registered visual consumer. Opening a workspace, event or
 * clip builds the scene objects and applies stored properties to each entity.
 */
using System.Collections.Generic;
using System.Linq;
using MVC.Entity;

namespace PeldarenGIS.Geointerface
{
    public sealed class EntityLinker
    {
        private readonly WorkspaceController _workspaceController;
        private readonly EventController _eventController;
        private readonly ClipController _clipController;
        private readonly SceneEntitiesController _sceneEntitiesController;
        private readonly TimelineHoverDetector _timelineHoverDetector;
        private readonly VideoPlayer _videoPlayer;
        private readonly MVC.EntityProperty.PropPanelController _propPanelController;
        private readonly ContextChangeTracker _contextChangeTracker;
        private readonly FocusCameraJumper _focusCameraJumper;
        private readonly SelectionManager _selectionManager; 
        private IEntityContext _pendingSelectionContext;
        /// <summary>
        /// Filled once by RegisterControllers; a controller that implements several of these
        /// interfaces is added to several lists.
        /// </summary>
        private readonly List<IEntityContextSource> _sources = new();
        private readonly List<IEntityContextConsumer> _consumers = new();
        private readonly List<ISelectionVisualConsumer> _visualConsumers = new();

        public EntityLinker(
            WorkspaceController workspaceController,
            EventController eventController,
            ClipController clipController,
            SceneEntitiesController sceneEntitiesController,
            TimelineHoverDetector timelineHoverDetector,
            VideoPlayer videoPlayer,
            MapZoomController mapZoomController,
            MVC.EntityProperty.PropPanelController propPanelController,
            ContextChangeTracker contextChangeTracker,
            FocusCameraJumper focusCameraJumper,
            SelectionManager selectionManager)
        {
            _workspaceController = workspaceController;
            _eventController = eventController;
            _clipController = clipController;
            _sceneEntitiesController = sceneEntitiesController;
            _timelineHoverDetector = timelineHoverDetector;
            _videoPlayer = videoPlayer;
            _propPanelController = propPanelController;
            _contextChangeTracker = contextChangeTracker;
            _focusCameraJumper = focusCameraJumper;
            _selectionManager = selectionManager;

            // The zoom controller only receives the shared selection manager here; it is not kept
            // as a field.
            mapZoomController.Init(_selectionManager);

            // Only these six objects are scanned for the context interfaces; the remaining
            // dependencies are connected through SubscribeSpecific alone.
            RegisterControllers(
                workspaceController,
                eventController,
                clipController,
                sceneEntitiesController,
                propPanelController,
                contextChangeTracker);

            SubscribeSpecific();
            // Must follow RegisterControllers, because it reads _visualConsumers, which is filled
            // there.
            DistributeSelectionManager();
        }

        /// <summary>
        /// Each object is tested against all three interfaces independently, so one controller can
        /// be a source, a consumer and a visual consumer at once.
        /// </summary>
        private void RegisterControllers(params object[] controllers)
        {
            foreach (var ctrl in controllers) {
                if (ctrl is IEntityContextSource source) {
                    _sources.Add(source);
                    // The sender is forwarded so HandleContextChanged can skip the controller that
                    // raised the change.
                    source.OnEntitiesContextChanged += 
                        (contextList, sender) => HandleContextChanged(contextList, sender);
                }
                if (ctrl is IEntityContextConsumer consumer) {
                    _consumers.Add(consumer);
                }
                if (ctrl is ISelectionVisualConsumer visualConsumer) {
                    _visualConsumers.Add(visualConsumer);
                }
            }
        }
        
        private void DistributeSelectionManager()
        {
            foreach (var consumer in _visualConsumers) {
                consumer.SelectionManager = _selectionManager;  
            }
        }

        private void SubscribeSpecific()
        {
            _workspaceController.OnWorkspaceOpened += OnWorkspaceOpened;
            // Scene-object creation and deletion follow the workspace, event and clip controllers
            // directly, without going through the linker's own handlers.
            _workspaceController.OnEventRemoved += _sceneEntitiesController.DeleteEventObjects;

            _eventController.OnEventOpened += OnEventOpened;
            _eventController.OnEntitiesAdded += _sceneEntitiesController.CreateEntities;
            _eventController.OnEntitiesDeleted += _sceneEntitiesController.DeleteEntities;
            // Event panel, clip panel and scene clicks all route to the same HandleSelection and
            // HandleDoubleClick, so the selection rules below apply wherever the click came from.
            _eventController.OnEntityUISelected += HandleSelection;
            _eventController.OnEntityUIClicked += HandleDoubleClick;

            _clipController.OnClipOpened += OnClipOpened;
            _clipController.OnFlashlightChanged += _sceneEntitiesController.HighlightDisabledObjects;
            _clipController.OnEntityDeleted += _sceneEntitiesController.DeleteEntity;
            _clipController.OnEntityUISelected += HandleSelection;
            _clipController.OnEntityUIClicked += HandleDoubleClick;

            _sceneEntitiesController.OnSceneObjectClicked += HandleSelection;
            _sceneEntitiesController.OnSceneDoubleClicked += HandleDoubleClick;
            _sceneEntitiesController.OnSceneEntitiesCreated += OnEntitiesCreated;

            _selectionManager.OnSelectionChanged += SyncSelectionVisuals;
            _timelineHoverDetector.OnHoverChanged += OnTimelineHoverChanged;
            _videoPlayer.OnPlaybackEnabled += OnPlaybackEnabled;
        }
        
        /// <summary>
        /// Only clip-level contexts open the property panel; other context types are ignored here.
        /// </summary>
        private void HandleDoubleClick(IEntityContext entityContext)
        {
            if (entityContext is IEntityClipContext clipCtx) {
                _propPanelController.OpenPanelIfNeeded(clipCtx);
            }
        }

        /// <summary>
        /// If the panel is open on a different entity, it is quit first. The second check re-reads
        /// IsPanelOpen after that possible OnQuit. Clicking the entity already shown in an open
        /// panel returns without changing the selection.
        /// </summary>
        private void HandleSelection(IEntityContext context)
        {
            if (MVC.EntityProperty.PropPanelController.IsPanelOpen)
            {
                if (_propPanelController.GetCurrentEntityContext != context) {
                    _propPanelController.OnQuit();
                }
            }

            if (MVC.EntityProperty.PropPanelController.IsPanelOpen && 
                _propPanelController.GetCurrentEntityContext == context) {
                return; 
            }

            PerformSelection(context);
        }

        /// <summary>
        /// Hands the clicked context, the current Ctrl and Shift state and the full item list of
        /// the visible explorer panel to the selection manager.
        /// </summary>
        private void PerformSelection(IEntityContext context)
        {
            bool isCtrl = Scripts.UserInput.Keyboard.IsCtrlPressed();
            bool isShift = Scripts.UserInput.Keyboard.IsShiftPressed();
            
            List<object> allEntities = null;

            switch (ExplorerPanelSwitcher.CurrentPanel) {
                case ExplorerPanelType.Event: {
                    // Event panel items are ordered by Table.Order. In the clip panel, keys come
                    // first and entities follow. Any other panel leaves the list null.
                    allEntities = _eventController.GetContext.Entities
                        .OrderBy(e => e.Table.Order)
                        .Cast<object>()
                        .ToList();
                    break;
                } 
                case ExplorerPanelType.Clip: {
                    allEntities = _clipController.GetContext.Keys
                        .Cast<object>()
                        .Concat(_clipController.GetContext.Entities)
                        .ToList();
                    break;

                }
            }

            _selectionManager.Toggle(context, isCtrl, isShift, allEntities);
        }
        
        /// <summary>
        /// The selection manager reports plain objects. Only IEntityContext items are forwarded to
        /// the visual consumers; anything else is dropped.
        /// </summary>
        private void SyncSelectionVisuals(object obj, bool isSelected) 
        {
            if (obj is not IEntityContext context) {
                return;
            }

            foreach (var consumer in _visualConsumers) {
                consumer.UpdateSelectionVisual(context, isSelected);
            }
        }

        /// <summary>
        /// Rebroadcasts a change to every consumer except the sender, and only to consumers whose
        /// IsConsumerOpened is true. For example, a change raised by the clip controller reaches
        /// the event controller only while the event controller is open.
        /// </summary>
        private void HandleContextChanged(List<IEntityContext> contextList, object sender)
        {
            foreach (var consumer in _consumers) {
                if (consumer == sender) {
                    continue;
                }
                if (consumer.IsConsumerOpened)          
                    consumer.ApplyEntitiesContextChange(contextList);
            }
        }
        
        /// <summary>
        /// Hovering the timeline or starting playback clears the selection; losing hover or
        /// stopping playback leaves it unchanged.
        /// </summary>
        private void OnTimelineHoverChanged(bool isFocused) {
            if (isFocused) {
                _selectionManager.Clear();
            }
        }
        
        private void OnPlaybackEnabled(bool isEnabled) {
            if (isEnabled) {
                _selectionManager.Clear();
            }   
        }

        private void OnEntitiesCreated(List<IEntityClipContext> contexts)
        {
            foreach (var context in contexts) {
                _propPanelController.ApplyProperties(context);
            }
        }

        private void OnWorkspaceOpened(WorkspaceContext workspaceContext)
        {
            _sceneEntitiesController.InitWorkspaceObjects();
        }

        /// <summary>
        /// Scene objects are created before properties are applied, and the property panel's
        /// EventId is set from the event controller's current context before each entity gets its
        /// properties.
        /// </summary>
        private void OnEventOpened(EventContext context)
        {
            _sceneEntitiesController.InitEventObjects(context);
            _propPanelController.EventId = _eventController.GetContext.EventTable.Id;

            // The snapshot list is iterated, not the live Entities sequence.
            List<IEntityContext> entities = context.Entities.ToList();
            foreach (var entity in entities) {
                _propPanelController.ApplyProperties(entity);
            }
        }

        /// <summary>
        /// Same order as OnEventOpened: scene objects are created first, then properties are
        /// applied to every clip entity and then to every key.
        /// </summary>
        private void OnClipOpened(ClipContext context)
        {
            _sceneEntitiesController.InitClipObjects(context);

            List<IEntityClipContext> entities = context.Entities.ToList();
            foreach (var entity in entities) {
                _propPanelController.ApplyProperties(entity);
            }
            List<IKeyContext> keys = context.Keys.ToList();
            foreach (var key in keys) {
                _propPanelController.ApplyProperties(key);
            }
        }
    }
}
