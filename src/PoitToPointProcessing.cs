/*
 * Runs a point-to-point camera flight clip. Init has the builder and timeline filler produce a
 * list of camera poses, one per millisecond of clip time. A coroutine then advances the shared
 * MapMover.CurrentTime every frame and copies the pose for that time onto the map camera. Flight
 * time, pause and height come either from two input fields or from a version table, and they feed
 * both ClipTime and the rebuild, so Init must run before Rewind has any poses to apply. Recording
 * uses the same coroutine, and a second coroutine waits for it to finish and then restores the map
 * camera and raises RecordingFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using TMPro;
using UnityEngine;

public class PoitToPointProcessing : ClipProcessing, IRecordable
{
    [SerializeField] private TimelineDataFiller _timelineDataFiller;
    [SerializeField] private PointToPointBuilder _pointToPointBuilder;
    [SerializeField] private RecordingInfo _recordingInfo;

    [SerializeField] private ArcGISMapComponent _arcGISMapComponent;
    [SerializeField] private HPTransform _mapCameraHpTransform;
    [SerializeField] private ArcGISMapComponent _mapComponent;

    [SerializeField] private MapMover _mapMover;
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private LineCreator _lineCreator;

    [SerializeField] private TMP_InputField _pauseValue;
    [SerializeField] private TMP_InputField _flightTimeValue;
    [SerializeField] private VideoRecorder _videoRecorder;

    /// <summary>
    /// Seconds spent flying between two markers, seconds of pause, and flight height, all passed to
    /// the builder on every rebuild; the two input fields can replace the first two.
    /// </summary>
    internal float DefaultFlyTime = 6;
    internal float DefaulDelay = 1.5f;
    internal float DefaultHeight = 25000;

    [SerializeField] private PointToPointView _versionView;

    /// <summary>
    /// Camera poses indexed by milliseconds from the clip start; Rewind reads them and Init refills
    /// them.
    /// </summary>
    private List<AcgGisCameraData> cameraStates = new();
    private Coroutine _animCoroutine;

    public event Action RecordingFinished;
    public event Action OnPlaybackComplete;
    public event Action<float> OnProgress;
    /// <summary>
    /// When true, Processing holds the clock while tiles load and skips the playback-complete
    /// event.
    /// </summary>
    private bool isRecording;

    /// <summary>
    /// One flight between each pair of neighbouring markers plus one pause per marker: with 3
    /// markers, 6 s flights and 1.5 s pauses, (3−1)·6 + 3·1.5 = 16.5 s. With no markers the result
    /// is −6 s, so the Processing loop ends at once.
    /// </summary>
    public float ClipTime
    {
        get
        {
            float time = (_pointToPointBuilder.Markers.Count - 1) * DefaultFlyTime;
            float delay = _pointToPointBuilder.Markers.Count * DefaulDelay;
            
            return time + delay;
        }
        // Assignments are ignored; the value is always derived from the marker count and current
        // settings.
        set { }
    }

    /// <summary>
    /// Shows the starting values in the fields, then listens for finished edits so typed values
    /// replace them.
    /// </summary>
    private void Awake()
    {
        _pauseValue.text = DefaulDelay.ToString();
        _flightTimeValue.text = DefaultFlyTime.ToString();

        _pauseValue.onEndEdit.AddListener(OnPauseValueChanged);
        _flightTimeValue.onEndEdit.AddListener(OnFlightTimeValueChanged);
    }

    /// <summary>
    /// The subscribed handler is empty, so changes on the view do not trigger a rebuild here.
    /// </summary>
    public void SetVersionView(PointToPointView versionView)
    {
        _versionView = versionView;
        _versionView.OnChanged += () => { };
    }

    /// <summary>
    /// Text that does not parse as a float leaves the previous pause in place; a new value takes
    /// effect at the next rebuild.
    /// </summary>
    private void OnPauseValueChanged(string newValue)
    {
        if (float.TryParse(newValue, out float result))
        {
            DefaulDelay = result;
        }
    }

    private void OnFlightTimeValueChanged(string newValue)
    {
        if (float.TryParse(newValue, out float result))
        {
            DefaultFlyTime = result;
        }
    }

    /// <summary>
    /// Rebuilds the poses and restarts the coroutine without resetting MapMover.CurrentTime, so
    /// playback resumes from the current time; stopping the old coroutine first keeps one coroutine
    /// advancing the clock.
    /// </summary>
    public void Play()
    {
        Init();
        
        List<PlaceMarkersVisibility> pm = new List<PlaceMarkersVisibility>();
        
        foreach (GameObject marker in _pointToPointBuilder.Markers)
        {
            pm.Add(marker.GetComponent<PlaceMarkersVisibility>());
        }

        if (_animCoroutine != null)
        {
            StopCoroutine(_animCoroutine);
        }

        _animCoroutine = StartCoroutine(Processing());
    }

    /// <summary>
    /// Each frame adds Time.deltaTime to the shared clock, reports progress as a fraction in 0..1
    /// and applies the matching pose, until the clock reaches ClipTime.
    /// </summary>
    private IEnumerator Processing()
    {
        while (MapMover.CurrentTime < ClipTime)
        {
            // While recording, time stands still until tiles finish loading so frames are not
            // captured on a half-loaded map; preview playback never waits.
            while (MonitorState.IsTilesLoading && isRecording)
                yield return null;
           
            MapMover.CurrentTime += Time.deltaTime;
            OnProgress?.Invoke(Mathf.Clamp01(MapMover.CurrentTime / ClipTime));

            Rewind(MapMover.CurrentTime);

            yield return null;
        }

        if (!isRecording)
            OnPlaybackComplete?.Invoke();
        // Stops this coroutine through its stored handle and leaves the map camera at scaling
        // factor 2.
        Pause();
    }

    public void Pause()
    {
        StopCoroutine(_animCoroutine);
        _mapUpdater.ResetMapCameraParams();
        _mapUpdater.SetScalingFactor(2f);
    }

    public void Reset()
    {
        Init();
    }

    /// <summary>
    /// Order matters: the builder must be updated with current fly time, height and delay before
    /// its positions and anchor data are read for the timeline.
    /// </summary>
    private void Init()
    {
        cameraStates.Clear();
        
        _mapUpdater.SetScalingFactor(1f);
        _mapUpdater.ResetMapRotation(0f, 0f, 0f);
        _pointToPointBuilder.UpdateData(DefaultFlyTime, DefaultHeight, DefaulDelay);
        
        cameraStates = _timelineDataFiller.GetPtpData(_pointToPointBuilder.Double3Positions,
            _pointToPointBuilder.AnchorDatas,false);
    }

    /// <summary>
    /// Applies the first pose before the clock is reset and the coroutine restarts, so the camera
    /// starts at the beginning of the flight.
    /// </summary>
    public void ResetAndPlay()
    {
        if (_animCoroutine != null)
        {
            StopCoroutine(_animCoroutine);
        }

        Init();
        Rewind(0f);

        MapMover.CurrentTime = 0f;

        _animCoroutine = StartCoroutine(Processing());
    }

    /// <summary>
    /// One pose per millisecond: 2.3456 s gives index 2345. Times before the start or past the last
    /// pose leave the camera unchanged.
    /// </summary>
    public void Rewind(float currentTime)
    {
        int camIdx = Mathf.FloorToInt(currentTime * 1000f);
        if (camIdx < 0 || camIdx >= cameraStates.Count)
            return;

        AcgGisCameraData data = cameraStates[camIdx];

        _mapCameraHpTransform.UniversePosition = data.Position;
        _mapCameraHpTransform.UniverseRotation = data.Rotation;
    }

    /// <summary>
    /// Repeats the Init rebuild but keeps the map camera parameters and scaling factor 2 for
    /// capture. isRecording is set before the coroutine starts so it waits for tile loading from
    /// the first frame.
    /// </summary>
    public void Record()
    {
        MapMover.CurrentTime = 0f;
        _recordingInfo.StartRecording();
        _mapUpdater.ResetMapRotation(0f, 0f, 0f);
        _pointToPointBuilder.UpdateData(DefaultFlyTime, DefaultHeight, DefaulDelay);
        cameraStates = _timelineDataFiller.GetPtpData(_pointToPointBuilder.Double3Positions,
            _pointToPointBuilder.AnchorDatas,false);
        
        _mapUpdater.SetMapCameraParams(this);
        _mapUpdater.SetScalingFactor(2f); 
        isRecording = true;

        List<PlaceMarkersVisibility> pm = new List<PlaceMarkersVisibility>();

        foreach (GameObject marker in _pointToPointBuilder.Markers)
        {
            pm.Add(marker.GetComponent<PlaceMarkersVisibility>());
        }
        
        if (_animCoroutine != null)
        {
            StopCoroutine(_animCoroutine);
        }

        _videoRecorder.SwitchRecorder(true);
        _animCoroutine = StartCoroutine(Processing());

        // Chains the cleanup to the end of the flight coroutine.
        StartCoroutine(Waiter(_animCoroutine));
    }

    /// <summary>
    /// Yielding a Coroutine suspends until that coroutine finishes; only after that is the recorder
    /// switched off and RecordingFinished raised.
    /// </summary>
    private IEnumerator Waiter(Coroutine coroutine)
    {
        yield return coroutine;

        _mapUpdater.ResetMapCameraParams();
        _mapUpdater.SetScalingFactor(2f);

        isRecording = false;
        _videoRecorder.SwitchRecorder(false);
        RecordingFinished?.Invoke();
    }

    #region IRecordable

    /// <summary>
    /// The cast throws InvalidCastException if a different IVersionView implementation is passed.
    /// </summary>
    public void Init(ClipController clipController, IVersionView versionView)
    {
        base.Init(clipController);
        SetVersionView((PointToPointView)versionView);
    }

    /// <summary>
    /// Rebuilds the flight from the markers and the present values and puts the camera where the
    /// current time has it.
    /// </summary>
    public void UpdateProcessing()
    {
        Init();
        Rewind(MapMover.CurrentTime);
    }

    /// <summary>
    /// Contexts of other types are ignored. The table values overwrite the defaults before the
    /// rebuild, so ClipTime and the poses reflect the stored version.
    /// </summary>
    public void Record(IVersionContext versionContext)
    {
        if (versionContext is not PointToPointContext context) return;
        PtpTable versionTable = (PtpTable)context.Table;
        DefaultHeight = versionTable.Altitude;
        DefaultFlyTime = versionTable.FlightDuration;
        DefaulDelay = versionTable.PauseDuration;

        Init();
        Record();
    }

    #endregion

    #region ClipProcessing

    /// <summary>
    /// Reports success unconditionally; no recalculation happens here.
    /// </summary>
    public override bool RecalculateProcessing(bool isFirstProcessing)
    {
        return true;
    }

    #endregion
}
