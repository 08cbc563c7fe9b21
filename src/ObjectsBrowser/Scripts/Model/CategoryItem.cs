/*
 * Plain data for one browsable item, built by Category.FromDTO and found by Id through
 * CategoriesHolder.GetItem.
 */
using ObjectsBrowser.Scripts.DTO;

namespace ObjectsBrowser.Scripts.Model
{
    public class CategoryItem
    {
        public string Id;
        public ItemImages Images;
        public string Name;
        public string SearchPattern;
        public int Version;
        public ObjectTypeDTO ItemType;
        public int Sort;
        public double OperatorSize;
        public string Icon;
    }
}
