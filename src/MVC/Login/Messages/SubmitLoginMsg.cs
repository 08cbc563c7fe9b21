namespace MVC.Login.Messages
{
    // The e-mail and password typed in the login box; an empty e-mail asks for the stored account.
    public class SubmitLoginMsg
    {
        public string Email;
        public string Password;
    }
}
