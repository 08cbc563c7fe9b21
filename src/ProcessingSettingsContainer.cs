/*
 * Serializable holder that groups the three processing settings assets.
 */
using System;

[Serializable]
public class ProcessingSettingsContainer
{
    public CirclingAroundSettings CirclingSettings;
    public TrackFollowingSettings TrackSettings;
    public PointToPointSettings PointToPointSettings;
}
