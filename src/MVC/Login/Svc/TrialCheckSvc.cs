using System;
using System.Globalization;
using System.Threading.Tasks;
using Login.Scripts.MVC.Shared;
using Shared;

namespace MVC.Login.Svc
{
    // The 14-day trial of this computer for a logged-in user: the start kept in the settings against the server's clock.
    public class TrialCheckSvc
    {
        private static readonly TimeSpan TrialTime = TimeSpan.FromDays(14);

        LoginSvc _loginSvc;

        public TrialCheckSvc(LoginSvc loginSvc)
        {
            _loginSvc = loginSvc;
        }

        // (true, time left) while the trial lasts; no record, an unreadable one or no server time give no trial.
        public async Task<(bool, TimeSpan?)> HasTrial()
        {
            var encrypted = UserHolder.UserSettings.Trial;
            if (string.IsNullOrEmpty(encrypted))
                return (false, null);

            DateTime start;
            try
            {
                start = DateTime.Parse(Encrypter.Decrypt(encrypted), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            catch (Exception)
            {
                return (false, null);
            }

            var utcTime = await _loginSvc.GetUtcTime();
            if (utcTime == null)
                return (false, null);

            var timeLeft = TrialTime - (utcTime.Value - start.ToUniversalTime());
            return (timeLeft > TimeSpan.Zero, timeLeft);
        }
    }
}
