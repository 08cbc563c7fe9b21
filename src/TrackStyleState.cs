/// <summary>
/// Adds IsActive; TrackStyleController draws inactive tracks in a faded colour.
/// </summary>
public class TrackStyleState : StyleState
{
    public bool IsActive = true;
}
