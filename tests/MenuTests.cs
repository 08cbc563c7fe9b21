/*
 * Drives the running main window through its right-click menus and hotkeys, then checks three
 * things: the event panel's rows, the placemarks under the map's scene entities, and the rows
 * saved in the data folder's database. Each test opens a new event on its own temporary folder,
 * and Dispose quits the runner afterwards. The tests that need map objects import a flight file
 * that yields three rows: Flight, Castle and Harbour. Menu entries are found by their label and
 * clicked by their index under the menu container, and confirmation boxes are answered through the
 * system box. The clipboard test alone works on contexts built in memory, with no window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Esri.ArcGISMapsSDK.Components;
using Nenuacho.SimpleMessenger.Scripts;
using PeldarenGIS.Geointerface;
using Player;
using SQLite;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainWindow;

// The right-click menus of the map and of map objects, and the hotkeys of the event panel, in the main window.
[Collection("Host")]
public class MenuTests : IDisposable
{
    /// <summary>
    /// The tests treat this container being absent as no menu being open.
    /// </summary>
    private const string Menu = "Canvas/ContextMenu/Container";
    /// <summary>
    /// A new GUID for each test instance gives every test its own data folder, and so its own
    /// database file.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "menu-tests", Guid.NewGuid().ToString());

    /// <summary>
    /// Runs after each test, so every test starts the main window afresh.
    /// </summary>
    public void Dispose() => Runner.Quit();


    private void OpenNewEvent() => StartWithANewEvent(_dir);

    // The main window on a fresh data folder, with a new event open.
    internal static void StartWithANewEvent(string dir)
    {
        MainWindow.Start(dir);
        // The event is then opened by the same index, which brings up the event panel that the
        // tests read rows from.
        MainWindow.CreateEvent(0, "Lake");
        MainWindow.OpenEvent(0);
    }

    private static void ImportFlight()
    {
        // Gives the flight file as the file-dialog answer, then presses the event panel's load
        // button.
        Do($"files {MainWindow.Data("flight.kml")}", "click //EventPanel/loadEntityButton");
        // The camera flies to the imported entities; the map objects are clicked once it stands.
        var camera = Tree.Find("ArcGISMap/ArcGISCamera").transform;
        // Starts at zero, so the first poll counts as settled only if the camera stands at the
        // origin.
        Vector3 last = Vector3.zero;
        // The assignment inside the comparison stores the current position after the old one has
        // been read. The condition therefore holds only when two polls in a row see the same
        // position and all three imported rows are listed.
        Assert.True(Runner.Until(() => Rows().Count == 3 && last == (last = camera.position)));
    }

    // The entries of the menu that a right click opens.
    private static ContextMenuItem[] OpenMenu(string rightClick)
    {
        Do(rightClick);
        // The container may appear some frames after the click, so it is polled before the items
        // are read.
        Assert.True(Runner.Until(() => Tree.Find(Menu) != null));
        return Tree.Find(Menu).GetComponentsInChildren<ContextMenuItem>();
    }

    internal static void Choose(string rightClick, string label)
    {
        // The index found in the item array is reused as the child index of the click path, so the
        // two must list the items in the same order.
        int index = Array.FindIndex(OpenMenu(rightClick), item => item.Label.text == label);
        // A missing label fails the test, with the label as the message.
        Assert.True(index >= 0, label);
        Do($"click {Menu}/ContextMenuItem(Clone)[{index}]");
    }

    /// <summary>
    /// With no event panel the null-conditional falls through to an empty list, so Rows can be
    /// polled before the panel exists. The names come from each row context's table.
    /// </summary>
    private static List<string> Rows() =>
        Tree.Find("//EventPanel/entities")?.GetComponentsInChildren<EntityStringInfo>().Select(r => r.Context.Table.Name).ToList() ?? new();

    // A row's click selects after the double-click time.
    private static void ClickRow(string name, string modifier = "") =>
        Do($"click //EventPanel/entities/EntityRow(Clone)[{Rows().IndexOf(name)}] {modifier}", "wait 0.3");

    /// <summary>
    /// Filters the placemark objects under the scene by table name, so copies that share a name are
    /// each counted.
    /// </summary>
    private static List<PlacemarkerObject> MapPlacemarks(string name) =>
        Tree.Find("ArcGISMap/SceneEntities/Placemarks").GetComponentsInChildren<PlacemarkerObject>().Where(p => p.Context.Table.Name == name).ToList();

    private List<ObjectTable> SavedObjects() => SavedObjects(_dir);

    internal static List<ObjectTable> SavedObjects(string dir)
    {
        // Opens the database file in the data folder on each call; ToList reads every row before
        // the using declaration closes the connection.
        using var connection = new SQLiteConnection(Path.Combine(dir, "help_users_desk.db"));
        return connection.Table<ObjectTable>().ToList();
    }

    internal static void Answer(string button)
    {
        // The box is waited for before the click, since it appears only after the action that
        // raised it has been handled.
        Assert.True(Runner.Until(() => Tree.Find("//SystemBoxView/root") != null));
        Do($"click //SystemBoxView/root/{button}");
    }

    [Fact]
    public void TheMapMenuPutsANewPointWhereItOpenedCopiesTheSpotsCoordinatesAndMakesEvents()
    {
        OpenNewEvent();
        // mapclick takes longitude first, then latitude, as the placemark's position shows: X is
        // 6.62 and Y is 46.5.
        Choose("mapclick 6.62 46.5 right", "New Point");
        Assert.True(Runner.Until(() => MapPlacemarks("New Point").Count == 1));
        Assert.Equal(new[] { "New Point" }, Rows());
        var position = MapPlacemarks("New Point")[0].GetComponent<ArcGISLocationComponent>().Position;
        // Rounding to four places absorbs small differences from the screen-to-map conversion.
        Assert.Equal((6.62, 46.5), (Math.Round(position.X, 4), Math.Round(position.Y, 4)));

        // The entry shows "lat, lon" to 5 places and copies them in full.
        var items = OpenMenu("mapclick 6.6 46.48 right");
        // The menu's position on the overlay canvas is kept as the reference for the camera-canvas
        // check below.
        Vector3 onScreen = Tree.Find("Canvas/ContextMenu").transform.position;
        // The coordinates entry is the one whose label holds a comma followed by a space.
        int at = Array.FindIndex(items, i => i.Label.text.Contains(", "));
        // Latitude comes first: 46.48 at the click is shown as 46.4800 plus one more digit.
        Assert.Matches(@"^46\.4800\d, 6\.6000\d$", items[at].Label.text);
        Do($"click {Menu}/ContextMenuItem(Clone)[{at}]");
        // Splitting on the comma and space gives latitude, then longitude, as doubles.
        double[] copied = GUIUtility.systemCopyBuffer.Split(", ").Select(double.Parse).ToArray();
        Assert.Equal((46.48, 6.6), (Math.Round(copied[0], 3), Math.Round(copied[1], 3)));
        // The copied text keeps fourteen decimals, more than the label shows.
        Assert.Matches(@"^46\.\d{14}, 6\.\d{14}$", GUIUtility.systemCopyBuffer);

        // On a canvas that a camera draws, the menu opens where it opens on the screen's own canvas.
        var canvas = Tree.Find("Canvas").GetComponent<Canvas>();
        // A camera set 500 units back renders the canvas. The menu's world position is projected
        // through this camera and compared with its position on the overlay.
        var canvasCamera = new GameObject("CanvasCamera", typeof(Camera)).GetComponent<Camera>();
        canvasCamera.transform.position = new Vector3(0, 0, -500);
        (canvas.renderMode, canvas.worldCamera) = (RenderMode.ScreenSpaceCamera, canvasCamera);
        OpenMenu("mapclick 6.6 46.48 right");
        // The two positions must agree to within a tenth of a pixel.
        Assert.True(Vector2.Distance(onScreen, canvasCamera.WorldToScreenPoint(Tree.Find("Canvas/ContextMenu").transform.position)) < 0.1f);
        // Overlay mode is restored before the coordinates entry is clicked, which closes this
        // menu.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        Do($"click {Menu}/ContextMenuItem(Clone)[{at}]");

        // Over the top bar no builder makes a menu: none opens.
        var console = Console.Out;
        // Console output is captured during the right click, so any logged error line can be
        // checked.
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            // The 0.4 s wait gives a menu time to appear, if one were built.
            Do("rclick //ExplorerButtonsSection/ImportButton", "wait 0.4");
        }
        finally
        {
            // Restored in finally, so the console is reset even if the click throws.
            Console.SetOut(console);
        }
        Assert.Null(Tree.Find(Menu));
        Assert.DoesNotContain("[error]", log.ToString());

        // Leaving the event returns to the workspace, where the map menu is then used to make an
        // event.
        Do("click //EventPanel/quitButton");
        Choose("mapclick 6.62 46.5 right", "New Event");
        // A second event row means the new event was made.
        Assert.True(Runner.Until(() => Tree.Find("//WorkspacePanel/events/EventRow(Clone)[1]") != null));
        // Single proves that the new event added no object; only the first event's New Point is
        // saved.
        var saved = SavedObjects().Single();
        Assert.Equal(("New Point", 6.62, 46.5), (saved.Name, Math.Round(saved.Longitude, 4), Math.Round(saved.Latitude, 4)));
    }

    [Fact]
    public void AMapObjectsMenuAndTheHotkeysCopyPasteCutAndDeleteAfterConfirmation()
    {
        OpenNewEvent();
        // Nothing copied yet: Paste is greyed out and Ctrl+V does nothing.
        Assert.False(OpenMenu("mapclick 6.62 46.5 right").Single(i => i.Label.text == "Paste").Button.interactable);
        Do("mapclick 6.62 46.5", "key V ctrl", "wait 0.3");
        Assert.Empty(Rows());

        ImportFlight();
        // Castle lies at 6.64, 46.49, so the menu that opens there belongs to Castle.
        Choose("mapclick 6.64 46.49 right", "Copy");
        Choose("mapclick 6.64 46.49 right", "Paste");
        // Paste makes a second Castle, both in the list and on the map.
        Assert.True(Runner.Until(() => Rows().Count(n => n == "Castle") == 2 && MapPlacemarks("Castle").Count == 2));
        // The first Delete is answered No and must leave both copies; the second, answered Yes,
        // removes one.
        Choose("mapclick 6.64 46.49 right", "Delete");
        Answer("noButton");
        Choose("mapclick 6.64 46.49 right", "Delete");
        Answer("yesButton");
        Assert.True(Runner.Until(() => Rows().Count(n => n == "Castle") == 1 && MapPlacemarks("Castle").Count == 1));

        // Selecting Harbour's row makes the hotkeys act on it; copy and paste add a second
        // Harbour.
        ClickRow("Harbour");
        Do("key C ctrl", "key V ctrl");
        Assert.True(Runner.Until(() => Rows().Count(n => n == "Harbour") == 2));
        ClickRow("Harbour");
        // Cut asks for confirmation like Delete. After Yes it removes one Harbour, yet the later
        // Ctrl+V still pastes it back.
        Do("key X ctrl");
        Answer("yesButton");
        Assert.True(Runner.Until(() => Rows().Count(n => n == "Harbour") == 1));
        Do("key V ctrl");
        Assert.True(Runner.Until(() => Rows().Count(n => n == "Harbour") == 2));
        ClickRow("Castle");
        // Ctrl+Delete deletes the selected Castle.
        Do("key Delete ctrl");
        Answer("yesButton");
        Assert.True(Runner.Until(() => !Rows().Contains("Castle") && MapPlacemarks("Castle").Count == 0));
        // The names are sorted, so the order in the database does not matter. Castle is gone and
        // both Harbours are saved; the flight is stored as a track, not an object row.
        Assert.True(Runner.Until(() => SavedObjects().Select(o => o.Name).OrderBy(n => n).SequenceEqual(new[] { "Harbour", "Harbour" })));
    }

    [Fact]
    public void ADeleteRemovesExactlyTheSelectedEntitiesAndWithNoneSelectedAsksNothing()
    {
        OpenNewEvent();
        ImportFlight();
        // With nothing selected, Ctrl+Delete opens no box; the 0.2 s wait gives one time to
        // appear.
        Do("key Delete ctrl", "wait 0.2");
        Assert.Null(Tree.Find("//SystemBoxView/root"));

        ClickRow("Flight");
        // Ctrl-click adds Castle to the selection that already holds Flight.
        ClickRow("Castle", "ctrl");
        Do("key Delete ctrl");
        Assert.True(Runner.Until(() => Tree.Find("//SystemBoxView/root/messageText") != null));
        // The question counts the selected items: two.
        Assert.True(Tree.Shows(Tree.Find("//SystemBoxView/root/messageText"), "Delete 2 selected items from the Event?"));
        Answer("yesButton");
        Assert.True(Runner.Until(() => Rows().SequenceEqual(new[] { "Harbour" })));
        Assert.Empty(MapPlacemarks("Castle"));
        // The flight's line object is gone from the scene's tracks.
        Assert.Null(Tree.Find("ArcGISMap/SceneEntities/Tracks/Line"));
        Assert.True(Runner.Until(() => SavedObjects().Select(o => o.Name).SequenceEqual(new[] { "Harbour" })));
        using var connection = new SQLiteConnection(Path.Combine(_dir, "help_users_desk.db"));
        // The track row is removed from the database as well.
        Assert.Equal(0, connection.Table<TrackTable>().Count());
    }

    [Fact]
    public void APasteClonesWhatWasCopiedAtCopyTimeAnewEachTimeAndLeavesPrivateItemsOut()
    {
        // Contexts built in memory with database ids set, so a clone's id of zero shows the id was
        // reset.
        var castle = new PlacemarkContext(
            new ObjectTable { Id = 4, EventTableId = 1, Name = "Castle", Longitude = 6.64, Latitude = 46.49, Altitude = 30, ImageData = new byte[] { 1, 2 } },
            new PropertyObjectTable { Id = 9, OwnerId = 4, Height = 120, NameSize = 2, LevitationEnabled = true });
        var flight = new TrackContext(new TrackTable { Id = 2, Name = "Flight", IsActive = true },
            new List<PointTable> { new PointTable { Id = 7, TrackTableId = 2, Longitude = 6.6, Latitude = 46.5, Altitude = 800 } });
        // A private placemark with no property row.
        var secret = new PlacemarkContext(new ObjectTable { Id = 5, Name = "Secret" }, null) { IsPrivate = true };
        var clipboard = new ClipboardService();

        clipboard.Copy(new List<IEntityClipContext> { castle, flight, secret }, null);
        // The originals are changed after the copy, which checks that the buffer holds a snapshot
        // taken when Copy ran.
        castle.Table.Name = "Renamed";
        castle.PropertyObjectTable.Height = 5;
        // The buffer is read twice, and the two reads are compared to show that each read builds
        // fresh tables.
        var first = clipboard.GetPasteBuffer();
        var second = clipboard.GetPasteBuffer();

        // The private placemark is left out of the paste, while the placemark and the track keep
        // their names from copy time.
        Assert.Equal(new[] { "Castle", "Flight" }, first.Select(e => e.Table.Name));
        Assert.All(first.Zip(second), pair => Assert.NotSame(pair.First.Table, pair.Second.Table));
        var copy = (PlacemarkContext)first[0];
        // The clone's id is 0, while its coordinates and altitude are kept.
        Assert.Equal((0, 6.64, 46.49, 30.0), (copy.Table.Id, copy.Table.Longitude, copy.Table.Latitude, copy.Table.Altitude));
        Assert.Equal(new byte[] { 1, 2 }, copy.Table.ImageData);
        // The image bytes are equal but held in a different array.
        Assert.NotSame(castle.Table.ImageData, copy.Table.ImageData);
        Assert.Equal((0, 120f, 2f, true), (copy.PropertyObjectTable.Id, copy.PropertyObjectTable.Height,
            copy.PropertyObjectTable.NameSize, copy.PropertyObjectTable.LevitationEnabled));
        var point = ((TrackContext)first[1]).Points.Single();
        // The point's own id and its track id are both zeroed, leaving out its link to the
        // original track.
        Assert.Equal((0, 0, 6.6, 46.5, 800.0), (point.Id, point.TrackTableId, point.Longitude, point.Latitude, point.Altitude));
        Assert.True(((TrackContext)first[1]).Table.IsActive);

        // Copying only private items replaces the earlier buffer and leaves nothing to paste, so
        // CanPaste turns false.
        clipboard.Copy(new List<IEntityClipContext> { secret }, null);
        Assert.False(clipboard.CanPaste());
    }
}
