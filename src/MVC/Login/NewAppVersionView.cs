using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.Login
{
    // Tells that the server has a newer version of the program; Continue goes on with this one.
    public class NewAppVersionView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI versionText;
        [SerializeField] private Button continueButton;

        public void Show(string version, Action onContinue)
        {
            gameObject.SetActive(true);
            versionText.text = $"Version {version} is available (this is {Application.version}).";
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                onContinue();
            });
        }
    }
}
