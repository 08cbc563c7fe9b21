namespace Shared
{
    // What this computer keeps of its user between starts (UserHolder.Save).
    public class UserSettings
    {
        public int Id { get; set; }
        public string PassHash { get; set; }
        public string Trial { get; set; }
        public float UIScale { get; set; } = 1f;
    }
}
