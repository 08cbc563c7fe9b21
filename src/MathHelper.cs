using System.Collections.Generic;
using Unity.Mathematics;

public static class MathHelper
{
    /// <summary>
    /// The point of the list nearest to the position, and its index (-1 for an empty list).
    /// </summary>
    public static (double3 closestPoint, int closestIndex) FindClosestPoint(double3 position, List<double3> points)
    {
        int closestIndex = -1;
        double best = double.MaxValue;
        for (int i = 0; i < points.Count; i++)
        {
            double d = math.lengthsq(position - points[i]);
            if (d < best)
            {
                best = d;
                closestIndex = i;
            }
        }
        return (closestIndex >= 0 ? points[closestIndex] : double3.zero, closestIndex);
    }

    /// <summary>
    /// The length of the polyline.
    /// </summary>
    public static float GetDouble3Length(List<double3> points)
    {
        double length = 0;
        for (int i = 1; i < points.Count; i++)
        {
            length += math.distance(points[i - 1], points[i]);
        }
        return (float)length;
    }

    /// <summary>
    /// How long a ground point stays in view, in seconds: the camera's distance from the start of
    /// the route (the point it first looks at) over its mean speed through the turns. A turn's Time
    /// is when the camera reaches the next turn, so the second last turn's Time is the whole flight.
    /// </summary>
    public static float CalculateScreenTime(List<double3> cameraPoints, List<ZigZagData> turns, double3 routeStart)
    {
        if (turns == null || turns.Count < 2 || cameraPoints == null || cameraPoints.Count == 0)
        {
            return 0f;
        }

        double length = 0;
        for (int i = 1; i < turns.Count; i++)
        {
            length += math.distance(turns[i].Position, turns[i - 1].Position);
        }
        double time = turns[turns.Count - 2].Time;
        if (length <= 0 || time <= 0)
        {
            return 0f;
        }
        return (float)(math.distance(cameraPoints[0], routeStart) * time / length);
    }
}
