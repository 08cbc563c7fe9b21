using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using MVC.EntityProperty;
using MVC.EntityProperty.Object3D.Shared;
using MVC.Login;
using Nenuacho.SimpleMessenger.Scripts;
using Player;
using Server;
using SQLite;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MainWindow;

// The properties panel, driven through the player on an event with tests/Data/flight.kml imported: the track
// "Flight" (row 0), the placemarks "Harbour" (row 1) and "Castle" (row 2).
[Collection("Host")]
public class PropertiesTests : IDisposable
{
    private const string Rows = "//EventPanel/entities/EntityRow(Clone)";
    private const string Main = "//PlacemarkProperties/MainSection/Content/ContentRoot/";
    private const string Levitation = "//PlacemarkProperties/LevitationSection/Content/ContentRoot/";
    private const string Object3D = "//Object3DProperties/";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "properties-tests", Guid.NewGuid().ToString());

    public void Dispose() => Runner.Quit();



    // A run before in this process leaves the defaults it fetched.
    private void Start()
    {
        PropertiesDataStorage.PropertiesData.Clear();
        MainWindow.Start(_dir);
    }

    // A new user's first event, with flight.kml imported, open.
    private void StartWithFlight()
    {
        PropertiesDataStorage.PropertiesData.Clear();
        MainWindow.StartWithImportedEvent(_dir);
        Do("wait 0.5");
    }

    // The saves still running end first.
    private void RestartAndOpenTheEvent(int rows = 3, Action<SQLiteConnection> change = null)
    {
        Do("wait 1");
        MainWindow.Quit(_dir);
        using (var db = MainWindow.OpenDatabase(_dir))
            change?.Invoke(db);
        Start();
        Do("until //WorkspacePanel/events/EventRow(Clone)", "click //WorkspacePanel/events/EventRow(Clone)", $"until {Rows}[{rows - 1}]", "wait 0.5");
    }

    // The program saves in the background: frames run until the rows read show the values awaited (or the time is up).
    private void AssertSaved<T>(T expected, Func<SQLiteConnection, T> read)
    {
        T actual = default;
        Runner.Until(() =>
        {
            using var db = new SQLiteConnection(Path.Combine(_dir, "help_users_desk.db"));
            return Equals(actual = read(db), expected);
        }, 10);
        Assert.Equal(expected, actual);
    }

    // The values of the saved properties of the placemark or 3D object of that name.
    private void AssertSaved<T>(T expected, string name, Func<PropertyObjectTable, T> values) => AssertSaved(expected, db =>
    {
        int id = db.Table<ObjectTable>().ToList().Single(o => o.Name == name).Id;
        return values(db.Table<PropertyObjectTable>().ToList().Single(p => p.OwnerId == id && p.OwnerType == "Event"));
    });

    private static string Text(string path) => Tree.Find(path).GetComponent<TMP_InputField>().text;

    private static GameObject Harbour => Tree.Find("ArcGISMap/SceneEntities/Placemarks/Placemark(Clone)");

    private static string HarboursLabel => Harbour.transform.Find("Panel/MaskText/Lable").GetComponent<TMP_Text>().text;

    // The panel's controller, as the main window made it.
    private static object Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

    private static PropPanelController Panel => (PropPanelController)Field(Field(Field(
        UnityEngine.Object.FindObjectOfType<UiBootstrap>(), "_eventController"), "_entityCreatorFactory"), "_propPanelController");

    private static Vector3 Screen(double lon, double lat, double alt) => Camera.main.WorldToScreenPoint(
        UnityEngine.Object.FindObjectOfType<ArcGISMapComponent>().GeographicToEngine(new ArcGISPoint(lon, lat, alt, ArcGISSpatialReference.WGS84())));

    [Fact]
    public void QuittingWithChangesAsksSaveDontSaveOrCancel()
    {
        StartWithFlight();
        Do($"dclick {Rows}[1]", $"type {Main}HeightInput 120", "type //PropPanel/NameInputField Port");
        Assert.Equal("Port", HarboursLabel);
        Do("click //PropPanel/quitButton");
        Assert.Equal(1f, Tree.Find("//SaveConfirmView").GetComponent<CanvasGroup>().alpha);
        Do("click //SaveConfirmView/CancelBtn");
        Assert.True(PropPanelController.IsPanelOpen);

        Do("click //PropPanel/quitButton", "click //SaveConfirmView/DontSaveBtn");
        Assert.False(PropPanelController.IsPanelOpen);
        AssertSaved((30f, "Harbour"), db => (db.Table<PropertyObjectTable>().ToList().Single(p => p.OwnerId == 1 && p.OwnerType == "Event").Height,
            db.Table<ObjectTable>().ToList().Single(o => o.Id == 1).Name));
        Assert.Equal(("Harbour", "Harbour"), (Tree.Find($"{Rows}[1]/nameText/displayText").GetComponent<TMP_Text>().text, HarboursLabel));

        Do($"dclick {Rows}[1]", $"type {Main}HeightInput 90", "click //PropPanel/quitButton", "click //SaveConfirmView/SaveBtn");
        Assert.False(PropPanelController.IsPanelOpen);
        AssertSaved(90f, "Harbour", p => p.Height);
    }

    [Fact]
    public void APlacemarksHeightSizeLevitationNameAndPlaceFollowOnTheMapAndStayAfterARestart()
    {
        StartWithFlight();
        Do($"dclick {Rows}[1]");
        Assert.Equal(("Harbour", "30", "1000"), (Text("//PropPanel/NameInputField"), Text(Main + "HeightInput"), Text(Main + "ObjectSizeInput")));

        // Leaving the name field saves (as a rename); the edits after it are saved as they are made.
        Do($"type {Main}HeightInput 120", "wait 1", $"type {Main}ObjectSizeInput 250", $"set {Levitation}LevitationToggle on",
            $"type {Levitation}FrequencyInput/Input 3", $"type {Levitation}AmplitudeInput/Input 5");
        AssertSaved((120f, 0.25f, true, 3f, 5f), "Harbour", p => (p.Height, p.ObjectSize, p.LevitationEnabled, p.LevitationFrequency, p.LevitationAmplitude));
        Do("type //PropPanel/NameInputField Port");
        Assert.Equal(0.25f, Harbour.transform.localScale.x);
        var heights = Enumerable.Range(0, 10).Select(_ => { Do("wait 0.05"); return Harbour.GetComponent<ArcGISLocationComponent>().Position.Z; }).ToList();
        Assert.All(heights, h => Assert.InRange(h, 110, 130));
        Assert.True(heights.Distinct().Count() > 1, "the placemark levitates");
        Assert.Equal("Port", Tree.Find($"{Rows}[1]/nameText/displayText").GetComponent<TMP_Text>().text);
        // Dragged to another place on the globe while the panel is open.
        Vector3 from = Screen(6.6, 46.5, Harbour.GetComponent<ArcGISLocationComponent>().Position.Z), to = Screen(6.61, 46.505, 0);
        Do($"mouse {from.x} {from.y} {to.x} {to.y} 0", "click //PropPanel/quitButton", "click //SaveConfirmView/SaveBtn");

        AssertSaved(("Port", 6.61, 46.505), db => db.Table<ObjectTable>().ToList()
            .Where(o => o.Id == 1).Select(o => (o.Name, Math.Round(o.Longitude, 3), Math.Round(o.Latitude, 3))).Single());

        RestartAndOpenTheEvent();
        Assert.InRange(Harbour.GetComponent<ArcGISLocationComponent>().Position.Z, 110, 130);
        Do($"dclick {Rows}[1]");
        Assert.Equal(("120", "250", "5"), (Text(Main + "HeightInput"), Text(Main + "ObjectSizeInput"), Text(Levitation + "AmplitudeInput/Input")));
        Do("click //PropPanel/quitButton");
    }

    [Fact]
    public void ATracksActiveToggleAndNameAreSaved()
    {
        StartWithFlight();
        Do($"dclick {Rows}[0]");
        Assert.True(Tree.Find("//PropPanel/trackPropView/TrackActiveToggle").GetComponent<Toggle>().isOn);
        Do("set //PropPanel/trackPropView/TrackActiveToggle off", "type //PropPanel/NameInputField Glide", "click //PropPanel/quitButton");

        Assert.False(Tree.Find($"{Rows}[0]/activeToggle").GetComponent<Toggle>().isOn);
        Assert.Contains("Glide", Tree.Find($"{Rows}[0]/nameText/displayText").GetComponent<TMP_Text>().text);
        AssertSaved(("Glide", false), db => db.Table<TrackTable>().ToList().Select(t => (t.Name, t.IsActive)).Single());
    }

    // Only a leading "Track" is the prefix: a name with the word inside keeps it, as shown and as saved.
    [Fact]
    public void ATrackNamedWithThePrefixWordInsideKeepsIt()
    {
        StartWithFlight();
        Do($"dclick {Rows}[0]", "type //PropPanel/NameInputField Racetrack");
        Assert.Equal("Track \"Racetrack\"", Text("//PropPanel/NameInputField"));
        Do("type //PropPanel/NameInputField \"Old Track 5\"", "click //PropPanel/quitButton");
        AssertSaved("Old Track 5", db => db.Table<TrackTable>().ToList().Single().Name);
    }

    // A collapsed section still takes edits; the heading shows as stored; the rotation icon shows the direction.
    [Fact]
    public void SectionEditsAreSavedAfterCollapsingAndTheHeadingAndRotationIconShowWhatIsStored()
    {
        StartWithFlight();
        Do($"dclick {Rows}[2]", "click //PlacemarkProperties/MainSection/OpenBtn", $"type {Main}HeightInput 75",
            $"type {Main}YDegControl/indicatorInput 30", $"set {Main}ClockwiseToggle on");

        Assert.Equal(75, Math.Round(Tree.Find("ArcGISMap/SceneEntities/Placemarks/Placemark(Clone)[1]").GetComponent<ArcGISLocationComponent>().Position.Z, 3));
        Assert.Equal("Arrow-Clockwise", Tree.Find(Main + "DirectionIcon").GetComponent<Image>().sprite.name);
        Do($"set {Main}ClockwiseToggle off");
        Assert.Equal("Arrow-Anti-Clockwise", Tree.Find(Main + "DirectionIcon").GetComponent<Image>().sprite.name);
        Do("click //PropPanel/quitButton", $"dclick {Rows}[2]");
        Assert.Equal("30", Text(Main + "YDegControl/indicatorInput"));
        Do("click //PropPanel/quitButton");
        AssertSaved((75f, 30f, false), "Castle", p => (p.Height, p.YDeg, p.Clockwise));
    }

    // Without a catalogue item the defaults are the program's; a reset puts the default into the table; a value that
    // is no number changes nothing (the heading field shows the old value again).
    [Fact]
    public void ResetsGiveTheDefaultsAndTextThatIsNoNumberIsRefused()
    {
        StartWithFlight();
        Do($"dclick {Rows}[1]", $"type {Levitation}FrequencyInput/Input 7", $"type {Main}RotationSpeedInput/Input 12",
            $"type {Main}YDegControl/indicatorInput 45", $"click {Levitation}FrequencyInput/Frequency", $"click {Main}RotationSpeedInput/RotationSpeed");
        Assert.Equal(("2", "0"), (Text(Levitation + "FrequencyInput/Input"), Text(Main + "RotationSpeedInput/Input")));

        Do($"type {Main}HeightInput high", $"type {Main}YDegControl/indicatorInput east", $"type {Levitation}AmplitudeInput/Input x");
        Assert.Equal("45", Text(Main + "YDegControl/indicatorInput"));
        Assert.Equal(30, Math.Round(Harbour.GetComponent<ArcGISLocationComponent>().Position.Z, 3));
        Do("click //PropPanel/quitButton");
        AssertSaved((2f, 0f, 30f, 45f, 0f), "Harbour", p => (p.LevitationFrequency, p.RotationSpeed, p.Height, p.YDeg, p.LevitationAmplitude));
    }

    // The event's rows and the panel read the catalogue that the 3D browser caches at the start.
    [Fact]
    public void A3DObjectsSizeHeadingRotationAndVerticalMovementFollowOnTheMapAndAreSaved()
    {
        using var server = new AppServer(TestServerAddress.Url);
        server.Start();
        var defaults = new StringContent("{\"PrefabId\":\"tower\",\"RotationSpeed\":6}");
        Assert.True(HttpClientsHolder.Instance.ServerClient.PostAsync("api/updateDefaultProperties", defaults).Result.IsSuccessStatusCode);
        StartWithFlight();
        // A 3D object of the catalogue in the event, as the 3D browser places one.
        var tower = new ObjectTable { Name = "Tower", ObjectType = ObjectType.Object3D, PrefabId = "tower", Longitude = 6.61, Latitude = 46.5, Order = 3 };
        RestartAndOpenTheEvent(4, db =>
        {
            tower.EventTableId = db.Table<EventTable>().Single().Id;
            db.Insert(tower);
            db.Insert(new PropertyObjectTable { OwnerId = tower.Id, OwnerType = "Event", ObjectSize = 0.1f, Opacity = 1 });
        });

        string main = Object3D + "MainSection/Content/ContentRoot/";
        Do($"dclick {Rows}[3]", $"type {main}ObjectSizeInput 200", $"type {main}YDegControl/indicatorInput 90", $"set {main}ClockwiseToggle on",
            $"type {main}RotationSpeedInput/Input 15", "wait 1", $"type {Object3D}VMovementSection/Content/ContentRoot/SpeedInput 4",
            $"type {main}YDegControl/indicatorInput north");
        // Saved as they are made (leaving the name field saved the first ones as a rename).
        AssertSaved((0.2f, 90f, true, 15f, 4f), "Tower", p => (p.ObjectSize, p.YDeg, p.Clockwise, p.RotationSpeed, p.VMovementSpeed));
        var movement = UnityEngine.Object.FindObjectOfType<SceneEntitiesController>()
            .GetObjectById(tower.EventTableId, tower.Id, typeof(ObjectContext)).GetComponent<ArcGisObjectMovement>();
        Assert.Equal((15f, -4f), (movement.rotationSpeed, movement.verticalSpeed));
        Assert.Equal("90", Text(main + "YDegControl/indicatorInput"));
        // The reset takes the server's default for the tower.
        Do($"click {main}RotationSpeedInput/RotationSpeed", "click //PropPanel/quitButton");
        Assert.Equal(6f, movement.rotationSpeed);

        AssertSaved(6f, "Tower", p => p.RotationSpeed);
        Do($"dclick {Rows}[3]");
        Assert.Equal(("90", "200"), (Text(main + "YDegControl/indicatorInput"), Text(main + "ObjectSizeInput")));
        Do("click //PropPanel/quitButton");
    }

    // A dial's handle, in the clockwise mode (0 at the bottom, up to 720) and in the compass mode (0 north, 90 east),
    // goes where the pointer drags it, and the angle is the one it points at.
    [Fact]
    public void ADialsHandleFollowsThePointerInTheClockwiseAndCompassModes()
    {
        Host.Reset();
        new GameObject("EventSystem", typeof(EventSystem));
        var dial = new GameObject("Dial", typeof(RectTransform), typeof(RotateAroundPointUI)).GetComponent<RotateAroundPointUI>();
        dial.transform.position = new Vector3(960, 540, 0);
        dial.rotationPoint = (RectTransform)new GameObject("Point", typeof(RectTransform)).transform;
        dial.target = (RectTransform)new GameObject("Handle", typeof(RectTransform)).transform;
        dial.rotationPoint.SetParent(dial.transform, false);
        dial.target.SetParent(dial.transform, false);
        (double, double) Handle() => (Math.Round(dial.target.anchoredPosition.x), Math.Round(dial.target.anchoredPosition.y));
        // Presses the handle where it stands and drags it through the points (about the pivot).
        void Drag(params Vector2[] points)
        {
            Host.PointerTarget = dial.target.gameObject;
            Host.MousePosition = dial.target.anchoredPosition + new Vector2(960, 540);
            Host.MouseDown(0);
            Host.RunFrame();
            Host.PointerTarget = null;
            foreach (Vector2 point in points)
            {
                Host.MousePosition = point + new Vector2(960, 540);
                Host.RunFrame();
            }
            Host.MouseUp(0);
            Host.RunFrame();
        }

        dial.angleMode = RotateAroundPointUI.AngleMode.Bottom0_UpTo720_ClockwiseOnly;
        dial.SetAngle(0);
        Assert.Equal((0.0, -100.0), Handle());
        Drag(new Vector2(-100, 0), new Vector2(0, 100));
        Assert.Equal((180f, (0.0, 100.0)), (dial.Angle, Handle()));

        dial.angleMode = RotateAroundPointUI.AngleMode.GeoDirection_North0_East90_WestMinus90;
        dial.SetAngle(90);
        Drag(new Vector2(0, 100));
        Assert.Equal((0f, (0.0, 100.0)), (dial.Angle, Handle()));
        Drag(new Vector2(-100, 0));
        Assert.Equal((-90f, (-100.0, 0.0)), (dial.Angle, Handle()));
    }

    // A second entity opened while the panel has changes for the first: the panel closes for the first and opens again.
    [Fact]
    public void ThePanelSwitchedToAnotherEntityIsOpenedAgain()
    {
        StartWithFlight();
        Do($"dclick {Rows}[1]", $"type {Main}HeightInput 120");
        var raised = new System.Collections.Generic.List<string>();
        Panel.OnOpened += () => raised.Add("opened");
        Panel.OnClosed += () => raised.Add("closed");
        Do($"dclick {Rows}[2]");
        Assert.Equal(("Castle", "opened"), (Text("//PropPanel/NameInputField"), raised.LastOrDefault()));
    }

    // A size of 15 scales the model by 1.5; a 3D object without a map object (as when its model fails to load) takes
    // edits that change no other object's.
    [Fact]
    public void A3DObjectsFractionalSizeShowsAndOneWithoutAMapObjectChangesNoOtherObject()
    {
        using var server = new AppServer(TestServerAddress.Url);
        server.Start();
        StartWithFlight();
        var tower = new ObjectTable { Name = "Tower", ObjectType = ObjectType.Object3D, PrefabId = "tower", Longitude = 6.61, Latitude = 46.5, Order = 3 };
        var shed = new ObjectTable { Name = "Shed", ObjectType = ObjectType.Object3D, PrefabId = "house", Longitude = 6.62, Latitude = 46.5, Order = 4 };
        RestartAndOpenTheEvent(5, db =>
        {
            foreach (var table in new[] { tower, shed })
            {
                table.EventTableId = db.Table<EventTable>().Single().Id;
                db.Insert(table);
                db.Insert(new PropertyObjectTable { OwnerId = table.Id, OwnerType = "Event", ObjectSize = 0.1f, Opacity = 1 });
            }
        });

        string size = Object3D + "MainSection/Content/ContentRoot/ObjectSizeInput";
        var scene = UnityEngine.Object.FindObjectOfType<SceneEntitiesController>();
        Transform model = scene.GetObjectById(tower.EventTableId, tower.Id, typeof(ObjectContext)).transform.GetChild(0);
        Do($"dclick {Rows}[3]", $"type {size} 15", "click //PropPanel/quitButton", "click //SaveConfirmView/SaveBtn");
        Assert.Equal(1.5, Math.Round(model.localScale.x, 3));
        scene.DeleteEntity(new ObjectContext(shed, null));
        Do($"dclick {Rows}[4]", $"type {size} 300", "click //PropPanel/quitButton", "click //SaveConfirmView/SaveBtn");
        Assert.Equal(1.5, Math.Round(model.localScale.x, 3));
        AssertSaved(0.3f, "Shed", p => p.ObjectSize);
    }

    // The float fields of the 3D-object view take a decimal typed key by key.
    [Fact]
    public void AFloatFieldOfThe3DObjectViewTakesADecimal()
    {
        var input = new GameObject("Opacity").AddComponent<TMP_InputField>();
        float value = 0;
        typeof(Object3DPropView.SettingsPartialView).GetMethod("SetupFloatInputField", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(new Object3DPropView.SettingsPartialView(), new object[] { input, (Action<float>)(v => value = v) });
        foreach (char key in "0.75")
            input.text += key;
        Assert.Equal(("0.75", 0.75f), (input.text, value));
    }
}
