using System.Linq;
using System.Threading.Tasks;
using Esri.GameEngine.Geometry;

/// <summary>
/// Puts the points of a ground track on the ground: their altitude becomes the ground elevation.
/// Air tracks keep their altitudes.
/// </summary>
public class TrackAltitudeUpdater
{
    private readonly ElevationHelper _elevationHelper;

    public TrackAltitudeUpdater(ElevationHelper elevationHelper)
    {
        _elevationHelper = elevationHelper;
    }

    public async Task<TrackContext> GetTrackContextWithAltitude(TrackContext track)
    {
        if (track.Table.Type != RouteType.Ground || track.Points.Count == 0)
        {
            return track;
        }

        var points = track.Points.Select(p => new ArcGISPoint(p.Longitude, p.Latitude, 0, ArcGISHelper.Wgs84)).ToList();
        var grounded = await _elevationHelper.GetPointsWithElevationAsync(points, 0f, 0);
        for (int i = 0; i < track.Points.Count; i++)
        {
            if (!double.IsNaN(grounded[i].Z))
            {
                track.Points[i].Altitude = grounded[i].Z;
            }
        }
        return track;
    }
}
