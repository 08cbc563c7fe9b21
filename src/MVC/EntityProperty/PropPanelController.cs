/*
 * Coordinates the entity properties panel. On open, it snapshots the entity's table, property
 * table and position, routes the context to the matching property source (object, track or
 * placemark) and enables dragging on the scene. Edits from the view, the sources and the drag
 * controller all pass through OnSourceChanged, which rebroadcasts the context through
 * OnEntitiesContextChanged and marks the session as changed. Quitting with changes shows a save
 * dialog: Save keeps the edits, while Don't save restores the snapshot before closing. Switching
 * to another entity while one is open publishes a save request for pending edits and closes the
 * first panel. IsPanelOpen is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using Nenuacho.SimpleMessenger.Scripts;
using UnityEngine;
using MVC.EntityProperty.Object3D.Movement;
using MVC.EntityProperty.Object3D.Properties;

namespace MVC.EntityProperty
{
    public class PropPanelController : IEntityContextSource
    {
        private readonly PropPanelView _view;
        private SaveConfirmView _saveConfirmView;

        private readonly Objcet3DPropController _objectController;
        private readonly TrackPropController _trackController;
        private readonly PlacemarkPropController _placemarkController;

        /// <summary>
        /// A settable property rather than an event, so assigning it replaces any earlier handler.
        /// </summary>
        public Action<List<IEntityContext>, IEntityContextSource> OnEntitiesContextChanged { get; set; }
        public event Action OnOpened;
        public event Action OnClosed;

        private IEntityContext _currentEntityContext;
        /// <summary>
        /// Set by any reported edit and cleared at the end of each open; it decides whether
        /// quitting asks to save.
        /// </summary>
        private bool _somethingChanged = false;
        private IPropertySource _currentSource;
        /// <summary>
        /// Taken on open and cleared on close; RestoreOriginal reads these to undo the session.
        /// </summary>
        private IEntityTable _originalTable;
        private PropertyObjectTable _originalPropertyTable;
        private GeoPoint? _originalPosition;
        private SceneObjectDragController _sceneObjectDragController;
        private SceneEntitiesController _sceneEntitiesController;
        private SelectableObject _currentObject;

        /// <summary>
        /// Handed to each property source before that source receives a context.
        /// </summary>
        public int EventId;

        public static bool IsPanelOpen { get; private set; } = false;

        public IEntityContext GetCurrentEntityContext => _currentEntityContext;
        /// <summary>
        /// Holds the save dialog's continuation, which receives true for Save and false for Don't
        /// save; it is cleared after any answer, Cancel included.
        /// </summary>
        private Action<bool> _onCloseCallback;

        private Action _onPanelClosedCallback;
        private bool _isSwitchingPanel = false;

        public PropPanelController(PropPanelView view, SaveConfirmView saveConfirmView)
        {
            _view = view;
            _view.Init();
            _view.OnQuit += OnQuit;
            _saveConfirmView = saveConfirmView;
            _saveConfirmView.ButtonClicked += OnSaveConfirmClicked;

            _objectController = new Objcet3DPropController(_view.GetObject3DView());
            _trackController = new TrackPropController(view.GetTrackView());
            _placemarkController = new PlacemarkPropController(view.GetPlacemarkView());

            // Found by type in the scene; context changes reported by dragging are counted like
            // any other edit.
            _sceneObjectDragController = GameObject.FindObjectOfType<SceneObjectDragController>();
            _sceneObjectDragController.Init();
            _sceneObjectDragController.OnEntityContextChanged += OnSourceChanged;

            _sceneEntitiesController = GameObject.FindObjectOfType<SceneEntitiesController>();

            _view.OnNameChanged += OnNameChanged;
            _view.IsVisibleOn += OnVisibilityChanged;
            _view.OnShareChanged += OnShareChanged;
        }

        /// <summary>
        /// Without edits the panel closes at once. Otherwise closing waits for the dialog, and
        /// Cancel leaves the panel open because the stored continuation is dropped without running.
        /// </summary>
        public void OnQuit()
        {
            if (_somethingChanged == true)
            {
                // Save, Don't save (back as before) or Cancel (the panel stays).
                _onCloseCallback = save =>
                {
                    if (!save) RestoreOriginal();
                    // Because invokeCallback is false, the onPanelClosed given to OpenPanel is
                    // discarded rather than run when the user quits.
                    ClosePanel(invokeCallback: false);
                };
                _saveConfirmView.Show();
                return;
            }
            ClosePanel(invokeCallback: false);
        }

        // Puts the entity back as it was when the panel opened: its row, its properties and its place on the map.
        private void RestoreOriginal()
        {
            var context = _currentEntityContext;
            context.Table.Name = _originalTable.Name;
            // A track gets back only its name and active flag, while an object-like clip context
            // gets its row and property table migrated back.
            if (context.Table is TrackTable track)
            {
                track.IsActive = ((TrackTable)_originalTable).IsActive;
            }
            else if (context is IEntityClipContext clipContext && _originalTable is ObjectTable original)
            {
                clipContext.MigrateTable(original);
                clipContext.MigratePropertiesTable(_originalPropertyTable);
                // The scene object is moved back by longitude and latitude only; its current Z and
                // spatial reference are kept.
                var location = _sceneEntitiesController.GetObjectById(context.Table.EventTableId, context.Table.Id, context.GetType())
                    ?.GetComponent<Esri.ArcGISMapsSDK.Components.ArcGISLocationComponent>();
                if (location != null)
                {
                    var at = location.Position;
                    location.Position = new Esri.GameEngine.Geometry.ArcGISPoint(original.Longitude, original.Latitude, at.Z, at.SpatialReference);
                }
            }
            // Reattaches the property source for this context so it rereads the restored tables,
            // then tells listeners about the rollback.
            ApplyProperties(context);
            OnEntitiesContextChanged?.Invoke(new List<IEntityContext>() { context }, this);
        }

        /// <summary>
        /// Save publishes NeedSave true, Don't save publishes false and Cancel publishes nothing.
        /// The continuation is cleared in every case, so a later dialog cannot rerun an old close.
        /// </summary>
        private void OnSaveConfirmClicked(SaveConfirmView.SaveType saveType)
        {
            switch(saveType)
            {
                case SaveConfirmView.SaveType.Save:
                    Dispatcher.Default.Pub(new NeedSaveMsg(){NeedSave = true});
                    _saveConfirmView.Hide();
                    _onCloseCallback?.Invoke(true);
                    _onCloseCallback = null;
                    break;
                case SaveConfirmView.SaveType.DontSave:
                    Dispatcher.Default.Pub(new NeedSaveMsg(){NeedSave = false});
                    _saveConfirmView.Hide();
                    _onCloseCallback?.Invoke(false);
                    _onCloseCallback = null;
                    break;
                case SaveConfirmView.SaveType.Cancel:
                    _saveConfirmView.Hide();
                    _onCloseCallback = null;
                    break;
            }
        }

        
        /// <summary>
        /// Highlights the new object first. If a different entity is open, that panel is closed
        /// before this one opens; otherwise this one opens directly. Asking for the entity that is
        /// already open reopens it in place, with a fresh snapshot and a cleared changed flag;
        /// OpenPanelIfNeeded avoids that.
        /// </summary>
        public void OpenPanel(IEntityContext context, Action onPanelClosed = null, bool focusNameField = false)
        {
            GameObject gameObject = _sceneEntitiesController.GetObjectById(context.Table.EventTableId, context.Table.Id, context.GetType());
            SelectableObject previousObject = _currentObject;
            _currentObject = gameObject?.GetComponent<SelectableObject>();
            if (_currentObject != null) _currentObject.SwapEffect(EffectType.Property);
            if (IsPanelOpen && _currentEntityContext != context)
            {
                _isSwitchingPanel = true;
                // The old panel closes with its callback run, and with a save request if it had
                // edits; the new panel opens only inside that continuation.
                CloseCurrentPanelWithCallback(() => OpenPanelInternal(context, (onPanelClosed), focusNameField));
                // The close put the new object back to Selected, not the one open before.
                if (previousObject != null) previousObject.SwapEffect(EffectType.Selected);
                if (_currentObject != null) _currentObject.SwapEffect(EffectType.Property);
                OnOpened?.Invoke();
                return;
            }

            OpenPanelInternal(context, (onPanelClosed), focusNameField);
            OnOpened?.Invoke();
        }

        /// <summary>
        /// The changed flag is reset after ApplyProperties and the drag enable, so anything
        /// reported while they are being set up is not counted as an edit.
        /// </summary>
        private void OpenPanelInternal(IEntityContext context, Action onPanelClosed, bool focusNameField)
        {
            SelectEntityOnScene(context);

            _currentEntityContext = context;
            _originalTable = context.Table.Clone();

            // Placemark and object contexts snapshot their property table and position, and both
            // casts require their Table to be an ObjectTable; a track keeps only its table
            // snapshot.
            if (context is PlacemarkContext placemarkContext)
            {
                _originalPropertyTable = placemarkContext.PropertyObjectTable?.Clone();
                _originalPosition = new GeoPoint(
                    ((ObjectTable)context.Table).Longitude,
                    ((ObjectTable)context.Table).Latitude,
                    ((ObjectTable)context.Table).Altitude
                );
            }
            else if (context is ObjectContext objectContext)
            {
                _originalPropertyTable = objectContext.PropertyObjectTable?.Clone();
                _originalPosition = new GeoPoint(
                    ((ObjectTable)context.Table).Longitude,
                    ((ObjectTable)context.Table).Latitude,
                    ((ObjectTable)context.Table).Altitude
                );
            }

            _view.Show();
            _view.gameObject.SetActive(true);
            _view.ShowObjectInfo(context);

            switch (context)
            {
                case ObjectContext:
                    _view.ShowObject3D();
                    break;
                case TrackContext:
                    _view.ShowTrack();
                    break;
                case PlacemarkContext:
                    _view.ShowPlacemark();
                    break;
            }
            ApplyProperties(context);
            // The cast throws unless the context implements IEntityClipContext, so every context
            // type opened here must implement it.
            _sceneObjectDragController.Enable((IEntityClipContext)context);
            _somethingChanged = false;
            IsPanelOpen = true;
            _onPanelClosedCallback = onPanelClosed;

            if (focusNameField)
                _view.FocusNameField();
            else
                _view.SetCaretToEnd();
        }

        /// <summary>
        /// Clears the selection and selects only this entity; nothing happens when the entities
        /// controller or its selection manager is missing.
        /// </summary>
        private void SelectEntityOnScene(IEntityContext context)
        {
            if (_sceneEntitiesController?.SelectionManager != null)
            {
                _sceneEntitiesController.SelectionManager.Clear();
                _sceneEntitiesController.SelectionManager.Toggle(context, false);
            }
        }
        /// <summary>
        /// If nothing is open, the continuation runs at once. Otherwise pending edits are flagged
        /// for saving through NeedSaveMsg with no dialog, and the panel closes with its callback
        /// before the continuation runs.
        /// </summary>
        private void CloseCurrentPanelWithCallback(Action onClosed)
        {
            if (!IsPanelOpen)
            {
                onClosed?.Invoke();
                return;
            }

            if (_somethingChanged == true)
            {
                Dispatcher.Default.Pub(new NeedSaveMsg(){NeedSave = true});
            }
            ClosePanel(invokeCallback: true);
            onClosed?.Invoke();
        }

        /// <summary>
        /// Picks the source by context type; an unknown type leaves no source, and SetSource then
        /// only detaches the previous one.
        /// </summary>
        public void ApplyProperties(IEntityContext context)
        {
            IPropertySource source = null;
            switch (context)
            {
                case ObjectContext:
                    source = _objectController;
                    break;
                case TrackContext:
                    source = _trackController;
                    break;
                case PlacemarkContext:
                    source = _placemarkController;
                    break;
            }
            SetSource(source, context);
        }

        /// <summary>
        /// Resets all session state. The stored callback is copied to a local and cleared before it
        /// runs, so a callback that reopens the panel keeps the new callback it registers.
        /// </summary>
        public void ClosePanel(bool invokeCallback = true)
        {
            if (_currentSource != null)
            {
                _currentSource.OnChanged -= OnSourceChanged;
                _currentSource = null;
                _sceneObjectDragController.Disable();
            }

            _view.HideAll();

            IsPanelOpen = false;
            _currentEntityContext = null;
            _originalTable = null;
            _originalPropertyTable = null;
            _originalPosition = null;

            if (invokeCallback)
            {
                var callback = _onPanelClosedCallback;
                _onPanelClosedCallback = null;
                callback?.Invoke();
            }
            else
            {
                _onPanelClosedCallback = null;
            }

            _isSwitchingPanel = false;
            // Leaves the last object highlighted as Selected; _currentObject itself is not
            // cleared.
            if (_currentObject != null) _currentObject.SwapEffect(EffectType.Selected);

            OnClosed?.Invoke();
        }

        /// <summary>
        /// Skips only for the same context instance; == on the interface type compares references.
        /// </summary>
        public void OpenPanelIfNeeded(IEntityContext context, Action onPanelClosed = null, bool focusNameField = false)
        {
            if (IsPanelOpen && _currentEntityContext == context)
                return;

            OpenPanel(context, onPanelClosed, focusNameField);
        }

        /// <summary>
        /// The old source is detached first, so only one source feeds OnSourceChanged. EventId is
        /// set before SetEntityContext because the placemark source uses it in its lookup.
        /// </summary>
        private void SetSource(IPropertySource source, IEntityContext context)
        {
            if (_currentSource != null)
                _currentSource.OnChanged -= OnSourceChanged;

            _currentSource = source;
            if (_currentSource != null)
            {
                _currentSource.EventId = EventId;
                _currentSource.OnChanged += OnSourceChanged;
                _currentSource.SetEntityContext(context);
            }
        }

        /// <summary>
        /// Every edit path ends here: it rebroadcasts the single context and marks the session so
        /// that quitting asks to save.
        /// </summary>
        private void OnSourceChanged(IEntityContext context)
        {
            OnEntitiesContextChanged?.Invoke(new List<IEntityContext>() { context }, this);
            _somethingChanged = true;
        }

        private void OnNameChanged(string name)
        {
            // The name is written to the live table first, so it has already changed when the
            // source refreshes.
            _currentEntityContext.Table.Name = name;
            OnSourceChanged(_currentEntityContext);
            if (_currentSource != null)
                _currentSource.OnNameChanged();
        }

        private void OnVisibilityChanged(bool isVisible)
        {
            // Only clip contexts carry visibility and sharing; for other contexts the toggle
            // changes nothing and is not counted as an edit.
            if (_currentEntityContext is IEntityClipContext clipContext)
            {
                clipContext.IsVisible = isVisible;
                OnSourceChanged(_currentEntityContext);
            }
        }

        private void OnShareChanged(bool isShared)
        {
            if (_currentEntityContext is IEntityClipContext clipContext)
            {
                // Sharing is stored inverted, so shared on means IsPrivate is false.
                clipContext.IsPrivate = !isShared;
                OnSourceChanged(_currentEntityContext);
            }
        }
    }
}
