/// <summary>
/// Keeps the point-to-point version panel and the version's row in step.
/// </summary>
public class PointToPointController
{
    private readonly PointToPointView _view;
    private PointToPointContext _context;
    /// <summary>
    /// A blank table receives edits made before Init; Init swaps in the context's own row.
    /// </summary>
    private PtpTable _table = new();

    public PointToPointController(PointToPointView view)
    {
        _view = view;
        // Text that is not an int is ignored and the field keeps its value. Each handler writes to
        // whatever _table is current, so after Init edits go straight into the context's row.
        _view.OnAltitudeEdited += value => { if (int.TryParse(value, out int v)) _table.Altitude = v; };
        _view.OnClipTimeEdited += value => { if (int.TryParse(value, out int v)) _table.ClipTime = v; };
        _view.OnFlightDurationEdited += value => { if (int.TryParse(value, out int v)) _table.FlightDuration = v; };
        _view.OnPauseDurationEdited += value => { if (int.TryParse(value, out int v)) _table.PauseDuration = v; };
        // The view is first initialised with no table.
        _view.Init();
    }

    public void Init(PointToPointContext context)
    {
        _context = context;
        _table = (PtpTable)context.Table;
        _view.Init(_table);
    }

    public PointToPointContext GetCurrentContext() => _context;
}
