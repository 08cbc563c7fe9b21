/*
 * Persists in-memory event, entity, clip and version contexts through SqlContentService, comparing
 * each item with what the store holds and then inserting, updating or deleting rows so the store
 * matches. A row whose Id is zero or less is treated as not yet stored and is inserted. A positive
 * Id is looked up and written only when the compared fields differ, and stored rows missing from
 * the context are deleted. SaveAllEntitiesAsync reconciles an event's objects, tracks and clips.
 * SaveClipContentAsync runs one clip through a fixed sequence under a static lock: the clip row,
 * removal of private entities, entity rows, relation rows with their key, track and property data,
 * and finally versions. Every call is awaited one after another, except the deletion batches,
 * which run together through Task.WhenAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public class ContextDataSaver
{
    /// <summary>
    /// Every read and write in this class goes through this service; the class keeps no other
    /// per-instance state.
    /// </summary>
    readonly SqlContentService _service;

    public ContextDataSaver(SqlContentService service)
    {
        _service = service;
    }

    /// <summary>
    /// Saves the User.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="eventContext"></param>
    public async Task SaveUserAsync(int userId, EventContext eventContext)
    {
        // A missing user ends the call quietly, so saving for an unknown id is a no-op rather than
        // an error.
        var user = await _service.GetUser(userId);
        if (user == null)
            return;
        var eventId = eventContext.EventTable.Id;
        // The write happens only when the stored LastEventId differs, so calling this again for
        // the same event costs one read and no update.
        if (user.LastEventId != eventId)
        {
            user.LastEventId = eventId;
            await _service.UpdateUser(user);
        }
    }

    /// <summary>
    /// Saves the event if it is not already.
    /// </summary>
    /// <param name="context"></param>
    public async Task SaveEventCreatedAsync(EventContext context)
    {
        // A positive Id marks an event that is already stored; only events with Id zero or less
        // are created.
        if (context.EventTable.Id > 0)
            return;

        var updated = await _service.CreateEvent(
            context.EventTable.UserTableId,
            context.EventTable.Name,
            context.EventTable.Order
        );
        // The context's table is replaced with the returned row, so later saves see the stored Id
        // and take the update paths instead of creating the event a second time.
        context.SetEventTable(updated);
    }

    /// <summary>
    /// Saves the event context.
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="eventContext"></param>
    public async Task SaveEventAsync(int userId, EventContext eventContext)
    {
        var evt = eventContext.EventTable;
        // The event is matched by Id among the user's stored events. An event that is not found,
        // including an unsaved one, is neither inserted nor updated here.
        var events = await _service.GetEvents(userId);
        var existing = events.FirstOrDefault(e => e.Id == evt.Id);
        if (existing == null)
            return;
        // Only Name, Order and LastEntityId are compared; a change to any other field alone does
        // not trigger an update.
        if (evt.Name != existing.Name || evt.Order != existing.Order ||
            evt.LastEntityId != existing.LastEntityId)
        {
            await _service.UpdateEvent(evt);
        }
    }

    /// <summary>
    /// Saves collection of event based on scene data
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="events"></param>
    public async Task SaveAllEventsAsync(int userId, List<EventContext> events)
    {
        var currentTables = events.Select(e => e.EventTable).ToList();
        var dbEvents = await _service.GetEvents(userId);

        // ToDictionary throws if the store returns two events with the same Id.
        var dbEventMap = dbEvents.ToDictionary(e => e.Id);
        // Unsaved tables (Id zero or less) are left out of the id set, so they never protect a
        // stored event from deletion. They are also not inserted by this method.
        var currentIds = currentTables.Where(e => e.Id > 0).Select(e => e.Id).ToHashSet();

        // Delete events in DB but not in scene
        foreach (var dbEvent in dbEvents)
        {
            // Example: stored events 1, 2, 3 and scene events 1, 3 and an unsaved 0 give
            // currentIds {1, 3}. Event 2 is deleted, and 1 and 3 are then compared field by field.
            if (!currentIds.Contains(dbEvent.Id))
                await _service.DeleteEvent(dbEvent.Id);
        }

        // Update changed events
        foreach (var evt in currentTables)
        {
            if (evt.Id > 0 && dbEventMap.TryGetValue(evt.Id, out var dbEvt))
            {
                if (evt.Name != dbEvt.Name || evt.Order != dbEvt.Order || evt.LastEntityId != dbEvt.LastEntityId)
                    await _service.UpdateEvent(evt);
            }
        }
    }

    /// <summary>
    /// Saves all entities of type <see cref="IEntityContext"/> to enable existing entities remain as unchanged
    /// </summary>
    /// <param name="context"></param>
    public async Task SaveAllEntitiesAsync(EventContext context)
    {
        // eventId scopes every entity query below, so the event itself should already be stored
        // before this runs.
        int eventId = context.EventTable.Id;

        // Get all current table entries from context
        List<IEntityTable> currentEntities = context.Entities?.Select(e => e.Table).ToList();

        // If no entities in scene, delete all from DB
        if (currentEntities == null || currentEntities.Count == 0)
        {
            // An event with no entities, or a null entity list, has every stored object, track and
            // clip removed, and nothing else is written.
            await DeleteAllRemoteEntities(eventId);
            return;
        }
        
        // Separate current entities into Object, Track, Clip lists
        var objects = currentEntities.OfType<ObjectTable>().ToList();
        var tracks = currentEntities.OfType<TrackTable>().ToList();
        var clips = currentEntities.OfType<ClipTable>().ToList();

        // Get existing entities from DB
        List<ObjectTable> dbObjectsExisting = await _service.GetObjects(eventId);
        List<TrackTable> dbTracksExisting = await _service.GetTracks(eventId);
        List<ClipTable> dbClipsExisting = await _service.GetClips(eventId);

        // Properties are loaded only for objects that are already stored. The map is keyed by
        // OwnerId, and ToDictionary throws if one owner has more than one property row.
        var objectIds = objects.Where(o => o.Id > 0).Select(o => o.Id).ToList();
        var properties = await _service.GetPropertyDataByOwners(objectIds, "Event");
        var dbPropertiesMap = properties.ToDictionary(p => p.OwnerId);

        var tasks = new List<Task>();

        // A stored object, track or clip is deleted when no current entity of the same kind has
        // its Id, so unsaved entities never match a stored row.
        foreach (var db in dbObjectsExisting.Where(db => !objects.Any(o => o.Id == db.Id)))
            tasks.Add(_service.DeleteObject(db.Id));
        foreach (var db in dbTracksExisting.Where(db => !tracks.Any(t => t.Id == db.Id)))
            tasks.Add(_service.DeleteTrack(db.Id));
        foreach (var db in dbClipsExisting.Where(db => !clips.Any(c => c.Id == db.Id)))
            tasks.Add(_service.DeleteClip(db.Id));


        // All deletions are awaited before any insert or update starts, so the writes below do not
        // overlap with them.
        if (tasks.Any())
            await Task.WhenAll(tasks); // Wait deletion complete

        // Save objects (insert/update)
        foreach (var o in objects)
        {
            ObjectContext objectContext = null;
            // Contexts are matched to this table by reference, not by Id, so an unsaved object
            // with Id zero still finds its own context. A placemark context takes precedence, and
            // the plain object context is searched only when there is none.
            PlacemarkContext objectPlacemarkContext = context.Entities.OfType<PlacemarkContext>().FirstOrDefault(c => ReferenceEquals(c.Table, o));
            if (objectPlacemarkContext == null)
            {
                objectContext = context.Entities.OfType<ObjectContext>().FirstOrDefault(c => ReferenceEquals(c.Table, o));
            }
            if (o.Id <= 0)
            {
                // The clone's OwnerId below is taken from o.Id as it stands after this call
                // returns.
                await _service.AddObjectToEvent(o);
                PropertyObjectTable? propertiesClone = null;
                if (objectPlacemarkContext != null && objectPlacemarkContext.PropertyObjectTable != null)
                {
                    // The property row is cloned, so changing OwnerId, OwnerType and Id does not
                    // alter the table the context holds.
                    propertiesClone = objectPlacemarkContext.PropertyObjectTable.Clone();
                }
                else if (objectContext != null && objectContext.PropertyObjectTable != null)
                {
                    propertiesClone = objectContext.PropertyObjectTable.Clone();
                }
                if (propertiesClone != null)
                {
                    propertiesClone.OwnerId = o.Id;
                    propertiesClone.OwnerType = "Event";
                    // Id is reset to zero so the row is written as a new property row, not over
                    // the one it was cloned from.
                    propertiesClone.Id = 0;
                    await _service.SavePropertyData(propertiesClone);
                }
            }
            else
            {
                var dbEntity = dbObjectsExisting.FirstOrDefault(x => x.Id == o.Id);
                // The object row is written only when it is not Equal to the stored row. A stored
                // Id that is not found leaves the object row unwritten, but its properties are
                // still saved.
                if (dbEntity != null && !o.Equals(dbEntity))
                    await _service.UpdateObject(o);
                PropertyObjectTable? propertiesClone = null;
                if (objectPlacemarkContext != null && objectPlacemarkContext.PropertyObjectTable != null)
                {
                    propertiesClone = objectPlacemarkContext.PropertyObjectTable.Clone();
                }
                else if (objectContext != null && objectContext.PropertyObjectTable != null)
                {
                    propertiesClone = objectContext.PropertyObjectTable.Clone();
                }
                if (propertiesClone != null)
                {
                    propertiesClone.OwnerId = o.Id;
                    propertiesClone.OwnerType = "Event";
                    // An existing property row for this object takes over its Id so it is updated
                    // in place; otherwise a new row is inserted. This keeps one property row per
                    // object.
                    if (dbPropertiesMap.TryGetValue(o.Id, out var existingProp))
                    {
                        propertiesClone.Id = existingProp.Id;
                        await _service.UpdatePropertyData(propertiesClone);
                    }
                    else
                    {
                        propertiesClone.Id = 0;
                        await _service.SavePropertyData(propertiesClone);
                    }
                }
            }
        }

        // Save tracks (insert/update)
        foreach (var t in tracks)
        {
            if (t.Id <= 0)
            {
                await _service.AddTrackToEvent(t);
            }
            else
            {
                var dbEntity = dbTracksExisting.FirstOrDefault(x => x.Id == t.Id);
                // Only Name, Order and IsActive are compared for tracks.
                if (dbEntity != null && (t.Name != dbEntity.Name || t.Order != dbEntity.Order ||  t.IsActive != dbEntity.IsActive))
                    await _service.UpdateTrack(t);
            }
            
            // Points are saved for new and existing tracks alike, using t.Id as it stands after
            // the insert or update.
            var trackContext = context.Entities.OfType<TrackContext>()
                .FirstOrDefault(c => ReferenceEquals(c.Table, t));
            if (trackContext != null && trackContext.Points.Count > 0)
            {
                await SaveTrackPointsAsync(t.Id, trackContext.Points);
            }
        }

        // Save clips (insert/update)
        foreach (var c in clips)
        {
            if (c.Id <= 0)
            {
                await _service.AddClipToEvent(c);
            }
            else
            {
                var dbEntity = dbClipsExisting.FirstOrDefault(x => x.Id == c.Id);
                // Clips are compared on Name and Order only; clip content, relations and versions
                // are saved separately through SaveClipContentAsync.
                if (dbEntity != null && (c.Name != dbEntity.Name || c.Order != dbEntity.Order))
                    await _service.UpdateClip(c);
            }
        }

        // Update event LastEntityId if saved to db already
        if (context.EventTable.Id > 0)
        {
            // The event is read back from the user's stored events so that LastEntityId is written
            // only when it differs. An unsaved event is skipped.
            var dbEvent = (await _service.GetEvents(context.EventTable.UserTableId))
                .FirstOrDefault(e => e.Id == context.EventTable.Id);
            if (dbEvent != null && dbEvent.LastEntityId != context.EventTable.LastEntityId)
            {
                await _service.UpdateEvent(context.EventTable);
            }
        }
    }

    /// <summary>
    /// Fetches the three entity lists for the event and deletes every row in them concurrently,
    /// waiting until all deletions have finished.
    /// </summary>
    private async Task DeleteAllRemoteEntities(int eventId)
    {
        List<ObjectTable> dbObjects = await _service.GetObjects(eventId);
        List<TrackTable> dbTracks = await _service.GetTracks(eventId);
        List<ClipTable> dbClips = await _service.GetClips(eventId);

        var tasks = new List<Task>();

        foreach (ObjectTable db in dbObjects)
            tasks.Add(_service.DeleteObject(db.Id));

        foreach (TrackTable db in dbTracks)
            tasks.Add(_service.DeleteTrack(db.Id));

        foreach (ClipTable db in dbClips)
            tasks.Add(_service.DeleteClip(db.Id));

        if (tasks.Any())
            await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Writes a track's points once. If the track already has any stored point, the incoming list
    /// is ignored, so existing points are never replaced or merged.
    /// </summary>
    private async Task SaveTrackPointsAsync(int trackId, List<PointTable> points)
    {
        if (points == null || points.Count == 0) return; // nothing to save

        if (await _service.HasPointsInTrack(trackId))
            return;

        // Insert points directly
        var newPoints = points.Select(p => new PointTable
        {
            TrackTableId = trackId,
            Latitude = p.Latitude,
            Longitude = p.Longitude,
            Altitude = p.Altitude,
            Order = p.Order
        }).ToList();

        await _service.AddPointsToTrack(trackId, newPoints);
    }

    /// <summary>
    /// The semaphore lets only one clip save run at a time across all instances. Other callers wait
    /// their turn instead of overlapping their deletes and relation rewrites.
    /// </summary>
    public async Task SaveClipContentAsync(ClipContext context)
    {
        await _saveLock.WaitAsync();
        try
        {
            // The running save is published before it is awaited, so other code can await
            // CurrentSaveTask to wait for the latest clip save.
            CurrentSaveTask = SaveClipContentCoreAsync(context);
            await CurrentSaveTask;
        }
        finally
        {
            // Release the semaphore so the next save can proceed
            _saveLock.Release();
        }
    }

    /// <summary>
    /// Static and shared by every instance; it starts as a completed task so awaiting it before any
    /// save returns at once.
    /// </summary>
    public static Task CurrentSaveTask = Task.CompletedTask;
    /// <summary>
    /// Initial and maximum count of one make this a process-wide mutual-exclusion lock for clip
    /// saves.
    /// </summary>
    static readonly SemaphoreSlim _saveLock = new SemaphoreSlim(1, 1);

    async Task SaveClipContentCoreAsync(ClipContext context)
    {
        var clipTable = context.Table;
        // An unknown clip Id skips the row update, but the steps below still run against that Id.
        var clip = await _service.GetClipById(clipTable.Id);
        if (clip != null)
        {
            // Only update if something changed
            if (clipTable.Name != clip.Name || clipTable.Order != clip.Order ||
                clipTable.LastVersionId != clip.LastVersionId)
            {
                await _service.UpdateClip(clipTable);
            }
        }

        
        // The order matters. Removed private entities are found from the stored relations before
        // SaveClipRelations deletes and rebuilds them, and versions are saved last, once the clip
        // row is current.
        await DeletePrivateEntitiesRemovedFromClip(context);
        await SaveEntitiesInsideClip(context);
        await SaveClipRelations(context);
        await SaveClipVersions(context);
    }

    private async Task DeletePrivateEntitiesRemovedFromClip(ClipContext context)
    {
        var clipId = context.Table.Id;

        var remote = await _service.GetClipEntities(clipId);

        // Each entity is keyed by its Id together with its type name, because objects and tracks
        // can share the same numeric Id. GetEntityType throws for table types it does not map.
        var current = context.Entities
            .OfType<IEntityClipContext>()
            .Concat(context.Keys.OfType<IEntityClipContext>())
            .Select(c => new { c.Table.Id, EntityType = GetEntityType(c.Table) })
            .ToHashSet();

        // Both anonymous types have the same property names and types in the same order, so they
        // compile to one type whose equality compares the values. A stored relation whose
        // (EntityId, EntityType) pair is absent from the clip is matched, but only when it is
        // private.
        var deleted = remote
            .Where(r => r.IsPrivate && !current.Contains(new { Id = r.EntityId, r.EntityType }))
            .ToList();

        // Delete the private entities that the client has removed from the Clip; a shared one is only unlinked
        foreach (var r in deleted)
        {
            // Only Object and Track rows are deleted; any other entity type is left in the store,
            // and its relation row is dropped later when the relations are rebuilt.
            switch (r.EntityType)
            {
                case "Object":
                    await _service.DeleteObject(r.EntityId);
                    break;
                case "Track":
                    await _service.DeleteTrack(r.EntityId);
                    break;
            }
        }
    }

    /// <summary>
    /// Every object table in the clip's entities and keys is written unconditionally. Track tables
    /// are skipped, and so is any other table type.
    /// </summary>
    async Task SaveEntitiesInsideClip(ClipContext context)
    {
        foreach (var ctx in context.Entities)
        {
            IEntityTable table = ctx.Table;

            switch (table)
            {
                case ObjectTable o:
                    await _service.UpdateObject(o);
                    break;
                case TrackTable t:
                    // Inside a switch within a foreach, continue moves to the next entity, just as
                    // break would here.
                    continue;
            }
        }

        foreach (var ctx in context.Keys)
        {
            // Null entries are skipped among the keys; the entity loop above has no such check.
            if (ctx == null) continue;

            var table = ctx.Table;

            switch (table)
            {
                case ObjectTable o:
                    await _service.UpdateObject(o);
                    break;
                case TrackTable t:
                    continue;
            }
        }
    }

    private async Task SaveClipRelations(ClipContext context)
    {
        var clipId = context.Table.Id;

        // The relation Ids are captured before the rebuild, so the child key, track and property
        // rows tied to them can be removed first.
        var before = await _service.GetClipEntities(clipId);
        var beforeIds = before.Select(b => b.Id).ToList();

        var regularEntities = context.Entities.OfType<IEntityClipContext>().ToList();
        var keyEntities = context.Keys.OfType<IEntityClipContext>().ToList();
        // Entities come before keys in the concatenation, so when the same entity is in both lists
        // the regular entry's visibility and privacy flags are the ones kept.
        var allEntities = regularEntities.Concat(keyEntities)
            .GroupBy(c => new { c.Table.Id, EntityType = GetEntityType(c.Table) })
            .Select(g => g.First())
            .ToList();

        var newRelations = new List<ClipEntityTable>();
        int order = 1;

        // create new relations from context
        foreach (var ctx in allEntities)
        {
            var entityType = GetEntityType(ctx.Table);
            // An entity is marked as a key whenever it appears among the keys, even if the entry
            // kept above came from the regular entities.
            var isKey = keyEntities.Any(k => k.Table.Id == ctx.Table.Id && GetEntityType(k.Table) == entityType);

            newRelations.Add(new ClipEntityTable
            {
                ClipTableId = clipId,
                EntityId = ctx.Table.Id,
                EntityType = entityType,
                IsKey = isKey,
                IsVisible = ctx.IsVisible,
                IsPrivate = ctx.IsPrivate,
                Order = order++
            });
        }


        // Child rows are removed before their parent relation rows, and the relations are then
        // rebuilt from scratch instead of being compared.
        await _service.RemoveKeyDataBulk(beforeIds);
        await _service.RemoveTrackDataBulk(beforeIds);
        await _service.RemovePropertyDataBulk(beforeIds);

        if (beforeIds.Count > 0)
        {
            await _service.DeleteClipEntities(beforeIds);
        }

        await _service.AddClipEntities(newRelations);

        var keyData = new List<ClipEntityKeyTable>();
        var trackData = new List<ClipEntityTrackTable>();
        var propertyData = new List<PropertyObjectTable>();

        // rel.Id is read after AddClipEntities returns, and it becomes the ClipEntityId of the
        // key, track and property rows built below.
        foreach (var rel in newRelations)
        {
            // Key entity data
            if (rel.IsKey)
            {
                // The cast returns null when the matching key context does not implement
                // IKeyContext, and in that case no key data row is written.
                var ctx = keyEntities.FirstOrDefault(k => k.Table.Id == rel.EntityId && GetEntityType(k.Table) == rel.EntityType) as IKeyContext;
                if (ctx != null)
                {
                    keyData.Add(new ClipEntityKeyTable
                    {
                        ClipEntityId = rel.Id,
                        Segment = (int)ctx.SegmentType
                    });
                }
            }

            // Track data
            if (rel.EntityType == "Track")
            {
                // A track relation with no TrackContext among the regular entities, for example
                // one present only as a key, is recorded as active.
                var active = true;
                var trackCtx = context.Entities.OfType<TrackContext>().FirstOrDefault(t => t.Table.Id == rel.EntityId);
                if (trackCtx != null)
                    active = trackCtx.IsActiveInClip;

                trackData.Add(new ClipEntityTrackTable
                {
                    ClipEntityId = rel.Id,
                    IsActive = active
                });
            }

            // Property data
            if (rel.EntityType == "Object")
            {
                // The object's context is searched in four steps: placemark entities, object
                // entities, placemark keys, then object keys. The first match supplies the
                // properties.
                IEntityClipContext objCtx = context.Entities.OfType<PlacemarkContext>().FirstOrDefault(o => o.Table.Id == rel.EntityId);
                if (objCtx == null)
                {
                    objCtx = context.Entities.OfType<ObjectContext>().FirstOrDefault(o => o.Table.Id == rel.EntityId);
                    
                }
                if (objCtx == null)
                {
                    objCtx = context.Keys.OfType<PlacemarkContext>().FirstOrDefault(o => o.Table.Id == rel.EntityId);
                    
                }
                if (objCtx == null)
                {
                    objCtx = context.Keys.OfType<ObjectContext>().FirstOrDefault(o => o.Table.Id == rel.EntityId);
                    
                }
                if (objCtx != null)
                {
                    PropertyObjectTable? propertyTable = null;
                    {
                        if (objCtx is PlacemarkContext placemarkCtx)
                        {
                            propertyTable = placemarkCtx.PropertyObjectTable;
                        }
                        else if (objCtx is ObjectContext objectContext)
                        {
                            propertyTable = objectContext.PropertyObjectTable;
                        }
                    }

                    if (propertyTable != null)
                    {     
                        var isObject3D = await Is3DObject(rel.EntityId);
                        // A 3D object's properties belong to the object itself (OwnerType
                        // "Event"), are shared across clips, and are written immediately. Other
                        // objects get a per-relation copy owned by the clip relation (OwnerType
                        // "Clip"), written in bulk.
                        if (isObject3D)
                        {
                            var objectId = rel.EntityId;
                            var objectExists = await _service.GetObjectByIdRaw(objectId);
                            if (objectExists == null)
                                continue;
                            
                            var existingObjectProperty = (await _service.GetPropertyDataByOwner(objectId, "Event")).FirstOrDefault();
                            if (existingObjectProperty != null)
                            {
                                // The stored row takes in the context's values through
                                // MigrateProperties and keeps its own Id, so it is updated in
                                // place.
                                existingObjectProperty.MigrateProperties(propertyTable);
                                // The row stays the object's: the context's table may not name its owner yet
                                existingObjectProperty.OwnerId = objectId;
                                existingObjectProperty.OwnerType = "Event";
                                await _service.UpdatePropertyData(existingObjectProperty);
                            }
                            else
                            {
                                var clone = propertyTable.Clone();
                                clone.OwnerId = objectId;
                                clone.OwnerType = "Event";
                                clone.Id = 0;
                                await _service.SavePropertyData(clone);
                            }

                            if (objCtx is ObjectContext objectCtxInner)
                            {
                                var dbProperties = await _service.GetPropertyDataByOwner(objectId, "Event");
                                // The ObjectContext is pointed at the stored row, or at its own
                                // table if none is found, so it keeps referring to the object's
                                // shared properties.
                                objectCtxInner.PropertyObjectTable = dbProperties.FirstOrDefault() ?? propertyTable;
                            }
                            continue;
                        }
                        var toSave = propertyTable.Clone();
                        toSave.OwnerId = rel.Id;
                        toSave.OwnerType = "Clip";
                        // Each copy starts with Id zero and is inserted as a new row. The old
                        // per-relation rows were already removed by RemovePropertyDataBulk.
                        toSave.Id = 0;
                        propertyData.Add(toSave);
                    }
                }
            }
        }

        // The three child-row batches are written after all relations are processed. The lists may
        // be empty when the clip has no keys, tracks or non-3D objects.
        await _service.AddKeyDataBulk(keyData);
        await _service.AddTrackDataBulk(trackData);
        await _service.AddPropertyDataBulk(propertyData);
    }

    /// <summary>
    /// Maps a table to the type name stored in relation rows. Any table that is not a track, object
    /// or clip raises an ArgumentException, which aborts the calling save.
    /// </summary>
    private string GetEntityType(IEntityTable table)
    {
        return table switch
        {
            TrackTable => "Track",
            ObjectTable => "Object",
            ClipTable => "Clip",
            _ => throw new ArgumentException($"Unknown table type: {table.GetType().Name}")
        };
    }


    public async Task SaveClipVersions(ClipContext context)
    {
        int clipId = context.Table.Id;

        // Get current versions from context as dictionary by Id
        var currentVersions = context.Type switch
        {
            ClipType.CirclingAround => (await _service.GetCirclingAroundVersions(clipId)).Cast<IVersionableTable>(),
            ClipType.TrackFollowing => (await _service.GetTrackFollowingVersions(clipId)).Cast<IVersionableTable>(),
            ClipType.PointToPoint => (await _service.GetPtpVersions(clipId)).Cast<IVersionableTable>(),
            _ => Enumerable.Empty<IVersionableTable>()
        };

        var currentIds = new HashSet<int>(currentVersions.Select(v => v.Id));

        foreach (var version in context.Versions)
        {
            // Order is one plus the version's position in the list. Example: versions with Ids 6,
            // 0 and 4 get Orders 1, 2 and 3. Version 6 and version 4 are updated, and the new one
            // is added.
            version.Table.Order = context.Versions.IndexOf(version) + 1;
            version.Table.ClipTableId = clipId;

            switch (version)
            {
                case CirclingAroundContext circlingVersion:
                    if (circlingVersion.Table.Id <= 0)
                        await _service.AddCirclingAroundVersion((CirclingAroundTable)circlingVersion.Table);
                    else
                        await _service.UpdateCirclingAroundVersion((CirclingAroundTable)circlingVersion.Table);
                    break;

                case TrackFollowingContext trackVersion:
                    if (trackVersion.Table.Id <= 0)
                        await _service.AddTrackFollowingVersion((TrackFollowingTable)trackVersion.Table);
                    else
                        await _service.UpdateTrackFollowingVersion((TrackFollowingTable)trackVersion.Table);
                    break;

                case PointToPointContext p2pVersion:
                    if (p2pVersion.Table.Id <= 0)
                        await _service.AddPointToPointVersion((PtpTable)p2pVersion.Table);
                    else
                        await _service.UpdatePointToPointVersion((PtpTable)p2pVersion.Table);
                    break;
            }

            // Each Id seen in the context is removed from the stored set. With stored versions 4,
            // 5 and 6 and context versions 6, 0 and 4, only 5 is left, and it is deleted below.
            currentIds.Remove(version.Table.Id);
        }

        // Delete versions that are no longer present
        foreach (var id in currentIds)
        {
            // The clip type is passed along with the Id so that the delete can tell which version
            // table the Id belongs to.
            await _service.DeleteVersion(id, context.Type);
        }

    }

    public async Task<ClipContext> AddClipAsync(EventContext eventContext, ClipContext clip)
    {
        var isNew = clip.Table.Id <= 0;
        var clipTable = clip.Table;

        if (isNew)
        {
            clipTable.EventTableId = eventContext.EventTable.Id;
            // A new clip's Order is the event's current entity count. Example: an event with 3
            // entities gives the clip Order 3.
            clipTable.Order = eventContext.Entities.Count;
        }

        if (isNew)
        {
            var updated = await _service.AddClipToEvent(clipTable);
            // Only the returned Id is copied back into the caller's table. An existing clip is
            // returned without any database call.
            clip.Table.Id = updated.Id;
        }

        return clip;
    }
    
    /// <summary>
    /// Reports whether the stored object is a 3D object. It returns false when no object row is
    /// found, so a missing object is handled as a plain one.
    /// </summary>
    async Task<bool> Is3DObject(int objectId)
    {
        var obj = await _service.GetObjectByIdRaw(objectId);
        if (obj == null)
            return false;

        return obj.ObjectType == ObjectType.Object3D;
    }
}
