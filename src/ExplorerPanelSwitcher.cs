using System;
using UnityEngine;

/// <summary>
/// Shows one panel of the explorer: the workspace, the open event or the open clip.
/// </summary>
public class ExplorerPanelSwitcher : MonoBehaviour
{
    [SerializeField] private GameObject workspacePanel;
    [SerializeField] private GameObject eventPanel;
    [SerializeField] private GameObject clipPanel;

    public static ExplorerPanelType CurrentPanel { get; private set; }

    public event Action<ExplorerPanelType> OnPanelSwitched;

    private void Awake()
    {
        Switch(ExplorerPanelType.Workspace);
    }

    public void Switch(ExplorerPanelType panel)
    {
        CurrentPanel = panel;
        workspacePanel.SetActive(panel == ExplorerPanelType.Workspace);
        eventPanel.SetActive(panel == ExplorerPanelType.Event);
        clipPanel.SetActive(panel == ExplorerPanelType.Clip);
        OnPanelSwitched?.Invoke(panel);
    }
}
