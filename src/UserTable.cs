/*
 * sqlite-net user row; LastEventId is nullable, and the bootstrap seeds it as null.
 */
using SQLite;

public class UserTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    public string Name { get; set; }
    public int? LastEventId { get; set; }
}
