/*
 * Writes each log message to the Unity console, Critical ones as errors and all other types as
 * warnings.
 */
using UnityEngine;

public class ConsoleLogger : ILoggerTarget
{
    public void Log(ILogMessage log)
    {
        if (log.Type == LogType.Critical)
        {
            Debug.LogError(log.ToString());
        }
        else
        {
            Debug.LogWarning(log.ToString());
        }
    }
}
