/// <summary>
/// Receiver of log entries, each passed in as one ILogMessage.
/// </summary>
public interface ILoggerTarget
{
    void Log(ILogMessage log);
}
