/// <summary>
/// Kind of an explorer entry; stored as an int in EventTable.LastEntityType.
/// </summary>
public enum ExplorerEntityType
{
    Object,
    Track,
    Clip,
    Event
}
