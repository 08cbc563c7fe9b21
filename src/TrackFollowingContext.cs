using System;

/// <summary>
/// A track-following version of a clip.
/// </summary>
public class TrackFollowingContext : IVersionContext
{
    private readonly TrackFollowingTable _table;

    public IVersionableTable Table => _table;
    /// <summary>
    /// Whether the camera keeps the altitude set by hand instead of the recommended one; a mode
    /// of the panel, not a parameter of the version.
    /// </summary>
    public bool IsCustomAlitudeModeActivated { get; set; }

    public TrackFollowingContext(TrackFollowingTable table)
    {
        _table = table;
    }

    public string Params => FormattableString.Invariant(
        $"Altitude {_table.Altitude}, Tilt {_table.TiltAngle}, Side {_table.SideViewAngle}, Labels {_table.LabelsAppear}, Ouverture {(_table.OuvertureFinal ? "on" : "off")}, Time {_table.ClipTime}");

    public IVersionContext Clone() => new TrackFollowingContext(new TrackFollowingTable
    {
        ClipTableId = _table.ClipTableId,
        Order = _table.Order,
        SideViewAngle = _table.SideViewAngle,
        TiltAngle = _table.TiltAngle,
        LabelsAppear = _table.LabelsAppear,
        Altitude = _table.Altitude,
        OuvertureFinal = _table.OuvertureFinal,
        ClipTime = _table.ClipTime
    })
    {
        IsCustomAlitudeModeActivated = IsCustomAlitudeModeActivated
    };
}
