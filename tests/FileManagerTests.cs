/*
 * Tests the event panel's load button from start to finish. Each test starts a new data folder and
 * creates and opens an event. MainWindow.Import then queues the paths for the file dialog with the
 * files command, clicks load, and waits until the given number of rows exists. The first test zips
 * a KML and its icon into a KMZ at run time and imports four files. It checks row order, track and
 * placemark fields, and the camera, and after quitting it checks the database. The second test
 * covers a dialog that returns nothing and files that fail among good ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Esri.ArcGISMapsSDK.Components;
using Player;
using SFB;
using SQLite;
using TMPro;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The import of the event panel's load button, in the main window: the files the dialog answers with come in as tracks
// and placemarks, listed, on the map and saved.
[Collection("Host")]
public class FileManagerTests
{
    /// <summary>
    /// The caller's file path passed in is this file's, so the path resolves to the Data folder
    /// beside the tests.
    /// </summary>
    private static string Data(string name) => MainWindow.Data(name);

    /// <summary>
    /// Each ?. step yields null when the box or its text is missing, so Assert.Null means no
    /// message is shown.
    /// </summary>
    private static string MessageShown() =>
        Tree.Find("//SystemBoxView/root")?.GetComponentInChildren<TextMeshProUGUI>()?.text;

    private static string[] ListedNames() =>
        Tree.Find("//EventPanel/entities").GetComponentsInChildren<EntityStringInfo>().Select(r => r.Context.Table.Name).ToArray();

    [Fact]
    public void EachFileGivesItsTracksThenItsPlacemarksWithAltitudesIconsAndScalesAndTheyAreSaved()
    {
        string dir = MainWindow.NewDataDir();
        MainWindow.Start(dir);
        MainWindow.CreateEvent(0, "Lake");
        MainWindow.OpenEvent(0);
        // The KMZ holds the KML as doc.kml with the icon file beside it, matching the layout of
        // the plain KML and its pin.png.
        string kmz = Path.Combine(dir, "flight.kmz");
        using (var zip = ZipFile.Open(kmz, ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Data("flight.kml"), "doc.kml");
            zip.CreateEntryFromFile(Data("pin.png"), "pin.png");
        }

        // Nine rows come in: flight.kml gives 3 (Flight, Harbour, Castle), the KMZ the same 3,
        // ridge.gpx 2 (Ridge, Hut) and way.gpx 1.
        MainWindow.Import(9, Data("flight.kml"), kmz, Data("ridge.gpx"), Data("way.gpx"));

        string[] names = { "Flight", "Harbour", "Castle", "Flight", "Harbour", "Castle", "Ridge", "Hut", "Way" };
        Assert.Equal(names, ListedNames());
        var added = Tree.Find("//EventPanel/entities").GetComponentsInChildren<EntityStringInfo>().Select(r => (IEntityClipContext)r.Context).ToList();
        // Order continues across files, 0 through 8, instead of restarting at each file.
        Assert.Equal(Enumerable.Range(0, names.Length), added.Select(e => e.Table.Order));

        // An air track keeps its altitudes; a ground track's points take the ground's (flat 0 on the stand-in map).
        var flight = (TrackContext)added[0];
        Assert.Equal((RouteType.Air, true), (flight.Table.Type, flight.Table.IsActive));
        Assert.Equal(new[] { (0, 800.0), (1, 850), (2, 900) }, flight.Points.Select(p => (p.Order, p.Altitude)));
        Assert.Equal((6.62, 46.51), (flight.Points[1].Longitude, flight.Points[1].Latitude));
        // A window of values rather than a single one, since the distance is computed from the
        // coordinates.
        Assert.InRange(flight.Table.Distance, 3750f, 3830f);
        var ridge = (TrackContext)added[6];
        Assert.Equal(RouteType.Ground, ridge.Table.Type);
        Assert.Equal(new[] { 0.0, 0, 0 }, ridge.Points.Select(p => p.Altitude));
        // Points add up to 3 + 3 + 3 + 2 = 11 across the four tracks, the count checked in the
        // database below.
        Assert.Equal(2, ((TrackContext)added[8]).Points.Count);

        // The icon file beside the KML, and the one inside the KMZ, read before the KMZ's files are gone.
        byte[] pin = File.ReadAllBytes(Data("pin.png"));
        // Indexes 1 and 4 are the Harbour from the plain KML and the one from the KMZ, so both
        // icon sources are checked.
        foreach (var harbour in new[] { (PlacemarkContext)added[1], (PlacemarkContext)added[4] })
        {
            Assert.Equal(pin, harbour.Table.ImageData);
            Assert.Equal((6.60, 46.50, 372.0), (harbour.Table.Longitude, harbour.Table.Latitude, harbour.Table.Altitude));
            var properties = harbour.PropertyObjectTable;
            Assert.Equal((1.5f, 0.8f, true), (properties.ImageSize, properties.NameSize, properties.IsIconOn));
        }
        // Castle has no icon, so it keeps altitude 0 and sizes of 1.
        var castle = (PlacemarkContext)added[2];
        Assert.Equal((0.0, 1f, 1f), (castle.Table.Altitude, castle.PropertyObjectTable.ImageSize, castle.PropertyObjectTable.NameSize));
        Assert.Null(castle.Table.ImageData);
        var hut = (PlacemarkContext)added[7];
        Assert.Equal((7.02, 46.02, 2100.0, ObjectType.Placemark), (hut.Table.Longitude, hut.Table.Latitude, hut.Table.Altitude, hut.Table.ObjectType));

        // The camera left its start for the middle of what came in.
        var camera = Tree.Find("ArcGISMap/ArcGISCamera").GetComponent<ArcGISLocationComponent>();
        // Both bounds enclose the imported coordinates, from 6.60 to Hut's 7.02 in longitude and
        // from 46.02 to 46.51 in latitude.
        Assert.InRange(camera.Position.X, 6.6, 7.11);
        Assert.InRange(camera.Position.Y, 46.0, 46.51);

        // The run is ended before its database is opened from the test.
        Runner.Execute("quit");
        using var connection = MainWindow.OpenDatabase(dir);
        Assert.Equal(new[] { "Flight", "Flight", "Ridge", "Way" }, connection.Table<TrackTable>().OrderBy(t => t.Order).Select(t => t.Name));
        Assert.Equal(11, connection.Table<PointTable>().Count());
        // A null ImageData counts as empty bytes; exactly the two Harbours carry the icon.
        Assert.Equal(2, connection.Table<ObjectTable>().ToList().Count(o => pin.SequenceEqual(o.ImageData ?? new byte[0])));
    }

    [Fact]
    public void ACancelledDialogImportsNothingAndBadFilesAreNamedInOneWarningWhileTheOthersComeIn()
    {
        MainWindow.Start(MainWindow.NewDataDir());
        MainWindow.CreateEvent(0, "Lake");
        MainWindow.OpenEvent(0);

        // No files command comes first, so the dialog returns nothing, as if cancelled.
        Runner.Execute("click //EventPanel/loadEntityButton");
        Runner.Execute("wait 0.1");
        Assert.Empty(ListedNames());
        Assert.Null(MessageShown());

        // A count of 1: only way.gpx comes in, and Import waits for row 0.
        MainWindow.Import(1, Data("damaged.gpx"), Data("notes.txt"), Data("broken.kmz"), Data("way.gpx"));

        Assert.Equal(new[] { "Way" }, ListedNames());
        // The failed names appear in one message, joined by ", " in the order the files were
        // given.
        Assert.Contains("damaged.gpx, notes.txt, broken.kmz", MessageShown());
        Runner.Execute("quit");
    }
}
