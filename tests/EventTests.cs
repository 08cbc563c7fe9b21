/*
 * Tests that drive an open event through the player's Runner commands (click, type, drag, set,
 * mapclick, wait, until) and then read the result back from the scene tree. The helpers from
 * MainWindow build a data folder whose first event holds the imported track and two placemarks.
 * Listed and Highlighted read the entity rows in list order. The tests that check saving first
 * poll the database, then quit and call Start on the same folder, so that the rows come back from
 * stored data. The Host collection runs these tests one at a time.
 */
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Player;
using UnityBuildingBlocks;
using UnityEngine;
using Xunit;
using static MainWindow;

// An open event: its entities listed and on the map, selected from the list and on the map, renamed, reordered and
// switched in their rows.
[Collection("Host")]
public class EventTests
{
    /// <summary>
    /// Takes the table names of the rows in the order they sit in the hierarchy, so an assertion
    /// checks the order shown on screen.
    /// </summary>
    private static string[] Listed() =>
        Tree.Find("//EventPanel/entities").GetComponentsInChildren<EntityStringInfo>().Select(r => r.Context.Table.Name).ToArray();

    /// <summary>
    /// Keeps list order, not the order of the clicks: with rows 0 and 2 selected, the result is
    /// Flight then Castle.
    /// </summary>
    private static string[] Highlighted() =>
        Tree.Find("//EventPanel/entities").GetComponentsInChildren<EntityStringInfo>().Where(r => r.IsHighlighted).Select(r => r.Context.Table.Name).ToArray();

    /// <summary>
    /// X and Y are compared below as longitude and latitude, and Z as height.
    /// </summary>
    private static Esri.GameEngine.Geometry.ArcGISPoint Camera() =>
        Tree.Find("ArcGISMap/ArcGISCamera").GetComponent<ArcGISLocationComponent>().Position;

    [Fact]
    public void OpeningAnEventListsItsEntitiesPlacesThemOnTheMapAndFliesOverThemAndAnEmptyOneStays()
    {
        // Leaving the event panel brings back the workspace's create button, so the second event,
        // left empty, gets index 1.
        string dir = StartWithImportedEvent();
        Runner.Execute("click //EventPanel/quitButton");
        CreateEvent(1, "Empty");
        Runner.Execute("quit");

        Start(dir);
        OpenEvent(0);
        // Waits for the third row, index 2, so all three names exist before they are read.
        Runner.Execute("until " + Row(Entities, 2));
        Assert.Equal(new[] { "Flight", "Harbour", "Castle" }, Listed());
        var placemarks = Tree.Find("ArcGISMap/SceneEntities/Placemarks").GetComponentsInChildren<ArcGISLocationComponent>();
        // Only the two placemarks appear here; Flight is a track and is drawn as a line.
        Assert.Equal(new[] { (6.60, 46.50), (6.64, 46.49) }, placemarks.Select(p => (p.Position.X, p.Position.Y)));
        Runner.Execute("wait 5.5");
        // There is one line position for each of the flight's three points.
        Assert.Equal(3, Tree.Find("ArcGISMap/SceneEntities/Tracks/Line").GetComponent<LineRenderer>().positionCount);
        // Rounded to two decimals, since the camera settles near this point rather than exactly on
        // it.
        Assert.Equal((6.62, 46.50), (System.Math.Round(Camera().X, 2), System.Math.Round(Camera().Y, 2)));

        Runner.Execute("click //EventPanel/quitButton");
        Assert.NotNull(Tree.Find("//WorkspacePanel/createEventButton"));
        // Taken before the empty event opens; after a second of waiting it must be unchanged, so
        // opening an empty event starts no flight.
        var before = Camera();
        OpenEvent(1);
        Runner.Execute("wait 1");
        Assert.Empty(Listed());
        Assert.Equal((before.X, before.Y, before.Z), (Camera().X, Camera().Y, Camera().Z));
        Runner.Execute("quit");
    }

    [Fact]
    public void RowsAreSelectedWithCtrlAndShiftAndPlacemarksOnTheMapAndAClickOnEmptyMapClears()
    {
        StartWithImportedEvent();
        Runner.Execute("wait 5.5");
        Runner.Execute("click " + Row(Entities, 0));
        // Ctrl adds or removes a single row; the second ctrl-click on row 2 takes Castle back out.
        Runner.Execute($"click {Row(Entities, 2)} ctrl");
        Assert.Equal(new[] { "Flight", "Castle" }, Highlighted());
        Runner.Execute($"click {Row(Entities, 2)} ctrl");
        Assert.Equal(new[] { "Flight" }, Highlighted());
        // The plain click on row 1 sets the anchor. Shift on row 2 gives rows 1–2, then shift on
        // row 0 gives rows 0–1, because the range always runs from that anchor.
        Runner.Execute("click " + Row(Entities, 1));
        Runner.Execute($"click {Row(Entities, 2)} shift");
        Runner.Execute($"click {Row(Entities, 0)} shift");
        Assert.Equal(new[] { "Flight", "Harbour" }, Highlighted());

        // The click lands on Castle's placemark and replaces the row selection rather than adding
        // to it.
        Runner.Execute("mapclick 6.64 46.49");
        Assert.Equal(new[] { "Castle" }, Highlighted());
        Runner.Execute("mapclick 6.62 46.505");
        Assert.Empty(Highlighted());
        Runner.Execute("quit");
    }

    [Fact]
    public void RenamedReorderedAndSwitchedRowsAreSavedAndShowAfterARestart()
    {
        string dir = StartWithImportedEvent();
        // The second click on the already selected row, after a pause, opens the name for typing.
        Runner.Execute("click " + Row(Entities, 2));
        Runner.Execute("wait 0.3");
        Runner.Execute("click " + Row(Entities, 2));
        // The surrounding spaces are trimmed from the name that is shown.
        Runner.Execute($"type {Row(Entities, 2)}/nameText/inputField \"  Chateau  \"");
        Assert.Equal("Chateau", Tree.Find(Row(Entities, 2) + "/nameText/displayText").GetComponent<TMPro.TMP_Text>().text);
        // Dropping row 2 onto row 0 places Chateau second, so it gets Order 1 and Harbour moves to
        // third place.
        Runner.Execute($"drag {Row(Entities, 2)} {Row(Entities, 0)}");
        // After the drag, row 0 is Flight, the only track, so this toggle clears
        // TrackTable.IsActive.
        Runner.Execute($"set {Row(Entities, 0)}/activeToggle off");
        // Polls because saves happen in the background.
        Assert.True(Saved(dir, db => db.Table<TrackTable>().Single().IsActive == false
            && db.Table<ObjectTable>().ToList().Any(o => o.Name == "Chateau" && o.Order == 1)));
        Runner.Execute("quit");

        Start(dir);
        OpenEvent(0);
        Runner.Execute("until " + Row(Entities, 2));
        Assert.Equal(new[] { "Flight", "Chateau", "Harbour" }, Listed());
        Assert.False(Tree.Find(Row(Entities, 0) + "/activeToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        Runner.Execute("quit");
    }
}
