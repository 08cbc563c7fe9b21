/// <summary>
/// Picks the explorer entity type from the table's runtime type; any other table, null included,
/// becomes Event.
/// </summary>
public class ExplorerConverter
{
    public static ExplorerEntityType GetEntityType(IEntityTable table)
    {
        return table switch
        {
            ObjectTable _ => ExplorerEntityType.Object,
            TrackTable _ => ExplorerEntityType.Track,
            ClipTable _ => ExplorerEntityType.Clip,
            _ => ExplorerEntityType.Event
        };
    }
}
