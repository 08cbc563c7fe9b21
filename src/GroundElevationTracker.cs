/*
 * Tracks the ground elevation under this object's ArcGIS location by keeping one elevation monitor
 * registered with the map's elevation provider. Update re-creates the monitor only when X or Y
 * changes. The monitor's callback writes the height that GetElevation returns.
 */
using UnityEngine;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Elevation;

public class GroundElevationTracker : MonoBehaviour
{
    /// <summary>
    /// Stays 0 until the first monitor callback arrives.
    /// </summary>
    private double _groundElevation;

    private ArcGISMapComponent map;
    private ArcGISLocationComponent location;
    private ArcGISElevationMonitor monitor;

    private double lastX;
    private double lastY;
    private bool initialized = false;

    public double GetElevation => _groundElevation;

    private void Awake()
    {
        map = FindObjectOfType<ArcGISMapComponent>();
        location = GetComponent<ArcGISLocationComponent>();
    }

    private void Update()
    {
        //Оптимизируем
        if (RecorderController.IsRecording == true)
            return;

        // Altitude changes are ignored; only a horizontal move, or the first frame, re-registers
        // the monitor.
        if (!initialized || lastX != location.Position.X || lastY != location.Position.Y)
        {
            lastX = location.Position.X;
            lastY = location.Position.Y;
            initialized = true;

            UpdateElevationMonitor();
        }
    }

    private void UpdateElevationMonitor()
    {
        if (monitor != null)
        {
            // The handler is detached before unregistering, so the old monitor's callback no
            // longer writes the elevation.
            monitor.PositionChanged = null;
            map.View.ElevationProvider.UnregisterMonitor(monitor);
        }

        // обновляем отслеживание нового положения
        monitor = new ArcGISElevationMonitor(location.Position, ArcGISElevationMode.SceneMinimumElevation, 0);
        monitor.PositionChanged += (point) =>
        {
            _groundElevation = point.Z;
        };

        map.View.ElevationProvider.RegisterMonitor(monitor);
    }

    private void OnDestroy()
    {
        if (monitor != null && map != null && map.View != null)
        {
            monitor.PositionChanged = null;
            map.View.ElevationProvider.UnregisterMonitor(monitor);
        }
    }
}
