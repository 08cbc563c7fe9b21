/// <summary>
/// The two kinds of route: over the ground or through the air.
/// </summary>
public enum RouteType
{
    Ground,
    Air
}
