/*
 * Picks the settings asset for the clip type and copies its fields into that type's version row,
 * wrapped in the matching context.
 */
using System;
using UnityEngine;

namespace MVC.Models.Builders
{
    /// <summary>
    /// Builds the first, unsaved version of a new clip from the processing settings.
    /// </summary>
    public class VersionContextBuilder
    {
        private readonly ProcessingSettingsContainer _settings;

        public VersionContextBuilder(ProcessingSettingsContainer settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Null for a clip type that has no versions. A missing settings asset gives the
        /// settings' own defaults.
        /// </summary>
        public IVersionContext Build(ClipType clipType) => clipType switch
        {
            ClipType.CirclingAround => BuildCirclingAround(Get(_settings?.CirclingSettings)),
            ClipType.TrackFollowing => BuildTrackFollowing(Get(_settings?.TrackSettings)),
            ClipType.PointToPoint => BuildPointToPoint(Get(_settings?.PointToPointSettings)),
            _ => null
        };

        /// <summary>
        /// Three columns take fields with other names: FlightAngle from CircleAngle, Reverse from
        /// isReverce, and SmoothEase from isSmooth.
        /// </summary>
        private static IVersionContext BuildCirclingAround(CirclingAroundSettings s) => new CirclingAroundContext(new CirclingAroundTable
        {
            Radius = s.Radius,
            FlightAngle = s.CircleAngle,
            StartAngle = s.StartAngle,
            Altitude = s.Altitude,
            SideTilt = s.SideTilt,
            Reverse = s.isReverce,
            SmoothEase = s.isSmooth,
            LabelsAppear = s.LabelsAppear,
            ClipTime = s.ClipTime
        });

        private static IVersionContext BuildTrackFollowing(TrackFollowingSettings s) => new TrackFollowingContext(new TrackFollowingTable
        {
            SideViewAngle = s.SideViewAngle,
            TiltAngle = s.TiltAngle,
            LabelsAppear = s.LabelsAppear,
            Altitude = s.Altitude,
            OuvertureFinal = s.OuvertureFinal,
            ClipTime = s.ClipTime
        });

        /// <summary>
        /// The durations are stored as whole numbers. A DefaultFlyTime of 2.5 gives a
        /// FlightDuration of 3 and -2.5 gives -3, where the default banker's rounding would turn
        /// 2.5 into 2.
        /// </summary>
        private static IVersionContext BuildPointToPoint(PointToPointSettings s) => new PointToPointContext(new PtpTable
        {
            Altitude = s.Altitude,
            FlightDuration = (int)Math.Round(s.DefaultFlyTime, MidpointRounding.AwayFromZero),
            PauseDuration = (int)Math.Round(s.DefaulDelay, MidpointRounding.AwayFromZero),
            ClipTime = s.ClipTime
        });

        /// <summary>
        /// Returns the asset as given, or a fresh instance of T holding its field initialisers when
        /// none is assigned. The fresh instance is not kept, so each Build call creates another.
        /// </summary>
        private static T Get<T>(T settings) where T : ScriptableObject =>
            settings != null ? settings : ScriptableObject.CreateInstance<T>();
    }
}
