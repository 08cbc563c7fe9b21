/// <summary>
/// Pairs a height with a time, both stored as given by the constructor.
/// </summary>
public struct MarkerData
{
    public float Height;
    public float Time;

    public MarkerData(float height, float time)
    {
        Height = height;
        Time = time;
    }
}
