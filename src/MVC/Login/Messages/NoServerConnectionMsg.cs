namespace MVC.Login.Messages
{
    // The server did not answer: the login starts again from the connection checks.
    public class NoServerConnectionMsg
    {
    }
}
