namespace Shared
{
    // The account as the server sends it, and the ArcGIS key of this start.
    public class UserInfo
    {
        public string ArcGisKey { get; set; }
        public string Email { get; set; }
        public int AccountSuspended { get; set; }
        public bool Paid { get; set; }
        public bool Multipass { get; set; }
        public bool IsOperator { get; set; }
    }
}
