/// <summary>
/// The control points of a Bezier segment; the builders that make one set none.
/// </summary>
public struct BezierControlPointsData
{
}
