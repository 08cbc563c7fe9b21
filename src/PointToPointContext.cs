/*
 * Wraps a PtpTable as a clip version. Params prints its values with invariant culture, so numbers
 * read the same under any locale. Clone builds a new table from the six listed columns.
 */
using System;

/// <summary>
/// A point-to-point version of a clip.
/// </summary>
public class PointToPointContext : IVersionContext
{
    private readonly PtpTable _table;

    public IVersionableTable Table => _table;

    public PointToPointContext(PtpTable table)
    {
        _table = table;
    }

    public string Params => FormattableString.Invariant(
        $"Altitude {_table.Altitude}, Flight {_table.FlightDuration}, Pause {_table.PauseDuration}, Time {_table.ClipTime}");

    public IVersionContext Clone() => new PointToPointContext(new PtpTable
    {
        ClipTableId = _table.ClipTableId,
        Order = _table.Order,
        Altitude = _table.Altitude,
        FlightDuration = _table.FlightDuration,
        PauseDuration = _table.PauseDuration,
        ClipTime = _table.ClipTime
    });
}
