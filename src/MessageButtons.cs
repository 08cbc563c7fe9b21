/// <summary>
/// Custom is the only member, with the value 0.
/// </summary>
public enum MessageButtons
{
    Custom
}
