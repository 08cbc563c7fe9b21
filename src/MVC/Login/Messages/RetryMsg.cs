namespace MVC.Login.Messages
{
    // The user asks to try again after a failed step.
    public class RetryMsg
    {
    }
}
