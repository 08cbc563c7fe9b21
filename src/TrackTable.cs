/*
 * sqlite-net row for a track under an event. IsActive starts true on new instances, and Clone is a
 * shallow copy that keeps Id.
 */
using SQLite;

public class TrackTable : IEntityTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int EventTableId { get; set; }
    public int Order { get; set; }
    public string Name { get; set; }
    public string PrefabId { get; set; }

    public RouteType Type { get; set; }
    public float Distance { get; set; }
    public bool IsActive { get; set; } = true;

    public IEntityTable Clone() => (IEntityTable)MemberwiseClone();
}
