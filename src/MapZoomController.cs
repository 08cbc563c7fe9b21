/// <summary>
/// Holds the selection that map zooming works on.
/// </summary>
public class MapZoomController
{
    private SelectionManager _selectionManager;

    public void Init(SelectionManager selectionManager)
    {
        _selectionManager = selectionManager;
    }
}
