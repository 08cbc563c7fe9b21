/*
 * sqlite-net row storing an active flag for one clip entity row.
 */
using SQLite;

public class ClipEntityTrackTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int ClipEntityId { get; set; }
    public bool IsActive { get; set; }
}
