/*
 * Holds a camera pose as a double-precision position and a Unity.Mathematics rotation.
 */
using Unity.Mathematics;

public struct AcgGisCameraData
{
    public double3 Position;
    public quaternion Rotation;

    public AcgGisCameraData(double3 position, quaternion rotation)
    {
        Position = position;
        Rotation = rotation;
    }
}
