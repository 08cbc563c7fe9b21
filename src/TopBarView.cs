/*
 * Turns the three explorer buttons into C# events and enables or disables them to match the
 * explorer panel that is shown. Awake looks the buttons up by child name and forwards their
 * clicks. Init must come after Awake, because it subscribes to the switcher's panel changes and at
 * once applies the Workspace state to the cached buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TopBarView : MonoBehaviour
{
    #region Events
    public event Action OnImportButtonClick;
    public event Action OnAddEventButtonClick;
    public event Action OnSearchingButtonClick;
    #endregion

    #region Bind
    public ContextMenuBuilder ExplorerPanel;

    [SerializeField] private Transform ExplorerButtonsSection;
    [SerializeField] private Transform UiScalerSection;
    [SerializeField] private Transform AspectRatioSection;
    [SerializeField] private Transform VersionSection;

    [SerializeField] private Transform ArchitectureSection;
    [SerializeField] private Transform ScalingFactorSection;
    [SerializeField] private Transform RecordSection;
    #endregion
    #region Cash

    // ExplorerButtonsSection
    private Button _importButton;
    private Button _addEventButton;
    private Button _searchingButton;
    private Button[] _explorerbuttons;

    #endregion
    private void Awake()
    {
        // The three children must exist under these exact names, and they are looked up only once,
        // here.
        _importButton = ExplorerButtonsSection.Find("ImportButton").GetComponent<Button>();
        _addEventButton = ExplorerButtonsSection.Find("AddEventButton").GetComponent<Button>();
        _searchingButton = ExplorerButtonsSection.Find("SearchingButton").GetComponent<Button>();

        _explorerbuttons = new[] { _importButton, _addEventButton, _searchingButton };

        // The lambdas read the events at click time, so handlers added after Awake still receive
        // the clicks.
        _importButton.onClick.AddListener(() => OnImportButtonClick?.Invoke());
        _addEventButton.onClick.AddListener(() => OnAddEventButtonClick?.Invoke());
        _searchingButton.onClick.AddListener(() => OnSearchingButtonClick?.Invoke());
    }
    public void Init(ExplorerPanelSwitcher switcher)
    {
        switcher.OnPanelSwitched += UpdateExplorerButtons;
        UpdateExplorerButtons(ExplorerPanelType.Workspace);
    }
    void UpdateExplorerButtons(ExplorerPanelType type)
    {
        // Every button starts disabled and each case enables only its own set. Workspace allows
        // adding an event, and Event and Clip also allow import. The searching button stays off in
        // all three cases, and any other type leaves all buttons off.
        DisableExplorerButtons();
        switch (type)
        {
            case ExplorerPanelType.Workspace:
                _addEventButton.interactable = true;
                break;
            case ExplorerPanelType.Event:
                _importButton.interactable = true;
                _addEventButton.interactable = true;
                break;
            case ExplorerPanelType.Clip:
                _importButton.interactable = true;
                _addEventButton.interactable = true;
                break;
        }
    }
    void DisableExplorerButtons() { foreach (Button button in _explorerbuttons) button.interactable = false; }
}
