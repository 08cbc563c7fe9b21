using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

namespace Processing.CameraCore
{
    /// <summary>
    /// The camera's flight along a route. The route is cut down to the bends the camera sees from
    /// its altitude, and the camera flies it at that altitude, CameraSettings.DistanceOffset behind
    /// the point it looks at. ZigZagWayGenerator adds the turn points, their times and turn angles; a
    /// Bezier curve through them is sampled in PointsPerSegment steps a segment, the join points
    /// shared. With the ouverture and final, the flight starts as far again behind and ends above the
    /// end of the route.
    /// </summary>
    public class TrackFollowingCameraCore
    {
        // TimelineDataFiller and MapMover read the path in steps of this many points a segment.
        private const int PointsPerSegment = 51;
        // The camera is this many altitudes behind the point it looks at, as CameraSettings has it.
        private const float DistanceFactor = 1.8f;
        // Bends of the route within this share of the altitude are flown straight.
        private const float SimplifyFactor = 0.5f;

        private readonly TrackFollowingProcessing _processing;
        private readonly BezierCurveGenerator _curveGenerator = new BezierCurveGenerator();
        private readonly BezierDataCreator _bezierDataCreator = new BezierDataCreator();

        public TrackFollowingCameraCore(TrackFollowingProcessing processing, LineCreator lineCreator)
        {
            _processing = processing;
        }

        /// <summary>
        /// The sampled camera path, one BezierData a segment (cumulative times ending at time, plus
        /// the ouverture and final times when they are on), the turns, and the camera points.
        /// </summary>
        public (List<double3>, List<BezierData>, List<ZigZagData>, List<double3>) GenerateBezierPoints(float altitude, List<double3> positions, float time)
        {
            List<double3> cameraPoints = GetCameraPoints(altitude, positions);
            List<ZigZagData> zigZagDatas = new ZigZagWayGenerator().GetZigZagData(cameraPoints, time);
            List<double3> path = SampleCurve(zigZagDatas);

            bool withUvertureAndFinal = _processing.WithUvertureAndFinal;
            double3 uverturePosition = path[0];
            double3 finalPosition = path[^1];
            if (withUvertureAndFinal)
            {
                double distance = altitude * DistanceFactor;
                uverturePosition = path[0] - Direction(cameraPoints, 0) * distance;
                finalPosition = path[^1] + Direction(cameraPoints, cameraPoints.Count - 1) * distance;
                path = Line(uverturePosition, path[0]).Concat(path.Skip(1)).Concat(Line(path[^1], finalPosition).Skip(1)).ToList();
            }

            List<BezierData> bezierDatas = _bezierDataCreator.GetBezierAnchorsData(zigZagDatas, uverturePosition, finalPosition,
                withUvertureAndFinal, _processing.UvertureTime, _processing.FinishTime, time);
            return (path, bezierDatas, zigZagDatas, cameraPoints);
        }

        /// <summary>
        /// The sampled camera path over the whole clip time, without ouverture and final, and its turns.
        /// </summary>
        public List<double3> GetMathematicBesierPoints(float altitude, out List<ZigZagData> zigZagDatas, List<double3> positions)
        {
            zigZagDatas = new ZigZagWayGenerator().GetZigZagData(GetCameraPoints(altitude, positions), _processing.GeneralClipTime);
            return SampleCurve(zigZagDatas);
        }

        // The camera trails the point it looks at by the distance, along the route (before the start,
        // along the route's first direction), at the altitude above it: from the distance behind the
        // start to the distance before the end.
        private static List<double3> GetCameraPoints(float altitude, List<double3> positions)
        {
            List<double3> points = Simplify(positions, altitude * SimplifyFactor);
            double distance = altitude * DistanceFactor;
            double3 firstDirection = Direction(points, 0);
            var path = new List<double3> { points[0] - firstDirection * distance };
            double end = MathHelper.GetDouble3Length(points) - distance;
            if (end <= 0)
            {
                if (end > -distance) path.Add(points[0] + firstDirection * end);
            }
            else
            {
                double along = 0;
                for (int i = 0; ; i++)
                {
                    path.Add(points[i]);
                    double next = along + math.distance(points[i], points[i + 1]);
                    if (next >= end)
                    {
                        path.Add(math.lerp(points[i], points[i + 1], (end - along) / (next - along)));
                        break;
                    }
                    along = next;
                }
            }
            return path.Select(p => p + math.normalize(p) * altitude).ToList();
        }

        // Douglas-Peucker: keeps the ends and every point farther than the tolerance from the chord
        // of the points kept around it; repeated points go.
        private static List<double3> Simplify(List<double3> positions, double tolerance)
        {
            List<double3> points = positions.Where((p, i) => i == 0 || math.any(p != positions[i - 1])).ToList();
            bool[] keep = new bool[points.Count];
            keep[0] = keep[^1] = true;
            var ranges = new Stack<(int first, int last)>();
            ranges.Push((0, points.Count - 1));
            while (ranges.Count > 0)
            {
                var (first, last) = ranges.Pop();
                int farthest = -1;
                double max = tolerance;
                for (int i = first + 1; i < last; i++)
                {
                    double d = DistanceToChord(points[i], points[first], points[last]);
                    if (d > max)
                    {
                        max = d;
                        farthest = i;
                    }
                }
                if (farthest < 0) continue;
                keep[farthest] = true;
                ranges.Push((first, farthest));
                ranges.Push((farthest, last));
            }
            return points.Where((p, i) => keep[i]).ToList();
        }

        private static double DistanceToChord(double3 p, double3 a, double3 b)
        {
            double3 ab = b - a;
            double t = math.lengthsq(ab) > 0 ? math.clamp(math.dot(p - a, ab) / math.lengthsq(ab), 0, 1) : 0;
            return math.distance(p, a + ab * t);
        }

        // The level direction of travel at point i (towards the next point, at the last from the
        // previous one); north when there is none.
        private static double3 Direction(List<double3> points, int i)
        {
            double3 up = math.normalize(points[i]);
            double3 along = points.Count < 2 ? double3.zero : i < points.Count - 1 ? points[i + 1] - points[i] : points[i] - points[i - 1];
            along -= up * math.dot(along, up);
            if (math.lengthsq(along) > 0) return math.normalize(along);
            double3 north = new double3(0, 1, 0);
            return math.normalize(north - up * math.dot(north, up));
        }

        // Catmull-Rom tangents make the curve smooth through every turn point.
        private List<double3> SampleCurve(List<ZigZagData> zigZagDatas)
        {
            List<double3> points = zigZagDatas.Select(z => z.Position).ToList();
            var curve = new List<double3> { points[0] };
            for (int i = 0; i < points.Count - 1; i++)
            {
                double3 control1 = points[i] + Tangent(points, i) * (1.0 / 3);
                double3 control2 = points[i + 1] - Tangent(points, i + 1) * (1.0 / 3);
                curve.AddRange(_curveGenerator.GenerateBezierSegment(points[i], points[i + 1], control1, control2, PointsPerSegment).Skip(1));
            }
            return curve;
        }

        private static double3 Tangent(List<double3> points, int i)
        {
            int before = System.Math.Max(i - 1, 0);
            int after = System.Math.Min(i + 1, points.Count - 1);
            return after == before ? double3.zero : (points[after] - points[before]) * (1.0 / (after - before));
        }

        private static IEnumerable<double3> Line(double3 from, double3 to) =>
            Enumerable.Range(0, PointsPerSegment + 1).Select(i => math.lerp(from, to, (double)i / PointsPerSegment));
    }
}
