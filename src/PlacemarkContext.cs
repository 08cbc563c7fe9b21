/// <summary>
/// A placemark of an event: its object row and its display properties.
/// </summary>
public class PlacemarkContext : IKeyContext
{
    public ObjectTable Table { get; }
    IEntityTable IEntityContext.Table => Table;
    public PropertyObjectTable PropertyObjectTable { get; set; }

    public bool IsVisible { get; set; } = true;
    public bool IsPrivate { get; set; }
    public bool IsClipOwner { get; set; }
    public SegmentType SegmentType { get; set; }

    public PlacemarkContext() : this(new ObjectTable { ObjectType = ObjectType.Placemark }, null)
    {
    }

    public PlacemarkContext(ObjectTable table, PropertyObjectTable propertyObjectTable)
    {
        Table = table;
        PropertyObjectTable = propertyObjectTable;
    }

    public GeoPoint GetCoordinate() => new GeoPoint(Table.Longitude, Table.Latitude, Table.Altitude);

    /// <summary>
    /// Copies every column but Id and PrefabId (ObjectTable.MigrateProperties) and keeps this
    /// object's kind.
    /// </summary>
    public void MigrateTable(ObjectTable from)
    {
        var objectType = Table.ObjectType;
        Table.MigrateProperties(from);
        Table.ObjectType = objectType;
    }

    public void MigratePropertiesTable(PropertyObjectTable from)
    {
        if (from == null) return;

        if (PropertyObjectTable == null)
            PropertyObjectTable = from.Clone();
        else
            PropertyObjectTable.MigrateProperties(from);
    }
}
