/*
 * Row type mapped by sqlite-net to its own table. Each row hangs off a clip through the indexed
 * ClipTableId and is sorted by Order, with whole-number angles, altitude and ClipTime.
 */
using SQLite;

public class CirclingAroundTable : IVersionableTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int ClipTableId { get; set; }
    public int Order { get; set; }
    public int Radius { get; set; }
    public int FlightAngle { get; set; }
    public int StartAngle { get; set; }
    public int Altitude { get; set; }
    public int SideTilt { get; set; }
    public bool Reverse { get; set; }
    public bool SmoothEase { get; set; }
    public float LabelsAppear { get; set; }
    public int ClipTime { get; set; }
}
