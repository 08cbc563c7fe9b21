using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A clip of an event: the event's entities as the clip shows them, the clip's key points in
/// route order, and its versions. The entity and key instances are the event's own, but for the placemarks
/// of a saved clip, which share the event's row and hold the clip's properties.
/// </summary>
public class ClipContext : IEntityContext
{
    public ClipTable Table { get; }
    IEntityTable IEntityContext.Table => Table;
    public EventTable EventTable { get; }
    public ClipType Type => (ClipType)Table.ClipType;

    public List<IEntityClipContext> Entities { get; }
    public List<IKeyContext> Keys { get; }
    public List<IVersionContext> Versions { get; } = new List<IVersionContext>();
    public IVersionContext CurrentVersion { get; private set; }
    /// <summary>
    /// The entities selected in the event when the clip was created.
    /// </summary>
    public List<IEntityClipContext> SelectedEntitiesFromEvent { get; set; } = new List<IEntityClipContext>();

    public bool IsFlashlightMode { get; set; }
    public bool IsValidClip { get; set; }

    public ClipContext(EventTable eventTable, ClipTable table, List<IEntityClipContext> entities, List<IKeyContext> keys = null)
    {
        EventTable = eventTable;
        Table = table;
        Entities = entities ?? new List<IEntityClipContext>();
        Keys = keys ?? new List<IKeyContext>();
    }

    /// <summary>
    /// The centre of the extent of the keys and entities that have a place.
    /// </summary>
    public GeoPoint GetCoordinate() =>
        EventContext.GetCenter(Keys.Cast<IEntityContext>().Concat(Entities).Select(e => e.GetCoordinate()));

    public void AddEntities(List<IEntityClipContext> entities)
    {
        foreach (var entity in entities)
        {
            if (!Entities.Contains(entity) && !(entity is IKeyContext key && Keys.Contains(key)))
                Entities.Add(entity);
        }
    }

    public void AddKeys(List<IKeyContext> keys)
    {
        foreach (var key in keys)
        {
            if (!Keys.Contains(key))
                Keys.Add(key);
        }
    }

    public void RemoveEntity(IEntityClipContext entity)
    {
        Entities.Remove(entity);
        SelectedEntitiesFromEvent.Remove(entity);
    }

    public void RemoveKey(IKeyContext key)
    {
        Keys.Remove(key);
        SelectedEntitiesFromEvent.Remove(key);
    }

    public void ReorderEntity(IEntityClipContext entity, int newIndex) => Move(Entities, entity, newIndex);

    public void ReorderKey(IKeyContext key, int newIndex) => Move(Keys, key, newIndex);

    /// <summary>
    /// Makes the entity a key at newIndex, clamped to the keys there are.
    /// </summary>
    public void MoveEntityToKeys(IKeyContext key, int newIndex)
    {
        Entities.Remove(key);
        Keys.Remove(key);
        Keys.Insert(Math.Clamp(newIndex, 0, Keys.Count), key);
    }

    /// <summary>
    /// Makes the key a plain entity at newIndex, clamped to the entities there are.
    /// </summary>
    public void MoveKeyToEntities(IKeyContext key, int newIndex)
    {
        Keys.Remove(key);
        Entities.Remove(key);
        Entities.Insert(Math.Clamp(newIndex, 0, Entities.Count), key);
    }

    /// <summary>
    /// Puts the keys in route order (start first, finish last; the others keep their order).
    /// The entities keep the order they were given.
    /// </summary>
    public void ApplySortingForAll()
    {
        var sorted = Keys.OrderBy(k => k.SegmentType == SegmentType.StartPoint ? 0 : k.SegmentType == SegmentType.FinishPoint ? 2 : 1).ToList();
        Keys.Clear();
        Keys.AddRange(sorted);
    }

    public void AddVersion(IVersionContext version)
    {
        if (!Versions.Contains(version))
            Versions.Add(version);
    }

    public void AddVersions(List<IVersionContext> versions)
    {
        foreach (var version in versions)
            AddVersion(version);
    }

    public void RemoveVersion(IVersionContext version)
    {
        Versions.Remove(version);

        if (CurrentVersion == version)
            CurrentVersion = null;

        if (version != null && Table.LastVersionId == version.Table.Id)
            Table.LastVersionId = null;
    }

    /// <summary>
    /// Null means the parameters were edited and match no version. A saved version is also
    /// recorded in ClipTable.LastVersionId, so that reopening the clip selects it.
    /// </summary>
    public void SetCurrentVersion(IVersionContext version)
    {
        CurrentVersion = version;

        if (version != null && version.Table.Id > 0)
            Table.LastVersionId = version.Table.Id;
    }

    private static void Move<T>(List<T> list, T item, int newIndex)
    {
        if (!list.Remove(item)) return;
        list.Insert(Math.Clamp(newIndex, 0, list.Count), item);
    }
}
