/*
 * Maps a KMLDataMode to the matching VideoData subclass. Shared arguments go straight into the
 * base fields, the enum name becomes the Mode text, and mode-specific values are read from the one
 * processing component that mode uses. Track, Zoom, PointToPoint and Circling are handled, and any
 * other value throws ArgumentException.
 */
using System;
using System.Collections.Generic;

public class VideoDataFactory
{
    public static VideoData CreateData(KMLDataMode mode, string fileName, List<string> PlaceMarkersPath, float clipTime, string recordingDuration, float scaleFactor, TrackFollowingProcessing trackFollowingProcessing, ZoomProcessing zoomProcessing, PoitToPointProcessing ptpProcessing, CirclingAroundProcessing circlingProcessing)
    {
        switch (mode)
        {
            // Only the chosen mode's processing component is dereferenced, so the other three may
            // be null.
            case KMLDataMode.Track:
                // e.g. for Track the stored Mode is 'Track' and the altitude comes from
                // trackFollowingProcessing.Altitude.
                return new TrackVideoData(fileName, 
                    mode.ToString(), 
                    PlaceMarkersPath,
                    clipTime, 
                    recordingDuration,
                    scaleFactor,
                    trackFollowingProcessing.Altitude,
                    trackFollowingProcessing.FadeValue,
                    trackFollowingProcessing.WithUvertureAndFinal, 
                    trackFollowingProcessing.UvertureTime, 
                    trackFollowingProcessing.FinishTime);

            case KMLDataMode.Zoom:
                return new ZoomVideoData(fileName,
                    mode.ToString(),
                    PlaceMarkersPath,
                    clipTime,
                    recordingDuration,
                    scaleFactor,
                    zoomProcessing._defaultStartHeight,
                    zoomProcessing._defaultEndHeight);

            case KMLDataMode.PointToPoint:
                return new PtpVideoData(fileName, 
                    mode.ToString(), 
                    PlaceMarkersPath, 
                    clipTime,
                    recordingDuration, 
                    scaleFactor, 
                    ptpProcessing.DefaultFlyTime,
                    ptpProcessing.DefaulDelay);

            case KMLDataMode.Circling:
                return new CirclingVideoData(fileName,
                    mode.ToString(),
                    PlaceMarkersPath, 
                    clipTime,
                    recordingDuration, 
                    scaleFactor, 
                    circlingProcessing.SideTilt,
                    circlingProcessing.isReverce,
                    circlingProcessing.isSmooth,
                    circlingProcessing.Altitude,
                    circlingProcessing.Radius,
                    circlingProcessing.FlightAngle);

            // The message carries the mode's name, e.g. 'Unsupported mode: None' for
            // KMLDataMode.None.
            default:
                throw new ArgumentException($"Unsupported mode: {mode}");
        }
    }
}
