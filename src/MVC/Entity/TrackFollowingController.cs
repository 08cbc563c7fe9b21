/*
 * Binds a track-following view to the table of the current context. View change events write into
 * _table, Init swaps in the context's table and pushes it to the view, and recommended altitudes
 * from the track builder are applied only while a context exists and custom altitude mode is off.
 */
namespace MVC.Entity
{
    /// <summary>
    /// Keeps the track-following version panel and the version's row in step; while the custom
    /// altitude mode is off, the route builder's recommended altitude is shown and kept.
    /// </summary>
    public partial class TrackFollowingController
    {
        private readonly TrackFollowingView _view;
        private TrackFollowingContext _context;
        /// <summary>
        /// Starts as an empty table, so view events before Init have a target; the lambdas read the
        /// field at call time, so they follow the table Init assigns.
        /// </summary>
        private TrackFollowingTable _table = new();

        public TrackFollowingController(TrackFollowingView view, TrackBuilder trackBuilder)
        {
            _view = view;
            _view.OnClipTimeChanged += value => _table.ClipTime = value;
            _view.OnAltitudeChanged += value => _table.Altitude = value;
            _view.OnLabelsAppearChanged += value => _table.LabelsAppear = value;
            _view.OnOuvertureFinalToggled += value => _table.OuvertureFinal = value;
            // The table stores angles as whole numbers, so slider floats are rounded, and 44.6
            // becomes 45.
            _view.OnSideViewAngleChanged += value => _table.SideViewAngle = UnityEngine.Mathf.RoundToInt(value);
            _view.OnTiltAngleChanged += value => _table.TiltAngle = UnityEngine.Mathf.RoundToInt(value);
            _view.Init();

            trackBuilder.OnRecommendAltitudeSet += OnRecommendAltitudeSet;
        }

        public void Init(TrackFollowingContext context)
        {
            _context = context;
            _table = (TrackFollowingTable)context.Table;
            _view.Init(_table);
        }

        public TrackFollowingContext GetCurrentContext() => _context;

        public void ActivateCustomAltitudeMode()
        {
            if (_context != null) _context.IsCustomAlitudeModeActivated = true;
        }

        public void DeactivateCustomAltitudeMode()
        {
            if (_context != null) _context.IsCustomAlitudeModeActivated = false;
        }

        private void OnRecommendAltitudeSet(float altitude)
        {
            if (_context == null || _context.IsCustomAlitudeModeActivated) return;

            // The altitude is rounded before storing, and the view shows the stored integer.
            _table.Altitude = UnityEngine.Mathf.RoundToInt(altitude);
            _view.UpdateAltitude(_table.Altitude);
        }
    }
}
