/*
 * Plays clips in the running main window, on an event whose entities have already been imported.
 * Each test follows the map camera's position (X longitude, Y latitude, Z altitude) and the
 * timeline's label and slider while the clip plays, pauses, is scrubbed or ends. The clip panels
 * are driven through the clip tests' helpers, and the last test plays from the workspace's event
 * row. Dispose clears the shared operator flag and quits, so every test starts afresh.
 */
using System;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Player;
using TMPro;
using UnityEngine.UI;
using Xunit;

// Compute and Compute & Play of the clip panel, the timeline and the event row's play button, in the main window.
[Collection("Host")]
public class PreviewTests : IDisposable
{
    private static ArcGISPoint Camera() => Tree.Find("ArcGISMap/ArcGISCamera").GetComponent<ArcGISLocationComponent>().Position;

    private static string TimeLabel() => Tree.Find("Canvas/Timeline/timeLine/timeText").GetComponent<TMP_Text>().text;

    private static Slider Timeline() => Tree.Find("Canvas/Timeline/timeLine/slider").GetComponent<Slider>();

    public void Dispose()
    {
        // Cleared before quitting, so the next test starts without the operator flag.
        Shared.UserHolder.UserInfo.IsOperator = false;
        Runner.Quit();
    }

    [Fact]
    public void ATrackFollowingClipPlaysAlongItsTrackPausesOnSpaceAndStopsAtTheEnd()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewClip(ClipTests.TrackFollowing);
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)[2]");
        // Dragging the second entity row, then the first, onto the keys list gives the clip its
        // keys.
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[2] //ClipPanel/keys");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[1] //ClipPanel/keys");
        // A 3 s clip time, which the timeline takes as its maximum.
        Runner.Execute("type //ClipPanel/trackFollowingView/_clipTimeInput 3");
        Runner.Execute("wait 0.5");
        Runner.Execute("click //ClipPanel/computeAndPlayButton");
        Runner.Execute("wait 1");

        Assert.Equal(3, Timeline().maxValue);
        double early = Camera().X;
        Runner.Execute("key Space");
        // While paused, the time label must not change over half a second.
        string paused = TimeLabel();
        Runner.Execute("wait 0.5");
        Assert.Equal(paused, TimeLabel());
        Runner.Execute("key Space");
        // The label returning to zero marks the end of play.
        Runner.Execute("until Canvas/Timeline/timeLine/timeText 00:00:00:000");
        // Eastwards along the track from Harbour (6.60 E) to Castle (6.64 E), the camera trailing the point it looks at.
        double end = Camera().X;
        // The camera must move between 0.01° and 0.05° east of where it was just after play
        // started.
        Assert.InRange(end - early, 0.01, 0.05);
        // Scrubbing to 1.5 s must put the camera between its positions at 0.3 s and at the end,
        // with a margin of 0.005° on each side.
        Runner.Execute("set Canvas/Timeline/timeLine/slider 0.3");
        double atStart = Camera().X;
        Runner.Execute("set Canvas/Timeline/timeLine/slider 1.5");
        Assert.InRange(Camera().X, atStart + 0.005, end - 0.005);
    }

    [Fact]
    public void ACirclingClipCirclesTheShownEntitiesAtTheVersionsRadiusAndAltitude()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewClip(ClipTests.CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        // Radius 3000 m, altitude 2000 m, clip time 2 s.
        Runner.Execute("type //ClipPanel/circlingAroundView/_radiusInput 3000");
        Runner.Execute("type //ClipPanel/circlingAroundView/_altitudeInput 2000");
        Runner.Execute("type //ClipPanel/circlingAroundView/_clipTimeInput 2");
        Runner.Execute("click //ClipPanel/computeAndPlayButton");
        Runner.Execute("wait 0.5");

        // The centre is the shown track's: the placemarks start hidden.
        ArcGISPoint first = Camera();
        // The altitude equals the typed 2000 to one decimal place.
        Assert.Equal(2000, first.Z, 1);
        // GetDistanceByGeo takes latitude, then longitude, for each point; the camera stays about
        // 3000 m from the centre.
        Assert.InRange(ArcGISHelper.GetDistanceByGeo(46.505, 6.62, first.Y, first.X), 2900, 3100);
        Runner.Execute("until Canvas/Timeline/timeLine/timeText 00:00:00:000");
        ArcGISPoint last = Camera();
        Assert.InRange(ArcGISHelper.GetDistanceByGeo(46.505, 6.62, last.Y, last.X), 2900, 3100);
        // More than 1000 m between the first and last positions shows that the camera moved round.
        Assert.True(ArcGISHelper.GetDistanceByGeo(first.Y, first.X, last.Y, last.X) > 1000);
    }

    [Fact]
    public void APointToPointClipFliesFromKeyToKeyInItsFlightAndPauseTimes()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewPointToPointClip();
        Runner.Execute("click //ClipPanel/computeAndPlayButton");
        Runner.Execute("wait 0.5");
        // Space pauses play at once, so the camera is still in the first pause.
        Runner.Execute("key Space");

        // Two keys: a 6 s flight and a 1.5 s pause at each.
        Assert.Equal(9, Timeline().maxValue);
        // High above Harbour while it pauses there, over the way at mid-flight, above Castle at the end.
        Assert.InRange(ArcGISHelper.GetDistanceByGeo(46.50, 6.60, Camera().Y, Camera().X), 0, 2000);
        Assert.InRange(Camera().Z, 20000, 30000);
        // 4.5 s is the 1.5 s pause plus half of the 6 s flight, so the longitude lies between
        // Harbour's 6.60 and Castle's 6.64.
        Runner.Execute("set Canvas/Timeline/timeLine/slider 4.5");
        Assert.InRange(Camera().X, 6.605, 6.635);
        // 8.9 s falls in the last pause, over Castle.
        Runner.Execute("set Canvas/Timeline/timeLine/slider 8.9");
        Assert.InRange(ArcGISHelper.GetDistanceByGeo(46.49, 6.64, Camera().Y, Camera().X), 0, 2000);
    }

    [Fact]
    public void ABreakingPointBeforeTheStartIsClearedByTheWarningsYes()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewTrackFollowingClipWithABreakingPointBeforeTheStart();
        // Mill is the start point, Harbour a breaking point and Castle the finish point.
        Assert.Equal(new[] { "Mill StartPoint", "Harbour BreakingPoint", "Castle FinishPoint" }, ClipTests.Rows("keys"));

        Runner.Execute("click //ClipPanel/computeButton");
        // Compute stops at a warning naming the misplaced point, and no timeline exists until the
        // warning is answered.
        Runner.Execute("until //SystemBoxView/root/messageText \"Breaking points before the start point: Harbour\"");
        Assert.Null(Tree.Find("Canvas/Timeline/timeLine"));
        Runner.Execute("click //SystemBoxView/root/yesButton");
        Runner.Execute("until Canvas/Timeline/timeLine");
        // Yes removes Harbour from the keys only; it stays among the clip's entities.
        Assert.Equal(new[] { "Mill StartPoint", "Castle FinishPoint" }, ClipTests.Rows("keys"));
        Assert.Contains("Harbour", ClipTests.Rows("entities"));
    }

    [Fact]
    public void AnEventsPlayButtonPlaysItsLastUsedClipWithoutOpeningThePanels()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewClip(ClipTests.CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        // The circling clip is saved first, so the track-following version saved after it is the
        // last one used.
        Runner.Execute("click //ClipPanel/saveVersionButton");
        Runner.Execute("wait 0.5");
        Runner.Execute("click //ClipPanel/quitButton");
        Runner.Execute("until //EventPanel/entities/EntityRow(Clone)[3]");
        ClipTests.NewClip(ClipTests.TrackFollowing);
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)[2]");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[2] //ClipPanel/keys");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[1] //ClipPanel/keys");
        Runner.Execute("type //ClipPanel/trackFollowingView/_clipTimeInput 2");
        Runner.Execute("wait 0.5");
        Runner.Execute("click //ClipPanel/saveVersionButton");
        Runner.Execute("wait 0.5");
        Runner.Execute("click //ClipPanel/quitButton");
        Runner.Execute("until //EventPanel/quitButton");
        Runner.Execute("click //EventPanel/quitButton");
        Runner.Execute("until //WorkspacePanel/events/EventRow(Clone)");

        // The play toggle on the event row plays that event's last used clip.
        Runner.Execute("click //WorkspacePanel/events/EventRow(Clone)/playToggle");
        Runner.Execute("until Canvas/Timeline/timeLine");
        Runner.Execute("wait 0.5");
        Assert.NotNull(Tree.Find("//WorkspacePanel/events"));
        Assert.Null(Tree.Find("//EventPanel"));
        Assert.Null(Tree.Find("//ClipPanel"));
        // The toggle reads as on while the clip plays.
        Assert.Contains("toggle on", Tree.Print("//WorkspacePanel/events/EventRow(Clone)/playToggle"));
        // The track-following clip, over the track, not the circling one at 30 km.
        Assert.InRange(Camera().Z, 500, 5000);
        Assert.InRange(Camera().X, 6.55, 6.67);
        // The toggle turns off by itself within 5 s, after the 2 s clip ends.
        Assert.True(Runner.Until(() => !Tree.Find("//WorkspacePanel/events/EventRow(Clone)/playToggle").GetComponent<Toggle>().isOn, 5));
    }
}
