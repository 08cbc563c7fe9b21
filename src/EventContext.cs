using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An event with its entities (objects, placemarks, tracks and clips) in display order. Each
/// entity's Table.Order is its place in the list.
/// </summary>
public class EventContext
{
    public EventTable EventTable { get; private set; }
    public List<IEntityContext> Entities { get; }

    public EventContext(EventTable eventTable) : this(eventTable, new List<IEntityContext>())
    {
    }

    public EventContext(EventTable eventTable, List<IEntityContext> entities)
    {
        EventTable = eventTable;
        Entities = entities ?? new List<IEntityContext>();
    }

    /// <summary>
    /// Replaces the row, e.g. by the one saved to the database, and points the entities at it.
    /// </summary>
    public void SetEventTable(EventTable eventTable)
    {
        EventTable = eventTable;
        foreach (var entity in Entities)
            entity.Table.EventTableId = eventTable.Id;
    }

    /// <summary>
    /// Appends the entity to the event, after the last one. The event keeps no time range of its
    /// own (EventTable has no such columns), so updateTimeRange changes nothing here.
    /// </summary>
    public void AddEntity(IEntityContext entity, bool updateTimeRange)
    {
        if (entity == null || IndexOf(entity) >= 0) return;

        entity.Table.EventTableId = EventTable.Id;
        entity.Table.Order = Entities.Count == 0 ? 0 : Entities.Max(e => e.Table.Order) + 1;
        Entities.Add(entity);
    }

    public void RemoveEntities(List<IEntityContext> entities)
    {
        foreach (var entity in entities)
        {
            int index = IndexOf(entity);
            if (index >= 0)
                Entities.RemoveAt(index);
        }
        Renumber();
    }

    /// <summary>
    /// Puts the entities in Table.Order; equal orders keep their places.
    /// </summary>
    public void ApplySorting()
    {
        var sorted = Entities.OrderBy(e => e.Table.Order).ToList();
        Entities.Clear();
        Entities.AddRange(sorted);
    }

    public void ReorderEntity(IEntityContext entity, int newIndex)
    {
        int index = IndexOf(entity);
        if (index < 0) return;

        var item = Entities[index];
        Entities.RemoveAt(index);
        Entities.Insert(Math.Clamp(newIndex, 0, Entities.Count), item);
        Renumber();
    }

    public void UpdateEntity(IEntityContext existing, IEntityContext changed)
    {
        int index = IndexOf(existing);
        if (index >= 0)
            Entities[index] = changed;
    }

    /// <summary>
    /// Remembers the entity so that reopening the event selects it again.
    /// </summary>
    public void SetLastClickedEntity(IEntityContext entity)
    {
        EventTable.LastEntityId = entity?.Table.Id;
        EventTable.LastEntityType = entity == null ? null : ExplorerConverter.GetEntityType(entity.Table);
    }

    /// <summary>
    /// The centre of the extent of the entities that have a place; default when none has.
    /// </summary>
    public GeoPoint GetCoordinate() => GetCenter(Entities.Select(e => e.GetCoordinate()));

    internal static GeoPoint GetCenter(IEnumerable<GeoPoint> points)
    {
        var valid = points.Where(p => p.IsValid()).ToList();
        if (valid.Count == 0) return default;

        return new GeoPoint(
            (valid.Min(p => p.Longitude) + valid.Max(p => p.Longitude)) / 2,
            (valid.Min(p => p.Latitude) + valid.Max(p => p.Latitude)) / 2);
    }

    // The same instance, or else the entity with the same row (Id and context type).
    private int IndexOf(IEntityContext entity)
    {
        int index = Entities.IndexOf(entity);
        if (index >= 0 || entity == null || entity.Table.Id <= 0) return index;
        return Entities.FindIndex(e => e.Table.Id == entity.Table.Id && e.GetType() == entity.GetType());
    }

    private void Renumber()
    {
        for (int i = 0; i < Entities.Count; i++)
            Entities[i].Table.Order = i;
    }
}
