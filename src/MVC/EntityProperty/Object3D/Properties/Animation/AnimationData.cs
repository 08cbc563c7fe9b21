/*
 * Copies the animation switch, the random-start flag and the speed from the property table.
 * UpdateFrom returns this same object.
 */
namespace MVC.EntityProperty.Object3D.Properties.Animation
{
	public class AnimationData : IPropertyData
	{
		public bool Enabled;
		public bool RandomStart;
		public float Speed;

		public IPropertyData UpdateFrom(PropertyObjectTable table)
		{
			Enabled = table.AnimationEnabled;
			RandomStart = table.AnimationRandomStart;
			Speed = table.AnimationSpeed;
			return this;
		}
	}
}
