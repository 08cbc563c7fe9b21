/// <summary>
/// Geographic coordinate in degrees with an optional altitude; IsValid rejects only the exact point
/// where latitude and longitude are both 0.
/// </summary>
public struct GeoPoint
{
    public double Longitude { get; set; }
    public double Latitude { get; set; }
    public double? Altitude { get; set; }

    public GeoPoint(double longitude, double latitude, double? altitude = null)
    {
        Longitude = longitude;
        Latitude = latitude;
        Altitude = altitude;
    }

    public bool IsValid() => Latitude != 0 || Longitude != 0;
}
