/// <summary>
/// Empty marker interface; a type opts in only by implementing it.
/// </summary>
public interface IDraggable
{
}
