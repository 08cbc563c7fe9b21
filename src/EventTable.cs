/*
 * sqlite-net row for an event under a user, found by the indexed UserTableId. Both last-entity
 * fields are nullable, and the bootstrap's connections store CreatedAt as ticks.
 */
using System;
using SQLite;

public class EventTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int UserTableId { get; set; }
    public int Order { get; set; }
    public int? LastEntityId { get; set; }
    public ExplorerEntityType? LastEntityType { get; set; }
    public string Name { get; set; }
    public DateTime CreatedAt { get; set; }
}
