/// <summary>
/// What the map's view is doing, read by the camera flights and the recorder.
/// </summary>
public static class MonitorState
{
    public static bool IsTilesLoading { get; set; }
    public static int CurrentLOD { get; set; }
    public static float ScreenTime { get; set; }
}
