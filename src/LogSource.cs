/// <summary>
/// Default methods let implementers send warnings and critical messages to LogManager.
/// </summary>
public interface LogSource
{
    public void LogWarning(string message) => LogManager.Instance.Warn(message);

    public void LogCritical(string message) => LogManager.Instance.Critical(message);
}
