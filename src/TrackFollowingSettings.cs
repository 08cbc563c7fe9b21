/*
 * Holds the track-following clip settings as a Unity asset created from the
 * ProcessingSettings/TrackFollowing menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TrackFollowingSettings", menuName = "ProcessingSettings/TrackFollowing")]
public class TrackFollowingSettings : ScriptableObject
{
    public int ClipTime, Altitude, LabelsAppear;
    public bool OuvertureFinal;
    public int TiltAngle;
    public int SideViewAngle;
}
