/// <summary>
/// Import mode passed to FileManager.OpenFiles; None is the zero value.
/// </summary>
public enum KMLDataMode
{
    None,
    Track,
    Zoom,
    PointToPoint,
    Circling
}
