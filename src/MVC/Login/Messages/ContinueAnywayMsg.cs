namespace MVC.Login.Messages
{
    // The user goes on with the trial.
    public class ContinueAnywayMsg
    {
    }
}
