/*
 * Immutable log entry stamped with local time when built; ToString gives e.g. '14:05:09 [Warning]
 * (Player) Asset missing'.
 */
using System;

public class LogMessage : ILogMessage
{
    public DateTime Time { get; }
    public LogType Type { get; }
    public string Sender { get; }
    public string Message { get; }

    public LogMessage(LogType type, string sender, string message)
    {
        Time = DateTime.Now;
        Type = type;
        Sender = sender;
        Message = message;
    }

    public override string ToString()
    {
        return $"{Time:HH:mm:ss} [{Type}] ({Sender}) {Message}";
    }
}
