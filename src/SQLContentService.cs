/*
 * Persists and queries the app's content in one SQLite database: users, events, the tracks and
 * objects in an event, track points, clips, the links between clips and entities with their
 * per-clip key, track and property data, and three kinds of clip versions. Every repository is
 * built over the same async connection passed to the constructor. An entity linked to a clip
 * through a private connection row is left out of the event-level lists and counts, through the
 * shared private-set helper. Deletes cascade by hand in a fixed order: an event's tracks, then its
 * objects, then its clips. Tracks and objects also drop their clip links and those links' data
 * before their own row goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Statistics;

public class SqlContentService
{
    private readonly GenericRepository<TrackTable> _trackRepo;
    private readonly GenericRepository<ObjectTable> _objectRepo;
    private readonly GenericRepository<ClipTable> _clipRepo;
    private readonly GenericRepository<ClipEntityTable> _clipEntityRepo;
    private readonly GenericRepository<ClipEntityKeyTable> _clipEntityKeyRepo;
    private readonly GenericRepository<ClipEntityTrackTable> _clipEntityTrackRepo;
    private readonly GenericRepository<PropertyObjectTable> _propertyObjectRepo;
    private readonly GenericRepository<PointTable> _pointRepo;
    // New Repos
    private readonly GenericRepository<TrackFollowingTable> _trackFollowingRepo;
    private readonly GenericRepository<PtpTable> _ptpRepo;
    private readonly GenericRepository<CirclingAroundTable> _circlingAroundRepo;
    private readonly GenericRepository<EventTable> _eventRepo;
    private readonly GenericRepository<UserTable> _userRepo;
    /// <summary>
    /// Typed as object and used only to shrink the database file, not for row access.
    /// </summary>
    private readonly GenericRepository<object> _repo;

    /// <summary>
    /// Each repository wraps the same connection, so they all read and write one database file.
    /// </summary>
    public SqlContentService(SQLite.SQLiteAsyncConnection db)
    {
        _trackRepo = new GenericRepository<TrackTable>(db);
        _objectRepo = new GenericRepository<ObjectTable>(db);
        _clipRepo = new GenericRepository<ClipTable>(db);
        _clipEntityRepo = new GenericRepository<ClipEntityTable>(db);
        _clipEntityKeyRepo = new GenericRepository<ClipEntityKeyTable>(db);
        _clipEntityTrackRepo = new GenericRepository<ClipEntityTrackTable>(db);
        _propertyObjectRepo = new GenericRepository<PropertyObjectTable>(db);
        _pointRepo = new GenericRepository<PointTable>(db);
        _trackFollowingRepo = new GenericRepository<TrackFollowingTable>(db);
        _ptpRepo = new GenericRepository<PtpTable>(db);
        _circlingAroundRepo = new GenericRepository<CirclingAroundTable>(db);
        _eventRepo = new GenericRepository<EventTable>(db);
        _userRepo = new GenericRepository<UserTable>(db);
        _repo = new GenericRepository<object>(db);
    }

    // User
    public async Task<UserTable> GetUser(int userId)
    {
        // Reads a list filtered by id and takes the first, so an unknown id gives null rather than
        // an exception.
        var users = await _userRepo.GetWhereAsync(u => u.Id == userId);
        return users.FirstOrDefault();
    }

    public async Task<UserTable> CreateUser(string name)
    {
        // Only the name is set before insert, so every other column keeps whatever UserTable gives
        // it by default.
        var user = new UserTable { Name = name };
        await _userRepo.InsertAsync(user);
        return user;
    }

    public async Task UpdateUser(UserTable user)
    {
        await _userRepo.UpdateAsync(user);
    }

    // Events
    public async Task<int> GetEventEntitiesCountAsync(int eventId)
    {

        // Load private entities
        var privateSet = await GetPrivateEntitiesSetAsync();

        // Both tables are loaded in full and then filtered by event id after loading.
        var objects = await _objectRepo.GetAllAsync();
        var tracks = await _trackRepo.GetAllAsync();

        // The type string in the tuple must match the EntityType value stored on clip entity rows,
        // here "Object" and below "Track".
        int objectCount = objects.Count(o => o.EventTableId == eventId &&
            !privateSet.Contains((o.Id, "Object")));

        int trackCount = tracks.Count(t => t.EventTableId == eventId &&
            !privateSet.Contains((t.Id, "Track")));
        
        return objectCount + trackCount;
    }
	
    /// <summary>
    /// Unlike GetObjects this filters on nothing but the id, so a private object is still returned.
    /// </summary>
    public async Task<ObjectTable> GetObjectByIdRaw(int id)
    {
        var objs = await _objectRepo.GetWhereAsync(o => o.Id == id);
        return objs.FirstOrDefault();
    }
	
    public async Task<TrackTable> GetTrackByIdRaw(int id)
    {
        var tracks = await _trackRepo.GetWhereAsync(t => t.Id == id);
        return tracks.FirstOrDefault();
    }

    public async Task<List<EventTable>> GetEvents(int userId)
    {
        var events = await _eventRepo.GetAllAsync();
        // Events are filtered by owner after the whole table is loaded, then sorted by their Order
        // value.
        return events.Where(e => e.UserTableId == userId)
                     .OrderBy(e => e.Order)
                     .ToList();
    }

    public async Task<EventTable> CreateEvent(int userId, string name, int order)
    {
        // The creation time is stamped in UTC here; the caller supplies the order value.
        var evt = new EventTable
        {
            UserTableId = userId,
            Name = name,
            Order = order,
            CreatedAt = DateTime.UtcNow
        };
        await _eventRepo.InsertAsync(evt);
		// The statistics counter is bumped only after the insert completes, so a failed insert
		// adds nothing to the count.
		await StatisticsCollector.Instance.CollectEventsCreated(1);
        
        return evt;
    }

    public async Task UpdateEvent(EventTable evt)
    {
        await _eventRepo.UpdateAsync(evt);
    }

    public async Task DeleteEvent(int eventId)
    {
        // Content goes first so that no track, object or clip row is left pointing at an event id
        // that no longer exists.
        await DeleteEventContent(eventId);
        await _eventRepo.DeleteAsync(eventId);
        
    }
    
    /// <summary>
    /// Builds the set of (entity id, entity type) pairs linked to any clip through a connection
    /// marked private. A pair is in the set if any one of its connection rows is private, whichever
    /// clip that row belongs to.
    /// </summary>
    private async Task<HashSet<(int, string)>> GetPrivateEntitiesSetAsync()
    {
        var allConnections = await _clipEntityRepo.GetAllAsync();

        // A HashSet makes the later per-row Contains checks cheap when filtering whole tables.
        return allConnections
            .Where(ce => ce.IsPrivate)
            .Select(ce => (ce.EntityId, ce.EntityType))
            .ToHashSet();
    }

    // Content
    public async Task<List<TrackTable>> GetTracks(int eventId)
    {

        // Load private entities
        var privateSet = await GetPrivateEntitiesSetAsync();

        // Tracks of the event that are private to any clip are dropped, and the rest are sorted by
        // Order.
        var tracks = await _trackRepo.GetAllAsync();
        
		// remove private reference 
        return tracks
            .Where(t => t.EventTableId == eventId && 
                        !privateSet.Contains((t.Id, "Track")))
            .OrderBy(t => t.Order)
            .ToList();
    }

    public async Task<TrackTable> AddTrackToEvent(TrackTable trackTable)
    {
        // The same instance is returned, so callers see any values the insert writes back onto it.
        await _trackRepo.InsertAsync(trackTable);
        return trackTable;
    }

    public async Task UpdateTrack(TrackTable track)
    {
        await _trackRepo.UpdateAsync(track);
    }

    public async Task DeleteTrack(int trackId)
    {
        // Points go first through raw SQL, removing all of the track's points in one statement
        // instead of row by row.
        await _pointRepo._db.ExecuteAsync("DELETE FROM PointTable WHERE TrackTableId = ?", trackId);
        
        // Clip links are removed with their key, track and property data before the track row
        // itself is deleted.
        await DeleteEntityFromAllClips(trackId, "Track");

        await _trackRepo.DeleteAsync(trackId);
    }
    
    public async Task AddTrackDataBulk(List<ClipEntityTrackTable> data)
    {
        // Null or empty input returns without touching the database.
        if (data == null || data.Count == 0) return;
        await _clipEntityTrackRepo.InsertAllAsync(data);
    }

    public async Task RemoveTrackDataBulk(List<int> clipEntityIds)
    {
        if (clipEntityIds == null || clipEntityIds.Count == 0) return;
        
        // The rows are found by clip entity id but deleted by their own primary key.
        var existing = await _clipEntityTrackRepo.GetWhereAsync(t => clipEntityIds.Contains(t.ClipEntityId));
        if (existing.Count > 0)
        {
            await _clipEntityTrackRepo.DeleteAllAsync(existing.Select(r => r.Id));
        }
    }

    // Points
    public async Task<List<PointTable>> GetTrackPoints(int trackId)
    {
        var points = await _pointRepo.GetWhereAsync(p => p.TrackTableId == trackId);
        // Points are returned sorted by their Order value, not in insert order.
        return points.OrderBy(p => p.Order).ToList();
    }

    public async Task AddPointToTrack(int trackId, double lat, double lon)
    {
        // Only the track id and coordinates are set; no Order is assigned here.
        var point = new PointTable
        {
            TrackTableId = trackId,
            Latitude = lat,
            Longitude = lon
        };
        await _pointRepo.InsertAsync(point);
    }

    public async Task AddPointsToTrack(int trackId, List<PointTable> points)
    {
        await _pointRepo.InsertAllAsync(points);
    }

    public async Task UpdatePoint(PointTable point)
    {
        await _pointRepo.UpdateAsync(point);
    }

    public async Task UpdatePoints(List<PointTable> points)
    {
        await _pointRepo.UpdateAllAsync(points);
    }

    public async Task DeleteTrackPoint(int pointId)
    {
        await _pointRepo.DeleteAsync(pointId);
    }

    public async Task DeleteTrackPoints(List<int> pointIds)
    {
        await _pointRepo.DeleteAllAsync(pointIds);
    }

    /// <summary>
    /// Not async: the repository task is handed back unchanged.
    /// </summary>
    public Task<bool> HasPointsInTrack(int trackId)
    {
        return _pointRepo.AnyAsync(p => p.TrackTableId == trackId);
    }

    public async Task<Dictionary<int, List<PointTable>>> GetAllTrackPointsByEvent(int eventId)
    {
        // Goes through GetTracks, so points of private tracks are left out of the result.
        var tracks = await GetTracks(eventId);
        var trackIds = tracks.Select(t => t.Id).ToList();
        
        var allPoints = await _pointRepo.GetWhereAsync(p => trackIds.Contains(p.TrackTableId));
        
        // Points are grouped per track and sorted by Order. A track without points gets no key at
        // all, so callers must expect a missing key, not an empty list.
        return allPoints
            .GroupBy(p => p.TrackTableId)
            .ToDictionary(g => g.Key, g => g.OrderBy(p => p.Order).ToList());
    }
    public async Task<List<ObjectTable>> GetObjects(int eventId)
    {
        // Load private entities
        var privateSet = await GetPrivateEntitiesSetAsync();
        
        var objects = await _objectRepo.GetAllAsync();
        // Same private filter as GetTracks, keyed on the "Object" type string.
        return objects.Where(o => o.EventTableId == eventId &&
                                !privateSet.Contains((o.Id, "Object")))
                      .OrderBy(o => o.Order)
                      .ToList();
    }

    public async Task<ObjectTable> AddObjectToEvent(ObjectTable objectTable)
    {
        await _objectRepo.InsertAsync(objectTable);
        return objectTable;
    }

    public async Task UpdateObject(ObjectTable obj)
    {
        await _objectRepo.UpdateAsync(obj);
    }

    /// <summary>
    /// Property rows are matched by the object id and the owner type "Event", then deleted one at a
    /// time before the clip links and the object row.
    /// </summary>
    public async Task DeleteObject(int objectId)
    {
        // Clean up properties
        var properties = await _propertyObjectRepo.GetWhereAsync(p => p.OwnerId == objectId && p.OwnerType == "Event");

        foreach (var prop in properties)
        {
            await _propertyObjectRepo.DeleteAsync(prop.Id);
        }

        await DeleteEntityFromAllClips(objectId, "Object");
		
        await _objectRepo.DeleteAsync(objectId);
    }

    // Clips
    public async Task<List<ClipTable>> GetClips(int eventId)
    {
        var clips = await _clipRepo.GetAllAsync();
        // Clips have no private filter; every clip of the event is returned in Order.
        return clips.Where(c => c.EventTableId == eventId)
                    .OrderBy(c => c.Order)
                    .ToList();
    }

    public async Task<ClipTable> AddClipToEvent(ClipTable clipTable)
    {
        await _clipRepo.InsertAsync(clipTable);
        // Counted in statistics only after the insert succeeds.
        await StatisticsCollector.Instance.CollectClipsCreated(1);
        return clipTable;
    }

    public async Task UpdateClip(ClipTable clip)
    {
        await _clipRepo.UpdateAsync(clip);
    }

    public async Task DeleteClip(int clipId)
    {
        // Clip content must go before the clip row, because it is looked up by clip id.
        await DeleteClipContent(clipId);
        await _clipRepo.DeleteAsync(clipId);
    }

    public async Task<ClipTable> GetClipById(int id)
    {
        var clips = await _clipRepo.GetWhereAsync(c => c.Id == id);
        return clips.FirstOrDefault();
    }

    public async Task<List<ClipEntityTable>> GetClipEntities(int clipId)
    {
        // Loads every clip entity row and keeps the clip's rows, sorted by Order.
        var entities = await _clipEntityRepo.GetAllAsync();

        return entities
               .Where(ce => ce.ClipTableId == clipId).OrderBy(ce => ce.Order).ToList();
    }

    public Task AddClipEntities(List<ClipEntityTable> entities)
    {
        return _clipEntityRepo.InsertAllAsync(entities);
    }

    public Task DeleteClipEntities(List<int> ids)
    {
        return _clipEntityRepo.DeleteAllAsync(ids);
    }

    // Key Data
    public async Task<ClipEntityKeyTable> GetKeyDataSingle(int clipEntityId)
    {
        // If several key rows share one clip entity id, only the first returned is used.
        var keys = await _clipEntityKeyRepo.GetWhereAsync(k => k.ClipEntityId == clipEntityId);
        return keys.FirstOrDefault();
    }

    /// <summary>
    /// Upsert keyed on the clip entity id. When a row exists, the existing id is copied onto the
    /// caller's object so the update replaces that row instead of adding a second one; this changes
    /// the object passed in.
    /// </summary>
    public async Task SaveKeyData(ClipEntityKeyTable data)
    {
        // Check if exists
        var existing = (await _clipEntityKeyRepo.GetWhereAsync(k => k.ClipEntityId == data.ClipEntityId)).FirstOrDefault();

        if (existing == null)
            await _clipEntityKeyRepo.InsertAsync(data);
        else
        {
            data.Id = existing.Id;
            await _clipEntityKeyRepo.UpdateAsync(data);
        }
    }

    public async Task RemoveKeyDataBulk(List<int> clipEntityIds)
    {
        if (clipEntityIds == null || clipEntityIds.Count == 0) return;
        
        // Deletes by primary key every key row whose clip entity id is in the list; an empty match
        // does no delete call.
        var existing = await _clipEntityKeyRepo.GetWhereAsync(k => clipEntityIds.Contains(k.ClipEntityId));
        
        if (existing.Count > 0)
        {
            await _clipEntityKeyRepo.DeleteAllAsync(existing.Select(r => r.Id));
        }
    }

    public async Task AddKeyDataBulk(List<ClipEntityKeyTable> data)
    {
		// Null or empty input returns before any insert.
		if(data == null || data.Count == 0) return;
        await _clipEntityKeyRepo.InsertAllAsync(data);
    }

    // Track Data
    public async Task<ClipEntityTrackTable> GetTrackDataSingle(int clipEntityId)
    {
        var rows = await _clipEntityTrackRepo.GetWhereAsync(t => t.ClipEntityId == clipEntityId);
        return rows.FirstOrDefault();
    }

    /// <summary>
    /// Same upsert pattern as SaveKeyData: insert when no row has this clip entity id, otherwise
    /// take over the existing id and update.
    /// </summary>
    public async Task SaveTrackData(ClipEntityTrackTable data)
    {
        var existing = (await _clipEntityTrackRepo.GetWhereAsync(t => t.ClipEntityId == data.ClipEntityId)).FirstOrDefault();
        if (existing == null)
            await _clipEntityTrackRepo.InsertAsync(data);
        else
        {
            data.Id = existing.Id;
            await _clipEntityTrackRepo.UpdateAsync(data);
        }
    }

    public async Task RemoveTrackData(int clipEntityId)
    {
        // Every track data row for the clip entity is removed, one delete per row.
        var items = await _clipEntityTrackRepo.GetWhereAsync(t => t.ClipEntityId == clipEntityId);
        foreach (var item in items)
        {
            await _clipEntityTrackRepo.DeleteAsync(item.Id);
        }
    }

    // Property Data
    public async Task<List<PropertyObjectTable>> GetPropertyDataByOwners(List<int> ownerIds, string ownerType)
    {
        // The whole property table is read and filtered after loading on the owner ids and the
        // exact owner type string.
        var props = await _propertyObjectRepo.GetAllAsync();

        return props.Where(p => ownerIds.Contains(p.OwnerId) && p.OwnerType == ownerType).ToList();
    }

    public async Task<PropertyObjectTable> GetPropertyDataSingle(int clipEntityId)
    {
        // Property data of a clip entity is stored with the owner type "Clip" and the clip entity
        // id as owner id.
        var props = await _propertyObjectRepo.GetWhereAsync(o =>
            o.OwnerId == clipEntityId && o.OwnerType == "Clip");
        return props.FirstOrDefault();
    }

    public async Task<List<PropertyObjectTable>> GetPropertyDataByOwner(int ownerId, string ownerType)
    {
        var props = await _propertyObjectRepo.GetAllAsync();
        return props.Where(p => p.OwnerId == ownerId && p.OwnerType == ownerType).ToList();
    }

    public Task AddPropertyDataBulk(List<PropertyObjectTable> data)
    {
        // Returns a finished task for null or empty input, so callers can await it either way.
        if (data == null || data.Count == 0) return Task.CompletedTask;
        return _propertyObjectRepo.InsertAllAsync(data);
    }

    public async Task RemovePropertyDataBulk(List<int> clipEntityIds)
    {
        if (clipEntityIds == null || clipEntityIds.Count == 0) return;
        // Only rows with owner type "Clip" are removed, so property rows owned by an event object
        // with the same numeric id stay.
        var existing = await _propertyObjectRepo.GetWhereAsync(p => clipEntityIds.Contains(p.OwnerId) && p.OwnerType == "Clip");
        
        if (existing.Count > 0)
        {
            await _propertyObjectRepo.DeleteAllAsync(existing.Select(r => r.Id));
        }
    }

    /// <summary>
    /// Upsert keyed on the owner id and owner type pair; an existing match hands its id to the
    /// caller's object before the update.
    /// </summary>
    public async Task SavePropertyData(PropertyObjectTable data)
    {
        var existing = await _propertyObjectRepo.GetWhereAsync(p => p.OwnerId == data.OwnerId &&
                                                                      p.OwnerType == data.OwnerType);
        if (existing.FirstOrDefault() == null)
            await _propertyObjectRepo.InsertAsync(data);
        else
        {
            data.Id = existing.FirstOrDefault().Id;
            await _propertyObjectRepo.UpdateAsync(data);
        }
    }

    public async Task UpdatePropertyData(PropertyObjectTable data)
    {
        await _propertyObjectRepo.UpdateAsync(data);
    }

    public async Task DeletePropertyData(int id)
    {
        await _propertyObjectRepo.DeleteAsync(id);
    }

    // Track Following Method
    public async Task<List<TrackFollowingTable>> GetTrackFollowingVersions(int clipId)
    {
        var all = await _trackFollowingRepo.GetAllAsync();
        // Versions of a clip are returned sorted by Order; the two methods below do the same for
        // the other version tables.
        return all.Where(v => v.ClipTableId == clipId).OrderBy(v => v.Order).ToList();
    }

    // PtP Methods
    public async Task<List<PtpTable>> GetPtpVersions(int clipId)
    {
        var all = await _ptpRepo.GetAllAsync();
        return all.Where(v => v.ClipTableId == clipId).OrderBy(v => v.Order).ToList();
    }

    // Circling Around Methods
    public async Task<List<CirclingAroundTable>> GetCirclingAroundVersions(int clipId)
    {
        var all = await _circlingAroundRepo.GetAllAsync();
        return all.Where(v => v.ClipTableId == clipId).OrderBy(v => v.Order).ToList();
    }

    public async Task UpdateTrackFollowingData(TrackFollowingTable data)
    {
        // An id of 0 marks a row not yet saved, so it is inserted; any other id is treated as an
        // existing row to update.
        if (data.Id == 0)
            await _trackFollowingRepo.InsertAsync(data);
        else
            await _trackFollowingRepo.UpdateAsync(data);
    }

    public async Task UpdatePtpData(PtpTable data)
    {
        if (data.Id == 0)
            await _ptpRepo.InsertAsync(data);
        else
            await _ptpRepo.UpdateAsync(data);
    }

    public async Task UpdateCirclingAroundData(CirclingAroundTable data)
    {
        if (data.Id == 0)
            await _circlingAroundRepo.InsertAsync(data);
        else
            await _circlingAroundRepo.UpdateAsync(data);
    }

    /// <summary>
    /// Unlike GetTracks this keeps private tracks, so deleting an event also removes tracks that
    /// live only inside its clips.
    /// </summary>
    private async Task<List<TrackTable>> GetAllTracksRaw(int eventId)
    {
        var tracks = await _trackRepo.GetAllAsync();
        return tracks.Where(t => t.EventTableId == eventId).ToList();
    }

    public async Task DeleteEventContent(int eventId)
    {
        // Tracks are deleted first, each through DeleteTrack, so their points and clip links go as
        // well.
        var tracks = await GetAllTracksRaw(eventId);
        foreach (var track in tracks)
        {
            await DeleteTrack(track.Id);
        }
        // Objects are also taken from the whole table without the private filter, for the same
        // reason as the tracks.
        foreach (var obj in (await _objectRepo.GetAllAsync()).Where(o => o.EventTableId == eventId))
        {
            await DeleteObject(obj.Id);
        }
        // Clips come last; by then the tracks and objects of this event and their clip links are
        // already gone.
        foreach (var clip in await GetClips(eventId))
        {
            await DeleteClip(clip.Id);
        }
    }

    /// <summary>
    /// Clears everything that belongs to one clip but not the clip row itself. Private entities are
    /// deleted as real tracks or objects. The remaining connections are then stripped of their key,
    /// track and property data and removed, and finally every version row of the three version
    /// tables that points at this clip.
    /// </summary>
    private async Task DeleteClipContent(int clipId)
    {
        // 1. Get all clip entities for this clip
        var clipEntities = await GetClipEntities(clipId);

        // 2. Filter for private ones (created inside the clip, not "referenced")
        var privateEntities = clipEntities.Where(e => e.IsPrivate).ToList();

        // 3. For each private entity, delete the actual Event Entity
        // This will internally handle deleting its properties and other clip connections (via DeleteTrack/DeleteObject -> DeleteEntityFromAllClips)
        foreach (var entity in privateEntities)
        {
            // Only "Object" and "Track" are handled; a connection with any other type string is
            // skipped here and removed later with the rest.
            switch (entity.EntityType)
            {
                case "Object":
                    await DeleteObject(entity.EntityId);
                    break;
                case "Track":
                    await DeleteTrack(entity.EntityId);
                    break;
            }
        }

        // 4. Clean up remaining ClipEntityTables for this clip
        // Re-fetch because some might have been deleted by the loop above
        clipEntities = await GetClipEntities(clipId);
        // These ids come from the fresh read, so data of connections already deleted by the loop
        // is not looked up again.
        var clipEntityIds = clipEntities.Select(e => e.Id).ToList();

        await RemoveKeyDataBulk(clipEntityIds);
        await RemoveTrackDataBulk(clipEntityIds);
        await RemovePropertyDataBulk(clipEntityIds);

        // Delete the connections themselves
        foreach (var entity in clipEntities)
        {
            // The connection rows are removed only after their key, track and property data, which
            // are found through the connection ids.
            await _clipEntityRepo.DeleteAsync(entity.Id);
        }

        // 5. Clean up versions
        // Track Following
        var trackFollowingVersions = (await _trackFollowingRepo.GetAllAsync()).Where(v => v.ClipTableId == clipId);
        // Each version table is loaded in full, filtered by clip id and emptied row by row.
        foreach (var v in trackFollowingVersions)
        {
            await _trackFollowingRepo.DeleteAsync(v.Id);
        }

        // PtP
        var ptpVersions = (await _ptpRepo.GetAllAsync()).Where(v => v.ClipTableId == clipId);
        foreach (var v in ptpVersions)
        {
            await _ptpRepo.DeleteAsync(v.Id);
        }

        // Circling Around
        var circlingVersions = (await _circlingAroundRepo.GetAllAsync()).Where(v => v.ClipTableId == clipId);
        foreach (var v in circlingVersions)
        {
            await _circlingAroundRepo.DeleteAsync(v.Id);
        }
    }
    
    public async Task DeleteVersion(int versionId, ClipType clipType)
    {
        // The clip type picks which version table holds the id; any value not listed throws
        // ArgumentException and deletes nothing.
        switch (clipType)
        {
            case ClipType.TrackFollowing:
                await _trackFollowingRepo.DeleteAsync(versionId);
                break;
            case ClipType.PointToPoint:
                await _ptpRepo.DeleteAsync(versionId);
                break;
            case ClipType.CirclingAround:
                await _circlingAroundRepo.DeleteAsync(versionId);
                break;
            default:
                throw new ArgumentException($"Unknown version type: {clipType}");
        }
    }

    public async Task AddCirclingAroundVersion(CirclingAroundTable version)
    {
        await _circlingAroundRepo.InsertAsync(version);
    }
    
    public async Task AddTrackFollowingVersion(TrackFollowingTable version)
    {
        await _trackFollowingRepo.InsertAsync(version);
    }
    
    public async Task AddPointToPointVersion(PtpTable version)
    {
        await _ptpRepo.InsertAsync(version);
    }
    
    public async Task UpdateCirclingAroundVersion(CirclingAroundTable version)
    {
        await _circlingAroundRepo.UpdateAsync(version);
    }
    
    public async Task UpdateTrackFollowingVersion(TrackFollowingTable version)
    {
        await _trackFollowingRepo.UpdateAsync(version);
    }
    
    public async Task UpdatePointToPointVersion(PtpTable version)
    {
        await _ptpRepo.UpdateAsync(version);
    }

    // Helper method
    private async Task DeleteEntityFromAllClips(int entityId, string entityType = null)
    {
        // 1. Get all connections for this entity
        var query = _clipEntityRepo.Table.Where(ce => ce.EntityId == entityId);
        if (!string.IsNullOrEmpty(entityType))
        {
            query = query.Where(ce => ce.EntityType == entityType);
        }
        // This query goes through the table query and runs only at ToListAsync, unlike the
        // load-everything reads elsewhere.
        var connections = await query.ToListAsync();
        
        var clipEntityIds = connections.Select(c => c.Id).ToList();
        
        // Skips the three bulk removals when the entity has no clip links.
        if (clipEntityIds.Any())
        {
            await RemoveKeyDataBulk(clipEntityIds);
            await RemoveTrackDataBulk(clipEntityIds);
            await RemovePropertyDataBulk(clipEntityIds);
        }
        
        // 2. Loop and delete connections
        foreach (var conn in connections)
        {
            await _clipEntityRepo.DeleteAsync(conn.Id);
        }
    }
    
    /// <summary>
    /// Asks the database to shrink its file through the untyped repository.
    /// </summary>
    public async Task ShrinkDB()
    {
        await _repo.ShrinkDatabaseAsync();
    }
}
