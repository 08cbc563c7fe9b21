namespace MVC.Login.Messages
{
    // The user says the licence is paid.
    public class PaymentDoneMsg
    {
    }
}
