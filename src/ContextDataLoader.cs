using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Loads domain table data from SQLite and aggregates it into context hierarchies
/// of events, clips, entities, and versions.
/// </summary>
public class ContextDataLoader
{
    private readonly SqlContentService _service;

    public ContextDataLoader(SqlContentService service)
    {
        _service = service;
    }

    /// <summary>
    /// Builds the workspace hierarchy from the events assigned to the specific user.
    /// </summary>
    public async Task<WorkspaceContext> LoadWorkspaceContextAsync(int userId)
    {
        // Fetch user events
        var eventTables = await _service.GetEvents(userId);
        var eventContexts = eventTables.OrderBy(e => e.Order).Select(e => new EventContext(e)).ToList();

        // Fetch user to determine last opened event
        var user = await _service.GetUser(userId);
        if (user != null && user.LastEventId.HasValue)
        {
            var lastEvent = eventContexts.FirstOrDefault(e => e.EventTable.Id == user.LastEventId.Value);
        }

        return new WorkspaceContext(eventContexts);
    }

    public async Task<UserTable> GetUserAsync(int userId)
    {
        return await _service.GetUser(userId);
    }

    /// <summary>
    /// Sorts and aggregates objects, placemarks, tracks, and clips belonging
    /// to the parent event.
    /// </summary>
    public async Task<EventContext> LoadEventContentAsync(EventTable eventTable)
    {
        int eventId = eventTable.Id;
        var entities = new List<IEntityContext>();

        var objects = await _service.GetObjects(eventId);
        var tracks = await _service.GetTracks(eventId);
        var clips = await _service.GetClips(eventId); // Clips are pulled here but appended at the end

        var objectIds = objects.Select(o => o.Id).ToList();
        var propertyObjects = await _service.GetPropertyDataByOwners(objectIds, "Event");
        var propertyMap = propertyObjects.GroupBy(p => p.OwnerId).ToDictionary(g => g.Key, g => g.First());

        foreach (var obj in objects)
        {
            propertyMap.TryGetValue(obj.Id, out var propObj);
            switch (obj.ObjectType)
            {
                case ObjectType.Placemark:
                    entities.Add(new PlacemarkContext(obj, propObj));
                    break;
                case ObjectType.Object3D:
                    entities.Add(new ObjectContext(obj, propObj));
                    break;
            }
        }

        var trackPointsTasks = tracks.Select(track => _service.GetTrackPoints(track.Id)).ToList();
        await Task.WhenAll(trackPointsTasks);

        for (int i = 0; i < tracks.Count; i++)
        {
            var track = tracks[i];
            var points = trackPointsTasks[i].Result;
            entities.Add(new TrackContext(track, points));
        }

        // Each clip context carries a reference to its EventTable
        entities.AddRange(clips.Select(c => new ClipContext(eventTable, c, null, null)));

        return new EventContext(eventTable, entities.OrderBy(e => e.Table.Order).ToList());
    }

