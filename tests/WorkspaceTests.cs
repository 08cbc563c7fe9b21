/*
 * Exercises the workspace list of events in the main window: creating, renaming, dragging,
 * keyboard highlighting and deleting rows. Each test checks the names shown and reads the database
 * to confirm what was saved. Some tests restart on the same data directory to check that the order
 * and the highlight come back. A final test drives TargetScroll directly on bare ScrollRects,
 * running frames by hand.
 */
using System.Linq;
using Player;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainWindow;

// The workspace of events: made, renamed, reordered and deleted in the main window, saved as it happens.
[Collection("Host")]
public class WorkspaceTests
{
    /// <summary>
    /// Reads the displayed name of each event row, in list order, from the row's EditableText.
    /// </summary>
    private static string[] Names() =>
        Tree.Find("//WorkspacePanel/events").GetComponentsInChildren<EventStringInfo>().Select(r => r.GetComponentInChildren<EditableText>().GetCurrentText()).ToArray();

    /// <summary>
    /// A row counts as highlighted only while it has a "highlight" child.
    /// </summary>
    private static bool IsHighlighted(int row) => Tree.Find(Row(Workspace, row) + "/highlight") != null;

    [Fact]
    public void EventsAreMadeRenamedReorderedAndDeletedAndTheSameShowAfterARestart()
    {
        string dir = NewDataDir();
        Start(dir);
        CreateEvent(0, "Paris");
        Runner.Execute("click Canvas/TopBar/ExplorerButtonsSection/AddEventButton");
        Runner.Execute($"until {Row(Workspace, 1)}/nameText/inputField");
        Runner.Execute($"type {Row(Workspace, 1)}/nameText/inputField Rome");
        // An empty name leaves the default "New Event".
        CreateEvent(2, "");
        CreateEvent(3, "Oslo");
        Assert.Equal(new[] { "Paris", "Rome", "New Event", "Oslo" }, Names());

        Runner.Execute("dclick " + Row(Workspace, 1));
        Runner.Execute($"type {Row(Workspace, 1)}/nameText/inputField Roma");
        // Dragging the last row onto the first moves Oslo from index 3 to index 1: [Paris, Roma,
        // New Event, Oslo] becomes [Paris, Oslo, Roma, New Event].
        Runner.Execute($"drag {Row(Workspace, 3)} {Row(Workspace, 0)}");
        Runner.Execute("wait 0.1");
        Assert.Equal(new[] { "Paris", "Oslo", "Roma", "New Event" }, Names());

        // The renamed event is highlighted; the arrows move the highlight in the order shown.
        Runner.Execute("key UpArrow");
        Assert.True(IsHighlighted(1));
        // Down returns the highlight to Roma; the first Ctrl+Delete is refused with No, so only
        // the second one, confirmed with Yes, removes Roma.
        Runner.Execute("key DownArrow");
        Runner.Execute("key Delete ctrl");
        Runner.Execute("click //SystemBoxView/root/noButton");
        Runner.Execute("key Delete ctrl");
        Runner.Execute("click //SystemBoxView/root/yesButton");
        Runner.Execute("wait 0.2");
        Assert.Equal(new[] { "Paris", "Oslo", "New Event" }, Names());
        // The deletion is checked in the database before quitting, so the restart below reads
        // saved data.
        Assert.True(Saved(dir, db => db.Table<EventTable>().Count() == 3));
        Runner.Execute("quit");

        using (var db = OpenDatabase(dir))
            Assert.Equal(new[] { ("Paris", 0), ("Oslo", 1), ("New Event", 2) }, db.Table<EventTable>().OrderBy(e => e.Order).ToList().Select(e => (e.Name, e.Order)));
        Start(dir);
        Runner.Execute("until " + Row(Workspace, 2));
        Assert.Equal(new[] { "Paris", "Oslo", "New Event" }, Names());
        Runner.Execute("quit");
    }

    [Fact]
    public void TheEventOpenedLastIsHighlightedAfterARestart()
    {
        string dir = NewDataDir();
        Start(dir);
        CreateEvent(0, "Paris");
        CreateEvent(1, "Rome");
        OpenEvent(1);
        Runner.Execute("click //EventPanel/quitButton");
        Runner.Execute("quit");

        Start(dir);
        // Event 1 was opened last, so after the restart the highlight is on row 1 and not on row
        // 0.
        Runner.Execute("until " + Row(Workspace, 1) + "/highlight");
        Assert.False(IsHighlighted(0));
        Runner.Execute("quit");
    }

    [Fact]
    public void DeletingAnEventRemovesItAndItsTracksPointsObjectsAndClipsFromTheDatabase()
    {
        string dir = StartWithImportedEvent();
        ClipTests.NewClip(ClipTests.CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        // Computing the circling clip writes clip rows, so the deletion below has child data to
        // remove.
        Runner.Execute("click //ClipPanel/computeButton");
        Runner.Execute("wait 0.2");
        Runner.Execute("click //ClipPanel/quitButton");
        Runner.Execute("until " + Row(Entities, 3));
        Runner.Execute("wait 0.5");
        Runner.Execute("click //EventPanel/quitButton");
        CreateEvent(1, "Kept");
        OpenEvent(0);
        Runner.Execute("click //EventPanel/quitButton");
        Runner.Execute("key DownArrow");
        Runner.Execute("key Delete ctrl");
        Runner.Execute("click //SystemBoxView/root/yesButton");
        // Waits for the database to hold only the "Kept" event and no points before quitting.
        Assert.True(Saved(dir, db => db.Table<EventTable>().Count() == 1 && db.Table<PointTable>().Count() == 0));
        Runner.Execute("quit");

        using var db = OpenDatabase(dir);
        Assert.Equal("Kept", db.Table<EventTable>().Single().Name);
        // Every table tied to the deleted event, from tracks through circling-around settings,
        // must be empty.
        Assert.Empty(db.Table<TrackTable>().ToList());
        Assert.Empty(db.Table<PointTable>().ToList());
        Assert.Empty(db.Table<ObjectTable>().ToList());
        Assert.Empty(db.Table<PropertyObjectTable>().ToList());
        Assert.Empty(db.Table<ClipTable>().ToList());
        Assert.Empty(db.Table<ClipEntityTable>().ToList());
        Assert.Empty(db.Table<CirclingAroundTable>().ToList());
    }

    // A scroll to a row stops when its list is switched off on the way; the next list's scroll then runs.
    [Fact]
    public void AScrollStoppedWithItsListLeavesTheNextListsScrollToRun()
    {
        Host.Reset();
        // Bare scroll views with no content, so only TargetScroll moves their positions.
        ScrollRect List(string name) => new GameObject(name, typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
        ScrollRect events = List("Events"), entities = List("Entities");
        var row = new GameObject("Row", typeof(RectTransform));
        // The row sits 300 units below the origin, outside the top-scrolled view, so a scroll is
        // needed to reach it.
        row.transform.position = new Vector3(0, -300, 0);
        events.verticalNormalizedPosition = entities.verticalNormalizedPosition = 1;
        // Two frames run before any scroll starts.
        Host.RunFrame();
        Host.RunFrame();

        TargetScroll.ScrollToMakeVisible(events, row, events);
        Assert.True(events.verticalNormalizedPosition < 1);
        // Deactivating the events list while its scroll is under way must not block the entities
        // scroll started next.
        events.gameObject.SetActive(false);
        Host.RunFrame();
        Host.RunFrame();
        TargetScroll.ScrollToMakeVisible(entities, row, entities);
        Assert.True(entities.verticalNormalizedPosition < 1);
    }
}
