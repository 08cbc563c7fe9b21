/*
 * Holds the vertical movement direction and speed, copied from a property table; UpdateFrom
 * returns the same instance.
 */
namespace MVC.EntityProperty.Object3D.Properties.VerticalMovement
{
	public class VMovementData : IPropertyData
	{
		public bool IsUp;
		public float Speed;

		public IPropertyData UpdateFrom(PropertyObjectTable table)
		 {
            IsUp = table.VMovementIsUp;
            Speed = table.VMovementSpeed;
			return this;
		}
	}
}
