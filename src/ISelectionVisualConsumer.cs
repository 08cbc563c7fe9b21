/// <summary>
/// Takes a SelectionManager it is given, and redraws an entity's selected or unselected look.
/// </summary>
public interface ISelectionVisualConsumer
{
    SelectionManager SelectionManager { set; }
    void UpdateSelectionVisual(IEntityContext context, bool isSelected);
}
