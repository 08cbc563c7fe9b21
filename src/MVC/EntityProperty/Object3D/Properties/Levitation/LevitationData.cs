namespace MVC.EntityProperty.Object3D.Properties.Levitation
{
	/// <summary>
	/// Same pattern: public fields are compared with defaults and refreshed in place from the
	/// table.
	/// </summary>
	public class LevitationData : IPropertyData
	{
		public bool Enabled;
		public float Frequency;
		public float Amplitude;

		public IPropertyData UpdateFrom(PropertyObjectTable table)
		{
			Enabled = table.LevitationEnabled;
			Frequency = table.LevitationFrequency;
			Amplitude = table.LevitationAmplitude;
			return this;
		}
	}
}
