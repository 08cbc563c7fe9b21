/*
 * Value describing one route: a label, a type, a point list and two distances. DistanceStartEnd
 * can be set only through the constructor, while Distance stays writable. Coordinates holds the
 * caller's list itself.
 */
using System.Collections.Generic;

public struct RouteData
{
    public string Label { get; set; }
    public RouteType Type { get; set; }
    public List<GeoPoint> Coordinates { get; set; }
    public float Distance { get; set; }
    public float DistanceStartEnd { get; }

    public RouteData(string label, RouteType type, List<GeoPoint> coordinates, float distance, float distanceStartEnd)
    {
        Label = label;
        Coordinates = coordinates;
        Type = type;
        Distance = distance;
        DistanceStartEnd = distanceStartEnd;
    }
}
