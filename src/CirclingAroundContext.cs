/*
 * Pairs a CirclingAroundTable with the version interface: Table exposes it, Params turns its
 * settings into one line of text, and Clone builds a fresh table with the listed fields copied,
 * the table's Id not among them.
 */
using System;

/// <summary>
/// A circling-around version of a clip.
/// </summary>
public class CirclingAroundContext : IVersionContext
{
    private readonly CirclingAroundTable _table;

    public IVersionableTable Table => _table;

    public CirclingAroundContext(CirclingAroundTable table)
    {
        _table = table;
    }

    /// <summary>
    /// Invariant formatting writes decimals with a dot whatever the culture, so a radius of one and
    /// a half reads 1.5, not 1,5; the two flags read on or off.
    /// </summary>
    public string Params => FormattableString.Invariant(
        $"Radius {_table.Radius}, Angle {_table.FlightAngle}, Start {_table.StartAngle}, Altitude {_table.Altitude}, Tilt {_table.SideTilt}, Reverse {(_table.Reverse ? "on" : "off")}, Smooth {(_table.SmoothEase ? "on" : "off")}, Labels {_table.LabelsAppear}, Time {_table.ClipTime}");

    public IVersionContext Clone() => new CirclingAroundContext(new CirclingAroundTable
    {
        ClipTableId = _table.ClipTableId,
        Order = _table.Order,
        Radius = _table.Radius,
        FlightAngle = _table.FlightAngle,
        StartAngle = _table.StartAngle,
        Altitude = _table.Altitude,
        SideTilt = _table.SideTilt,
        Reverse = _table.Reverse,
        SmoothEase = _table.SmoothEase,
        LabelsAppear = _table.LabelsAppear,
        ClipTime = _table.ClipTime
    });
}
