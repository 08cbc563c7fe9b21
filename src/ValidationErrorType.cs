/// <summary>
/// Validation error kinds: a missing track or start point, or bad breaking points at the start or
/// end.
/// </summary>
public enum ValidationErrorType
{
    NoTrack,
    NoStartPoint,
    InvalidBreakingPointsStart,
    InvalidBreakingPointsEnd
}
