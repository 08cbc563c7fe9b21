using System.Collections.Generic;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Elevation;
using Esri.GameEngine.Geometry;
using UnityEngine;

/// <summary>
/// Ground elevations from the map's elevation provider.
/// </summary>
public class ElevationHelper : MonoBehaviour
{
    private const int TimeoutMilliseconds = 5000;

    [SerializeField] private ArcGISMapComponent arcGISMapComponent;

    /// <summary>
    /// One point per input point, in order: the same place at its ground elevation plus the offset
    /// (NaN where the provider did not answer in time).
    /// </summary>
    public async Task<List<ArcGISPoint>> GetPointsWithElevationAsync(List<ArcGISPoint> points, float offset, int pointSpacing)
    {
        var result = new List<ArcGISPoint>(points.Count);
        foreach (var point in points)
        {
            var answer = new TaskCompletionSource<ArcGISPoint>();
            var monitor = new ArcGISElevationMonitor(point, ArcGISElevationMode.SceneMinimumElevation, offset);
            monitor.PositionChanged += p => answer.TrySetResult(p);
            arcGISMapComponent.View.ElevationProvider.RegisterMonitor(monitor);

            var done = await Task.WhenAny(answer.Task, Task.Delay(TimeoutMilliseconds));
            arcGISMapComponent.View.ElevationProvider.UnregisterMonitor(monitor);

            result.Add(done == answer.Task
                ? new ArcGISPoint(point.X, point.Y, answer.Task.Result.Z, point.SpatialReference)
                : new ArcGISPoint(point.X, point.Y, double.NaN, point.SpatialReference));
        }
        return result;
    }
}
