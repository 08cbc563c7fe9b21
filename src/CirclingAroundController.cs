/*
 * Copies each edit from a circling-around view into the context's table, one handler per view
 * event. The constructor subscribes the handlers and initializes the view without a table. Init
 * then swaps in the context's table and initializes the view again with it, so edits made before
 * Init go to a local table that is then dropped.
 */
using UnityEngine;

public class CirclingAroundController
{
    private CirclingAroundView _view;
    private CirclingAroundContext _context;
    /// <summary>
    /// Gives the handlers a target before Init replaces it.
    /// </summary>
    private CirclingAroundTable _table = new();

    public CirclingAroundController(CirclingAroundView view)
    {
        _view = view;
        _view.OnAltitudeChanged += HandleAltitudeEdited;
        _view.OnClipTimeChanged += HandleClipTimeEdited;
        _view.OnFlightAngleChanged += HandleFlightAngleEdited;
        _view.OnReverseChanged += HandleReverseToggled;
        _view.OnSmoothEaseChanged += HandleSmoothEaseToggled;
        _view.OnRadiusChanged += HandleRadiusChanged;
        _view.OnStartAngleChanged += HandleStartAngleChanged;
        _view.OnSideTiltChanged += HandleSideTiltChanged;
        _view.OnLabelsAppearChanged += HandleLabelsAppearEdited;

        _view.Init();
    }

    public void Init(CirclingAroundContext context)
    {
        _context = context;
        // The explicit cast throws InvalidCastException if the context holds another table type.
        _table = (CirclingAroundTable)_context.Table;
        _view.Init(_table);
    }

    private void HandleAltitudeEdited(int val)
    {
        _table.Altitude = val;
    }

    private void HandleClipTimeEdited(int val)
    {
        _table.ClipTime = val;
    }

    private void HandleFlightAngleEdited(int val)
    {
        _table.FlightAngle = val;
    }

    private void HandleReverseToggled(bool val)
    {
        _table.Reverse = val;
    }

    private void HandleSmoothEaseToggled(bool val)
    {
        _table.SmoothEase = val;
    }

    private void HandleRadiusChanged(float val)
    {
        // Mathf.RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        _table.Radius = Mathf.RoundToInt(val);
    }

    private void HandleStartAngleChanged(int val)
    {
        _table.StartAngle = val;
    }

    private void HandleSideTiltChanged(float val)
    {
        _table.SideTilt = Mathf.RoundToInt(val);
    }

    private void HandleLabelsAppearEdited(int val)
    {
        _table.LabelsAppear = val;
    }

    public CirclingAroundContext GetCurrentContext()
    {
        // Null until Init has run.
        return _context;
    }
}
