/*
 * Drives the login scene. Start builds the stage chain and runs it from the internet check. Each
 * page is a LoginMsgRequest whose buttons only publish messages (ContinueAnywayMsg,
 * PaymentDoneMsg, RetryMsg, SubmitLoginMsg). That way the stages, not this view, decide what
 * happens next. A NoServerConnectionMsg from any stage restarts the chain.
 */
using System;
using MVC.Login.Messages;
using MVC.Login.Pipelines;
using MVC.Login.Svc;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;
using UnityEngine;

namespace MVC.Login
{
    // The start of LaunchScene: builds the login pipeline from the scene's views and runs it from its first stage.
    // The pages its stages ask for open in the login box; their buttons publish the messages the stages listen for.
    public class LaunchBootstrap : MonoBehaviour
    {
        [SerializeField] private ConnectView connectView;
        [SerializeField] private LoginFailedView loginFailedView;
        [SerializeField] private NewAppVersionView newAppVersionView;

        private LoginPipeline _pipeline;

        private void Start()
        {
            // The stored settings are loaded before any stage reads them.
            UserHolder.Load();
            _pipeline = new LoginPipeline(connectView, new LoginSvc(), loginFailedView, newAppVersionView);
            Dispatcher.Default.Sub<NoServerConnectionMsg>(OnNoServerConnection);
            Restart();
        }

        /// <summary>
        /// Dropping the subscription keeps the dispatcher from calling Restart on a destroyed
        /// object.
        /// </summary>
        private void OnDestroy()
        {
            Dispatcher.Default.Unsub<NoServerConnectionMsg>(OnNoServerConnection);
        }

        // Runs the pipeline from the connection checks.
        public async void Restart()
        {
            // Async void, so callers such as button handlers do not wait for the pipeline.
            await _pipeline.GetStage<CheckInternetConnectionStage>().Run();
        }

        private void OnNoServerConnection(NoServerConnectionMsg msg)
        {
            Restart();
        }

        public void ShowTrialActivated()
        {
            // Buttons take the order of the fluent calls, here Continue, Log in, then Website.
            // Repeating a call replaces that button's action instead of adding a second button.
            Show(WithWebsite(new LoginMsgRequest("Your 14-day trial is activated.", LogInText)
                .Continue(ContinueAnyway).Login(SubmitLogin)));
        }

        public void ShowTrialLeft(int days)
        {
            Show(WithWebsite(new LoginMsgRequest($"Trial: {Days(days)} left.", LogInText)
                .Continue(ContinueAnyway).Login(SubmitLogin)));
        }

        // For a logged-in user who has not paid: no login fields.
        public void ShowTrialLeftNoLogin(int days)
        {
            // With no register text and no Login call, the page has no log-in button. If the
            // fields are never filled, GetInputValue gives "" for both.
            Show(WithWebsite(new LoginMsgRequest($"Trial: {Days(days)} left.")
                .Continue(ContinueAnyway)));
        }

        // The paywall.
        public void ShowTrialExpired()
        {
            Show(WithWebsite(new LoginMsgRequest("Your 14-day trial has ended. Buy a licence on the website, then press Payment done.", LogInText)
                .PaymentDone(PaymentDone).Login(SubmitLogin)));
        }

        public void ShowTrialExpiredLogined(string email)
        {
            Show(WithWebsite(new LoginMsgRequest($"The trial of {email} has ended. Buy a licence on the website, then press Payment done.")
                .PaymentDone(PaymentDone)));
        }

        public void ShowUserNotFound()
        {
            Show(WithWebsite(new LoginMsgRequest("The user was not found on the server. Close this box to log in again.")
                .Close(Retry)));
        }

        public void ShowUserNoServerConnection()
        {
            Show(new LoginMsgRequest("No connection to the server. Close this box to try again.")
                .Close(Retry));
        }

        public void ShowLoginOnly()
        {
            // With a null trial text, the page's message falls back to LogInText.
            Show(WithWebsite(new LoginMsgRequest(null, LogInText)
                .Login(SubmitLogin)));
        }

        // The trial records of the settings and of the database differ.
        public void Show404()
        {
            Show(WithWebsite(new LoginMsgRequest("404: the trial record of this computer is not valid.", LogInText)
                .Login(SubmitLogin)));
        }

        public void ShowNewAppVersion(string version, Action onContinue)
        {
            connectView.Hide();
            newAppVersionView.Show(version, onContinue);
        }

        private const string LogInText = "Have an account? Log in with your e-mail and password.";

        /// <summary>
        /// For example, 1 gives "1 day", and 3 or 0 gives "3 days" or "0 days".
        /// </summary>
        private static string Days(int days) => days == 1 ? "1 day" : $"{days} days";

        // The website button opens the site and leaves the page open.
        private LoginMsgRequest WithWebsite(LoginMsgRequest request)
        {
            // The lambda captures request, so the same page with its typed inputs is shown again
            // after the site opens.
            return request.Website(() =>
            {
                Application.OpenURL(HttpClientsHolder.Instance.ServerClient.BaseAddress.ToString());
                Show(request);
            });
        }

        private void Show(LoginMsgRequest request)
        {
            // The status line is hidden first so it does not stay up behind the box.
            connectView.Hide();
            MessageBoxService.Instance.Show(request);
        }

        private static void ContinueAnyway() => Dispatcher.Default.Pub(new ContinueAnywayMsg());

        private static void PaymentDone() => Dispatcher.Default.Pub(new PaymentDoneMsg());

        private static void Retry() => Dispatcher.Default.Pub(new RetryMsg());

        /// <summary>
        /// E-mail and password are the "Email" and "Password" inputs read when the button is
        /// pressed.
        /// </summary>
        private static void SubmitLogin(string email, string password) =>
            Dispatcher.Default.Pub(new SubmitLoginMsg { Email = email, Password = password });
    }
}
