/// <summary>
/// An object that restyles itself to match the given StyleState.
/// </summary>
public interface IObjectStyleUpdatable
{
    void UpdateStyle(StyleState styleState);
}
