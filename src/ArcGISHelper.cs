using System;
using System.Collections.Generic;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Conversions on the scene's map. "World" positions are universe positions (double3, as
/// HPTransform.UniversePosition); Vector3 positions are engine (Unity world) positions.
/// </summary>
public static class ArcGISHelper
{
    private const double EarthRadius = 6371008.8;

    private static ArcGISMapComponent _map;

    public static ArcGISSpatialReference Wgs84 => ArcGISSpatialReference.WGS84();

    private static ArcGISMapComponent Map => _map != null ? _map : (_map = UnityEngine.Object.FindAnyObjectByType<ArcGISMapComponent>());

    private static HPRoot Root => Map.GetComponent<HPRoot>();

    public static double3 ConvertGeographicToWorld(ArcGISPoint point) => Map.View.GeographicToWorld(point);

    public static double3 ConvertGeographicToWorld(this GeoPoint point) => ConvertGeographicToWorld(point.ToArcGisPoint());

    public static ArcGISPoint ConvertWorldToGeographic(double3 position) => Map.View.WorldToGeographic(position);

    public static List<ArcGISPoint> ConvertWorldToGeographic(List<double3> positions) => positions.Select(ConvertWorldToGeographic).ToList();

    public static Vector3 ConvertGeographicToVector3(ArcGISPoint point) => ConvertingDouble3ToVector3(ConvertGeographicToWorld(point));

    public static Vector3 ConvertGeographicToVector3(GeoPoint point) => ConvertGeographicToVector3(point.ToArcGisPoint());

    public static List<Vector3> ConvertGeographicToVector3(List<GeoPoint> points) => points.Select(p => ConvertGeographicToVector3(p)).ToList();

    public static Vector3 ConvertingDouble3ToVector3(this double3 position)
    {
        double3 engine = Root.TransformPoint(position);
        return new Vector3((float)engine.x, (float)engine.y, (float)engine.z);
    }

    public static List<Vector3> ConvertingDouble3ToVector3(List<double3> positions) => positions.Select(p => p.ConvertingDouble3ToVector3()).ToList();

    public static double3 ConvertingVector3ToDouble3(Vector3 position) => Root.InverseTransformPoint(new double3(position.x, position.y, position.z));

    public static List<double3> ConvertingVector3ToDouble3(List<Vector3> positions) => positions.Select(ConvertingVector3ToDouble3).ToList();

    /// <summary>
    /// The engine and the universe frames share their axes, so a rotation carries over as it is.
    /// </summary>
    public static quaternion ConvertArcGisRotationToWorld(this Quaternion rotation) => rotation;

    /// <summary>
    /// The local up (away from the ground) at an engine position.
    /// </summary>
    public static Vector3 GetWorldUp(Vector3 position)
    {
        double3 up = math.normalize(Map.View.GetENUReference(ConvertingVector3ToDouble3(position)).c1.xyz);
        return new Vector3((float)up.x, (float)up.y, (float)up.z);
    }

    /// <summary>
    /// Great-circle distance in metres.
    /// </summary>
    public static double GetDistanceByGeo(double lat1, double lon1, double lat2, double lon2)
    {
        double toRad = Math.PI / 180;
        double dLat = (lat2 - lat1) * toRad;
        double dLon = (lon2 - lon1) * toRad;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                 + Math.Cos(lat1 * toRad) * Math.Cos(lat2 * toRad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    /// <summary>
    /// A camera height from which all the positions are in view: the largest distance from their
    /// centre, twice over; 0 for no positions.
    /// </summary>
    public static double GetHeightFromGeoPositions(List<GeoPoint> positions)
    {
        if (positions.Count == 0) return 0;

        GeoPoint center = EventContext.GetCenter(positions);
        double radius = positions.Max(p => GetDistanceByGeo(center.Latitude, center.Longitude, p.Latitude, p.Longitude));
        return radius * 2;
    }

    /// <summary>
    /// The point raised from the one position by the distance, leaning towards the other.
    /// </summary>
    public static double3 GetOrbitalOffset(double3 from, double3 towards, double distance)
    {
        double3 up = math.normalize(from);
        double3 side = towards - from;
        double3 along = side - math.dot(side, up) * up;
        double3 lean = math.lengthsq(along) > 0 ? math.normalize(along) : double3.zero;
        return from + (up + lean * 0.5) * distance;
    }

    /// <summary>
    /// Where a camera at the altitude sees the target: behind the target along the camera's
    /// present heading, at the horizontal distance (altitude above the target) / tilt.
    /// </summary>
    public static double3 ComputeCameraPositionAtFixedAltitudeLookingAtTarget(double3 target, HPTransform camera, double altitude, double tilt)
    {
        ArcGISPoint geo = ConvertWorldToGeographic(target);
        double4x4 enu = Map.View.GetENUReference(target);
        double3 east = enu.c0.xyz, up = enu.c1.xyz, north = enu.c2.xyz;

        double3 forward = camera.Forward;
        double3 heading = new double3(math.dot(forward, east), 0, math.dot(forward, north));
        double3 back = math.lengthsq(heading) > 1e-12
            ? -math.normalize(heading.x * east + heading.z * north)
            : -north;

        double height = altitude - geo.Z;
        double3 ground = target + back * (height / tilt);
        ArcGISPoint groundGeo = ConvertWorldToGeographic(ground);
        return ConvertGeographicToWorld(new ArcGISPoint(groundGeo.X, groundGeo.Y, altitude, Wgs84));
    }

    /// <summary>
    /// The same place at the given altitude.
    /// </summary>
    public static double3 ConvertWithHeightAdjustment(double3 position, float height)
    {
        ArcGISPoint geo = ConvertWorldToGeographic(position);
        return ConvertGeographicToWorld(new ArcGISPoint(geo.X, geo.Y, height, Wgs84));
    }
}
