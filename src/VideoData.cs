/*
 * Serializable records describing one recording, written out by JsonUtility. The abstract base
 * holds the fields every mode shares, and each subclass adds one camera mode's settings: track
 * following, zoom, point to point or circling. State is kept in public fields because JsonUtility
 * serializes public fields, not properties, and each constructor only assigns its arguments.
 */
using System;
using System.Collections.Generic;

[Serializable]
public abstract class VideoData
{
    public string FileName;
    /// <summary>
    /// Mode holds the KMLDataMode name as text, as produced by ToString in VideoDataFactory.
    /// </summary>
    public string Mode;
    public List<string> PlaceMarkersPath;
    /// <summary>
    /// ClipTime is 0 when saved from RecordingInfo.
    /// </summary>
    public float ClipTime;
    /// <summary>
    /// Zero-padded minutes and seconds, e.g. '01:23'.
    /// </summary>
    public string RecordingDuration;
    /// <summary>
    /// The camera's quality scaling factor at the time of saving.
    /// </summary>
    public float ScaleFactor;

    protected VideoData(string fileName, string mode, List<string> placeMarkersPath, float clipTime, string recordingDuration, float scaleFactor)
    {
        FileName = fileName;
        Mode = mode;
        PlaceMarkersPath = placeMarkersPath;
        ClipTime = clipTime;
        RecordingDuration = recordingDuration;
        ScaleFactor = scaleFactor;
    }
}

[Serializable]
public class TrackVideoData : VideoData
{
    public float Altitude;
    public float FadeDuration;
    /// <summary>
    /// WithUverture takes its value from WithUvertureAndFinal of the track processing.
    /// </summary>
    public bool WithUverture;
    public float UvertureTime;
    public float FinalTime;

    public TrackVideoData(string fileName, string mode, List<string> placeMarkersPath, float clipTime, string recordingDuration, float scaleFactor, float altitude, float fadeDuration, bool withUverture, float uvertureTime, float finalTime)
        : base(fileName, mode, placeMarkersPath, clipTime, recordingDuration, scaleFactor)
    {
        Altitude = altitude;
        FadeDuration = fadeDuration;
        WithUverture = withUverture;
        UvertureTime = uvertureTime;
        FinalTime = finalTime;
    }
}

[Serializable]
public class ZoomVideoData : VideoData
{
    /// <summary>
    /// Both heights are the zoom processing's default start and end heights.
    /// </summary>
    public float StartHeight;
    public float EndHeight;

    public ZoomVideoData(string fileName, string mode, List<string> placeMarkersPath, float clipTime, string recordingDuration, float scaleFactor, float startHeight, float endHeight) 
        : base(fileName, mode, placeMarkersPath, clipTime, recordingDuration, scaleFactor)
    {
        StartHeight = startHeight;
        EndHeight = endHeight;
    }
}

[Serializable]
public class PtpVideoData : VideoData
{
    public float FlightTime;
    /// <summary>
    /// Pause is filled from the point-to-point processing's DefaulDelay.
    /// </summary>
    public float Pause;
    public PtpVideoData(string fileName, string mode, List<string> placeMarkersPath, float clipTime, string recordingDuration, float scaleFactor, float flightTime, float pause) 
        : base(fileName, mode, placeMarkersPath, clipTime, recordingDuration, scaleFactor)
    {
        FlightTime = flightTime;
        Pause = pause;
    }
}

[Serializable]
public class CirclingVideoData : VideoData
{
    /// <summary>
    /// AngleOffset comes from SideTilt and CircleAngle from FlightAngle of the circling processing.
    /// </summary>
    public float AngleOffset;
    public bool IsReverce;
    public bool IsSmooth;
    public float Height;
    public float Radius;
    public float CircleAngle;
    public CirclingVideoData(string fileName, string mode, List<string> placeMarkersPath, float clipTime, string recordingDuration, float scaleFactor, float angleOffset, bool isReverce, bool isSmooth, float height, float radius, float circleAngle)
        : base(fileName, mode, placeMarkersPath, clipTime, recordingDuration, scaleFactor)
    {
        AngleOffset = angleOffset;
        IsReverce = isReverce;
        IsSmooth = isSmooth;
        Height = height;
        Radius = radius;
        CircleAngle = circleAngle;
    }
}
