using System;
using System.Collections.Generic;
using PeldarenGIS.Geointerface;

/// <summary>
/// The map objects of each event, by event id and then by (entity row id, context type).
/// </summary>
public class SceneObjectsStorage
{
    public Dictionary<int, Dictionary<(int, Type), EntityConnection>> SceneEntities { get; } = new();

    public bool TryGetEntity(IEntityContext context, out EntityConnection connection)
    {
        connection = null;
        return SceneEntities.TryGetValue(context.Table.EventTableId, out var entities)
               && entities.TryGetValue(Key(context), out connection);
    }

    internal static (int, Type) Key(IEntityContext context) => (context.Table.Id, context.GetType());
}
