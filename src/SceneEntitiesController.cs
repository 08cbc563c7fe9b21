/*
 * Builds a map object for each entity once and registers it in SceneObjectsStorage.SceneEntities,
 * by event id and then by key. Whether each object is visible is decided separately by ShowObjects
 * from _shownEventId and _shownClip. Each Init method sets these fields, awaits the missing builds
 * and then calls ShowObjects. Because the fields are read after the awaits, a later Init that ran
 * meanwhile decides what is shown. Highlight, rebase and selection calls act only on objects
 * already built and active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.GameEngine.Geometry;
using PeldarenGIS.Geointerface;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Builds, shows and removes the map objects of the entities: placemarks, 3D objects and track
/// lines. Only the open event's objects are shown; in a clip, those of the clip.
/// </summary>
public class SceneEntitiesController : MonoBehaviour, ISelectionVisualConsumer, IEntityContextConsumer
{
    [SerializeField] private PlacemarkObjectBuilder placemarkObjectBuilder;
    [SerializeField] private Object3DBuilder object3DBuilder;
    [SerializeField] private LineCreator lineCreator;

    public SceneObjectsStorage SceneObjectsStorage { get; } = new();
    public SelectionManager SelectionManager { get; set; }
    public bool IsConsumerOpened => _shownEventId >= 0;

    public event Action<IEntityContext> OnSceneObjectClicked;
    public event Action<IEntityContext> OnSceneDoubleClicked;
    public event Action<List<IEntityClipContext>> OnSceneEntitiesCreated;

    /// <summary>
    /// -1 means no event is open; ShowObjects then hides every object.
    /// </summary>
    private int _shownEventId = -1;
    /// <summary>
    /// Null outside a clip; when set, only entities or keys matched in this clip are shown.
    /// </summary>
    private ClipContext _shownClip;
    /// <summary>
    /// Kept so that ShowObjects reapplies the flashlight highlight to clip objects shown later.
    /// </summary>
    private bool _isFlashlightMode;

    public void InitWorkspaceObjects()
    {
        _shownEventId = -1;
        _shownClip = null;
        ShowObjects();
    }

    /// <summary>
    /// async void: callers cannot await it, and ShowObjects runs only once all builds have
    /// finished.
    /// </summary>
    public async void InitEventObjects(EventContext context)
    {
        _shownEventId = context.EventTable.Id;
        _shownClip = null;
        await CreateMissing(context.Entities.OfType<IEntityClipContext>().ToList());
        ShowObjects();
    }

    public async void InitClipObjects(ClipContext context)
    {
        _shownEventId = context.EventTable.Id;
        _shownClip = context;
        // Keys are included so that start, finish and breaking points get map objects too.
        await CreateMissing(context.Entities.Concat(context.Keys).ToList());
        ShowObjects();
    }

    public async void CreateEntities(List<IEntityClipContext> contexts)
    {
        await CreateMissing(contexts);
        ShowObjects();
    }

    public void DeleteEntities(List<IEntityContext> contexts)
    {
        foreach (var context in contexts)
        {
            DeleteEntity(context);
        }
    }

    public void DeleteEntity(IEntityContext context)
    {
        if (SceneObjectsStorage.TryGetEntity(context, out var connection))
        {
            // The entry is removed even while its build is still awaiting; CreateMissing then
            // finds its connection gone and destroys the object it built.
            SceneObjectsStorage.SceneEntities[context.Table.EventTableId].Remove(SceneObjectsStorage.Key(context));
            if (connection.SceneObject != null)
            {
                Destroy(connection.SceneObject.gameObject);
            }
        }
    }

    public void DeleteEventObjects(EventContext context)
    {
        if (!SceneObjectsStorage.SceneEntities.Remove(context.EventTable.Id, out var entities))
        {
            return;
        }
        foreach (var connection in entities.Values)
        {
            if (connection.SceneObject != null)
            {
                Destroy(connection.SceneObject.gameObject);
            }
        }
    }

    public GameObject GetObjectById(int eventId, int id, Type type)
    {
        // The event's dictionary is keyed by the (id, type) pair; null is returned when the event,
        // the entry or its built object is absent.
        if (SceneObjectsStorage.SceneEntities.TryGetValue(eventId, out var entities)
            && entities.TryGetValue((id, type), out var connection)
            && connection.SceneObject != null)
        {
            return connection.SceneObject.gameObject;
        }
        return null;
    }

    /// <summary>
    /// In flashlight mode the hidden objects of the clip are revealed.
    /// </summary>
    public void HighlightDisabledObjects(bool isActive)
    {
        // The flag is stored first so that objects shown later by ShowObjects get the same
        // highlight.
        _isFlashlightMode = isActive;
        foreach (var connection in ShownConnections())
        {
            connection.SceneObject.Highlight(isActive);
        }
    }

    /// <summary>
    /// Lays the lines of the open event's tracks within the radius of the camera back on their
    /// points.
    /// </summary>
    public void RebaseAllTracksInEvent(float radiusKilometers)
    {
        // cameraPoint.Y is passed as latitude and X as longitude to GetDistanceByGeo.
        var cameraPoint = ArcGISHelper.ConvertWorldToGeographic(ArcGISHelper.ConvertingVector3ToDouble3(Camera.main.transform.position));
        foreach (var connection in ShownConnections())
        {
            if (connection.Context is not TrackContext track || connection.SceneObject == null)
            {
                continue;
            }
            var line = connection.SceneObject.GetComponent<LineRenderer>();
            var toLocal = line.transform.worldToLocalMatrix;
            // Bounded by both counts so that a line with fewer positions than track points is not
            // indexed past its end.
            for (int i = 0; i < track.Points.Count && i < line.positionCount; i++)
            {
                var p = track.Points[i];
                // The radius is in kilometres and the distance is compared against it times 1000.
                // For example, radius 5 leaves every point farther than 5000 untouched.
                if (ArcGISHelper.GetDistanceByGeo(cameraPoint.Y, cameraPoint.X, p.Latitude, p.Longitude) > radiusKilometers * 1000)
                {
                    continue;
                }
                var world = ArcGISHelper.ConvertGeographicToVector3(new ArcGISPoint(p.Longitude, p.Latitude, p.Altitude, ArcGISHelper.Wgs84));
                // The world point is moved into the line's own space before it is set.
                line.SetPosition(i, toLocal.MultiplyPoint3x4(world));
            }
        }
    }

    public void UpdateSelectionVisual(IEntityContext context, bool isSelected)
    {
        // Only SelectableObject instances show selection; any other object is ignored.
        if (SceneObjectsStorage.TryGetEntity(context, out var connection) && connection.SceneObject is SelectableObject selectable)
        {
            selectable.SetSelected(isSelected);
        }
    }

    /// <summary>
    /// Shows a changed entity (its name, its visibility…) on its map object.
    /// </summary>
    public void ApplyEntitiesContextChange(List<IEntityContext> contextList)
    {
        foreach (var context in contextList)
        {
            if (SceneObjectsStorage.TryGetEntity(context, out var connection) && connection.SceneObject != null)
            {
                connection.SceneObject.UpdateContext(context);
                connection.SceneObject.RefreshStyle();
            }
        }
    }

    private async Task CreateMissing(List<IEntityClipContext> contexts)
    {
        var created = new List<IEntityClipContext>();
        foreach (var context in contexts)
        {
            // Entries already present are skipped, whether they are built or still being built.
            if (SceneObjectsStorage.TryGetEntity(context, out _))
            {
                continue;
            }
            // Claimed before the build awaits, so a second call for the same entity builds nothing.
            var connection = new EntityConnection { Context = context };
            // An event's dictionary is created with its first entity.
            if (!SceneObjectsStorage.SceneEntities.TryGetValue(context.Table.EventTableId, out var entities))
            {
                entities = new Dictionary<(int, Type), EntityConnection>();
                SceneObjectsStorage.SceneEntities[context.Table.EventTableId] = entities;
            }
            entities[SceneObjectsStorage.Key(context)] = connection;

            SceneObject sceneObject = await Build(context);
            // When the build gives nothing, or the dictionary no longer holds this connection, the
            // object is destroyed and the key removed instead of registered.
            if (sceneObject == null || entities.GetValueOrDefault(SceneObjectsStorage.Key(context)) != connection)
            {
                entities.Remove(SceneObjectsStorage.Key(context));
                if (sceneObject != null) Destroy(sceneObject.gameObject);
                continue;
            }
            connection.SceneObject = sceneObject;
            // Initialised only after it is stored on the connection, so lookups during Init find
            // it.
            sceneObject.Init(context);
            if (sceneObject is SelectableObject selectable)
            {
                selectable.Clicked += OnObjectClicked;
            }
            created.Add(context);
        }
        // Raised at most once per call, listing only the entities built here.
        if (created.Count > 0)
        {
            OnSceneEntitiesCreated?.Invoke(created);
        }
    }

    private async Task<SceneObject> Build(IEntityClipContext context)
    {
        switch (context)
        {
            // A track with no points falls through to null, so its entry is removed again.
            case TrackContext track when track.Points.Count > 0:
                var points = track.Points.Select(p => new GeoPoint(p.Longitude, p.Latitude, p.Altitude)).ToList();
                var line = await lineCreator.CreateLine(points);
                return line.GetComponent<TrackObject>();
            case PlacemarkContext:
                var placemarks = await placemarkObjectBuilder.HandleEntitiesBatchCreated(new List<IEntityContext> { context });
                return placemarks?.FirstOrDefault()?.GetComponent<SceneObject>();
            case ObjectContext:
                var objects = await object3DBuilder.HandleEntitiesBatchCreated(new List<IEntityContext> { context });
                return objects.FirstOrDefault()?.GetComponent<SceneObject>();
        }
        return null;
    }

    private void OnObjectClicked(SelectableObject sceneObject, PointerEventData eventData)
    {
        // Unity counts clicks in a row, so the first click of a double click has already raised
        // OnSceneObjectClicked.
        if (eventData.clickCount >= 2)
        {
            OnSceneDoubleClicked?.Invoke(sceneObject.Context);
        }
        else
        {
            OnSceneObjectClicked?.Invoke(sceneObject.Context);
        }
    }

    /// <summary>
    /// Shows the objects of the open event (of the open clip, styled by its visibility) and hides
    /// all others.
    /// </summary>
    private void ShowObjects()
    {
        foreach (var (eventId, entities) in SceneObjectsStorage.SceneEntities)
        {
            foreach (var connection in entities.Values)
            {
                if (connection.SceneObject == null) continue;

                // In a clip an object is shown only if the clip holds an entity or key with the
                // same table Id and type.
                bool shown = eventId == _shownEventId && (_shownClip == null || InClip(connection.Context));
                connection.SceneObject.gameObject.SetActive(shown);
                if (!shown) continue;

                if (_shownClip != null)
                {
                    // In a clip the object takes the clip's own context, with that clip's
                    // visibility; outside one it goes back to the event's context and base style.
                    connection.SceneObject.UpdateContext(ClipVersionOf(connection.Context));
                }
                else
                {
                    connection.SceneObject.UpdateContext(connection.Context);
                    connection.SceneObject.ResetStyle();
                }
                connection.SceneObject.RefreshStyle();
                // Highlight is only ever on inside a clip with flashlight mode set.
                connection.SceneObject.Highlight(_shownClip != null && _isFlashlightMode);
            }
        }
    }

    /// <summary>
    /// Copied to a list, so the caller gets a fixed set of active objects of the open event.
    /// </summary>
    private IEnumerable<EntityConnection> ShownConnections() =>
        SceneObjectsStorage.SceneEntities.TryGetValue(_shownEventId, out var entities)
            ? entities.Values.Where(c => c.SceneObject != null && c.SceneObject.gameObject.activeSelf).ToList()
            : Enumerable.Empty<EntityConnection>();

    private bool InClip(IEntityContext context) => ClipVersionOf(context) != null;

    /// <summary>
    /// Only called with _shownClip set, because InClip is reached only after the null check; it
    /// returns null when the clip has no match.
    /// </summary>
    private IEntityContext ClipVersionOf(IEntityContext context) =>
        _shownClip.Entities.Concat(_shownClip.Keys).FirstOrDefault(e => e.Table.Id == context.Table.Id && e.GetType() == context.GetType());
}
