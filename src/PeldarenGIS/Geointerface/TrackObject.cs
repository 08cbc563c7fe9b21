/*
 * Scene object for tracks drawn with a LineRenderer on the same game object. It uses a wave
 * selection effect. The active style depends on which explorer panel is showing.
 */
using UnityEngine;

namespace PeldarenGIS.Geointerface
{
    public class TrackObject : SelectableObject
    {
        public override GeoPoint Coordinate { get; set; }
        public override StyleState StyleState => _styleState;
        public override IObjectStyleUpdatable ObjectStyle => _trackStyleController;
        private TrackStyleController _trackStyleController;
        private TrackStyleState _styleState = new TrackStyleState();

        public override void Init(IEntityContext context)
        {
            // Requires a LineRenderer on this object; the style controller is built around it.
            LineRenderer line = GetComponent<LineRenderer>();
            _trackStyleController = new TrackStyleController(line);
            GeoPoint geoPoint = context.GetCoordinate();

            Coordinate = new GeoPoint
            (
                geoPoint.Longitude,
                geoPoint.Latitude,
                geoPoint.Altitude
            );

            SelectionEffect = new WaveEffect();

            // The base Init runs last, after the style controller exists.
            base.Init(context);
        }

        public override void RefreshStyle()
        {
            if (Context is TrackContext track) {
                var currentPanel = ExplorerPanelSwitcher.CurrentPanel;
                // In the Clip panel, or with no panel, activity follows the track's clip flag. In
                // the Event panel every track is active. Any other panel leaves IsActive as it
                // was.
                if (currentPanel == ExplorerPanelType.Clip || currentPanel == ExplorerPanelType.None) {
                    _styleState.IsActive = track.IsActiveInClip;
                } 
                else if (currentPanel == ExplorerPanelType.Event)
                {
                    _styleState.IsActive = true;
                }
            }

            base.RefreshStyle();
        }
    }
}
