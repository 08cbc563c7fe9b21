namespace MVC.Models.Builders
{
    public class Object3DContextBuilder
    {
        public ObjectContext Build(ObjectTable table, PropertyObjectTable propertyObjectTable)
        {
            table.ObjectType = ObjectType.Object3D;
            return new ObjectContext(table, propertyObjectTable);
        }

        public System.Threading.Tasks.Task<ObjectContext> Build(string name, string prefabId, GeoPoint point, int eventTableId, int order) => throw new System.NotImplementedException("TODO-FILL");
    }
}
