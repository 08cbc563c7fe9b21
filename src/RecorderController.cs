/*
 * Runs one recording session. The record button runs the FFmpeg warmup and then saves the current
 * clip version. Unless the processing flagged the clip invalid during that save, it switches the
 * canvas, the sky, the panels and the watermarks into recording mode and hands the version to the
 * processing. The processing reports progress and completion through events, and FinishRecording
 * undoes the changes and reports the file. Init and UpdateProcessing must both run before the
 * first click, because StartRecording uses clipController and processing without null checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using AspectRatio;
using FFmpegOut;
using MVC.EntityProperty;
using Statistics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class RecorderController : MonoBehaviour
{
    [SerializeField] private GameObject RecordingTopPanel;
    [SerializeField] private HdrpSkyRuntimeSwitch hdrpSkyRuntimeSwitch;
    [SerializeField] private RecordingGeneration recordingController;

    [SerializeField] private Button recordButton;
    [SerializeField] private GameObject progressContainer;
    [SerializeField] private Image progressCircle;

    [SerializeField] private AspectRatioView aspectRatioView;

    [SerializeField] private CameraCapture[] cameraCaptures;
    [SerializeField] private CameraCapture _mainCameraCapture;
    
    [SerializeField] private Canvas recordingCanvas;
    [SerializeField] private Camera mainCamera;
    
    [SerializeField] private WatermarkController watermarkController;
    
    private FFmpegWarmupper _ffmpegWarmupper;
    
    /// <summary>
    /// This static flag is shared by all instances. While it is true, resolution changes from the
    /// aspect ratio controller are ignored, so the capture size cannot change during a recording.
    /// </summary>
    internal static bool IsRecording { get; private set; }
    
    internal Action<bool> OnRecordingEnable;
    private ClipController clipController;
    
    private IRecordable processing;
    private ClipProcessing _clipProcessing;
    private bool _isProcessingInvalid = false;
    private AspectRatioController _aspectRatio;
    private bool _isRatioPanelActive;

    private void Awake()
    {
        recordButton.onClick.AddListener(StartRecording);
        _aspectRatio = new AspectRatioController(aspectRatioView);
        _aspectRatio.OnResolutionChanged += SetCaptureResolution;
        _ffmpegWarmupper = GetComponent<FFmpegWarmupper>();
    }
    
    public void Init(ClipController controller)
    {
        clipController = controller;
        // The panel is shown for any opened clip, whatever argument the event passes.
        clipController.OnClipOpened += _ => RecordingTopPanel.SetActive(true);
        clipController.OnQuitButtonClicked += DisableTopPanel;
        clipController.OnClipProcessingChanged += SetNewClipProcessing;
    }

    /// <summary>
    /// Sets the same width and height on every capture in the array, skipping null entries, and
    /// resizes the watermarks to match.
    /// </summary>
    private void SetCaptureResolution((int width, int height) resolution)
    {
        if (IsRecording)
            return;
        foreach (var cameraCapture in cameraCaptures)
        {
            if (cameraCapture != null)
            {
                cameraCapture.width = resolution.width;
                cameraCapture.height = resolution.height;
            }
        }   
        watermarkController.SetResolution(resolution.width, resolution.height);
    }
    
    /// <summary>
    /// The handler moves from the old processing to the new one, so only the current processing can
    /// raise the invalid flag. The flag is also cleared on each swap.
    /// </summary>
    private void SetNewClipProcessing(ClipProcessing clipProcessing)
    {
        if (_clipProcessing != null)
        {
            _clipProcessing.OnInvalidRequest -= OnInvalidProcessing;
        }
        
        _clipProcessing = clipProcessing;
        _isProcessingInvalid = false;

        if (_clipProcessing != null)
        {
            _clipProcessing.OnInvalidRequest += OnInvalidProcessing;
        }
    }
    
    /// <summary>
    /// StartRecording clears this before saving and stops if it is set once the save has finished;
    /// set by the processing's own check at the recording's start, FinishRecording reports no video.
    /// </summary>
    private void OnInvalidProcessing() => _isProcessingInvalid = true;
    
    
    private void DisableTopPanel()
    {
        RecordingTopPanel.SetActive(false);
    }

    /// <summary>
    /// Detaches the old processing's handlers first, so a finish or progress event from it no
    /// longer reaches this controller. The new processing must not be null, because it is
    /// subscribed without a check.
    /// </summary>
    public void UpdateProcessing(IRecordable newProcessing)
    {
        if (processing != null)
        {
            processing.RecordingFinished -= OnRecordingFinished;
            processing.OnProgress -= OnProgressUpdate;
        }
        
        processing = newProcessing;
        
        processing.RecordingFinished += OnRecordingFinished;
        processing.OnProgress += OnProgressUpdate;
    }
    
    /// <summary>
    /// Returns at once while the property panel is open. The warmup is awaited before the save so
    /// that the first capture starts with the pipeline already warmed up.
    /// </summary>
    private async void StartRecording()
    {
        if (PropPanelController.IsPanelOpen)
            return;
        if (_ffmpegWarmupper != null)
            await _ffmpegWarmupper.WarmupIfNeeded();
        
        // The flag is cleared right before the save. If an invalid request arrives during the
        // save, the method returns before changing anything.
        _isProcessingInvalid = false;
        await clipController.SaveCurrentVersion(true);
        
        if (_isProcessingInvalid)
            return;
        
        var versionContext = clipController.GetContext.CurrentVersion;
        
       
        // While recording, the canvas is drawn by mainCamera at sorting order 5000 instead of as
        // an overlay. FinishRecording sets the fixed values Overlay and 0 back, not saved ones.
        recordingCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        recordingCanvas.worldCamera = mainCamera;
        recordingCanvas.sortingOrder = 5000;
        
        // The ratio panels' visibility is saved here so FinishRecording can restore it after
        // hiding them.
        _isRatioPanelActive = aspectRatioView.GetPanelsVisible;
        aspectRatioView.SetPanelsVisible(false);
        watermarkController.SetWatermarksVisible(true);
        
        
        hdrpSkyRuntimeSwitch.SetToPBR();
        progressContainer.SetActive(true);
        progressCircle.fillAmount = 0f;
        // IsRecording is set before Record is called, so a resolution change that arrives during
        // the recording is already blocked.
        IsRecording = true;
        OnRecordingEnable?.Invoke(true);
        
        recordingController.OpenRecordingPanel();
        
        processing.Record(versionContext);
    }
    
    private void OnProgressUpdate(float progress)
    {
            // Progress is clamped to the range 0 to 1. For example, 1.3 fills the circle
            // completely and -0.2 empties it.
            progressCircle.fillAmount = Mathf.Clamp01(progress);
    }

    private async void OnRecordingFinished()
    {
        await FinishRecording();
    }

    /// <summary>
    /// Undoes the StartRecording changes in the same areas, then reports the file, if the
    /// processing did not find the clip invalid.
    /// </summary>
    private async Task FinishRecording()
    {
        // Clearing the flag first allows resolution changes again while the rest of the UI is
        // restored.
        IsRecording = false;
        OnRecordingEnable?.Invoke(false);
        
        recordingController.CloseRecordingPanel();
        progressCircle.fillAmount = 1;
        progressContainer.SetActive(false);
        UIBlocker.Instance.Unlock();
        hdrpSkyRuntimeSwitch.SetToHDRI();
        
        recordingCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        recordingCanvas.sortingOrder = 0;
        aspectRatioView.SetPanelsVisible(_isRatioPanelActive);
        watermarkController.SetWatermarksVisible(false);
        
        if (_isProcessingInvalid)
            return;
        
        // Counts one generated video, and only for recordings not flagged invalid.
        await StatisticsCollector.Instance.CollectVideosGenerated(1);

        string folderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
            "JJClips"
        );

        // The message text joins the folder path and the main capture's last file name with a
        // slash. Its button opens the folder if it still exists.
        MessageBoxService.Instance.Show(new RecorderMsgRequest("Video " + folderPath + "/" +  _mainCameraCapture.LastFileName + " is ready!", MessageType.Info).OpenInFinder(()=>
        {
            if (Directory.Exists(folderPath))
            {
                // Any quote inside the path is escaped before the path is wrapped in quotes. For
                // example, a"b is passed as "a\"b".
                Process.Start("open", "\"" + folderPath.Replace("\"", "\\\"") + "\"");
            }
        }).Close(() => {}));
    }

    /// <summary>
    /// Together with OnDisable, this attaches the processing handlers while the component is
    /// enabled and detaches them while it is disabled.
    /// </summary>
    private void OnEnable()
    {
        if (processing != null)
        {
            processing.RecordingFinished += OnRecordingFinished;
            processing.OnProgress += OnProgressUpdate;
        }
    }

    private void OnDisable()
    {
        if (processing != null)
        {
            processing.RecordingFinished -= OnRecordingFinished;
            processing.OnProgress -= OnProgressUpdate;
        }
    }
}
