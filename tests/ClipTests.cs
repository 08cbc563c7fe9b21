/*
 * Drives the main window through scripted steps and checks clips from two sides: the rows the clip
 * panel shows, and the rows the database keeps once the program has quit. The helpers make clips
 * by opening the explorer's context menu and dragging entity rows onto the keys list. The tests
 * then quit, reopen or restart the program to see what is kept. Several tests wait for Saved,
 * quit, and only then open the data directory's database, so the last save has finished before the
 * file is read. Dispose clears the operator flag and quits after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Player;
using SQLite;
using TMPro;
using UnityEngine;
using Xunit;

// Clips as the main window makes them: an event with flight.kml's track and two placemarks, a clip from the
// explorer's menu, its key and entity lists, its versions, what quitting and reopening keep.
[Collection("Host")]
public class ClipTests : IDisposable
{
    /// <summary>
    /// Each constant is the zero-based index that NewClip puts into the menu item path.
    /// PointToPoint = 2 therefore picks the third ContextMenuItem clone.
    /// </summary>
    internal const int CirclingAround = 0, TrackFollowing = 1, PointToPoint = 2;

    // The explorer menu's "New Clip …" item: 0 Circling Around, 1 Track Following, 2 Point-to-Point.
    internal static void NewClip(int item)
    {
        // The right-click on the event panel's entity list brings up the menu. The step that names
        // the item comes before the click on that same item, so the click is not sent before the
        // menu holds it.
        Runner.Execute("rclick //EventPanel/entities");
        Runner.Execute($"until Canvas/ContextMenu/Container/ContextMenuItem(Clone)[{item}]");
        Runner.Execute($"click Canvas/ContextMenu/Container/ContextMenuItem(Clone)[{item}]");
    }

    // An operator's point-to-point clip from Castle to Harbour.
    internal static void NewPointToPointClip()
    {
        // Point-to-point clips open only when this flag is set, as the refusal test below shows,
        // so it is set before the menu item is chosen. Dispose clears it again.
        Shared.UserHolder.UserInfo.IsOperator = true;
        NewClip(PointToPoint);
        // Both drags need the clip panel's rows. With Flight as row [0], row [2] is Castle and row
        // [1] is Harbour, so Castle is dragged first.
        Runner.Execute("until //ClipPanel/pointToPointView");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[2] //ClipPanel/keys");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[1] //ClipPanel/keys");
    }

    // Flight, then Harbour, then Castle: Harbour becomes the start, Castle is dropped before it and takes the start.
    internal static void NewTrackFollowingClipFromCastleToHarbour()
    {
        NewClip(TrackFollowing);
        // A row [2] means all three entities are listed. The first drag of row [1] moves Harbour.
        // Castle then moves up into row [1], so the second drag moves Castle.
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)[2]");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[1] //ClipPanel/keys");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[1] //ClipPanel/keys");
    }

    // Mill, imported too, lies mid-track. Dropped on the list each key goes first: Mill starts, Harbour (the track's first
    // point) breaks before it, Castle finishes.
    internal static void NewTrackFollowingClipWithABreakingPointBeforeTheStart()
    {
        // Each call writes a new GUID-named file in the temp folder's clip-tests directory, so
        // runs don't share one file. CreateDirectory also returns the directory when it already
        // exists.
        string mill = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "clip-tests")).FullName, Guid.NewGuid() + "-mill.kml");
        File.WriteAllText(mill, "<kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><Placemark><name>Mill</name>"
            + "<Point><coordinates>6.62,46.51</coordinates></Point></Placemark></Document></kml>");
        Runner.Execute("files " + mill);
        Runner.Execute("click //EventPanel/loadEntityButton");
        // Row [3] is the fourth row of the event panel, Mill after Flight, Harbour and Castle, and
        // it shows the import has finished before the clip is made.
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[3]");
        NewClip(TrackFollowing);
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)[3]");
        // The drags take Castle at [2], then Harbour at [1], then Mill at [1], since each removal
        // shifts the rows below it up. Each lands at the top, so the keys end as Mill, Harbour,
        // Castle.
        foreach (int row in new[] { 2, 1, 1 })
            Runner.Execute($"drag //ClipPanel/entities/EntityRow(Clone)[{row}] //ClipPanel/keys");
    }

    // "name segment" of each row of a list of the clip panel.
    internal static List<string> Rows(string list) =>
        Tree.Find("//ClipPanel/" + list).transform.Cast<Transform>()
            .Select(row => (Text(row, "nameText/displayText") + " " + Text(row, "segmentText")).Trim()).ToList();

    /// <summary>
    /// Reads the TMP_Text under one child path of a row. Rows joins the name and the segment with a
    /// space and trims, so a row with no segment text reads as its name alone, like "Flight" in the
    /// entity lists.
    /// </summary>
    private static string Text(Transform row, string path) => row.Find(path).GetComponent<TMP_Text>().text;

    // The clip's save on quitting is done.
    internal static void Saved()
    {
        // The short pause comes before CurrentSaveTask is read, so the check sees the task started
        // by the step just before it. The result of Until is asserted, so a save that never
        // completes fails the test instead of letting it read the database.
        Runner.Execute("wait 0.2");
        Assert.True(Runner.Until(() => ContextDataSaver.CurrentSaveTask.IsCompleted));
    }

    /// <summary>
    /// Reads an input field's text, so numbers come back as strings, for example "20000" or "0" in
    /// the version test.
    /// </summary>
    internal static string Input(string path) => Tree.Find(path).GetComponent<TMP_InputField>().text;

    // Returns what the event panel shows between.
    private static string QuitAndReopenTheClip()
    {
        // After the quit, row [3] of the event panel is the clip, after Flight, Harbour and
        // Castle, and that is the row double-clicked to reopen it. The print taken in between is
        // what lets the first test check the saved name.
        Runner.Execute("click //ClipPanel/quitButton");
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[3]");
        Runner.Execute("wait 0.3");
        string eventPanel = Tree.Print("//EventPanel");
        Runner.Execute("dclick //EventPanel/entities/EntityRow(Clone)[3]");
        Runner.Execute("until //ClipPanel");
        Runner.Execute("wait 0.3");
        return eventPanel;
    }

    /// <summary>
    /// xUnit disposes each test's instance, so this runs after every test. It clears the operator
    /// flag that the point-to-point helper and tests set, then quits the program. Each test starts
    /// it again itself.
    /// </summary>
    public void Dispose()
    {
        Shared.UserHolder.UserInfo.IsOperator = false;
        Runner.Quit();
    }

    /// <summary>
    /// The title is clicked twice with a pause before typing into its input field. The clip is then
    /// checked three ways: its rows, the event panel's label after a quit, and its keys after a
    /// full restart on the same data directory.
    /// </summary>
    [Fact]
    public void ATrackFollowingClipKeepsItsKeysAndNameOnReopeningAndAfterARestart()
    {
        // The returned data directory is kept so that MainWindow.Start can reopen the same files
        // later.
        string dir = MainWindow.StartWithImportedEvent();
        NewTrackFollowingClipFromCastleToHarbour();
        Runner.Execute("click //ClipPanel/clipNameText");
        Runner.Execute("wait 0.3");
        Runner.Execute("click //ClipPanel/clipNameText");
        Runner.Execute("type //ClipPanel/clipNameText/inputField \"Lake tour\"");

        Assert.Equal(new[] { "Castle StartPoint", "Harbour FinishPoint" }, Rows("keys"));
        // Flight is the only entity left once Harbour and Castle have become keys.
        Assert.Equal(new[] { "Flight" }, Rows("entities"));
        Assert.Contains("Clip \"Lake tour\"", QuitAndReopenTheClip());
        Assert.Equal(new[] { "Castle StartPoint", "Harbour FinishPoint" }, Rows("keys"));

        // The saves that opening starts are done before the program quits.
        Runner.Execute("wait 1");
        // Starting on the same directory is the restart. The event is opened from the workspace,
        // and its clip, again row [3], is reopened from what was saved.
        MainWindow.Start(dir);
        Runner.Execute("click //WorkspacePanel/events/EventRow(Clone)");
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[3]");
        Runner.Execute("dclick //EventPanel/entities/EntityRow(Clone)[3]");
        // Waiting for key row [1] means both keys have loaded before the rows are compared.
        Runner.Execute("until //ClipPanel/keys/EntityRow(Clone)[1]");
        Assert.Equal(new[] { "Castle StartPoint", "Harbour FinishPoint" }, Rows("keys"));
        Assert.Equal("Clip \"Lake tour\"", Tree.Find("//ClipPanel/clipNameText/displayText").GetComponent<TMP_Text>().text);
    }

    /// <summary>
    /// Two versions of a circling-around clip are saved: first altitude 20000, then side tilt 15
    /// with reverse on. The test checks that a version click restores its values, that saving an
    /// equal set adds no row, and that the version left after a delete survives a reopen and
    /// reaches the database.
    /// </summary>
    [Fact]
    public void VersionsComeBackWhenClickedAnEqualSetAddsNoneAndTheOneUsedLastReopens()
    {
        string dir = MainWindow.StartWithImportedEvent();
        NewClip(CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        Runner.Execute("type //ClipPanel/circlingAroundView/_altitudeInput 20000");
        Runner.Execute("click //ClipPanel/saveVersionButton");
        Runner.Execute("until //ClipPanel/versions/VersionRow(Clone)");
        Runner.Execute("wait 0.5");
        Runner.Execute("type //ClipPanel/circlingAroundView/_sideTiltInput 15");
        Runner.Execute("set //ClipPanel/circlingAroundView/_reverseToggle on");
        Runner.Execute("click //ClipPanel/saveVersionButton");
        // A row [1] means the second save added a row instead of replacing the first.
        Runner.Execute("until //ClipPanel/versions/VersionRow(Clone)[1]");
        Runner.Execute("wait 0.5");

        // Row [0] is the first version, so its click brings back altitude 20000 with side tilt 0
        // and reverse off, replacing the 15 and on.
        Runner.Execute("click //ClipPanel/versions/VersionRow(Clone)");
        Runner.Execute("wait 0.5");
        Assert.Equal("20000", Input("//ClipPanel/circlingAroundView/_altitudeInput"));
        Assert.Equal("0", Input("//ClipPanel/circlingAroundView/_sideTiltInput"));
        Assert.Contains("toggle off", Tree.Print("//ClipPanel/circlingAroundView/_reverseToggle"));
        // The second version's values again: saving selects it instead of adding a third.
        Runner.Execute("type //ClipPanel/circlingAroundView/_sideTiltInput 15");
        Runner.Execute("set //ClipPanel/circlingAroundView/_reverseToggle on");
        Runner.Execute("click //ClipPanel/saveVersionButton");
        Runner.Execute("wait 0.5");
        Assert.Null(Tree.Find("//ClipPanel/versions/VersionRow(Clone)[2]"));

        // Deleting row [0] removes the first version. The one left is the second, so after
        // reopening, its side tilt 15 shows and no row [1] exists.
        Runner.Execute("click //ClipPanel/versions/VersionRow(Clone)/deleteButton");
        QuitAndReopenTheClip();
        Assert.Null(Tree.Find("//ClipPanel/versions/VersionRow(Clone)[1]"));
        Assert.Contains("v.1", Tree.Print("//ClipPanel/versions"));
        Assert.Equal("15", Input("//ClipPanel/circlingAroundView/_sideTiltInput"));
        Saved();
        Runner.Execute("quit");
        using var db = MainWindow.OpenDatabase(dir);
        var version = db.Table<CirclingAroundTable>().Single();
        // Order 1 belongs to the second version, kept after the first was deleted, and the clip's
        // LastVersionId points to it.
        Assert.Equal((15, true, 1), (version.SideTilt, version.Reverse, version.Order));
        Assert.Equal(version.Id, db.Table<ClipTable>().Single().LastVersionId);
    }

    /// <summary>
    /// Two circling-around clips are quit with an edited altitude: the first at 25000 without a
    /// compute, the second at 26000 after one. Only the second leaves a version row, holding 26000
    /// and set as its clip's last version.
    /// </summary>
    [Fact]
    public void QuittingAfterAComputeSavesTheEditedParametersAsAVersionAndWithoutOneDropsThem()
    {
        string dir = MainWindow.StartWithImportedEvent();
        NewClip(CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        Runner.Execute("type //ClipPanel/circlingAroundView/_altitudeInput 25000");
        Runner.Execute("click //ClipPanel/quitButton");
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[3]");
        NewClip(CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        Runner.Execute("click //ClipPanel/computeButton");
        Runner.Execute("wait 0.2");
        Runner.Execute("type //ClipPanel/circlingAroundView/_altitudeInput 26000");
        Runner.Execute("click //ClipPanel/quitButton");
        // Row [4] is the second clip's row in the event panel, after the first clip's row [3].
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[4]");
        Saved();
        Runner.Execute("quit");

        using var db = MainWindow.OpenDatabase(dir);
        // The clips are ordered by Id, and clips[1] is taken as the second clip, the computed one.
        var clips = db.Table<ClipTable>().OrderBy(c => c.Id).ToList();
        var version = db.Table<CirclingAroundTable>().Single();
        Assert.Equal((clips[1].Id, 26000), (version.ClipTableId, version.Altitude));
        Assert.Equal(version.Id, clips[1].LastVersionId);
        Assert.Null(clips[0].LastVersionId);
    }

    [Fact]
    public void KeysTakeTheirRouteRolesByPlaceAndAKeyDraggedBackLosesItsRole()
    {
        string dir = MainWindow.StartWithImportedEvent();
        NewTrackFollowingClipFromCastleToHarbour();
        // A key path with no index is the first key row, Castle, the start.
        Runner.Execute("drag //ClipPanel/keys/EntityRow(Clone) //ClipPanel/entities");

        Assert.Equal(new[] { "Harbour FinishPoint" }, Rows("keys"));
        Assert.Contains("Castle", Rows("entities"));
        // Castle's index is read from Rows, not assumed, because the test does not fix where a
        // returned key lands among the entities.
        Runner.Execute($"drag //ClipPanel/entities/EntityRow(Clone)[{Rows("entities").IndexOf("Castle")}] //ClipPanel/keys");
        Assert.Equal(new[] { "Castle StartPoint", "Harbour FinishPoint" }, Rows("keys"));
        Runner.Execute("click //ClipPanel/quitButton");
        Saved();
        Runner.Execute("quit");

        using var db = MainWindow.OpenDatabase(dir);
        // Keys are read in their Order, and each key's segment is looked up by its ClipEntityId,
        // so the expected list is StartPoint, then FinishPoint. Single fails if a key has no
        // segment row or more than one.
        var keys = db.Table<ClipEntityTable>().Where(e => e.IsKey).OrderBy(e => e.Order).ToList();
        var segments = keys.Select(k => db.Table<ClipEntityKeyTable>().Single(d => d.ClipEntityId == k.Id).Segment).ToList();
        Assert.Equal(new int?[] { (int)SegmentType.StartPoint, (int)SegmentType.FinishPoint }, segments);
    }

    [Fact]
    public void APointToPointClipIsRefusedToANonOperatorAndOpensForAnOperator()
    {
        // Dispose has cleared the flag, so this first attempt runs as a non-operator. The message
        // box appears, and once it is closed there is no clip panel.
        MainWindow.StartWithImportedEvent();
        NewClip(PointToPoint);
        Runner.Execute("until //SystemBoxView/root/messageText \"not ready yet\"");
        Runner.Execute("click //SystemBoxView/root/closeButton");
        Assert.Null(Tree.Find("//ClipPanel"));

        Shared.UserHolder.UserInfo.IsOperator = true;
        NewClip(PointToPoint);
        Runner.Execute("until //ClipPanel/pointToPointView");
        Assert.Null(Tree.Find("//ClipPanel/trackFollowingView"));
        // With the flag set, the same menu item opens the point-to-point view, not the
        // track-following one, and the clip gets the default name "New".
        Assert.Contains("Clip \"New\"", Tree.Print("//ClipPanel/clipNameText"));
    }

    // The track selected in the event, switched off in the clip: the compute finds no active track.
    [Fact]
    public void AComputeWithTheSelectedTrackSwitchedOffSaysThereIsNoActiveTrack()
    {
        MainWindow.StartWithImportedEvent();
        // Clicking the event's first row selects Flight, the track. The clip is then chosen from
        // the map's context menu by its label, not by index.
        Runner.Execute("click //EventPanel/entities/EntityRow(Clone)");
        Runner.Execute("wait 0.3");
        MenuTests.Choose("mapclick 6.64 46.49 right ctrl", "New Clip Track Following");
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)");
        Runner.Execute("set //ClipPanel/entities/EntityRow(Clone)/activeToggle off");
        Runner.Execute("click //ClipPanel/computeButton");
        Runner.Execute("wait 0.5");
        Assert.Contains("no active track", Tree.Print("//SystemBoxView"));
    }

    // Many breaking points are allowed: a key made one keeps the one there is.
    [Fact]
    public void AKeyMadeABreakingPointLeavesTheOtherBreakingPointAKey()
    {
        MainWindow.StartWithImportedEvent();
        NewTrackFollowingClipWithABreakingPointBeforeTheStart();
        // This test goes past the UI to the controller. The finish key, Castle, is changed to a
        // breaking point through HandleEntitySegmentTypeChanged, and the list held in keys is
        // counted afterwards.
        var clipController = UnityEngine.Object.FindObjectOfType<TrackFollowingProcessing>().ClipController;
        var keys = clipController.GetContext.Keys;
        clipController.HandleEntitySegmentTypeChanged(keys.Single(k => k.SegmentType == SegmentType.FinishPoint), SegmentType.BreakingPoint);

        Assert.Equal(3, keys.Count);
        // Each row is split at its first space, so only the names are compared and the segment
        // text is ignored.
        Assert.Contains("Harbour", Rows("keys").Select(r => r.Split(' ')[0]));
    }

    // A point made in the clip is shared with the event: deleted in the clip, it leaves the clip only.
    [Fact]
    public void ASharedPointDeletedInTheClipStaysInTheEvent()
    {
        string dir = MainWindow.StartWithImportedEvent();
        NewClip(CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        // "New Point" is made while the clip is open and shows as the clip's row [3]. Its
        // properties panel is closed before the same map spot's "Delete" item is chosen and
        // confirmed.
        MenuTests.Choose("mapclick 6.62 46.5 right", "New Point");
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)[3]");
        Runner.Execute("wait 0.5");
        Runner.Execute("click //PropPanel/quitButton");
        Runner.Execute("wait 0.5");
        MenuTests.Choose("mapclick 6.62 46.5 right", "Delete");
        Runner.Execute("click //SystemBoxView/root/yesButton");
        // The delete's save finishes before the clip is quit, and the quit's save finishes before
        // the program quits.
        Saved();
        Runner.Execute("click //ClipPanel/quitButton");
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[4]");
        Saved();
        Runner.Execute("quit");

        using var db = MainWindow.OpenDatabase(dir);
        // Single finds the point by name in the object table and fails if there is not exactly
        // one. No clip entity row of type "Object" may then hold its Id.
        int point = db.Table<ObjectTable>().ToList().Single(o => o.Name == "New Point").Id;
        Assert.DoesNotContain(db.Table<ClipEntityTable>().ToList(), e => e.EntityType == "Object" && e.EntityId == point);
    }
}
