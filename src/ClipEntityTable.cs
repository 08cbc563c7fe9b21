/*
 * sqlite-net row placing one entity in a clip: EntityId together with the indexed EntityType
 * string identify the entity, and Order sorts it.
 */
using SQLite;

public class ClipEntityTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int ClipTableId { get; set; }
    public int EntityId { get; set; }
    [Indexed] public string EntityType { get; set; }
    public bool IsKey { get; set; }
    public bool IsVisible { get; set; }
    public bool IsPrivate { get; set; }
    public int Order { get; set; }
}
