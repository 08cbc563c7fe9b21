/*
 * Adds new entities to the current event context, or deletes one from it, then saves the whole
 * context and notifies the clip and event controllers. Init must run before CreateEntities or
 * DeleteEntity, because both read the controllers it sets. When asked, creation first moves the
 * map camera to the entities' valid coordinates and waits for tiles to load. Track entities are
 * then swapped for altitude-enriched contexts before they are added.
 */
using System.Collections.Generic;
using Esri.GameEngine.Geometry;
using System.Linq;
using System.Threading.Tasks;

public class EntityUploadProvider
{
    private readonly ContextDataSaver _saver;
    private readonly TrackAltitudeUpdater _altitudeUpdater;
    private readonly MapUpdater _mapUpdater;
    private EventController _eventController;
    private ClipController _clipController;
    /// <summary>
    /// Camera height used when the single focused point belongs to a non-track entity.
    /// </summary>
    private const float _DefaultHeight = 5000f;
    public EntityUploadProvider(ContextDataSaver dataSaver, TrackAltitudeUpdater altitudeUpdater, MapUpdater mapUpdater)
    {
        _saver = dataSaver;
        _altitudeUpdater = altitudeUpdater;
        _mapUpdater = mapUpdater;        
    }

    /// <summary>
    /// The controllers are set here rather than in the constructor. They stay null until this runs,
    /// so earlier creation or deletion calls fail on dereference.
    /// </summary>
    public void Init(EventController eventController, ClipController clipController)
    {
        _eventController = eventController;
        _clipController = clipController;
    }

    /// <summary>
    /// Creates new Entities to DB and add it to current EventContext.
    /// </summary>
    /// <param name="entities"> Contexts for new Entities. Null value restricted!
    /// </param>
    /// <returns>Modified contents (TrackContext, PlacemarkContext) of the entities.</returns>
    public async Task<List<IEntityClipContext>> CreateEntities(List<IEntityClipContext> entities, bool withMapUpdate = false)
    {
        var eventContext = _eventController.GetContext;

        if (withMapUpdate)
        {
            await UpdateMapFocusAsync(entities);
        }

        // Each element is replaced in place, so the caller's list now holds the altitude-enriched
        // track contexts. The returned list is that same instance.
        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i] is TrackContext c)
            {
                entities[i] = await _altitudeUpdater.GetTrackContextWithAltitude(c);
            }

            eventContext.AddEntity(entities[i], updateTimeRange: false); // without event range updating
        }
                
        // Sorting is done once after all additions rather than once per added entity.
        eventContext.ApplySorting();

        using (var scope = new PerformanceScope(2000, 5000, "[DB_ENTITY_SAVING]"))
        {
            // The whole event context is saved, not only the new entities.
            await _saver.SaveAllEntitiesAsync(eventContext);

            int tracks = entities.Count(e => e is TrackContext);
            int placemarks = entities.Count(e => e is PlacemarkContext);

            scope.AddInfo($"event: {eventContext.EventTable.Name}, " +
                $"entities: {entities.Count}, tracks: {tracks}, placemarks: {placemarks}");
        }
        
        // The clip controller is told only while the clip panel is shown. The event controller
        // below is always told.
        if (ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Clip)
        {
            _clipController.AddNewEntities(entities);
        }

        _eventController.AddNewEntities(entities);

        return entities;        
    }

    private async Task UpdateMapFocusAsync(List<IEntityClipContext> entities)
    {
        // Invalid coordinates are dropped. For example, three entities with one invalid coordinate
        // give two points and take the multi-point branch. Zero valid points also take that
        // branch, with an empty list.
        var geoPoints = entities.Select(e => e.GetCoordinate()).Where(coord => coord.IsValid()).ToList();

        if(geoPoints.Count == 1)
        {
            // Filtering in the same order makes this entity the owner of geoPoints.First().
            FocusCameraOnSinglePoint(entities.First(e => e.GetCoordinate().IsValid()), geoPoints.First());
        }
        else
        {
            await FocusCameraOnMultiplePoints(geoPoints);
        }

        await WaitForTilesLoading();
    }

    /// <summary>
    /// Focus camera on a point on the map.
    /// </summary>
    /// <param name="entity">Context to which the coordinate belongs.</param>
    private void FocusCameraOnSinglePoint(IEntityClipContext entity, GeoPoint point)
    {
        // A track keeps the camera at its point's own altitude, while other entity types use the
        // 5000 default.
        float height = entity is TrackContext ? (float)point.Altitude.Value : _DefaultHeight;
        _mapUpdater.SetCameraByGeoPosition(new ArcGISPoint(point.Longitude, point.Latitude, height));
    }
    private async Task FocusCameraOnMultiplePoints(List<GeoPoint> geoPoints)
    {
        await _mapUpdater.SetMapToCenterByGeoPositions(geoPoints, 10f);
    }

    /// <summary>
    /// Wait for map tiles to load with a small delay.
    /// </summary>
    private async Task WaitForTilesLoading()
    {
        // Polling starts only after the fixed two-second wait. Then it yields repeatedly while
        // tiles are loading, with no upper time limit.
        await Task.Delay(2000);

        while (MonitorState.IsTilesLoading)
        {
            await Task.Yield();
        }
    }

    /// <summary>
    /// Remove the track from the database and delete all its links to the event context.
    /// </summary>
    /// <param name="entity">Track context.</param>
    public async Task<bool> DeleteEntity(IEntityClipContext entity)
    {
        if (entity == null) return false;
        var eventContext = _eventController.GetContext;

        // An entity that is not in the current context returns false, and nothing is saved or
        // notified.
        if (!eventContext.Entities.Contains(entity)) return false;

        // The entity is removed from memory before the save, so the saved context leaves it out.
        eventContext.RemoveEntities(new List<IEntityContext> { entity });

        using (var scope = new PerformanceScope(2000, 5000, "[DB_ENTITY_DELETION]"))
        {
            await _saver.SaveAllEntitiesAsync(eventContext);
            scope.AddInfo($"event: {eventContext.EventTable.Name}, " +
                $"deleted entity: {entity.GetType().Name}, id: {entity.Table.Id}");
        }

        if (ExplorerPanelSwitcher.CurrentPanel == ExplorerPanelType.Clip)
        {
            _clipController.ApplyDeleteOperation(new List<IEntityClipContext>() { entity });
        }

        _eventController.HandleEntitiesDeleted(new List<IEntityContext> { entity });
        return true;
    }
}
