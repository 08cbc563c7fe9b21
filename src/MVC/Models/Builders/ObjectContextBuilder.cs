/*
 * Wraps existing rows in an ObjectContext without touching their kind.
 */
namespace MVC.Models.Builders
{
    public class ObjectContextBuilder
    {
        public ObjectContext Build(ObjectTable table, PropertyObjectTable propertyObjectTable) => new ObjectContext(table, propertyObjectTable);
    }
}
