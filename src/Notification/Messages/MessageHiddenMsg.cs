namespace Notification.Messages
{
    // A message box was closed.
    public class MessageHiddenMsg
    {
    }
}
