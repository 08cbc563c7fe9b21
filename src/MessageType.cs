/// <summary>
/// Three kinds of message, numbered 0 to 2 in the order shown.
/// </summary>
public enum MessageType
{
    Info,
    Warning,
    FatalError
}
