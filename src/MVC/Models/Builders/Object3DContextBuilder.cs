namespace MVC.Models.Builders
{
    public class Object3DContextBuilder
    {
        public ObjectContext Build(ObjectTable table, PropertyObjectTable propertyObjectTable)
        {
            table.ObjectType = ObjectType.Object3D;
            return new ObjectContext(table, propertyObjectTable);
        }
    }
}
