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

// The import of the event panel's load button, on the program's own objects: until the main window builds them,
// the test joins them as the main window will (event view and controller, map updater, upload provider).
[Collection("Host")]
public class FileManagerTests
{
    private sealed class OpenEvent
    {
        public string Dir;
        public EventContext Context;
        public EventController Controller;
        public Button LoadButton;
        public ArcGISLocationComponent Camera;
    }

    private static string Data(string name, [CallerFilePath] string here = null) => Path.Combine(Path.GetDirectoryName(here), "Data", name);

    private static void Set(object owner, string field, object value) =>
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    private static void Await(Task task) => Assert.True(Runner.Until(() => task.IsCompleted) && task.IsCompletedSuccessfully);

    private static OpenEvent StartWithAnOpenEvent()
    {
        var open = new OpenEvent { Dir = Path.Combine(Path.GetTempPath(), "import-tests", Guid.NewGuid().ToString()) };
        Runner.Start(open.Dir, "BootScene");
        Runner.Execute("until //ArcGISMap/ArcGISCamera");
        var saver = SqlDataBootstrap.Instance.ContextDataSaver;
        open.Context = new EventContext(new EventTable { UserTableId = 1, Name = "Lake" });
        Await(saver.SaveEventCreatedAsync(open.Context));

        // Inactive: no life cycle, the objects only answer the import's calls.
        var ui = new GameObject("ImportUi");
        ui.SetActive(false);
        var row = new GameObject("Row");
        row.transform.SetParent(ui.transform, false);
        var info = row.AddComponent<EntityStringInfo>();
        var name = Child<EditableText>(row, "nameText");
        Set(name, "displayText", Child<TextMeshProUGUI>(row, "displayText"));
        Set(name, "inputField", Child<TMP_InputField>(row, "inputField"));
        Set(info, "nameText", name);
        Set(info, "activeToggle", Child<Toggle>(row, "activeToggle"));
        Set(info, "visibilityToggle", Child<Toggle>(row, "visibilityToggle"));
        Set(info, "deleteButton", Child<Button>(row, "deleteButton"));
        Set(info, "segmentText", Child<TextMeshProUGUI>(row, "segmentText"));
        Set(info, "highlight", new GameObject("highlight"));
        var view = Child<EventView>(ui, "EventView");
        Set(view, "entityStringPrefab", row);
        Set(view, "container", new GameObject("container").transform);
        Set(view, "eventNameText", Child<TextMeshProUGUI>(ui, "eventNameText"));
        open.LoadButton = Child<Button>(ui, "loadEntityButton");
        Set(view, "loadEntityButton", open.LoadButton);
        Set(view, "quitButton", Child<Button>(ui, "quitButton"));
        view.Init();

        open.Camera = UnityEngine.Object.FindObjectOfType<ArcGISCameraComponent>().GetComponent<ArcGISLocationComponent>();
        var mapUpdater = Child<MapUpdater>(ui, "MapUpdater");
        Set(mapUpdater, "mapLocationComponent", open.Camera);
        var elevation = Child<ElevationHelper>(ui, "ElevationHelper");
        Set(elevation, "arcGISMapComponent", UnityEngine.Object.FindObjectOfType<ArcGISMapComponent>());

        var provider = new EntityUploadProvider(saver, new TrackAltitudeUpdater(elevation), mapUpdater);
        open.Controller = new EventController(view, null, null, saver, provider, null, null);
        provider.Init(open.Controller, null);
        open.Controller.Open(open.Context, isSilentRun: true);
        new GameObject("FileManager").AddComponent<FileManager>().Init(provider);
        return open;
    }

    // The dialog answers with the paths; the load button asks for files; the list of entities the import added.
    private static List<IEntityClipContext> Import(OpenEvent open, params string[] paths)
    {
        List<IEntityClipContext> added = null;
        open.Controller.OnEntitiesAdded += list => added = list;
        StandaloneFileBrowser.Answers.Enqueue(paths);
        open.LoadButton.onClick.Invoke();
        Assert.True(Runner.Until(() => added != null, 30));
        return added;
    }

    private static string MessageShown() =>
        Tree.Find("//SystemBoxView/root")?.GetComponentInChildren<TextMeshProUGUI>()?.text;

