/*
 * sqlite-net row for one point of a track, found by the indexed TrackTableId and ordered by Order.
 */
using SQLite;

public class PointTable
{
    [PrimaryKey, AutoIncrement] public int Id { get; set; }
    [Indexed] public int TrackTableId { get; set; }
    public int Order { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
}
