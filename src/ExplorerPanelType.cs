/// <summary>
/// The explorer panel on show; None leaves all three panels hidden.
/// </summary>
public enum ExplorerPanelType
{
    Workspace,
    Event,
    Clip,
    None
}
