/*
 * A scene object for 3D models. It has no style state or style controller, so the base class's
 * RefreshStyle, Highlight and ResetStyle return without doing anything.
 */
namespace PeldarenGIS.Geointerface
{
    public class Object3D : SelectableObject
    {
        public override GeoPoint Coordinate { get; set; }
        public override StyleState StyleState => null;
        public override IObjectStyleUpdatable ObjectStyle => null;

        public override void Init(IEntityContext context)
        {
            // The coordinate comes from the entity context, not from the object's location
            // component.
            GeoPoint geoPoint = context.GetCoordinate();
            Coordinate = new GeoPoint
            (
                geoPoint.Longitude,
                geoPoint.Latitude,
                geoPoint.Altitude
            );
            
            base.Init(context);
        }

        public override void RefreshStyle()
        {
            base.RefreshStyle();
        }
    }
}
