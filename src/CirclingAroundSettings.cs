/*
 * Asset, created from the ProcessingSettings/CirclingAround menu, that holds the angle, direction,
 * timing, altitude, radius and smoothing values for circling.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CirclingAroundSettings", menuName = "ProcessingSettings/CirclingAround")]
public class CirclingAroundSettings : ScriptableObject
{
    public int StartAngle;
    public int SideTilt;
    public bool isReverce;
    public int LabelsAppear;
    public int ClipTime = 10;
    public int Altitude = 30000;
    public bool isSmooth = true;
    public int Radius = 20000;
    public int CircleAngle = 180;
}
