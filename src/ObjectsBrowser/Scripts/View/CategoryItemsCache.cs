/*
 * Static lookups from id to item views and to category header views.
 */
using System.Collections.Generic;

namespace ObjectsBrowser.Scripts.View
{
    public class CategoryItemsCache
    {
        public static Dictionary<string, ItemView> CategoryItems = new();
        public static Dictionary<string, CategoryNameView> CategoryIdToCategoryViews = new();
    }
}
