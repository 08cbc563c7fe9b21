/*
 * sqlite-net row for one clip's settings, found by the indexed ClipTableId, with integer altitude,
 * flight, pause and clip times.
 */
using SQLite;

public class PtpTable : IVersionableTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int ClipTableId { get; set; }
    public int Order { get; set; }
    public int Altitude { get; set; }
    public int FlightDuration { get; set; }
    public int PauseDuration { get; set; }
    public int ClipTime { get; set; }
}
