/*
 * One log entry: its time, severity (the global LogType), sender and text.
 */
using System;

public interface ILogMessage
{
    DateTime Time { get; }
    LogType Type { get; }
    string Sender { get; }
    string Message { get; }
}
