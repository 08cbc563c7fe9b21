using MVC.Login.Messages;

namespace Login.Scripts.MVC.Shared
{
    // The e-mail and password of the last log-in, for the stage that sends them to the server.
    public static class CredentialsStash
    {
        public static SubmitLoginMsg Credentials;
    }
}
