using Unity.Mathematics;

/// <summary>
/// The two control points of a cubic Bezier segment.
/// </summary>
public struct BezierControlPointsData
{
    public double3 ControlPoint1;
    public double3 ControlPoint2;
}
