/*
 * Converts between GeoPoint and ArcGISPoint; a null altitude becomes 0, and the reverse copies X,
 * Y and Z without the spatial reference.
 */
using Esri.GameEngine.Geometry;

public static class AcrGisExtensions
{
    public static ArcGISPoint ToArcGisPoint(this GeoPoint point) =>
        new ArcGISPoint(point.Longitude, point.Latitude,
            point.Altitude.GetValueOrDefault(), ArcGISHelper.Wgs84);

    public static GeoPoint ToGeoPoint(this ArcGISPoint point) =>
        new GeoPoint(point.X, point.Y, point.Z);
}
