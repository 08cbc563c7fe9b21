/// <summary>
/// The button a message box was closed with.
/// </summary>
public enum MessageResult
{
    Ok,
    Yes,
    No,
    Close,
    Continue,
    Exit,
    Website,
    PaymentDone,
    OpenInFinder
}
