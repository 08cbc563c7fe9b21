/*
 * Global static store of categories; GetItem searches every category's items by id.
 */
using System.Linq;

namespace ObjectsBrowser.Scripts.Model
{
    public class CategoriesHolder
    {
        public static Category[] Categories;

        /// <summary>
        /// Returns null if Categories is unset or nothing matches; throws if two items share the
        /// id.
        /// </summary>
        public static CategoryItem GetItem(string id)
        {
            return
                Categories?
                    .SelectMany(x => x.Items)
                    .SingleOrDefault(x => x.Id == id);
        }
    }
}
