/*
 * Times a recording and saves its details as JSON. StartRecording resets and starts the stopwatch
 * made in Awake. StopRecording stops it, formats the duration and reads the camera's quality
 * scaling factor. It passes these, with the inherited file name, place markers and processing
 * components, to VideoDataFactory, then hands the result to JsonManager.
 */
using Esri.ArcGISMapsSDK.Components;
using System.Diagnostics;
using UnityEngine;

public class RecordingInfo : GeneralRecordingInfo
{
    [SerializeField] private VideoRecorder _videoRecorder;
    [SerializeField] private JsonManager _jsonManager;
    [SerializeField] private ArcGISCameraComponent _cameraComponent;

    private Stopwatch _stopwatch;

    private void Awake()
    {
        _stopwatch = new Stopwatch();
    }

    public void StartRecording()
    {
        // Reset before Start so each recording counts from zero.
        _stopwatch.Reset();
        _stopwatch.Start();
    }

    public void StopRecording()
    {
        _stopwatch.Stop();

        var elapsedTime = _stopwatch.Elapsed;

        var elapsedMinutes = (int)elapsedTime.TotalMinutes;
        var elapsedSeconds = elapsedTime.Seconds;

        // Zero-padded MM:SS with all the minutes, e.g. 83 seconds gives "01:23", 65 minutes "65:00".
        string recordingDuration = string.Format("{0:D2}:{1:D2}", elapsedMinutes, elapsedSeconds);

        float scaleFactor = _cameraComponent.qualityScalingFactor;

        var data = VideoDataFactory.CreateData(KMLDataMode.None, FileName, PlaceMarkersPath, 0f, recordingDuration, scaleFactor, _trackFollowingProcessing, _zoomProcessing, _ptpProcessing, _circlingProcessing);
        
        _jsonManager.SaveData(data);
    }
}