    [Fact]
    public void EachFileGivesItsTracksThenItsPlacemarksWithAltitudesIconsAndScalesAndTheyAreSaved()
    {
        var open = StartWithAnOpenEvent();
        string kmz = Path.Combine(open.Dir, "flight.kmz");
        using (var zip = ZipFile.Open(kmz, ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Data("flight.kml"), "doc.kml");
            zip.CreateEntryFromFile(Data("pin.png"), "pin.png");
        }

        var added = Import(open, Data("flight.kml"), kmz, Data("ridge.gpx"), Data("way.gpx"));

        string[] names = { "Flight", "Harbour", "Castle", "Flight", "Harbour", "Castle", "Ridge", "Hut", "Way" };
        Assert.Equal(names, added.Select(e => e.Table.Name));
        Assert.Equal(names, open.Context.Entities.Select(e => e.Table.Name));
        Assert.Equal(Enumerable.Range(0, names.Length), added.Select(e => e.Table.Order));

        // An air track keeps its altitudes; a ground track's points take the ground's (flat 0 on the stand-in map).
        var flight = (TrackContext)added[0];
        Assert.Equal((RouteType.Air, true), (flight.Table.Type, flight.Table.IsActive));
        Assert.Equal(new[] { (0, 800.0), (1, 850), (2, 900) }, flight.Points.Select(p => (p.Order, p.Altitude)));
        Assert.Equal((6.62, 46.51), (flight.Points[1].Longitude, flight.Points[1].Latitude));
        Assert.InRange(flight.Table.Distance, 3750f, 3830f);
        var ridge = (TrackContext)added[6];
        Assert.Equal(RouteType.Ground, ridge.Table.Type);
        Assert.Equal(new[] { 0.0, 0, 0 }, ridge.Points.Select(p => p.Altitude));
        Assert.Equal(2, ((TrackContext)added[8]).Points.Count);

        // The icon file beside the KML, and the one inside the KMZ, read before the KMZ's files are gone.
        byte[] pin = File.ReadAllBytes(Data("pin.png"));
        foreach (var harbour in new[] { (PlacemarkContext)added[1], (PlacemarkContext)added[4] })
        {
            Assert.Equal(pin, harbour.Table.ImageData);
            Assert.Equal((6.60, 46.50, 372.0), (harbour.Table.Longitude, harbour.Table.Latitude, harbour.Table.Altitude));
            var properties = harbour.PropertyObjectTable;
            Assert.Equal((1.5f, 0.8f, true), (properties.ImageSize, properties.NameSize, properties.IsIconOn));
        }
        var castle = (PlacemarkContext)added[2];
        Assert.Equal((0.0, 1f, 1f), (castle.Table.Altitude, castle.PropertyObjectTable.ImageSize, castle.PropertyObjectTable.NameSize));
        Assert.Null(castle.Table.ImageData);
        var hut = (PlacemarkContext)added[7];
        Assert.Equal((7.02, 46.02, 2100.0, ObjectType.Placemark), (hut.Table.Longitude, hut.Table.Latitude, hut.Table.Altitude, hut.Table.ObjectType));

        // The camera left its start (0°, 30°) for the middle of what came in.
        Assert.InRange(open.Camera.Position.X, 6.6, 7.11);
        Assert.InRange(open.Camera.Position.Y, 46.0, 46.51);

        Runner.Execute("quit");
        using var connection = new SQLiteConnection(Path.Combine(open.Dir, "help_users_desk.db"), true);
        Assert.Equal(new[] { "Flight", "Flight", "Ridge", "Way" }, connection.Table<TrackTable>().OrderBy(t => t.Order).Select(t => t.Name));
        Assert.Equal(11, connection.Table<PointTable>().Count());
        Assert.Equal(2, connection.Table<ObjectTable>().ToList().Count(o => pin.SequenceEqual(o.ImageData ?? new byte[0])));
    }

    [Fact]
    public void ACancelledDialogImportsNothingAndBadFilesAreNamedInOneWarningWhileTheOthersComeIn()
    {
        var open = StartWithAnOpenEvent();

        open.LoadButton.onClick.Invoke();
        Runner.Execute("wait 0.1");
        Assert.Empty(open.Context.Entities);
        Assert.Null(MessageShown());

        var added = Import(open, Data("damaged.gpx"), Data("notes.txt"), Data("broken.kmz"), Data("way.gpx"));

        Assert.Equal("Way", added.Single().Table.Name);
        Assert.Contains("damaged.gpx, notes.txt, broken.kmz", MessageShown());
    }
}
