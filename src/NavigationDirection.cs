/// <summary>
/// Step of a list selection: the value is added to the current index.
/// </summary>
public enum NavigationDirection
{
    Next = 1,
    Previous = -1
}
