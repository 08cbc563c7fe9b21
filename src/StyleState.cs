/// <summary>
/// Flags read by style controllers; Reset restores visible and clears seeking, revealed and
/// selected.
/// </summary>
public class StyleState
{
    public bool IsSeeking;
    public bool IsVisible = true;
    public bool IsRevealed;
    public bool IsSelected;

    public virtual void Reset()
    {
        IsSeeking = false;
        IsVisible = true;
        IsRevealed = false;
        IsSelected = false;
    }
}
