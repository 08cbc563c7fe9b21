public enum ValidationErrorType
{
    NoTrack,
    NoStartPoint,
    NoFinishPoint,
    InvalidBreakingPointsStart,
    InvalidBreakingPointsEnd
}
