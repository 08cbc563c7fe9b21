using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Login
{
    // The page shown when the server refuses a log-in; Back returns to the login.
    public class LoginFailedView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI messageText;
        [SerializeField] private Button backButton;

        public void Show(string message, Action back)
        {
            gameObject.SetActive(true);
            messageText.text = message;
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                back();
            });
        }
    }
}
