/// <summary>
/// A placemark's style state, adding one text field to StyleState.
/// </summary>
public class PlacemarkStyleState : StyleState
{
    public string Lable;
}
