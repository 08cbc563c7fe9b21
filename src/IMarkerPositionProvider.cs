/// <summary>
/// Converts a progress value to a time, and rewinds to a time.
/// </summary>
public interface IMarkerPositionProvider
{
    void Rewind(float time);
    float GetTimeFromProgress(float progress);
}
