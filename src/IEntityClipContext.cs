/// <summary>
/// An event entity that can also be shown in a clip. The same instance serves the event and its
/// clips, but for a saved clip's placemark: that shares the event's row and holds the clip's properties.
/// </summary>
public interface IEntityClipContext : IEntityContext
{
    bool IsVisible { get; set; }
    bool IsPrivate { get; set; }
    bool IsClipOwner { get; set; }

    /// <summary>
    /// Takes over the place of the entity whose table is given (event, order, name, position),
    /// keeping its own row key.
    /// </summary>
    void MigrateTable(ObjectTable from);
    void MigratePropertiesTable(PropertyObjectTable from);
}
