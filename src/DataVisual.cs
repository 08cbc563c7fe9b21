/// <summary>
/// Declares a class with no fields, methods or behaviour.
/// </summary>
public class DataVisual
{
   
}
