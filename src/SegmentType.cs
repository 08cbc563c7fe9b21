/// <summary>
/// Role of a key point on a followed track; stored as an int in ClipEntityKeyTable.Segment.
/// The values run in route order, which ClipContext uses to sort the keys.
/// </summary>
public enum SegmentType
{
    None,
    StartPoint,
    BreakingPoint,
    FinishPoint
}
