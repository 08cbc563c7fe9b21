/*
 * Sends the stashed e-mail and password. A refusal by the server goes to the login-failed page. No
 * answer at all publishes NoServerConnectionMsg, which LaunchBootstrap turns into a restart from
 * the internet check. Only a successful log-in reaches the next stage.
 */
using System.Threading.Tasks;
using Login.Scripts.MVC.Shared;
using MVC.Login.Messages;
using MVC.Login.Svc;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;

namespace MVC.Login.Pipelines
{
    // Logs in with the credentials typed; on success keeps the user's id and password hash in the settings.
    // A refusal shows the login-failed page, whose Back starts the login again.
    public class AuthorizeOnSiteAndSavePassStage : IPipelineStage
    {
        LaunchBootstrap _view;
        ConnectView _connectView;
        LoginSvc _loginSvc;
        LoginFailedView _loginFailedView;
        IPipelineStage _next;

        public AuthorizeOnSiteAndSavePassStage(LaunchBootstrap view, ConnectView connectView, LoginSvc loginSvc, LoginFailedView loginFailedView, IPipelineStage next)
        {
            _view = view;
            _connectView = connectView;
            _loginSvc = loginSvc;
            _loginFailedView = loginFailedView;
            _next = next;
        }

        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            var credentials = CredentialsStash.Credentials;
            _connectView.Show("Logging in...");
            // LoginSvc hashes the password with SHA-256 before sending. The hash returned here is
            // that same hash, or null on failure.
            var (id, passHash, result, isServiceResponded) = await _loginSvc.Login(credentials.Email, credentials.Password);
            _connectView.Hide();

            if (!result)
            {
                // isServiceResponded tells a refusal (an error status) apart from a request that
                // threw.
                if (isServiceResponded)
                    _loginFailedView.Show($"The server refused the log-in of {credentials.Email}.", _view.Restart);
                else
                    Dispatcher.Default.Pub(new NoServerConnectionMsg());
                return;
            }

            // The id and hash are saved to the settings. The e-mail is set on UserInfo after the
            // save.
            UserHolder.UserSettings.Id = id;
            UserHolder.UserSettings.PassHash = passHash;
            UserHolder.Save();
            UserHolder.UserInfo.Email = credentials.Email;
            await _next.Run();
        }
    }
}
