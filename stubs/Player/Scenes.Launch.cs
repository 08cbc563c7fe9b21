// Stand-in for the Unity player: the login scene, where LaunchBootstrap runs the login pipeline before the boot scene.
using MVC.Login;
using TMPro;
using UnityEngine;

namespace Player
{
    internal static partial class SceneTable
    {
        // LaunchBootstrap gets the views by its fields. The connection line shows while the stages talk to the server;
        // the login-failed and new-version pages and the login box's root show only when a stage opens them.
        [Scene]
        private static void LaunchScene()
        {
            EventSystem();
            GameObject canvas = Canvas();
            Root("LaunchBootstrap", typeof(LaunchBootstrap));
            Child(canvas, "ConnectView", typeof(ConnectView));
            Child(canvas, "LoginFailedView", typeof(LoginFailedView)).SetActive(false);
            Child(canvas, "NewAppVersionView", typeof(NewAppVersionView)).SetActive(false);
            LoginBox(canvas);
        }

        // The login box: each info section holds its text, the login section the two input fields.
        private static void LoginBox(GameObject canvas)
        {
            GameObject root = Child(Child(canvas, "LoginBoxView", typeof(LoginBoxView)), "root");
            foreach (string section in new[] { "trialInfoSection", "registerInfoSection", "bloggersInfoSection" })
            {
                Child(Child(root, section), "text", typeof(TextMeshProUGUI));
            }
            GameObject login = Child(root, "loginSection");
            Child(login, "emailInput", typeof(TMP_InputField));
            Child(login, "passwordInput", typeof(TMP_InputField));
            foreach (string button in new[] { "continueButton", "websiteButton", "closeButton", "loginButton", "paymentDoneButton" })
            {
                Child(root, button);
            }
            root.SetActive(false);
        }
    }
}
