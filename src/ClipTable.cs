/*
 * sqlite-net row for a clip, linked to an event by the indexed EventTableId.
 */
using SQLite;

public class ClipTable : IEntityTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int EventTableId { get; set; }
    public int Order { get; set; }
    public string Name { get; set; }
    public string PrefabId { get; set; }

    public int      ClipType      { get; set; }
    public int?     LastVersionId { get; set; }
    /// <summary>
    /// Shallow copy that keeps Id, so the copy still refers to the same row.
    /// </summary>
    public IEntityTable Clone()  => (IEntityTable)MemberwiseClone();
}
