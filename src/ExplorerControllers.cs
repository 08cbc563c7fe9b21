/// <summary>
/// Bundles fixed references to the workspace, event and clip controllers; the input handler uses
/// the first two to clear selections.
/// </summary>
public class ExplorerControllers
{
    public readonly WorkspaceController WorkspaceController;
    public readonly EventController EventController;
    public readonly ClipController ClipController;

    public ExplorerControllers(WorkspaceController workspaceController, EventController eventController, ClipController clipController)
    {
        WorkspaceController = workspaceController;
        EventController = eventController;
        ClipController = clipController;
    }
}
