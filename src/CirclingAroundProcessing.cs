/*
 * Keeps the flight settings in public fields, taken from the version view on each edit or from a
 * saved version's table when recording. RecalculateProcessing turns them and the clip's visible
 * places into arc points round a centre and gathers the active tracks' positions, which Play,
 * Reset and Record then use. The Processing coroutine serves both playing and recording: each
 * frame it advances the shared MapMover.CurrentTime and calls Rewind, which sets camera and tracks
 * for that time, and on reaching ClipTime it stops and, when recording, returns camera and
 * recorder to normal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MVC.Entity;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Flies the camera round the centre of the clip's shown keys and entities: at the version's
/// altitude and radius, from its start angle through its flight angle (backwards when reversed,
/// eased when smooth), looking at the centre pitched by its side tilt, in its clip time. The clip's
/// active tracks are drawn as the camera goes.
/// </summary>
public class CirclingAroundProcessing : ClipProcessing, IRecordable
{
    [SerializeField] private CirclingAroundView _versionView;
    [SerializeField] private TimelineDataFiller _timelineDataFiller;
    [SerializeField] private TrackAnimator _trackAnimator;
    [SerializeField] private MapMover _mapMover;
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private VideoRecorder _videoRecorder;
    [SerializeField] private RecordingInfo _recordingInfo;

    public event Action RecordingFinished;
    public event Action OnPlaybackComplete;
    public event Action<float> OnProgress;

    public float ClipTime { get; set; }
    public float SideTilt;
    public bool isReverce;
    public bool isSmooth;
    public float Altitude;
    public float Radius;
    public float FlightAngle;
    internal float StartAngle;

    private TrackAnimationContollerCir _trackAnimController;
    private List<double3> _positions = new List<double3>();
    private double3 _centre;
    private Coroutine _coroutine;
    private bool _isRecording;

    private void Awake()
    {
        _trackAnimController = new TrackAnimationContollerCir(this, _trackAnimator);
        _versionView.OnChanged += UpdateValues;
    }

    private void UpdateValues()
    {
        // Edits arriving while a recording runs are ignored, so the settings Record loaded stay in
        // force.
        if (RecorderController.IsRecording) return;

        // An unparsable time leaves clipTime at 0, which ends playback as soon as it starts.
        _ = float.TryParse(_versionView.ClipTimeInput, out float clipTime);
        ClipTime = clipTime;
        Altitude = _versionView.Altitude;
        Radius = _versionView.Radius;
        FlightAngle = _versionView.FlightAngle;
        StartAngle = _versionView.StartAngle;
        SideTilt = _versionView.SideTilt;
        isReverce = _versionView.Reverse;
        isSmooth = _versionView.Smooth;
    }

    public override bool RecalculateProcessing(bool isFirstProcessing = false)
    {
        ClipContext context = ClipController.GetContext;
        // Keys are cast so they can be joined with the entities; hidden ones do not count towards
        // the centre.
        var shown = context.Keys.Cast<IEntityClipContext>().Concat(context.Entities).Where(e => e.IsVisible);
        GeoPoint centre = EventContext.GetCenter(shown.Select(e => e.GetCoordinate()));
        // When false is returned, the old path and centre stay as they were.
        if (!centre.IsValid())
        {
            return false;
        }

        _centre = centre.ConvertGeographicToWorld();
        _positions = _timelineDataFiller.GenerateArcPoints(_centre, Radius, -StartAngle, FlightAngle, Altitude, isReverce);
        _trackAnimController.UpdateValues(context.Entities.OfType<TrackContext>().Where(t => t.IsActiveInClip).SelectMany(t => t.WorldPositions).ToList());
        // Puts the camera at the start of the new path without touching MapMover.CurrentTime.
        Rewind(0);
        return true;
    }

    public void Play()
    {
        // Stopping first keeps a second coroutine from also advancing the shared time.
        Pause();
        _coroutine = StartCoroutine(Processing());
    }

    private IEnumerator Processing()
    {
        while (MapMover.CurrentTime < ClipTime)
        {
            yield return null;
            // While recording, frames spent loading tiles do not advance the time, so the video
            // waits for the map; plain playback carries on regardless.
            while (MonitorState.IsTilesLoading && _isRecording)
            {
                yield return null;
            }

            MapMover.CurrentTime += Time.deltaTime;
            OnProgress?.Invoke(Mathf.Clamp01(MapMover.CurrentTime / ClipTime));
            Rewind(MapMover.CurrentTime);
        }

        Pause();

        if (_isRecording)
        {
            FinishRecording();
        }
    }

    public void Pause()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
    }

    public void Rewind(float currentTime)
    {
        // This fires on every rewind at or past the end while the video player plays, not just
        // once.
        if (currentTime >= ClipTime && VideoPlayer.IsPlaying)
        {
            OnPlaybackComplete?.Invoke();
        }

        // Example: ClipTime 10 and currentTime 2.5 give a path time of 2.5 plain; smooth,
        // SmoothStep(0, 10, 0.25) gives 10 × 0.25² × (3 − 0.5) = 1.5625, so the camera lags early
        // and catches up later.
        float time = Mathf.Clamp(currentTime, 0f, ClipTime);
        // MapMover.SetObject moves evenly in time; the smooth ease is put on the time it is given.
        float pathTime = isSmooth ? Mathf.SmoothStep(0f, ClipTime, time / ClipTime) : time;
        _mapMover.SetObject(pathTime, _positions, ClipTime, _centre, SideTilt);
        // Tracks are drawn on the un-eased time.
        _trackAnimController.Rewind(time);
    }

    public void Reset()
    {
        Pause();
        MapMover.CurrentTime = 0;
        Rewind(0);
    }

    public void ResetAndPlay()
    {
        Reset();
        Play();
    }

    public void Record(IVersionContext versionContext)
    {
        if (versionContext is not CirclingAroundContext context) return;
        var table = (CirclingAroundTable)context.Table;
        // The version's table overrides whatever the view last set.
        ClipTime = table.ClipTime;
        Altitude = table.Altitude;
        Radius = table.Radius;
        FlightAngle = table.FlightAngle;
        StartAngle = table.StartAngle;
        SideTilt = table.SideTilt;
        isReverce = table.Reverse;
        isSmooth = table.SmoothEase;

        Recording();
        _recordingInfo.StartRecording();
    }

    private void Recording()
    {
        Pause();
        RecalculateProcessing();
        MapMover.CurrentTime = 0;
        _mapUpdater.SetMapCameraParams(this);
        // Set before the coroutine starts, so its first frames already wait for tiles.
        _isRecording = true;
        _videoRecorder.SwitchRecorder(true);
        _coroutine = StartCoroutine(Processing());
    }

    private void FinishRecording()
    {
        _isRecording = false;
        _mapUpdater.ResetMapCameraParams();
        _videoRecorder.SwitchRecorder(false);
        RecordingFinished?.Invoke();
    }
}
