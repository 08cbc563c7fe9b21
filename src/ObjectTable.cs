/*
 * sqlite-net row for an object under an event, with position, asset, image and enum-type fields.
 * MigrateProperties copies content from another row. Equals and GetHashCode use the same twelve
 * properties, so they stay consistent. Clone makes a shallow copy.
 */
using System;
using SQLite;

public class ObjectTable : IEntityTable, IEquatable<ObjectTable>
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int EventTableId { get; set; }
    public ObjectType ObjectType { get; set; }
    public int Order { get; set; }
    public string AssetBundleName { get; set; }
    public string Name { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public string ImageUrl { get; set; }
    /// <summary>
    /// Stored in a column explicitly named ImageData; sqlite-net writes byte[] as a blob.
    /// </summary>
    [Column("ImageData")] public byte[] ImageData { get; set; }
    public string PrefabId { get; set; }

    /// <summary>
    /// Copies every property except Id and PrefabId, so the target keeps its row identity and
    /// prefab. ImageData is copied by reference, leaving both objects sharing one array. A null
    /// source changes nothing.
    /// </summary>
    public void MigrateProperties(ObjectTable from)
    {
        if (from == null) return;
        EventTableId = from.EventTableId;
        ObjectType     = from.ObjectType;
        Order          = from.Order;
        AssetBundleName = from.AssetBundleName;
        Name           = from.Name;
        Latitude       = from.Latitude;
        Longitude      = from.Longitude;
        Altitude       = from.Altitude;
        ImageUrl       = from.ImageUrl;
        ImageData      = from.ImageData;
    }

    /// <summary>
    /// ImageData is compared with object.Equals, so two distinct arrays holding equal bytes count
    /// as different. The doubles use Equals, so NaN matches NaN.
    /// </summary>
    public bool Equals(ObjectTable other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Id == other.Id
            && EventTableId == other.EventTableId
            && ObjectType == other.ObjectType
            && Order == other.Order
            && AssetBundleName == other.AssetBundleName
            && Name == other.Name
            && Latitude.Equals(other.Latitude)
            && Longitude.Equals(other.Longitude)
            && Altitude.Equals(other.Altitude)
            && ImageUrl == other.ImageUrl
            && Equals(ImageData, other.ImageData)
            && PrefabId == other.PrefabId;
    }
    public override bool Equals(object obj)
    { if (obj is null) return false; if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((ObjectTable)obj); }
    /// <summary>
    /// Hashes ImageData by array identity, matching Equals. Every hashed field is mutable, so don't
    /// change an instance while it is a key in a hash set or dictionary.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Id);
        hash.Add(EventTableId);
        hash.Add(ObjectType);
        hash.Add(Order);
        hash.Add(AssetBundleName);
        hash.Add(Name);
        hash.Add(Latitude);
        hash.Add(Longitude);
        hash.Add(Altitude);
        hash.Add(ImageUrl);
        hash.Add(ImageData);
        hash.Add(PrefabId);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Shallow copy: the clone shares the original's ImageData array.
    /// </summary>
    public IEntityTable Clone() => (IEntityTable)MemberwiseClone();
}
