/*
 * Samples a polyline by distance travelled. Build stores the points with running lengths, and
 * Sample turns a 0–1 progress into the point that far along.
 */
using System.Collections.Generic;
using Unity.Mathematics;

public class PathSampler
{
    readonly List<double3> _path = new();
    readonly List<float>   _cum  = new();
    float                  _total;

    public float TotalLength => _total;

    /// <summary>
    /// With fewer than two points the sampler is left empty, and Sample then returns the zero
    /// vector.
    /// </summary>
    public void Build(List<double3> positions)
    {
        _path.Clear();
        _cum.Clear();

        if (positions == null || positions.Count < 2)
        {
            _total = 0;
            return;
        }

        _path.AddRange(positions);
        float acc = 0;
        _cum.Add(0);

        for (int i = 1; i < positions.Count; i++)
        {
            acc += (float)math.distance(positions[i - 1], positions[i]);
            _cum.Add(acc);
        }

        _total = acc;
    }

    /// <summary>
    /// Example: points (0,0,0), (3,0,0), (3,4,0) give running lengths 0, 3, 7. Progress 0.5 gives t
    /// = 3.5, which falls in the second segment with p = 0.125, so the result is (3,0.5,0).
    /// </summary>
    public double3 Sample(float progress)
    {
        if (_path.Count == 0 || _total <= 0)
            return default;

        progress = math.clamp(progress, 0f, 1f);
        float t = progress * _total;

        for (int i = 1; i < _cum.Count; i++)
        {
            if (t <= _cum[i])
            {
                // A zero-length segment returns its start point instead of dividing by zero.
                float p = _cum[i] > _cum[i - 1] ? math.unlerp(_cum[i - 1], _cum[i], t) : 0;
                return math.lerp(_path[i - 1], _path[i], p);
            }
        }

        return _path[^1];
    }
}