    /// <summary>
    /// Populates inner clip pathways. Private entities mapped to a clip (transmitted via clipEntities)
    /// that aren't found in the event-wide pool are loaded on-the-fly straight from SQLite.
    /// </summary>
    public async Task<ClipContext> LoadClipContentAsync(ClipContext clipContext, List<IEntityClipContext> allEntitiesPool)
    {
        var clipTable = clipContext.Table;
        int clipId = clipTable.Id;

        // Re-fetch the ClipTable to refresh Name, Order and LastVersionId
        var freshClipTable = await _service.GetClipById(clipId);
        if (freshClipTable != null)
        {
            clipTable.Name = freshClipTable.Name;
            clipTable.Order = freshClipTable.Order;
            clipTable.LastVersionId = freshClipTable.LastVersionId;
        }

        var clipEntities = await _service.GetClipEntities(clipId);
        var poolForThisEvent = allEntitiesPool.Where(e => e.Table.EventTableId == clipContext.EventTable.Id).ToList();

        var entityMap = poolForThisEvent.GroupBy(e => (e.Table.Id, GetEntityType(e.Table))).ToDictionary(g => g.Key, g => g.First());
        var keys = new List<IKeyContext>();
        var normalEntities = new List<IEntityClipContext>();

        foreach (var ce in clipEntities.OrderBy(e => e.Order))
        {
            var key = (ce.EntityId, ce.EntityType);
            IEntityClipContext? entity;

            if (!entityMap.TryGetValue(key, out entity))
            {
                if (!ce.IsPrivate) continue;
                entity = await LoadPrivateEntityAsync(ce);
                if (entity == null) continue;
            }

            if (ce.EntityType == "Object")
            {
                bool is3DObj = await Is3DObject(ce.EntityId);
                PropertyObjectTable? pObj = null;
                
                if (is3DObj)
                {
                    // 3D Objects use properties from the EVENT context, not from the clip
                    var allProps = await _service.GetPropertyDataByOwner(ce.EntityId, "Event");
                    pObj = allProps.FirstOrDefault();
                    if (pObj != null)
                    {
                        Debug.Log($"[LOAD_CLIP] 3D Object {ce.EntityId} from EVENT: " +
                                  $"LevitationEnabled={pObj.LevitationEnabled}, " +
                                  $"RotationXDeg={pObj.RotationXDeg}, " +
                                  $"RotationZDeg={pObj.RotationZDeg}, " +
                                  $"ObjectSize={pObj.ObjectSize}");
                    }
                    else
                    {
                        Debug.Log($"[LOAD_CLIP] 3D Object {ce.EntityId} - NO properties in EVENT!");
                    }
                }
                else
                {
                    // Regular Objects (placemarks) use properties from the CLIP
                    pObj = await _service.GetPropertyDataSingle(ce.Id);
                    if (pObj != null)
                    {
                        Debug.Log($"[LOAD_CLIP] Placemark {ce.EntityId} from CLIP: " +
                                  $"ObjectSize={pObj.ObjectSize}");
                    }
                }

                // The clip's placemark shares the event's row but holds the clip's own properties and flags
                if (entity is PlacemarkContext pc) entity = new PlacemarkContext(pc.Table, pObj);
                else if (entity is ObjectContext oc)
                {
                    oc.PropertyObjectTable = pObj;
                    if (pObj != null)
                    {
                        Debug.Log($"[LOAD_CLIP] ObjectContext {ce.EntityId} SET: " +
                                  $"LevitationEnabled={oc.PropertyObjectTable.LevitationEnabled}, " +
                                  $"RotationXDeg={oc.PropertyObjectTable.RotationXDeg}");
                    }
                }
            }

            entity.IsPrivate = ce.IsPrivate;
            entity.IsClipOwner = ce.IsPrivate; // IsClipOwner equals IsPrivate - if it's private, it belongs to this clip
            entity.IsVisible = ce.IsVisible;

            if (ce.IsKey && entity is IKeyContext keyContext)
            {
                var keyData = await _service.GetKeyDataSingle(ce.Id);
                if (keyData != null && keyData.Segment.HasValue)
                    keyContext.SegmentType = (SegmentType)keyData.Segment.Value;

                keys.Add(keyContext);
            }
            else
            {
                if (entity is TrackContext track)
                {
                    var trackData = await _service.GetTrackDataSingle(ce.Id);
                    if (trackData != null) track.IsActiveInClip = trackData.IsActive;
                    normalEntities.Add(track);
                }
                else
                {
                    normalEntities.Add(entity);
                }
            }
        }

        // Include event entities that have no entry in clipEntities
        var existingKeys = clipEntities.Select(e => (e.EntityId, e.EntityType)).ToHashSet();
        var entitiesWithoutEntry = poolForThisEvent.Where(e => !existingKeys.Contains((e.Table.Id, GetEntityType(e.Table)))).ToList();
        // They show as the event has them, not as the clip opened before left them
        foreach (var e in entitiesWithoutEntry)
        {
            e.IsPrivate = e.IsClipOwner = false;
            e.IsVisible = true;
            if (e is TrackContext t) t.IsActiveInClip = t.Table.IsActive;
        }

        var resultContext = new ClipContext(clipContext.EventTable, clipTable,
            normalEntities.Concat(entitiesWithoutEntry).Distinct().ToList());

        resultContext.AddKeys(keys.OrderBy(k => clipEntities.First(e => e.EntityId == k.Table.Id && e.EntityType == GetEntityType(k.Table) && e.IsKey).Order).ToList());

        // Fetch sub-classed versions for the specific clip
        IEnumerable<IVersionContext> versions = clipContext.Type switch
        {
            ClipType.CirclingAround => (await _service.GetCirclingAroundVersions(clipId)).Select(v => new CirclingAroundContext(v)),
            ClipType.TrackFollowing => (await _service.GetTrackFollowingVersions(clipId)).Select(v => new TrackFollowingContext(v)),
            ClipType.PointToPoint => (await _service.GetPtpVersions(clipId)).Select(v => new PointToPointContext(v)),
            _ => Enumerable.Empty<IVersionContext>()
        };

        resultContext.AddVersions(versions.OrderBy(v => v.Table.Order).ToList());
        return resultContext;
    }

    private string GetEntityType(IEntityTable table) => table switch
    {
        TrackTable => "Track",
        ObjectTable => "Object",
        ClipTable => "Clip",
        _ => throw new ArgumentException($"Unknown table type: {table.GetType().Name}")
    };

    public async Task<int> GetEventEntitiesCountAsync(int eventId)
    {
        return await _service.GetEventEntitiesCountAsync(eventId);
    }

    // Loads a private clip entity that is stored in the database but missing from the event pool
    private async Task<IEntityClipContext?> LoadPrivateEntityAsync(ClipEntityTable ce)
    {
        switch (ce.EntityType)
        {
            case "Object":
                var o = await _service.GetObjectByIdRaw(ce.EntityId);
                if (o == null) return null;

                bool is3DObj = await Is3DObject(ce.EntityId);
                PropertyObjectTable? pObj = null;
                
                if (is3DObj)
                {
                    // For 3D objects, get properties from the event
                    var objPropDataList = await _service.GetPropertyDataByOwner(ce.EntityId, "Event");
                    pObj = objPropDataList.FirstOrDefault();
                }
                else
                {
                    // For regular placemarks, get properties specific to this clip
                    pObj = await _service.GetPropertyDataSingle(ce.Id);
                }

                switch (o.ObjectType)
                {
                    case ObjectType.Placemark:
                        return new PlacemarkContext(o, pObj);
                    case ObjectType.Object3D:
                        return new ObjectContext(o, pObj);
                    default:
                        return null;
                }

            case "Track":
                var t = await _service.GetTrackByIdRaw(ce.EntityId);
                if (t == null) return null;
                var points = await _service.GetTrackPoints(t.Id);
                return new TrackContext(t, points);

            default:
                return null;
        }
    }

    // Helper method to check if object is 3D Object based on DATABASE data
    private async Task<bool> Is3DObject(int objectId)
    {
        var objData = await _service.GetObjectByIdRaw(objectId);
        if (objData == null) return false;
        
        return objData.ObjectType == ObjectType.Object3D;
    }
}
