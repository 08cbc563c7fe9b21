/*
 * Reads the key from UserHolder.UserInfo, where an earlier stage must have put it. With a key
 * present, the status line shows "Loading..." before the next stage runs.
 */
using System.Threading.Tasks;
using MVC.Login.Messages;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;

namespace MVC.Login.Pipelines
{
    // The map needs the ArcGIS key the server sent; without it the no-connection page, whose Retry runs the first stage again.
    public class CheckArcgisStage : IPipelineStage
    {
        LaunchBootstrap _view;
        ConnectView _connectView;
        IPipelineStage _next;
        IPipelineStage _firstStage;

        public CheckArcgisStage(LaunchBootstrap view, ConnectView connectView, IPipelineStage next)
        {
            _view = view;
            _connectView = connectView;
            _next = next;
        }

        /// <summary>
        /// Must be set before a retry can happen. OnRetry runs _firstStage.
        /// </summary>
        public void SetFirstStage(IPipelineStage firstStage)
        {
            _firstStage = firstStage;
        }

        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            if (string.IsNullOrWhiteSpace(UserHolder.UserInfo.ArcGisKey))
            {
                _view.ShowUserNoServerConnection();
                // Unsubscribing before subscribing keeps repeated failures from stacking handlers,
                // so one Retry press runs the first stage once.
                Dispatcher.Default.Unsub<RetryMsg>(OnRetry);
                Dispatcher.Default.Sub<RetryMsg>(OnRetry);
                return;
            }
            _connectView.Show("Loading...");
            await _next.Run();
        }

        private async void OnRetry(RetryMsg obj)
        {
            // The handler removes itself so a later RetryMsg meant for another stage does not
            // rerun the chain.
            Dispatcher.Default.Unsub<RetryMsg>(OnRetry);
            await _firstStage.Run();
        }
    }
}
