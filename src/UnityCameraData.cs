/*
 * Holds a camera pose as a Unity Vector3 position and Quaternion rotation.
 */
using UnityEngine;

public struct UnityCameraData
{
    public Vector3 Position;
    public Quaternion Rotation;

    public UnityCameraData(Vector3 position, Quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }
}
