/// <summary>
/// Kind of a clip; stored as an int in ClipTable.ClipType.
/// </summary>
public enum ClipType
{
    Points,
    TrackFollowing,
    CirclingAround,
    PointToPoint
}
