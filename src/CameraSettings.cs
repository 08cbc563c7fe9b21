/// <summary>
/// Stores a global height offset, and DistanceOffset is 1.8 times it, so 1000 gives 1800.
/// </summary>
public class CameraSettings
{
    public static float HeightOffset { get; private set; }
    public static float DistanceOffset { get; private set; }

    public static void Init(float heightOffset)
    {
        HeightOffset = heightOffset;
        DistanceOffset = heightOffset + (heightOffset * 0.8f);
    }
}
