/*
 * Measures paths: the Euclidean length of double3 positions and the great-circle length of
 * geographic points, plus start-to-end and point-to-point distances, all returned as float.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class WayDiagnostics
{
    /// <summary>
    /// Рассчитывает общую длину пути (сумму расстояний между соседними точками).
    /// </summary>
    public static float GetTotalWayLength(List<Unity.Mathematics.double3> positions)
    {
        // Null input or fewer than two points give 0.
        if (positions == null || positions.Count < 2)
            return 0f;

        double total = 0;
        // Sums neighbor distances in double and converts once at the end; (0,0,0), (3,4,0),
        // (3,4,12) give 5 + 12 = 17.
        for (int i = 1; i < positions.Count; i++)
        {
            total += math.distance(positions[i - 1], positions[i]);
        }
        return (float)total;
    }

    public static float GetTotalWayLenght(List<GeoPoint> geoPos)
    {
        float totalDistance = 0f;
        float distance;

        // An empty or one-point list skips the loop and returns 0.
        for (int i = 0; i < geoPos.Count - 1; i++)
        {
            distance = HaversineDistance(geoPos[i].Latitude, geoPos[i].Longitude,
                geoPos[i + 1].Latitude, geoPos[i + 1].Longitude);

            totalDistance += distance;
        }

        return totalDistance;
    }

    /// <summary>
    /// Таксометр для 2 точек
    /// </summary>
    private static float HaversineDistance(double lat1, double lon1, double lat2, double lon2)
    {
        // Haversine formula on a sphere of radius 6,371,000, computed in float after the degrees
        // are converted to radians, so results are in meters.
        float R = 6371000;//радиус Земли 
        float lat1C = (float)(lat1 * Mathf.Deg2Rad);
        float lat2C = (float)(lat2 * Mathf.Deg2Rad);
        float dLat = (float)((lat2 - lat1) * Mathf.Deg2Rad);
        float dLon = (float)((lon2 - lon1) * Mathf.Deg2Rad);

        float a = Mathf.Sin(dLat / 2) * Mathf.Sin(dLat / 2) +
              Mathf.Cos(lat1C) * Mathf.Cos(lat2C) *
              Mathf.Sin(dLon / 2) * Mathf.Sin(dLon / 2);

        float c = 2 * Mathf.Atan2(Mathf.Sqrt(a), Mathf.Sqrt(1 - a));

        return R * c; // результат в метрах
    }

    public static float GetDistanceFromStartToEnd(List<GeoPoint> geoPos)
    {
        // Null input or fewer than two points return 4 instead of a measured distance.
        if (geoPos is null || geoPos.Count < 2)
            return 4f;

        return HaversineDistance(geoPos[0].Latitude, geoPos[0].Longitude, geoPos[geoPos.Count - 1].Latitude, geoPos[geoPos.Count - 1].Longitude);
    }

    public static float GetDistanceBetweenPoints(GeoPoint p1, GeoPoint p2)
    {
        return HaversineDistance(p1.Latitude, p1.Longitude, p2.Latitude, p2.Longitude);
    }
}
