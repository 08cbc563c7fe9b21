/*
 * sqlite-net row tied to a clip entity row; Segment may be null.
 */
using SQLite;

public class ClipEntityKeyTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int ClipEntityId { get; set; }
    public int? Segment { get; set; }
}
