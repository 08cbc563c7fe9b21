using UnityEngine;

/// <summary>
/// Blocks the window's input while a recording runs: its canvas group stops raycasts and
/// interaction.
/// </summary>
public class UIBlocker : MonoBehaviour
{
    [SerializeField] private CanvasGroup blockedGroup;

    public static UIBlocker Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void Lock() => SetLocked(true);

    public void Unlock() => SetLocked(false);

    private void SetLocked(bool locked)
    {
        blockedGroup.interactable = !locked;
        blockedGroup.blocksRaycasts = !locked;
    }
}
