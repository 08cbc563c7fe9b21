/*
 * Asks the server for its time. A null reply counts as no connection and shows the no-connection
 * page instead of going on.
 */
using System.Threading.Tasks;
using MVC.Login.Messages;
using MVC.Login.Svc;
using Nenuacho.SimpleMessenger.Scripts;

namespace MVC.Login.Pipelines
{
    // The server must answer; else the no-connection page, whose Retry starts the login again.
    public class CheckServerConnectionStage : IPipelineStage
    {
        LaunchBootstrap _view;
        LoginSvc _loginSvc;
        LoginFailedView _loginFailedView;
        IPipelineStage _next;

        public CheckServerConnectionStage(LaunchBootstrap view, LoginSvc loginSvc, LoginFailedView loginFailedView, IPipelineStage next)
        {
            _view = view;
            _loginSvc = loginSvc;
            _loginFailedView = loginFailedView;
            _next = next;
        }

        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            if (await _loginSvc.GetUtcTime() == null)
            {
                _view.ShowUserNoServerConnection();
                // Unsubscribing before subscribing leaves one handler however many times this page
                // is shown.
                Dispatcher.Default.Unsub<RetryMsg>(OnRetry);
                Dispatcher.Default.Sub<RetryMsg>(OnRetry);
                return;
            }
            await _next.Run();
        }

        /// <summary>
        /// Retry publishes NoServerConnectionMsg, which LaunchBootstrap answers by running the
        /// chain again from the internet check. The handler first removes itself.
        /// </summary>
        private void OnRetry(RetryMsg obj)
        {
            Dispatcher.Default.Unsub<RetryMsg>(OnRetry);
            Dispatcher.Default.Pub(new NoServerConnectionMsg());
        }
    }
}
