/*
 * Holds the X and Z rotation values copied from the property table.
 */
namespace MVC.EntityProperty.Object3D.Properties.Axis
{
	public class AxisData : IPropertyData
	{
		public float XDeg;
		public float ZDeg;

		public IPropertyData UpdateFrom(PropertyObjectTable table)
		{
			XDeg = table.RotationXDeg;
			ZDeg = table.RotationZDeg;
			return this;
		}
	}
}
