/*
 * Drives the open event panel. It holds the current EventContext, turns view actions into changes
 * on that context, and raises events that other components use to save data, track selection and
 * create clips. Open stores the context, refreshes the view, flies the map camera toward the event
 * and then reselects the entity last clicked. Selection goes through SelectionManager, which is
 * assigned after construction; HandleSelected records each selection as the event's last clicked
 * entity. Deletions, reorders, renames, track toggles and applied external changes all end with
 * OnEventChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Enviroment;
using Esri.HPFramework;
using Shared;
using UnityEngine;
using Unity.Mathematics;

using double3 = Unity.Mathematics.double3;

public class EventController : IEntityContextSource, IEntityContextConsumer, ISelectionVisualConsumer
{
    public Action<List<IEntityContext>, IEntityContextSource> OnEntitiesContextChanged { get; set; }
    
    public event Action<ClipContext> OnClipCreated;
    public event Action<EventContext> OnEventOpened;
    public event Action<EventContext> OnEventQuit;
    public event Action<List<IEntityClipContext>> OnEntitiesAdded;
    public event Action<List<IEntityContext>> OnEntitiesDeleted;
    public event Action<IEntityContext> OnEntityUIClicked;
    public event Action<IEntityContext> OnEntityUISelected;
    public event Action OnEventChanged;

    /// <summary>
    /// True only while the explorer is showing the event panel.
    /// </summary>
    public bool IsConsumerOpened => ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Event;

    private EventView _view;
    private EventContext _context;
    private MapMover _mapMover;
    private HPTransform _mapCamera;
    private ContextDataSaver _contextDataSaver;
    private EntityUploadProvider _entityUploadProvider;
    private ClipboardService _clipboardService;
    private EntityCreatorFactory _entityCreatorFactory;

    /// <summary>
    /// Created inline, so each controller has its own clip context builder.
    /// </summary>
    private MVC.Models.Builders.ClipContextBuilder _clipContextBuilder = new();
    
    public EventContext GetContext => _context;
    /// <summary>
    /// Set from outside after construction. The selection, delete, copy and clip-creation methods
    /// all read it.
    /// </summary>
    public SelectionManager SelectionManager { get; set; }

    public EventController(EventView eventView, 
        MapMover mapMover, 
        HPTransform mapCamera,
        ContextDataSaver contextDataSaver, 
        EntityUploadProvider entityUploadProvider, 
        ClipboardService clipboardService, 
        EntityCreatorFactory entityCreatorFactory)
    {
        _mapMover = mapMover;
        _mapCamera = mapCamera;
        _contextDataSaver = contextDataSaver;
        _entityUploadProvider = entityUploadProvider;
        _clipboardService = clipboardService;
        _entityCreatorFactory = entityCreatorFactory;

        _view = eventView;
        _view.OnEntityUISelected += HandleSelected;
        _view.OnUIDropped += HandleDropped;
        _view.OnEntityUIDeleted += HandleEntityDeleted;
        _view.OnImportEntityButtonClicked += OpenExplorer;
        _view.OnTrackActiveChanged += HandleTrackActiveChanged;
        _view.OnEntityNameChanged += HandleEntityNameChanged;
        // The lambda awaits clip creation, but the view that raises the event does not wait for
        // it.
        _view.OnCreateClipButtonClicked += async (ClipType type) => await HandleCreateClipClicked(type);
        _view.OnQuitButtonClicked += Quit;
        _view.OnEntityUIDoubleClicked += OnEntityClicked;
    }
    
    public void Open(EventContext context, bool isFirstOpening = false, bool isSilentRun = false)
    {
        _context = context;

        // A silent run stores the context and raises OnEventOpened without touching the view or
        // the camera.
        if (isSilentRun)
        {
            OnEventOpened?.Invoke(context);
            return;
        }
        
        _view.UpdateUI(_context.EventTable, _context.Entities);

        // Only entities with a valid coordinate count toward the camera height.
        var positions = context.Entities
                            .Select(e => e.GetCoordinate())
                            .Where(coord => coord.IsValid())
                            .ToList();
     
        float height;

        // A single valid position uses the track's own altitude when the first entity is a track,
        // and 5000 otherwise. Zero or several positions go to GetHeightFromGeoPositions.
        if (positions.Count == 1)
        {
            var track = context.Entities[0] as TrackContext;

            if (track != null)
            {
                height = (float)positions[0].Altitude.Value;
            }
            else
            {
                height = 5000;
            }
        }
        else
        {
            height = (float)ArcGISHelper.GetHeightFromGeoPositions(positions);
        }

        if (context != null && context.Entities.Count != 0)
        {
            // Aims half again above the computed height, so a height of 2000 gives a target
            // altitude of 3000 over the event's coordinate.
            var targetHeight = height + height * 0.5f;

            var camera = _mapCamera.UniversePosition;
            var target = ArcGISHelper.ConvertGeographicToWorld(
                                                                new GeoPoint(
                                                                    context.GetCoordinate().Longitude, 
                                                                    context.GetCoordinate().Latitude, 
                                                                    targetHeight)
                                                                );

            // Null comes back when either end has NaN in x. The list, null or not, is passed
            // straight to the flight.
            var double3Positions = GetNonNaNPosinions(camera, target);

            var entities = context.Entities.OfType<IEntityClipContext>().ToList();
            
            if (isFirstOpening)
            {
                // On first opening, subscribers learn about every clip entity before the flight
                // starts.
                OnEntitiesAdded?.Invoke(entities);

                ApplyOpening(_context, double3Positions);
            }
            else
            {
                ApplyOpening(_context, double3Positions);
            }
        }


        OnEventOpened?.Invoke(context);
    }
    
    private void ApplyOpening(EventContext context, List<double3> double3Positions)
    {
        // When the last clicked entity is a clip, it is selected at once. Any other entity waits
        // for the flight's completion callback.
        var lastEntity = GetEntityById();
        
        if (lastEntity is ClipContext)
        {
            _mapMover.FlySimpleCoroutine(double3Positions, 5f);

            SelectLastClickedEntity();
        }
        else
        {
            _mapMover.FlySimpleCoroutine(double3Positions, 5f, () =>
            {
                SelectLastClickedEntity();
            });
        }
    }
    
    internal IEntityContext GetEntityById()
    {
        var id = _context.EventTable.LastEntityId;
        var type = _context.EventTable.LastEntityType;

        // Returns null when the event has no recorded last entity id or type.
        if (!id.HasValue || !type.HasValue || _context?.Entities == null)
        {
            return null;
        }

        return _context.Entities
            .FirstOrDefault(e => e.Table.Id == id.Value && ExplorerConverter.GetEntityType(e.Table) == type.Value);
    }
    internal void SelectLastClickedEntity()
    {
        var id = _context.EventTable.LastEntityId;
        var type = _context.EventTable.LastEntityType;

        if (id.HasValue && type.HasValue)
        {
            var entityToSelect = _context.Entities
                .FirstOrDefault(e => e.Table.Id == id.Value && ExplorerConverter.GetEntityType(e.Table) == type.Value);

            if (entityToSelect != null)
            {
                OnEntityUISelected?.Invoke(entityToSelect);
            }
        }
    }
    internal void HandleTrackActiveChanged(IEntityContext context, bool isActive)
    {
        if (context is TrackContext track)
        {
            // The flag is written to the track's table before listeners are told, so anything they
            // save carries the new value.
            track.Table.IsActive = isActive;

            OnEntitiesContextChanged?.Invoke(new List<IEntityContext> { context }, this);
            OnEventChanged?.Invoke();
        }
    }
    private List<double3> GetNonNaNPosinions(double3 camerapos, double3 target)
    {
        // Only the x components are checked for NaN.
        if (double.IsNaN(camerapos.x) || double.IsNaN(target.x))
            return null;
        
        double distance = math.distance(camerapos, target);
        List<double3> points;
        // Below 5,000,000 the curve height is half the distance, so points 1,000,000 apart give
        // 500,000. At or above that limit the full distance is used.
        if (distance < 5000000)
        {
            points = OrbitalCurveBuilder.CreateShortBezierWayWithHeight(camerapos, target, (float)(distance / 2));
        }
        else
        {
            points = OrbitalCurveBuilder.CreateShortBezierWayWithHeight(camerapos, target, (float)distance);
        }

        return points;
    }
    public void Quit()
    {
        // Listeners get the quit event before the camera flight is stopped.
        OnEventQuit?.Invoke(_context);
        
        _mapMover.StopFlyCoroutine();
    }
    private void OnEntityClicked(IEntityContext context)
    {
        OnEntityUIClicked?.Invoke(context);
    }
    public void UpdateSelectionVisual(IEntityContext context, bool isSelected)
    {
        _view.UpdateSelectionVisual(context, isSelected);
    }
    private void HandleSelected(IEntityContext context)
    {
        // Records the entity as last clicked before notifying, so a later opening of the event can
        // reselect it.
        _context.SetLastClickedEntity(context);
        OnEntityUISelected?.Invoke(context);
    }
    private void OpenExplorer()
    {
        // The file manager is looked up in the scene on each click.
        var fileManager = GameObject.FindObjectOfType<FileManager>();
        fileManager.OpenFiles(KMLDataMode.None);
    }
    public void CreateEntity(ClipEntityType clipEntityType, MapEnviroment enviroment)
    {
        // The factory caches creators per type, so repeated calls reuse one instance.
        var creator = _entityCreatorFactory.GetCreator(clipEntityType);
        creator.Execute(enviroment);
    }
    public void AddNewEntities(List<IEntityClipContext> entitiesContext)
    {
        foreach (var entityContext in entitiesContext)
        {
            // Adds one UI item per new entity, then refreshes the whole view before notifying
            // listeners.
            _view.CreateEntityUI(entityContext);
        }

        _view.UpdateUI(_context.EventTable, _context.Entities);
        OnEntitiesAdded?.Invoke(entitiesContext);
    }
    private void HandleEntityDeleted(IEntityContext context)
    {
    }
    public void HandleEntitiesDeleted(List<IEntityContext> contexts)
    {
        // The model is updated first, then the view and listeners. OnEventChanged fires last,
        // after the refresh.
        _context.RemoveEntities(contexts);
        _view.RemoveEntityUIList(contexts);
        OnEntitiesDeleted?.Invoke(contexts);

        _view.UpdateUI(_context.EventTable, _context.Entities);
        OnEventChanged?.Invoke();
    }
    private void HandleDropped(IEntityContext context, int oldIndex, int newIndex)
    {
        // Only oldIndex is range-checked here; newIndex goes to ReorderEntity as given.
        if (oldIndex < 0 || oldIndex >= _context.Entities.Count)
            return;

        _context.ReorderEntity(context, newIndex);

        _view.RefreshOrderAndData(_context.Entities, _context.Entities);
        OnEventChanged?.Invoke();
    }
    internal async Task HandleCreateClipClicked(ClipType clipType)
    {
        await ApplyCreateClipOperation(clipType);
    }
    private async Task ApplyCreateClipOperation(ClipType clipType)
    {
        // Point-to-point clips are refused with an info message unless the user is an operator.
        if (clipType == ClipType.PointToPoint && !UserHolder.UserInfo.IsOperator)
        {
            MessageBoxService.Instance.Show(new SystemMsgRequest(text: $"This type of clip is not ready yet. Coming soon...", messageType: MessageType.Info));
            return;
        }
        
        var selectedEntities = SelectionManager.Selected.OfType<IEntityClipContext>().ToList(); 

        // The new clip is built from the selected entities that implement IEntityClipContext, with
        // a fixed default name and the value 0.
        var clipContext = _clipContextBuilder.Build(_context, clipType, "Clip \"New\"", 0, entitiesToAdd: selectedEntities);
        
        // The saver returns the stored clip context, and that returned object is the one added to
        // the event and selected.
        var context = await _contextDataSaver.AddClipAsync(_context, clipContext);
        
        _context.AddEntity(context, true);
        _view.UpdateUI(_context.EventTable, _context.Entities);
        
        // Clears the earlier selection, so only the new clip ends up selected and recorded as last
        // clicked.
        SelectionManager?.Clear();
        
        HandleSelected(context);

        OnClipCreated?.Invoke(context);
    }
    private void HandleEntityNameChanged(IEntityContext context, string newName)
    {
        context.Table.Name = newName;

        OnEntitiesContextChanged?.Invoke(new List<IEntityContext> { context }, this );
        OnEventChanged?.Invoke();
        
        // A rename can change the order, so the list is re-sorted and the view refreshed with an
        // empty changed list.
        _context.ApplySorting();

        _view.RefreshOrderAndData(_context.Entities, new());
    }
    internal void SelectAllEntities()
    {
        var entities = _context.Entities;

        // Works as a toggle: when the selected count equals the entity count, the selection is
        // cleared instead. With 4 entities and 4 selected, nothing stays selected.
        if (SelectionManager.Selected.Count == entities.Count)
        {
            SelectionManager.Clear();
            return;
        }

        SelectionManager.Clear();
        // Iterates a copy of the entity list and selects each entity through HandleSelected, so
        // the final one becomes the last clicked entity.
        foreach (var entity in entities.ToList())
        {
            HandleSelected(entity);
        }
    }
    internal void DeleteSelectedEntities()
    {
        int entitiesCount = SelectionManager.Selected.Count;
        if (entitiesCount == 0) return;

        // One item gets a singular prompt; 3 items give "Delete 3 selected items from the Event?".
        var msgText = entitiesCount == 1
            ? "Delete the selected item from the Event?"
            : $"Delete {entitiesCount} selected items from the Event?";
        
        // Deletion runs only on Yes. No closes the box with nothing changed.
        MessageBoxService.Instance.Show(new SystemMsgRequest(text: msgText, messageType: MessageType.Warning).Yes(ApplyDeleteOperation).No(() => { return; }));
    }

    private void ApplyDeleteOperation()
    {
        // Reads the selection when Yes is pressed, not when the prompt was shown.
        var selectedEntities = SelectionManager.Selected.OfType<IEntityContext>().ToList();
        HandleEntitiesDeleted(selectedEntities);
        SelectionManager.Clear();
    }
    internal void MoveNavigationSelection(NavigationDirection direction)
    {
        _view.MoveNavigationSelection(direction);
    }
    internal void CopySelectedEntities()
    {
        var selectedEntities = SelectionManager.Selected.OfType<IEntityClipContext>().ToList();
        
        _clipboardService.Copy(selectedEntities, _context);
    }
    internal async Task PasteEntities()
    {
        var entities = _clipboardService.GetPasteBuffer();

        // A null or empty paste buffer is ignored.
        if (entities is null || entities.Count == 0)
        {
            return;
        }

        // Pasted entities are created through the upload provider, with false as its second
        // argument.
        await _entityUploadProvider.CreateEntities(entities, false);
    }
    public bool CanPaste() => _clipboardService != null && _clipboardService.CanPaste();

    internal void CutSelectedEntities()
    {
        // Copying happens before the prompt appears, so the clipboard holds the items even if the
        // user answers No.
        CopySelectedEntities();
        DeleteSelectedEntities();
    }
    
    public void ApplyEntitiesContextChange(List<IEntityContext> contextList)
    {
        // A null or empty list does nothing and raises no event.
        if (contextList == null || contextList.Count == 0) return;

        foreach (var changed in contextList)
        {
            // Matches by table id and exact runtime type. Changes with no match are skipped, but
            // the full list still goes to the view refresh.
            var existing = _context.Entities.FirstOrDefault(e => e.Table.Id == changed.Table.Id && e.GetType() == changed.GetType());
            if (existing != null)
            {
                _context.UpdateEntity(existing, changed);
            }
        }

        _view.RefreshOrderAndData(_context.Entities, contextList);
        OnEventChanged?.Invoke();
    }
}
