using TMPro;
using UnityEngine;

namespace MVC.Login
{
    // The status line of the login scene while its stages talk to the server.
    public class ConnectView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI statusText;

        public void Show(string status)
        {
            gameObject.SetActive(true);
            statusText.text = status;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
