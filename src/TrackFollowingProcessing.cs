/*
 * Runs a track-following camera clip. A buffer of camera poses, one per millisecond, is built from
 * the anchor data of each segment, with interpolated transitions and holds between segments. A
 * coroutine plays the buffer against the shared MapMover.CurrentTime, applying each pose to the
 * map HPTransform in preview, or a converted copy to a plain Unity transform while recording.
 * Settings come from the view through UpdateValues or from a version table through Record.
 * Recording recalculates routes, centres and scales the map, waits for tiles, rebases tracks,
 * switches mode, then starts the recorder and playback; ResetCamera undoes that. ValidationResult
 * collects the errors that stop a recalculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;
using MVC.Entity;
using static MVC.Entity.TrackFollowingController;

public class TrackFollowingProcessing : ClipProcessing, IRecordable
{
    [SerializeField] private AutoTrackRebaseController autoTrackRebaseController;
    [SerializeField] private PlaceMarkersVisualController placeMarkersVisualController;
    [SerializeField] private TrackAnimator trackAnimator;
    [SerializeField] private TimelineDataFiller timelineDataFiller;
    [SerializeField] private RecordingInfo _recordingInfo;

    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private MapMover _mapMover;
    [SerializeField] private Transform _cameraMoverTransform;
    [SerializeField] private HPTransform _mapCameraHpTransform;
    [SerializeField] private VideoRecorder _videoRecorder;
    [SerializeField] private ModeSwitcher _modeSwitcher;
    [SerializeField] private TrackBuilder _trackBuilder;
    [SerializeField] private SceneEntitiesController sceneEntitiesController;
    [SerializeField] private TrackFollowingView _trackFollowingView;

    public TrackAnimationContollerTF TrackAnimControllerTf;

    private List<double3> _anchors = new List<double3>();
    private List<BezierData> _bezierDatas = new List<BezierData>();

    /// <summary>
    /// Seconds added per segment for the opening and for the finish when WithUvertureAndFinal is
    /// set.
    /// </summary>
    internal float UvertureTime = 3;
    internal float FinishTime = 3;

    internal float _angleOffsetX;
    internal float _angleOffsetY = -10f;
    internal float _sideFlyOffset { get; set; }
    /// <summary>
    /// Seconds the camera holds at the end of a segment, and seconds spent interpolating into the
    /// next segment.
    /// </summary>
    internal float SectionWaitTime = 1;
    internal float SectionChangeTime = 1;
    
    internal float GeneralClipTime { get; set; } = 10f;
    internal float Altitude;
    internal float FadeValue;
    internal bool WithUvertureAndFinal;
    internal bool isRecording;

    internal TrackFollowingView VersionView;
    
    private List<AcgGisCameraData> cameraStates = new();
    private List<UnityCameraData> unityCameraData = new();
    private AcgGisCameraData[] cameraStatesArray;
    private Coroutine _mapCoroutine;
    private float previousTime;
    /// <summary>
    /// Number of anchor segments in the last built buffer; ClipTime depends on it, so it is set
    /// before the buffer size is computed.
    /// </summary>
    private int _segmentCount;

    public event Action RecordingFinished;
    public event Action OnPlaybackComplete;
    public event Action<float> OnProgress;

    public static float LOGClipTime { get; set; } = 0f;

    public MapMover MapMover => _mapMover;

    /// <summary>
    /// With 3 segments, GeneralClipTime 10, openings and finishes on, and 1 s waits and changes: 10
    /// + 6·3 + 1·2 + 1·2 = 32 s; without them, 14 s. With one or no segments, only GeneralClipTime
    /// plus one opening and finish (16 s) is used.
    /// </summary>
    public float ClipTime
    {
        get
        {
            float clipTime = 0f;
            float uvertureAndFinishTime = UvertureTime + FinishTime;
            int transitionCount = _segmentCount - 1;

            if (transitionCount > 0)
            {
                clipTime = WithUvertureAndFinal
                    ? GeneralClipTime + uvertureAndFinishTime * _segmentCount + SectionWaitTime * transitionCount +
                      SectionChangeTime * transitionCount
                    : GeneralClipTime + SectionWaitTime * transitionCount + SectionChangeTime * transitionCount;
            }
            else
            {
                clipTime = WithUvertureAndFinal ? GeneralClipTime + uvertureAndFinishTime : GeneralClipTime;
            }

            return clipTime;
        }
        set { }
    }

    /// <summary>
    /// The animation controller is created here, and the builder receives it before anything else
    /// uses it. Each clip-time change on the view recomputes the clip.
    /// </summary>
    private void Awake()
    {
        TrackAnimControllerTf = new TrackAnimationContollerTF(this, trackAnimator);
        _trackBuilder.SetTrackAnimationController(TrackAnimControllerTf);
        _trackFollowingView.OnClipTimeChanged += async _ =>
        {
            await ClipController.Compute();
        };
    }

    public override void Init(ClipController clipController)
    {
        base.Init(clipController);
    }

    /// <summary>
    /// Every call adds another OnChanged handler, so repeated calls run UpdateValues several times
    /// per change.
    /// </summary>
    public async void SetVersionView(TrackFollowingView versionView)
    {
        VersionView = versionView;
        VersionView.OnChanged += async () =>
        {
            await UpdateValues();
        };
    }

    /// <summary>
    /// Skipped during recording. An unparsable clip time sets GeneralClipTime to 0, because
    /// TryParse outputs 0 on failure. The side offset is stored negated.
    /// </summary>
    private async Task UpdateValues()
    {
        if (RecorderController.IsRecording) return;
        
        previousTime = GeneralClipTime;
        _ = float.TryParse(VersionView.ClipTimeInput, out float result);
        GeneralClipTime = result;
        Altitude = VersionView.Altitude;
        WithUvertureAndFinal = VersionView.OuvertureFinal;
        FadeValue = VersionView.LabelsAppear;
        _angleOffsetX = VersionView.TiltAngle;
        _sideFlyOffset = -VersionView.SideView;
        
        var context = ClipController.GetContext;
        var trackContexts = context.Entities.OfType<TrackContext>().Where(t => t.IsActiveInClip).ToList();
        
        // The start placemark gives the reference position; without one, the origin is passed on.
        var firstPoint = context.Keys.OfType<PlacemarkContext>().FirstOrDefault(p => p.SegmentType == SegmentType.StartPoint);
        var firstPointPosition = double3.zero;
        if (firstPoint != null)
        {
            firstPointPosition = firstPoint.GetCoordinate().ConvertGeographicToWorld();
        }
        
        if (trackContexts.Count > 0)
        {
            var start = _trackBuilder.GetInitialCameraPose(trackContexts, Altitude,
                _angleOffsetX, _angleOffsetY, _sideFlyOffset, WithUvertureAndFinal,
                firstPointPosition, context.Keys);

            double3 initialCameraPosition = start.position;
            quaternion initialCameraRotation = start.rotation;

            // A zero, NaN or infinite start position aborts before the clip duration is shown, so
            // the camera and the view keep their previous state.
            if (initialCameraPosition.Equals(double3.zero) || math.any(math.isnan(initialCameraPosition)) ||
                math.any(math.isinf(initialCameraPosition)))
            {
                return;
            }

            // In preview the pose goes to the map HPTransform in universe coordinates; while
            // recording it goes to the Unity mover transform as a Vector3.
            if (!isRecording)
            {
                _mapCameraHpTransform.UniversePosition = initialCameraPosition;
                _mapCameraHpTransform.UniverseRotation = initialCameraRotation;
            }
            else
            {
                _cameraMoverTransform.position = initialCameraPosition.ConvertingDouble3ToVector3();
                _cameraMoverTransform.rotation = initialCameraRotation;
            }
        }
        
        VersionView.SetClipDuration(ClipTime);
    }

    /// <summary>
    /// Item1 is the validation result and Item2 reports whether routes were built. Placemark
    /// visibility is rebuilt against the current ClipTime only after both checks pass.
    /// </summary>
    public override bool RecalculateProcessing(bool isFirstProcessing = false)
    {
        var context = ClipController.GetContext;
        var result = _trackBuilder.InitAndDisplayRoutes(context);

        if (!result.Item1.IsValid)
        {
            HandleInvalidRequest(result.Item1, isFirstProcessing);
            return false;
        }

        if (!result.Item2)
        {
            Debug.Log("Route ERROR");
            return false;
        }
        
        placeMarkersVisualController.BuildVisibilityTable(ClipTime);
        
        VersionView.SetClipDuration(ClipTime);
        return true;
    }

    /// <summary>
    /// The user is only warned after the first processing. Breaking-point errors offer a Yes action
    /// that resets the segment type of each invalid entity to None and calls Compute after each
    /// one. The pose list is cleared in every case, so Rewind stops moving the camera until a new
    /// build.
    /// </summary>
    public override void HandleInvalidRequest(ValidationResult result, bool isFirstProcessing)
    {
        base.HandleInvalidRequest(result, isFirstProcessing);
        
        if (!isFirstProcessing)
        {
            if (result.HasError(ValidationErrorType.InvalidBreakingPointsEnd) ||
                result.HasError(ValidationErrorType.InvalidBreakingPointsStart))
            {
                MessageBoxService.Instance.Show(
                    new SystemMsgRequest(result.GetAllMessages(), MessageType.Warning)
                        .Yes(() =>
                        {
                            foreach (var key in result.InvalidEntities)
                            {
                                ClipController.HandleEntitySegmentTypeChanged((IKeyContext)key, SegmentType.None);
                                ClipController.Compute();
                            }
                        })
                        .Close(() => { }));
            }
            else
            {
                MessageBoxService.Instance.Show(new SystemMsgRequest(result.GetAllMessages(), MessageType.Warning));
            }
        }

        cameraStates.Clear();
    }

    /// <summary>
    /// Fills a preallocated array frame by frame and copies the written prefix into cameraStates.
    /// Each segment's first bezier point and first breadcrumb must exist, because indexing and
    /// First throw on empty input. Writing stops at ceil(ClipTime·1000) frames, so the buffer never
    /// grows past the computed clip length.
    /// </summary>
    private void FillCameraStatesAndSetStartPosition(List<AnchorData> anchorDatas)
    {
        _segmentCount = anchorDatas.Count;
        
        int maxFrames = Mathf.CeilToInt(ClipTime * 1000f);
        
        // The array is reused when it is already large enough, so stale frames past writeIndex may
        // remain but are never copied.
        if (cameraStatesArray == null || cameraStatesArray.Length < maxFrames)
        {
            cameraStatesArray = new AcgGisCameraData[maxFrames];
        }
        
        int writeIndex = 0;
        
        AcgGisCameraData? last = null;
        
        for (int i = 0; i < anchorDatas.Count; i++)
        {
            var anchorData = anchorDatas[i];
            
            var bezierPositions = anchorData.BezierPositions;
            var first = anchorData.BreadcrumbsPositions.First();
            var lastBreadcrumb = anchorData.BreadcrumbsPositions.Last();

            var cameraPose = _mapMover.CalculateCameraPositionAndRotation(bezierPositions[0], first, _angleOffsetX, _angleOffsetY);

            var list = timelineDataFiller.GetTrackFollowingData(
                bezierPositions, 
                anchorData.BezierData,
                WithUvertureAndFinal, 
                cameraPose.Item1, 
                cameraPose.Item2, 
                first,
                SectionWaitTime, _sideFlyOffset, addWaitTime: false);
            
            // A segment that yields no poses is skipped entirely and does not become the start of
            // a transition.
            if (list.Count == 0)
            {
                continue;
            }

            // A transition starts only from a previous segment that produced poses. With
            // SectionChangeTime 1 s there are 1000 steps, and lerpT runs 0, 0.001 … 0.999, so the
            // next segment's first pose is supplied by its own list rather than duplicated.
            if (last != null && i > 0)
            {
                var prev = last.Value;
                var next = list[0];
                
                float transitionInterval = 0.001f;
                int transitionSteps = Mathf.CeilToInt(SectionChangeTime / transitionInterval);
                
                for (int t = 0; t < transitionSteps && writeIndex < maxFrames; t++)
                {
                    float lerpT = (float)t / (float)transitionSteps;
                    
                    var position = math.lerp(prev.Position, next.Position, lerpT);
                    var rot = math.slerp(prev.Rotation, next.Rotation, lerpT);
                    
                    cameraStatesArray[writeIndex++] = new(position, rot);
                }
            }
            
            for (int k = 0; k < list.Count && writeIndex < maxFrames; k++)
            {
                cameraStatesArray[writeIndex++] = list[k];
            }
            
            // Every segment except the last is followed by a hold of its final pose: a 1 s wait
            // writes 1000 identical frames. The final segment only records its last pose.
            if (i < anchorDatas.Count - 1 && list.Count > 0)
            {
                var lastPoint = list[^1];
                float waitTimeMs = SectionWaitTime * 1000f;
                int waitFrames = Mathf.CeilToInt(waitTimeMs);
                for (int w = 0; w < waitFrames && writeIndex < maxFrames; w++)
                {
                    cameraStatesArray[writeIndex++] = lastPoint;
                }
                
                last = lastPoint;
            }
            else if (list.Count > 0)
            {
                last = list[^1];
            }
        }
        
        cameraStates ??= new List<AcgGisCameraData>(cameraStatesArray.Length);
        cameraStates.Clear();
        
        int actualSize = writeIndex;
        if (actualSize > 0)
        {
            // Only the frames written in this build are copied, leaving unused array capacity out
            // of the list.
            cameraStates.AddRange(System.MemoryExtensions.AsSpan(cameraStatesArray, 0, actualSize).ToArray());
        }

        // Places the camera at the first pose once a buffer exists.
        if (cameraStates.Count > 0)
        {
            Rewind(0);
        }
    }

    /// <summary>
    /// Stops any running playback first so only one coroutine advances the clock, then resumes from
    /// the current time.
    /// </summary>
    public void Play()
    {
        Pause();
        _mapCoroutine = StartCoroutine(Processing());
    }

    /// <summary>
    /// Yields before advancing, so a frame's delta time is added after that frame. Reaching
    /// ClipTime while recording ends the recording through ResetCamera.
    /// </summary>
    private IEnumerator Processing()
    {
        while (MapMover.CurrentTime < ClipTime)
        {
            yield return null;
            MapMover.CurrentTime += Time.deltaTime;
            float progress = Mathf.Clamp01(MapMover.CurrentTime / ClipTime);
            OnProgress?.Invoke(progress);

            Rewind(MapMover.CurrentTime);
        }

        Pause();

        if (isRecording)
        {
            ResetCamera();
        }
    }

    public void Pause()
    {
        if (_mapCoroutine != null)
        {
            StopCoroutine(_mapCoroutine);
        }
    }

    public void ResetAndPlay()
    {
        if (_mapCoroutine != null)
        {
            StopCoroutine(_mapCoroutine);
        }
    }

    /// <summary>
    /// Indexing is per millisecond, as in the buffer build. Out-of-range times return early, which
    /// also skips rewinding the track animation and placemarks.
    /// </summary>
    public void Rewind(float currentTime)
    {
        if (currentTime >= ClipTime && VideoPlayer.IsPlaying)
        {
            OnPlaybackComplete?.Invoke();
        }

        int camIdx = Mathf.FloorToInt(currentTime * 1000f);
        if (camIdx < 0 || camIdx >= cameraStates.Count)
            return;

        if (!isRecording)
        {
            AcgGisCameraData data = cameraStates[camIdx];

            _mapCameraHpTransform.UniversePosition = data.Position;
            _mapCameraHpTransform.UniverseRotation = data.Rotation;
        }
        else
        {
            // The converted list is only filled when recording starts, so its own bounds are
            // checked separately.
            if (camIdx >= 0 && camIdx < unityCameraData.Count)
            {
                var data = unityCameraData[camIdx];
                _cameraMoverTransform.position = data.Position;
                _cameraMoverTransform.rotation = data.Rotation;
            }
        }
        
        TrackAnimControllerTf.Rewind(currentTime);
        placeMarkersVisualController.Rewind(currentTime);
    }

    /// <summary>
    /// Table values replace the view settings before recording. _recordingInfo.StartRecording runs
    /// once Recording has returned, including the early return after a failed recalculation.
    /// </summary>
    public async void Record(IVersionContext versionContext)
    {
        if (versionContext is not TrackFollowingContext context) return;
        TrackFollowingTable versionTable = (TrackFollowingTable)context.Table;
        GeneralClipTime = versionTable.ClipTime;
        Altitude = versionTable.Altitude;
        FadeValue = versionTable.LabelsAppear;
        WithUvertureAndFinal = versionTable.OuvertureFinal;
        _angleOffsetX = versionTable.TiltAngle;
        _sideFlyOffset = -versionTable.SideViewAngle;

        await Recording();
        _recordingInfo.StartRecording();
    }

    /// <summary>
    /// Appends to _anchors and _bezierDatas on every call; nothing here clears them.
    /// </summary>
    public void FillData(List<AnchorData> anchorDatas)
    {
        foreach (var anchorData in anchorDatas)
        {
            var bezierPositions = anchorData.BezierPositions;
            _anchors.AddRange(bezierPositions);
            _bezierDatas.AddRange(anchorData.BezierData);
        }

        FillCameraStatesAndSetStartPosition(anchorDatas);
    }

    /// <summary>
    /// Keeps count and order, so an index into the result matches the same millisecond in
    /// cameraStates.
    /// </summary>
    private List<UnityCameraData> GetConvertedCameraData(List<AcgGisCameraData> acgGisCameraDatas)
    {
        List<UnityCameraData> convertedCameraDataList = new(acgGisCameraDatas.Count);
        foreach (var cameraData in acgGisCameraDatas)
        {
            Vector3 convertedVector3 = cameraData.Position.ConvertingDouble3ToVector3();
            quaternion convertedRotation = ((Quaternion)cameraData.Rotation).ConvertArcGisRotationToWorld();
            UnityCameraData convertedData = new(convertedVector3, convertedRotation);
            convertedCameraDataList.Add(convertedData);
        }
        return convertedCameraDataList;
    }

    /// <summary>
    /// Order matters. A failed recalculation ends the recording at once. isRecording is set before
    /// the map is centred, so later UpdateValues calls target the mover transform. The map is
    /// scaled and tiles must finish loading before tracks are rebased and the mode switches. Poses
    /// are converted only after that, and cameraStates must not be empty, since element 0 is read.
    /// </summary>
    private async Task Recording()
    {
        placeMarkersVisualController.EnableAllPlacemarks(false);
        if (!RecalculateProcessing())
        {
            ResetCamera();
            return;
        }

        MapMover.CurrentTime = 0;
        _mapUpdater.SetMapCameraParams(this);
        isRecording = true;

        await Task.Delay(1000);
        await _mapUpdater.SetMapToCenterByGeoPositions(_trackBuilder.RouteCoordinates, GeneralClipTime);

        int scaling = MapUpdater.GetScalingFactor();
        MapUpdater.CurrentScale = scaling;
        _mapUpdater.SetScalingFactor(scaling);

        UIBlocker.Instance.Lock();

        await Task.Delay(1000);

        while (MonitorState.IsTilesLoading)
        {
            await Task.Yield();
        }
        
        // Rebase radius in kilometres from altitude: 25000 gives 125 km.
        float rebaseRadiusKilometers = Altitude / 200f;
        
        sceneEntitiesController.RebaseAllTracksInEvent(rebaseRadiusKilometers);
        
        _modeSwitcher.Switch(true);
        
        await Task.Yield();
        await Task.Yield();
        
        unityCameraData = GetConvertedCameraData(cameraStates);
        await Task.Yield();
        
        _cameraMoverTransform.position = unityCameraData[0].Position;
        _cameraMoverTransform.rotation = unityCameraData[0].Rotation;
        
        await Task.Yield();
        _videoRecorder.SwitchRecorder(true);
        
        StartCoroutine(Processing());
    }

    /// <summary>
    /// Restores map camera parameters, returns to the map camera, stops the recorder, and only then
    /// raises RecordingFinished.
    /// </summary>
    private void ResetCamera()
    {
        _mapUpdater.ResetMapCameraParams();
        SwitchBackToMapCamera();
        _videoRecorder.SwitchRecorder(false);
        RecordingFinished?.Invoke();
    }

    /// <summary>
    /// Clearing isRecording sends later Rewind calls back to the map HPTransform.
    /// </summary>
    private void SwitchBackToMapCamera()
    {
        isRecording = false;
        _modeSwitcher.Switch(false);
    }

    #region IRecordable

    public void Reset()
    {
    }

    #endregion
}

/// <summary>
/// Collects validation errors; the result is valid only when the list is empty.
/// </summary>
public class ValidationResult
{
    public List<ValidationError> Errors { get; } = new List<ValidationError>();
    public List<IEntityClipContext> InvalidEntities;
    public bool IsValid => Errors.Count == 0; 
    
    /// <summary>
    /// Each call replaces InvalidEntities with the list given, or with a new empty list, so only
    /// the entities from the latest error are kept. The field stays null until the first error.
    /// </summary>
    public void AddError(ValidationError validationError, List<IEntityClipContext> invalidEntities = null)
    {
        Errors.Add(validationError);
        if (invalidEntities == null)
        {
            InvalidEntities = new();
        }
        else
        {
            InvalidEntities = invalidEntities;
        }
    }
    
    public bool HasError(ValidationErrorType type)
    {
        return Errors.Any(e => e.Type == type);
    }

    /// <summary>
    /// Joins messages with newlines; with no errors it returns an empty string.
    /// </summary>
    public string GetAllMessages()
    {
        return string.Join("\n", Errors.Select(e => e.Message));
    }
}

public class ValidationError
{
    public ValidationErrorType Type { get; }
    public string Message { get; }

    public ValidationError(ValidationErrorType type, string message)
    {
        Type = type;
        Message = message;
    }
}
