/// <summary>
/// Three modes: Walking is 0, Cycling is 1 and Driving is 2.
/// </summary>
public enum ModeType
{
    Walking,
    Cycling,
    Driving
}
