/*
 * sqlite-net row for one clip's track-following settings, found by the indexed ClipTableId. Unlike
 * the circling row, LabelsAppear here is an int.
 */
using SQLite;

public class TrackFollowingTable : IVersionableTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int ClipTableId { get; set; }
    public int Order { get; set; }
    public int SideViewAngle { get; set; }
    public int TiltAngle { get; set; }
    public int LabelsAppear { get; set; }
    public int Altitude { get; set; }
    public bool OuvertureFinal { get; set; }
    public int ClipTime { get; set; }
}
