/*
 * Drives the main window through recordings and checks the .mp4 each one writes, using ffprobe to
 * read back its width, height and duration. Each test starts the window with an imported event,
 * builds a clip through the clip helpers and presses record, or calls the processing directly. It
 * then waits for a system box message and asserts on the file, the canvas and the capture camera.
 * Dispose runs after every test and resets the operator flag and the runner, so no state is
 * carried between tests in the shared "Host" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using Xunit;

// The record button of an open clip, in the main window: a real .mp4 through ffmpeg, the window's capture mode and
// what comes back after it.
[Collection("Host")]
public class RecordingTests : IDisposable
{
    /// <summary>
    /// Scene paths used by several tests; Ready matches the message box only once its text contains
    /// "is ready".
    /// </summary>
    private const string RecordButton = "Canvas/Recorder/RecordingTopPanel/recordButton";
    private const string Ratio = "Canvas/Recorder/RecordingTopPanel/AspectRatio/_dropdown";
    private const string Ready = "//SystemBoxView/root/messageText \"is ready\"";

    // The file the "ready" box names, and ffprobe's width, height and duration of it.
    private static (string file, int width, int height, double seconds) Recorded()
    {
        // The message reads "Video <path> is ready!", so the path is what lies between the "Video
        // " prefix and the " is ready!" suffix.
        string text = Tree.Find("//SystemBoxView/root/messageText").GetComponent<TMP_Text>().text;
        string file = text.Substring("Video ".Length, text.Length - "Video ".Length - " is ready!".Length);
        // ffprobe prints width and height as one csv line and the duration as another, so
        // splitting on commas and newlines gives exactly three values in that order.
        var probe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height"
            + $" -show_entries format=duration -of csv=p=0 \"{file}\"") { RedirectStandardOutput = true });
        string[] values = probe.StandardOutput.ReadToEnd().Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        probe.WaitForExit();
        // The recording is deleted before its properties are returned, so tests leave no videos
        // behind; the returned path is only for checking where it was written.
        File.Delete(file);
        // Duration is parsed with the invariant culture because ffprobe writes a dot as the
        // decimal separator whatever the machine's locale.
        return (file, int.Parse(values[0]), int.Parse(values[1]), double.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture));
    }

    private static bool Shown(string path) => Tree.Find(path) != null;

    /// <summary>
    /// xUnit calls this after each test, so the operator flag and the runner state are set back
    /// before the next test in the collection starts.
    /// </summary>
    public void Dispose()
    {
        Shared.UserHolder.UserInfo.IsOperator = false;
        Runner.Quit();
    }

    [Fact]
    public void ACirclingClipRecordsAtTheChosenRatioInCaptureModeAndTheWindowComesBack()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewClip(ClipTests.CirclingAround);
        Runner.Execute("until //ClipPanel/circlingAroundView");
        Runner.Execute("type //ClipPanel/circlingAroundView/_clipTimeInput 2");
        var capture = Tree.Find("ArcGISMap/ArcGISCamera/worldUiCamera").GetComponent<FFmpegOut.CameraCapture>();
        // Each dropdown index maps to a capture size, for example index 3 gives 2880x2160; index 1
        // is left for the recording itself.
        foreach (var (ratio, size) in new[] { (0, (3840, 2160)), (2, (2160, 2160)), (3, (2880, 2160)), (4, (3840, 1600)) })
        {
            Runner.Execute($"set {Ratio} {ratio}");
            Assert.Equal(size, (capture.width, capture.height));
        }
        // Index 1 is the ratio that is recorded, and it yields the 2160x3840 file asserted below.
        Runner.Execute($"set {Ratio} 1");
        // The R key must leave the ratio frame's Top panel visible before recording begins.
        Runner.Execute("key R");
        Assert.True(Shown("Canvas/Recorder/RecordingTopPanel/AspectRatio/_panelsParent/Top"));
        Runner.Execute($"click {RecordButton}");
        Runner.Execute("until Canvas/RecordingGeneration/recordingPanel");

        // Capture mode: the canvas drawn by the camera, the frame hidden, the progress shown; a ratio chosen now is dropped.
        var canvas = Tree.Find("Canvas").GetComponent<Canvas>();
        Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
        Assert.False(Shown("Canvas/Recorder/RecordingTopPanel/AspectRatio/_panelsParent"));
        Assert.True(Shown("Canvas/Recorder/progressContainer"));
        // This change comes during capture, so the file must still be 2160x3840 and not the
        // 2160x2160 of index 2.
        Runner.Execute($"set {Ratio} 2");
        Runner.Execute("until " + Ready);

        var (file, width, height, seconds) = Recorded();
        Assert.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "JJClips"), file);
        Assert.Equal((2160, 3840), (width, height));
        // The clip time was typed as 2, so the video should last about 2 s, with a small margin
        // for encoding.
        Assert.InRange(seconds, 1.9, 2.2);
        // After the recording, the canvas is back to an overlay, frame-rate pinning is off, the
        // map camera is on again and the capture camera is disabled but keeps the last size.
        Assert.Equal((RenderMode.ScreenSpaceOverlay, 0), (canvas.renderMode, canvas.sortingOrder));
        Assert.True(Shown("Canvas/Recorder/RecordingTopPanel/AspectRatio/_panelsParent/Top"));
        Assert.False(Shown("Canvas/Recorder/progressContainer"));
        Assert.False(Shown("Canvas/RecordingGeneration/recordingPanel"));
        Assert.Equal(0, Time.captureFramerate);
        Assert.True(Tree.Find("ArcGISMap/ArcGISCamera/mapUiCamera").GetComponent<Camera>().enabled);
        Assert.Equal((false, 2160, 3840), (capture.enabled, capture.width, capture.height));
    }

    [Fact]
    public void ATrackFollowingClipRecordsItsFlightAt16To9()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewClip(ClipTests.TrackFollowing);
        // The clip needs its second entity row to exist before both rows can be dragged onto the
        // keys.
        Runner.Execute("until //ClipPanel/entities/EntityRow(Clone)[2]");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[2] //ClipPanel/keys");
        Runner.Execute("drag //ClipPanel/entities/EntityRow(Clone)[1] //ClipPanel/keys");
        Runner.Execute("type //ClipPanel/trackFollowingView/_clipTimeInput 2");
        // The half-second wait lets the typed time settle before the ratio is set and recording
        // starts.
        Runner.Execute("wait 0.5");
        Runner.Execute($"set {Ratio} 0");
        Runner.Execute($"click {RecordButton}");
        Runner.Execute("until " + Ready);

        var (_, width, height, seconds) = Recorded();
        Assert.Equal((3840, 2160), (width, height));
        Assert.InRange(seconds, 1.9, 2.2);
    }

    [Fact]
    public void APointToPointClipRecordsItsVersionsFlightAndFinishes()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewPointToPointClip();
        // A 1 s flight with no pause gives a video of about 1 s, which is checked below.
        Runner.Execute("type //ClipPanel/pointToPointView/flightDuration 1");
        Runner.Execute("type //ClipPanel/pointToPointView/pauseDuration 0");
        Runner.Execute($"click {RecordButton}");
        Runner.Execute("until " + Ready);

        // Two keys: one 1 s flight, no pauses.
        var (_, width, height, seconds) = Recorded();
        Assert.Equal((3840, 2160), (width, height));
        Assert.InRange(seconds, 0.9, 1.2);
    }

    [Fact]
    public void AnInvalidClipStopsBeforeRecordingWithItsWarning()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewTrackFollowingClipWithABreakingPointBeforeTheStart();
        Runner.Execute($"click {RecordButton}");
        Runner.Execute("until //SystemBoxView/root/messageText \"Breaking points before the start point\"");
        // The wait leaves time for a recording panel to appear if one were going to, so its
        // absence below means something.
        Runner.Execute("wait 0.5");

        Assert.False(Shown("Canvas/RecordingGeneration/recordingPanel"));
        Assert.Equal(RenderMode.ScreenSpaceOverlay, Tree.Find("Canvas").GetComponent<Canvas>().renderMode);
    }

    [Fact]
    public void ATrackFollowingRecordingWhoseRouteFailsAtItsStartEndsWithTheWarningAndTheWindowFree()
    {
        MainWindow.StartWithImportedEvent();
        ClipTests.NewTrackFollowingClipWithABreakingPointBeforeTheStart();
        // Saving the version raises the same warning as the record button, and the box is closed
        // before the direct call.
        Runner.Execute("click //ClipPanel/saveVersionButton");
        Runner.Execute("until //SystemBoxView/root/messageText \"Breaking points before the start point\"");
        Runner.Execute("click //SystemBoxView/root/closeButton");
        // The record button's save stops such a clip first; the processing checks the route again as it starts.
        var processing = UnityEngine.Object.FindObjectOfType<TrackFollowingProcessing>();
        bool finished = false;
        // The handler is attached before Record so that a finish raised during the call is not
        // missed.
        processing.RecordingFinished += () => finished = true;
        processing.Record(processing.ClipController.GetContext.CurrentVersion);
        Runner.Execute("until //SystemBoxView/root/messageText \"Breaking points before the start point\"");
        // Three seconds give the failed route time to end the recording and raise
        // RecordingFinished.
        Runner.Execute("wait 3");

        Assert.True(finished);
        Assert.Contains("Breaking points", Tree.Find("//SystemBoxView/root/messageText").GetComponent<TMP_Text>().text);
        // A recording that fails must leave the canvas group interactable so the window can still
        // be used.
        Assert.True(Tree.Find("Canvas").GetComponent<CanvasGroup>().interactable);
    }
}
