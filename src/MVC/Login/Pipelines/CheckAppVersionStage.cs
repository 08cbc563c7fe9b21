/*
 * Asks the server for the latest version number and compares it with Application.version.
 */
using System;
using System.Threading.Tasks;
using MVC.Login.Svc;

namespace MVC.Login.Pipelines
{
    // When the server has a newer version of the program, says so before going on.
    public class CheckAppVersionStage : IPipelineStage
    {
        LoginSvc _loginSvc;
        LaunchBootstrap _view;
        IPipelineStage _next;

        public CheckAppVersionStage(LoginSvc loginSvc, LaunchBootstrap view, IPipelineStage next)
        {
            _loginSvc = loginSvc;
            _view = view;
            _next = next;
        }

        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            var version = await _loginSvc.GetAppVersion();
            // For example, "1.4.0" against "1.3.2" shows the page. A null reply or a one-part
            // string such as "2" fails TryParse, and the chain goes on.
            if (Version.TryParse(version, out var latest) && Version.TryParse(UnityEngine.Application.version, out var current) && latest > current)
            {
                _view.ShowNewAppVersion(version, GoOn);
                return;
            }
            await _next.Run();
        }

        /// <summary>
        /// Called by the Continue button, so the next stage runs only after the user closes the
        /// page.
        /// </summary>
        private async void GoOn()
        {
            await _next.Run();
        }
    }
}
