namespace MVC.EntityProperty.Object3D.Properties
{
    /// <summary>
    /// A section's values as public fields, refreshed from the property table.
    /// </summary>
    public interface IPropertyData
    {
        IPropertyData UpdateFrom(PropertyObjectTable table);
    }
}
