/// <summary>
/// Severity of a LogManager entry. Global, so it is chosen over UnityEngine.LogType.
/// </summary>
public enum LogType
{
    Warning,
    Critical
}
