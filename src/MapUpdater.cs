/*
 * Positions and configures the ArcGIS map view camera. It can center the view over a set of route
 * points at a height derived from their spread, move the view to a camera, raise or lower it, and
 * set field of view, viewport and tile quality for each clip mode. Centering writes the map
 * location component twice with a pause in between, and keeps the final position and rotation in
 * Position and Rotation. For GeoPoint input the height depends on RayController.Height, which is
 * refreshed each frame from the current camera target.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;

using TMPro;

using double3 = Unity.Mathematics.double3;
using float3 = Unity.Mathematics.float3;
using Vector3 = UnityEngine.Vector3;

public class MapUpdater : MonoBehaviour
{
    /// <summary>
    /// WKID 4326 is WGS84, so points built with it take X as longitude and Y as latitude, in
    /// degrees.
    /// </summary>
    [SerializeField] private ArcGISSpatialReference spatialReference = new ArcGISSpatialReference(4326);
    [SerializeField] private ArcGISMapComponent _arcGISMapComponent;
    [SerializeField] internal ArcGISLocationComponent mapLocationComponent;
    [SerializeField] private ArcGISCameraComponent _cameraComponent;
    [SerializeField] private ArcGISLocationComponent _northTopLocation;
    [SerializeField] private ArcGISLocationComponent _southTopLocation;
    [SerializeField] private ElevationHelper _elevationHelper;

    [SerializeField] private GameObject tileLODConteainer;
    [SerializeField] private Toggle tileLODToggle;
    [SerializeField] private TMP_InputField tileLODField;

    internal const int DefaultScaleFactor = 2;
    internal static float TimeSpentTileLoading;
    internal static int CurrentScale = 2;

    /// <summary>
    /// Altitude used for the first, overview placement while centering.
    /// </summary>
    private int _heightMax = 20000;


    /// <summary>
    /// Last position and rotation applied by a centering call; the other setters leave these
    /// unchanged.
    /// </summary>
    internal ArcGISPoint Position;
    internal ArcGISRotation Rotation;

    /// <summary>
    /// Maps the current LOD to a camera quality scaling factor; keys 0 to 11 are covered, so LOD 6
    /// gives 7.
    /// </summary>
    private static readonly Dictionary<int, int> lodScalingFactors = new Dictionary<int, int>
    {
        { 0, 2 },
        { 1, 3 },
        { 2, 4 },
        { 3, 5 },
        { 4, 6 },
        { 5, 7 },
        { 6, 7 },
        { 7, 8 },
        { 8, 8 },
        { 9, 9 },
        { 10, 9 },
        { 11, 9 }
    };

    private void Awake()
    {
        _arcGISMapComponent.BasemapType = BasemapTypes.Basemap;

        // Starts high above longitude 50, latitude 33.
        mapLocationComponent.Position = new ArcGISPoint(50f, 33f, 8000000, spatialReference);
        mapLocationComponent.Rotation = new ArcGISRotation(0, 1, 0); // north top rotation

        // Pins the two helper locations to the poles, with headings of 155 and 35.
        _northTopLocation.Position = new ArcGISPoint(0f, 90f, 0f);
        _southTopLocation.Position = new ArcGISPoint(0f, -90f, 0f);
        _northTopLocation.Rotation = new ArcGISRotation(155f, 90f, 0f);
        _southTopLocation.Rotation = new ArcGISRotation(35f, 90f, 0f);

        // The tile LOD controls are shown only to operator users.
        tileLODConteainer.SetActive(Shared.UserHolder.UserInfo.IsOperator);
    }

    /// <summary>
    /// Centers the view on the mean of the points. The height comes from their largest distance to
    /// that mean, raised by the ground elevation at the center.
    /// </summary>
    public async Task SetMapToCenterByGeoPositions(List<ArcGISPoint> geoPos, float clipTime)
    {
        double averageLatitude = 0;
        double averageLongitude = 0;
        foreach (ArcGISPoint point in geoPos)
        {
            averageLatitude += point.Y;
            averageLongitude += point.X;
        }

        // The sums are divided by the count, so the list needs at least one point.
        averageLatitude /= geoPos.Count;
        averageLongitude /= geoPos.Count;

        double maxDistance = 0;
        foreach (ArcGISPoint point in geoPos)
        {
            double distance = ArcGISHelper.GetDistanceByGeo(averageLatitude, averageLongitude, point.Y, point.X);
            if (distance > maxDistance)
            {
                maxDistance = distance;
            }
        }

        mapLocationComponent.Rotation = new ArcGISRotation(0, 0, 0);
        mapLocationComponent.Position = new ArcGISPoint(averageLongitude, averageLatitude, _heightMax, spatialReference);
        // Waits one second at the overview height before querying the ground at the center.
        await Task.Delay(1000);

        var centerPoint = new ArcGISPoint(averageLongitude, averageLatitude, 0f, spatialReference);
        var pointsWithElevation = await _elevationHelper.GetPointsWithElevationAsync(new List<ArcGISPoint>() { centerPoint }, 0f, 200);

        var z = pointsWithElevation[0].Z;
        // Negative ground heights are clamped to 0, so the final height is never below the scaled
        // spread.
        z = z < 0 ? 0 : z;

        // Height shrinks as clip time grows. For example, clipTime 10 gives t 0.05, so a spread of
        // 1000 and ground at 120 give 950 + 120 = 1070.
        float t = clipTime / 200;
        double h = maxDistance * (1 - t) + z;
        mapLocationComponent.Position = new ArcGISPoint(averageLongitude, averageLatitude, h, spatialReference);

        this.Position = mapLocationComponent.Position;
        this.Rotation = mapLocationComponent.Rotation;
    }

    /// <summary>
    /// Same centering for GeoPoint input, but the ground offset comes from the current camera
    /// target's height instead of an elevation query.
    /// </summary>
    public async Task SetMapToCenterByGeoPositions(List<GeoPoint> geoPos, float clipTime = 10f)
    {
        double averageLatitude = 0;
        double averageLongitude = 0;

        foreach (GeoPoint point in geoPos)
        {
            averageLatitude += point.Latitude;
            averageLongitude += point.Longitude;
        }

        averageLatitude /= geoPos.Count;
        averageLongitude /= geoPos.Count;

        double maxDistance = 0;
        foreach (GeoPoint point in geoPos)
        {
            double distance = ArcGISHelper.GetDistanceByGeo(averageLatitude, averageLongitude, point.Latitude, point.Longitude);
            if (distance > maxDistance)
            {
                maxDistance = distance;
            }
        }

        mapLocationComponent.Rotation = new ArcGISRotation(0, 0, 0);
        mapLocationComponent.Position = new ArcGISPoint(averageLongitude, averageLatitude, _heightMax, spatialReference);
        // Waits 100 ms after moving to _heightMax, then reads RayController.Height, which comes
        // from the tracked target's location.
        await Task.Delay(100);

        // A Height of 19,500 gives z 500; when the target is above _heightMax, the offset is
        // clamped to 0.
        float z = _heightMax - RayController.Height;
        z = z < 0 ? 0 : z;

        float t = clipTime / 200;
        double h = maxDistance * (1 - t) + z;
        mapLocationComponent.Position = new ArcGISPoint(averageLongitude, averageLatitude, h, spatialReference);

        this.Position = mapLocationComponent.Position;
        this.Rotation = mapLocationComponent.Rotation;
    }

    /// <summary>
    /// Moves the map view to the given point with zero rotation, rebuilt in this class's WGS84
    /// reference.
    /// </summary>
    public void SetCameraByGeoPosition(ArcGISPoint geoPos)
    {
        mapLocationComponent.Rotation = new ArcGISRotation(0, 0, 0);
        mapLocationComponent.Position = new ArcGISPoint(geoPos.X, geoPos.Y, geoPos.Z, spatialReference);
    }

    /// <summary>
    /// LODs 0 to 11 come from the table. Any other value below 12, which can only be negative,
    /// gives 2, and 12 or above gives 10.
    /// </summary>
    public static int GetScalingFactor()
    {
        // Проверяем, есть ли точное соответствие в словаре
        if (lodScalingFactors.TryGetValue(MonitorState.CurrentLOD, out int exactFactor))
        {
            return exactFactor;
        }

        // Для неизвестных LOD используем дефолтную интерполяцию
        if (MonitorState.CurrentLOD < 12) return 2;
        return 10; // фиксированное значение для высоких LOD
    }

    /// <summary>
    /// When the LOD toggle is on, the typed value wins over the argument. It is clamped to 1 to 10
    /// and written back, so "15" becomes 10 and "0.5" becomes 1.
    /// </summary>
    public void SetScalingFactor(float value = 2)
    {
        if (tileLODToggle != null && tileLODToggle.isOn && tileLODField != null)
        {
            if (float.TryParse(tileLODField.text, out float res))
            {
                if (res < 1)
                    res = 1;
                if (res > 10)
                    res = 10;
                tileLODField.text = res.ToString();
                mapLocationComponent.GetComponent<ArcGISCameraComponent>().qualityScalingFactor = res;
            }
            else
            {
                // Unparsable text falls back to the argument but leaves the field text as typed.
                mapLocationComponent.GetComponent<ArcGISCameraComponent>().qualityScalingFactor = value;
            }
        }
        else
        {
            // With the toggle off or a UI piece missing, the argument is applied and mirrored into
            // the field when the field exists.
            mapLocationComponent.GetComponent<ArcGISCameraComponent>().qualityScalingFactor = value;
            if (tileLODField != null)
                tileLODField.text = value.ToString();
        }
    }

    //MapFocusToCameraMode
    public void SetMapFocusToCamera(ArcGISLocationComponent cameraLocation)
    {
        // Copies the camera's position and rotation onto the map view and resets tile quality to
        // DefaultScaleFactor, so map mode starts from the camera's view.
        mapLocationComponent.GetComponent<ArcGISLocationComponent>().Position = cameraLocation.Position;
        mapLocationComponent.GetComponent<ArcGISLocationComponent>().Rotation = cameraLocation.Rotation;
        mapLocationComponent.GetComponent<ArcGISCameraComponent>().qualityScalingFactor = DefaultScaleFactor;
    }

    public void SetNewMapHeight(float altitude)
    {
        // Keeps longitude and latitude and replaces only the altitude.
        double x = mapLocationComponent.Position.X;
        double y = mapLocationComponent.Position.Y;

        mapLocationComponent.Position = new ArcGISPoint(x, y, altitude, spatialReference);
    }

    public void AddNewMapHeight(float offset)
    {
        double x = mapLocationComponent.Position.X;
        double y = mapLocationComponent.Position.Y;
        double z = mapLocationComponent.Position.Z;

        // Relative move: a Z of 1000 with an offset of -200 gives 800.
        double newz = offset + z;
        mapLocationComponent.Position = new ArcGISPoint(x, y, newz, spatialReference);
    }

    public void ResetMapRotation(float heading = 0f, float pitch = 0f, float roll = 0f)
    {
        mapLocationComponent.Rotation = new ArcGISRotation(heading, pitch, roll);
    }

    /// <summary>
    /// Converts world-space positions into the map's HPRoot frame. The inputs are single precision,
    /// and only the result is widened to double.
    /// </summary>
    public List<double3> ConvertingVector3ToDouble3(List<Vector3> positions)
    {
        HPRoot hpRoot = _arcGISMapComponent.gameObject.GetComponent<HPRoot>();
        List<double3> result = new List<double3>();
        foreach (var position in positions)
        {
            double3 hpPosition = new double3((float3)position);
            result.Add(hpRoot.InverseTransformPoint(hpPosition));
        }

        return result;
    }

    public void SetMapCameraParams(ClipProcessing clipProcessing)
    {
        switch (clipProcessing)
        {
            // Each clip type gets its own field of view and viewport; types not listed here leave
            // the camera untouched.
            case TrackFollowingProcessing:
                _cameraComponent.verticalFov = 120.0f;
                _cameraComponent.horizontalFov = 120.0f;
                _cameraComponent.viewportSizeX = 1000;
                _cameraComponent.viewportSizeY = 1000;
                break;
            case PoitToPointProcessing:
                _cameraComponent.verticalFov = 60.0f;
                _cameraComponent.horizontalFov = 80.0f;
                _cameraComponent.viewportSizeX = 500;
                _cameraComponent.viewportSizeY = 500;
                break;
            case CirclingAroundProcessing:
                _cameraComponent.verticalFov = 150.0f;
                _cameraComponent.horizontalFov = 150.0f;
                _cameraComponent.viewportSizeX = 800;
                _cameraComponent.viewportSizeY = 800;
                break;
        }
    }

    public void ResetMapCameraParams()
    {
        // Restores the same values as the PoitToPointProcessing case.
        _cameraComponent.verticalFov = 60.0f;
        _cameraComponent.horizontalFov = 80.0f;
        _cameraComponent.viewportSizeX = 500;
        _cameraComponent.viewportSizeY = 500;
    }
}
