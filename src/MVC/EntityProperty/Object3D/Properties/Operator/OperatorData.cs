namespace MVC.EntityProperty.Object3D.Properties.Operator
{
	/// <summary>
	/// HasInitialData compares its public fields, and UpdateFrom copies them from the table.
	/// </summary>
	public class OperatorData : IPropertyData
	{
		public float OperatorSize;
        public int SortOrder;
        public string SearchPattern;
        public string Alias;

		public IPropertyData UpdateFrom(PropertyObjectTable table)
		{
			OperatorSize = table.OperatorSize;
			SortOrder = table.SortOrder;
			SearchPattern = table.SearchPattern;
            Alias = table.Alias;
			return this;
		}
	}
}
