/*
 * Asset, created from the ProcessingSettings/PointToPoint menu, that holds clip time, altitude,
 * and default fly time, delay and height.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PointToPointSettings", menuName = "ProcessingSettings/PointToPoint")]
public class PointToPointSettings : ScriptableObject
{
    public int ClipTime = 10;
    public int Altitude = 30000;
    
    public float DefaultFlyTime = 6.0f;
    public float DefaulDelay=1.5f;
    public float DefaultHeight = 25000.0f;
}
