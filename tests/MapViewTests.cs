using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using Newtonsoft.Json;
using Player;
using Shared;
using SQLite;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;
using static MainWindow;

// The map view of the main window: the camera on the mouse and keys, the view settings, the track lines.
[Collection("Host")]
public class MapViewTests : IDisposable
{
    private const string MapCamera = "ArcGISMap/ArcGISCamera";

    private readonly string _dir = Path.Combine(Path.GetTempPath(), "map-view-tests", Guid.NewGuid().ToString());

    public void Dispose() => Runner.Quit();

    private static string Data(string name, [CallerFilePath] string here = null) => Path.Combine(Path.GetDirectoryName(here), "Data", name);


    private static ArcGISMapComponent Map => UnityEngine.Object.FindObjectOfType<ArcGISMapComponent>();

    private static ArcGISLocationComponent CameraLocation => Tree.Find(MapCamera).GetComponent<ArcGISLocationComponent>();

    private static string F(double v) => v.ToString("F7", CultureInfo.InvariantCulture);

    // The place on the ground that the camera shows at a screen point, and where the camera shows a place.
    private static ArcGISPoint GroundAt(Vector3 screen)
    {
        Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(screen), out RaycastHit hit, float.PositiveInfinity, LayerMask.GetMask("Default")));
        return Map.EngineToGeographic(hit.point);
    }

    private static Vector3 ScreenOf(ArcGISPoint place) => Camera.main.WorldToScreenPoint(Map.GeographicToEngine(place));

    // The main window of a user with one event, started up to its workspace list; a new process reads the settings afresh.
    private void StartWithAnEvent()
    {
        if (!Directory.Exists(_dir))
        {
            Directory.CreateDirectory(_dir);
            using var connection = new SQLiteConnection(Path.Combine(_dir, "help_users_desk.db"), true);
            connection.CreateTable<EventTable>();
            connection.Insert(new EventTable { UserTableId = 1, Name = "Lake" });
        }
        Runner.Start(_dir, "BootScene");
        UserHolder.Load();
        Do("until //WorkspacePanel/events/EventRow(Clone)");
    }

    [Fact]
    public void WheelDragAndShiftDragMoveTheCameraNeverBelowTheClearance()
    {
        StartWithAnEvent();
        ArcGISLocationComponent camera = CameraLocation;
        var universe = camera.GetComponent<HPTransform>();
        double height = camera.Position.Z;
        double3 from = universe.UniversePosition;

        // The wheel moves the camera along the mouse's ray by a tenth of its height a notch (nearly straight down).
        Do("mouse 960 540 960 540", "scroll 2");
        Assert.Equal(0.2 * (height - 1.8), math.distance(from, universe.UniversePosition), 1);
        Assert.InRange(height - camera.Position.Z, 0.199 * height, 0.2 * height);
        Do("scroll 15", "wait 0.1");
        Assert.Equal(500, camera.Position.Z, 0.01);

        // A drag keeps the place under the mouse, grabbed at its first step (of ten, 20 pixels on), under it; the release
        // frame adds a little of the drag's inertia.
        ArcGISPoint grabbed = GroundAt(new Vector3(980, 540));
        Do("mouse 960 540 1160 540 0");
        Vector3 seen = ScreenOf(grabbed);
        Assert.InRange(seen.x, 1160, 1170);
        Assert.InRange(seen.y, 539, 541);

        // Shift+drag turns the camera about the place in the middle, a quarter degree a pixel: 200 pixels down tilt
        // it by 50 degrees, which would take it below the clearance.
        double pitch = camera.Rotation.Pitch;
        Do("mouse 960 540 960 540", "mouse 960 540 960 340 0 shift", "wait 0.1");
        Assert.Equal(pitch + 50, camera.Rotation.Pitch, 0.5);
        Assert.Equal(500, camera.Position.Z, 0.01);
    }

    [Fact]
    public void BasemapSkyScaleAndTabChangeTheViewAndTheScaleStaysAfterARestart()
    {
        StartWithAnEvent();
        ArcGISMapComponent map = Map;
        Do("click Canvas/MapLayerSwitcher/_switchButton");
        string streets = map.Basemap;
        Assert.Equal(BasemapTypes.VectorTileLayer, map.BasemapType);
        Assert.False(map.MapElevation.ElevationSources[0].IsEnabled);
        Do("click Canvas/MapLayerSwitcher/_switchButton");
        Assert.Equal(BasemapTypes.Basemap, map.BasemapType);
        Assert.True(map.MapElevation.ElevationSources[0].IsEnabled);
        Assert.NotEqual(streets, map.Basemap);

        Assert.True(Tree.Find("Sky and Fog Volume").GetComponent<Volume>().profile.TryGet(out VisualEnvironment sky));
        Do("set Canvas/SkyToggle on");
        Assert.Equal(2, sky.skyType.value);
        Do("set Canvas/SkyToggle off");
        Assert.Equal((int)SkyType.HDRI, sky.skyType.value);

        Do("key Tab");
        Assert.Null(Tree.Find("Canvas/Explorer"));
        Do("key Tab");
        Assert.NotNull(Tree.Find("Canvas/Explorer"));

        // The smallest scale: half-size panels, the explorer at its narrowest; saved, and so after a restart.
        Do("set //UIScale/slider 0", "wait 0.1");
        Assert.Equal(0, JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(Path.Combine(_dir, "user_settings.json"))).UIScale);
        MainWindow.Quit(_dir);
        StartWithAnEvent();
        Do("wait 0.2");
        Assert.Equal(0, Tree.Find("//UIScale/slider").GetComponent<Slider>().value);
        Assert.Equal(0.5f, Tree.Find("Canvas/TopBar").transform.localScale.x);
        Assert.Equal(300, ((RectTransform)Tree.Find("Canvas/Explorer").transform).rect.width);
    }

    [Fact]
    public void ZoomingOutWidensTheTrackLineAndAClickOnTheLineSelectsItsTrack()
    {
        StartWithAnEvent();
        Do("click //WorkspacePanel/events/EventRow(Clone)", "until //EventPanel/loadEntityButton", "files " + Data("flight.kml"), "click //EventPanel/loadEntityButton",
            "until //SceneEntities/Tracks/Line", "wait 0.2");
        var line = Tree.Find("//SceneEntities/Tracks/Line").GetComponent<LineRenderer>();

        // The width follows the camera's height above the nearest track point (6.62E 46.51N at 850 m).
        Do("mouse 960 540 960 540", "scroll -5", "wait 0.1");
        double above = CameraLocation.Position.Z - 850;
        Assert.InRange(above, 1500, 2000);
        Assert.Equal(2 + 4998 * (above - 200) / 499800, line.widthMultiplier, 0.01);

        // The ground behind the first segment's middle; 12 pixels below it the click misses the line.
        Vector3 middle = Camera.main.WorldToScreenPoint((line.transform.TransformPoint(line.GetPosition(0)) + line.transform.TransformPoint(line.GetPosition(1))) / 2);
        ArcGISPoint beside = GroundAt(middle - new Vector3(0, 12));
        ArcGISPoint behind = GroundAt(middle);
        Do($"mapclick {F(beside.X)} {F(beside.Y)}", "wait 0.1");
        Assert.Null(Tree.Find("//entities/EntityRow(Clone)/highlight"));
        Do($"mapclick {F(behind.X)} {F(behind.Y)}", "wait 0.1");
        Assert.Equal("Flight", Tree.Find("//entities/EntityRow(Clone)/highlight").transform.parent.GetComponentInChildren<TMPro.TMP_Text>().text);
    }

    // The texts of a scale group take one fixed size, the mean of their visible characters' (an empty text's too); a
    // group with no visible character keeps its sizes.
    [Fact]
    public void AScaleGroupsTextsTakeTheMeanSizeOfTheirCharacters()
    {
        Host.Reset();
        TextMeshProUGUI Text(UIScaleGroup group, string text, float size)
        {
            var tmp = new GameObject(text, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            (tmp.text, tmp.fontSize, tmp.enableAutoSizing) = (text, size, true);
            group.tmpList.Add(tmp);
            return tmp;
        }
        var panel = new GameObject("Panel", typeof(UIScaleGroup)).GetComponent<UIScaleGroup>();
        var empty = new GameObject("Empty", typeof(UIScaleGroup)).GetComponent<UIScaleGroup>();
        var texts = new[] { Text(panel, "Save", 20), Text(panel, "Quit", 40), Text(panel, "", 12), Text(empty, "", 16) };

        FontSizeUtility.SetFontSizes(new List<UIScaleGroup> { panel, empty });
        Assert.Equal(new[] { 30f, 30f, 30f, 16f }, texts.Select(t => t.fontSize));
        Assert.DoesNotContain(texts, t => t.enableAutoSizing);
    }

    // The timeline's strip under the map is 80 high about y = 60: a drag from its middle leaves it, one from its top edge
    // takes the edge along.
    [Fact]
    public void DraggingTheTimelinesTopEdgeUpMakesItTaller()
    {
        StartWithAnEvent();
        var timeline = Tree.Find("Canvas/Timeline").GetComponent<ResizableVerticalPanel>();
        void Drag(float fromY, float toY)
        {
            Do($"mouse 960 {fromY} 960 {fromY}");
            timeline.OnPointerDown(new PointerEventData(EventSystem.current) { position = new Vector2(960, fromY) });
            timeline.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(960, toY) });
            timeline.OnPointerUp(new PointerEventData(EventSystem.current) { position = new Vector2(960, toY) });
        }

        Drag(60, 110);
        Assert.Equal(80, ((RectTransform)timeline.transform).rect.height);
        Drag(95, 145);
        Assert.Equal(130, ((RectTransform)timeline.transform).rect.height);
    }

    [Fact]
    public void KeysMAndZFlyTheCameraClippingPlanesFollowTheAltitudeAndAWindowAnchorsTheTopBar()
    {
        StartWithAnEvent();
        ArcGISLocationComponent camera = CameraLocation;
        Camera view = Camera.main;
        ArcGISPoint start = camera.Position;
        Assert.Equal(200000, view.nearClipPlane);
        Assert.Equal(Mathf.Lerp(9422388f, 16165370f, ((float)start.Z - 5_000_000) / 6_000_000), view.farClipPlane, 1);

        // M flies east at 1000 m/s, keeping the altitude, until M again.
        Do("key M", "wait 1", "key M");
        ArcGISPoint flown = camera.Position;
        Assert.InRange((flown.X - start.X) * 111320 * Math.Cos(start.Y * Math.PI / 180), 900, 1300);
        Assert.Equal(start.Y, flown.Y, 1e-6);
        Assert.Equal(start.Z, flown.Z, 1);
        Do("wait 0.2");
        Assert.Equal(flown.X, camera.Position.X, 1e-9);

        // Z flies down from 4000 km to 3 km in 10 s, and back, until Z again.
        Do("key Z", "wait 1");
        Assert.InRange(camera.Position.Z, 3_500_000, 3_700_000);
        Do("key Z");
        double stopped = camera.Position.Z;
        Do("wait 0.2");
        Assert.Equal(stopped, camera.Position.Z, 1);

        var topBar = (RectTransform)Tree.Find("Canvas/TopBar").transform;
        Assert.Equal((new Vector2(0, 1), Vector2.one), (topBar.anchorMin, topBar.anchorMax));
        try
        {
            Screen.fullScreen = true;
            Do("wait 0.05");
            Assert.Equal((new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f)), (topBar.anchorMin, topBar.anchorMax));
        }
        finally
        {
            Screen.fullScreen = false;
        }
    }
}
