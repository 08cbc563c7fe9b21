/*
 * Loops until LoginSvc reports that the server's host is reachable. A refused connection counts as
 * reachable. There is no limit on attempts.
 */
using System.Threading.Tasks;
using MVC.Login.Svc;

namespace MVC.Login.Pipelines
{
    // Waits until the network reaches the server's host, trying again every few seconds.
    public class CheckInternetConnectionStage : IPipelineStage
    {
        private const int RetryDelayMs = 3000;

        ConnectView _connectView;
        LoginSvc _loginSvc;
        IPipelineStage _next;

        public CheckInternetConnectionStage(ConnectView connectView, LoginSvc loginSvc, IPipelineStage next)
        {
            _connectView = connectView;
            _loginSvc = loginSvc;
            _next = next;
        }

        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            _connectView.Show("Checking the internet connection...");
            // Each failed check shows the retry status and waits 3000 ms. With no network the
            // stage never returns, and the later stages never run.
            while (!await _loginSvc.HasInternetConnection())
            {
                _connectView.Show("No internet connection. Trying again...");
                await Task.Delay(RetryDelayMs);
            }
            await _next.Run();
        }
    }
}
