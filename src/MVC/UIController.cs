/*
 * Tab shows or hides the explorer panel, and other callers can set it to half opacity or back to
 * fully opaque.
 */
using UnityEngine;

namespace MVC
{
    public class UIController : MonoBehaviour
    {
        [SerializeField] CanvasGroup explorerPanel;

        /// <summary>
        /// Starts true, so the first Tab press deactivates the panel.
        /// </summary>
        private bool _isExplorerActive = true;
        
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                _isExplorerActive = !_isExplorerActive;

                explorerPanel.gameObject.SetActive(_isExplorerActive);
            }
        }

        public void SetExplorerPanelAlpha(bool isEnabled)
        {
           // True gives 0.5 alpha (half transparent), and false gives full opacity.
           explorerPanel.alpha = isEnabled ? 0.5f : 1f;
        }

        public void Reset()
        {
            explorerPanel.alpha = 1f;
        }
    }
}
