using System.Collections.Generic;
using Unity.Mathematics;

public class BezierCurveGenerator
{
    /// <summary>
    /// Samples the cubic Bezier curve from start to end with the two control points, in
    /// segments + 1 points, both ends included.
    /// </summary>
    public List<double3> GenerateBezierSegment(double3 start, double3 end, double3 control1, double3 control2, int segments)
    {
        var points = new List<double3>(segments + 1);
        for (int i = 0; i <= segments; i++)
        {
            double t = (double)i / segments;
            double u = 1 - t;
            points.Add(u * u * u * start + 3 * u * u * t * control1 + 3 * u * t * t * control2 + t * t * t * end);
        }
        return points;
    }
}
