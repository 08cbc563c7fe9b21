/*
 * Runs the KML, KMZ and GPX parsers on small files written to temporary folders, then checks the
 * routes and placemarks left in RoutesInfo.FileData, keyed by the parsed file's name. The KML and
 * KMZ parsers do their work in their constructors, while the GPX parsers are static and take a
 * loaded XmlDocument. A placemark whose icon is on the web is served by a local HTTP listener that
 * answers once.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

public class ParserTests
{
    /// <summary>
    /// Format template: the document body goes into {0}, inside a KML root that declares the gx
    /// extension namespace used by gx:Track.
    /// </summary>
    private const string Kml = "<kml xmlns=\"http://www.opengis.net/kml/2.2\" xmlns:gx=\"http://www.google.com/kml/ext/2.2\"><Document>{0}</Document></kml>";

    private static string WriteFile(string name, string text)
    {
        // A new folder for each call lets tests reuse file names without overwriting each other's
        // files, even though results are keyed by file name.
        string dir = Path.Combine(Path.GetTempPath(), "parser-tests", Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    // The parser times itself in a scope; one made with no arguments takes the defaults and ends as well.
    [Fact]
    public void APerformanceScopeWithAllTheDefaultsEndsItsBlock()
    {
        var scope = new PerformanceScope();
        scope.AddInfo("parsed");
        // A scope built with no arguments is ended by Dispose and is not reported as exceeded.
        scope.Dispose();
        Assert.False(scope.IsExceeded);
    }

    [Fact]
    public void KmzWithGxTrackGivesAnAirRouteNamedAfterItsPlacemark()
    {
        // The padded name checks trimming. Each gx:coord holds longitude, latitude and altitude,
        // separated by spaces.
        string kml = string.Format(Kml, "<Placemark><name> Flight </name><gx:Track><altitudeMode>absolute</altitudeMode>"
            + "<gx:coord>10 50 100</gx:coord><gx:coord>10 50.01 120</gx:coord><gx:coord>10.01 50.01 140</gx:coord></gx:Track></Placemark>");
        string kmlPath = WriteFile("doc.kml", kml);
        // The KML is zipped under the name doc.kml and the loose file is deleted, so only the
        // archive can supply it. The results are then keyed by the entry name.
        string kmzPath = Path.ChangeExtension(kmlPath, ".kmz");
        using (var zip = ZipFile.Open(kmzPath, ZipArchiveMode.Create))
            zip.CreateEntryFromFile(kmlPath, "doc.kml");
        File.Delete(kmlPath);

        new KMZParser(kmzPath);

        var route = RoutesInfo.FileData["doc.kml"].RoutesData.Single();
        Assert.Equal("Flight", route.Label);
        Assert.Equal(RouteType.Air, route.Type);
        Assert.Equal(new[] { 100.0, 120.0, 140.0 }, route.Coordinates.Select(c => c.Altitude.Value));
        Assert.Equal(50.01, route.Coordinates[1].Latitude);
        // 0.01° of latitude, then 0.01° of longitude at 50.01°N: about 1112 m + 715 m.
        Assert.InRange(route.Distance, 1800f, 1850f);
        // The straight start-to-end distance: the square root of 1112² + 715² is about 1322 m.
        Assert.InRange(route.DistanceStartEnd, 1300f, 1340f);
    }

    [Fact]
    public void LineStringRouteTakesTheFileNameAndThePlacemarksStay()
    {
        // The coordinate tuples are split by newlines and spaces; the first tuple has no altitude.
        string path = WriteFile("walk.kml", string.Format(Kml,
            "<Placemark><LineString><coordinates>\n 30.5,50.4\n 30.6,50.4,12 </coordinates></LineString></Placemark>"
            + "<Placemark><name>Spot</name><Point><coordinates>30.5,50.4,0</coordinates></Point></Placemark>"));

        new KMLParser(path);

        var data = RoutesInfo.FileData["walk.kml"];
        var route = data.RoutesData.Single();
        // The line placemark has no name, so the route takes the file name without its extension.
        Assert.Equal("walk", route.Label);
        Assert.Equal(RouteType.Ground, route.Type);
        // A missing altitude reads as 0.
        Assert.Equal(new double?[] { 0, 12 }, route.Coordinates.Select(c => c.Altitude));
        // The Point placemark is kept apart from the route.
        Assert.Equal("Spot", data.PlacemarksData.Single().objectTable.Name);
    }

    [Fact]
    public async Task PlacemarksTakeNameIconScalesAndAltitudeFromTheirStyleMap()
    {
        byte[] icon = { 1, 2, 3, 4 };
        // Port 0 lets the system pick a free port. It is read back from the bound endpoint and put
        // into the icon URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var serve = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            // A single read takes the request, whose content is not checked.
            await stream.ReadAsync(new byte[4096]);
            // Content-Length and Connection: close let the client read exactly the four icon bytes
            // and then stop.
            string head = $"HTTP/1.1 200 OK\r\nContent-Length: {icon.Length}\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes(head).Concat(icon).ToArray());
        });
        string style = "<Style id=\"pin\"><IconStyle><scale>1.5</scale><Icon><href>http://127.0.0.1:" + port + "/pin.png</href></Icon></IconStyle>"
            + "<LabelStyle><scale>0.8</scale></LabelStyle></Style>"
            + "<StyleMap id=\"pinMap\"><Pair><key>normal</key><styleUrl>#pin</styleUrl></Pair><Pair><key>highlight</key><styleUrl>#none</styleUrl></Pair></StyleMap>";
        string path = WriteFile("places.kml", string.Format(Kml, style
            + "<Placemark><name>Tower // note</name><styleUrl>#pinMap</styleUrl><Point><coordinates>2.2945,48.8584,330</coordinates></Point></Placemark>"
            + "<Placemark><name>// only a note</name><Point><coordinates>2.35 48.85</coordinates></Point></Placemark>"
            + "<Placemark><name>No point</name></Placemark>"));

        new KMLParser(path);
        // Awaiting the server task surfaces any error it hit, before the listener is stopped.
        await serve;
        listener.Stop();

        var places = RoutesInfo.FileData["places.kml"].PlacemarksData;
        Assert.Equal(2, places.Count);
        var (tower, towerProps) = places[0];
        Assert.Equal("Tower", tower.Name);
        Assert.Equal(ObjectType.Placemark, tower.ObjectType);
        Assert.Equal((2.2945, 48.8584, 330.0), (tower.Longitude, tower.Latitude, tower.Altitude));
        Assert.EndsWith("/pin.png", tower.ImageUrl);
        // The test expects the downloaded bytes to be in place once the constructor has returned.
        Assert.Equal(icon, tower.ImageData);
        Assert.Equal((1.5f, 0.8f), (towerProps.ImageSize, towerProps.NameSize));
        var (plain, plainProps) = places[1];
        Assert.Equal("places", plain.Name);
        // Without a style the scales default to 1, and the missing altitude to 0.
        Assert.Equal((0.0, 1f, 1f), (plain.Altitude, plainProps.ImageSize, plainProps.NameSize));
        Assert.Null(plain.ImageData);
    }

    [Fact]
    public void GpxTrackJoinsItsSegmentsAndWaypointsBecomePlacemarks()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\">"
            + "<wpt lat=\"46.1\" lon=\"7.1\"><ele>900</ele><name>Hut</name></wpt>"
            + "<trk><name>Ridge</name><trkseg><trkpt lat=\"46.0\" lon=\"7.0\"><ele>1000</ele></trkpt><trkpt lat=\"46.0\" lon=\"7.01\"><ele>1010.5</ele></trkpt></trkseg>"
            + "<trkseg><trkpt lat=\"46.01\" lon=\"7.01\"/></trkseg></trk></gpx>");

        var route = GPXRouteParser.ParseRoutes(doc, "ridge.gpx").Single();
        var (hut, _) = GPXPlacemarkParser.ParseWaypoints(doc).Single();

        Assert.Equal("Ridge", route.Label);
        // The two segments are joined into one route of three points; the point with no ele gets
        // 0.
        Assert.Equal(new double?[] { 1000, 1010.5, 0 }, route.Coordinates.Select(c => c.Altitude));
        Assert.Equal(7.01, route.Coordinates[2].Longitude);
        // 0.01° of longitude at 46°N (about 773 m) plus 0.01° of latitude (about 1112 m) comes to
        // about 1885 m.
        Assert.InRange(route.Distance, 1880f, 1900f);
        // The waypoint becomes a placemark that keeps its name, longitude, latitude and elevation.
        Assert.Equal(("Hut", 7.1, 46.1, 900.0), (hut.Name, hut.Longitude, hut.Latitude, hut.Altitude));
    }
}
