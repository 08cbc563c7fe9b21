using UnityEngine;

/// <summary>
/// Styles a track line: hidden tracks are not drawn unless revealed; tracks the clip does not
/// follow are drawn faded.
/// </summary>
public class TrackStyleController : IObjectStyleUpdatable
{
    private static readonly Color ActiveColor = Color.white;
    private static readonly Color InactiveColor = new Color(1f, 1f, 1f, 0.35f);

    private readonly LineRenderer _line;

    public TrackStyleController(LineRenderer line)
    {
        _line = line;
    }

    public void UpdateStyle(StyleState styleState)
    {
        var state = (TrackStyleState)styleState;
        _line.enabled = state.IsVisible || state.IsRevealed;
        _line.startColor = state.IsActive ? ActiveColor : InactiveColor;
    }
}
