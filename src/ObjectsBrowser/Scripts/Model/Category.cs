/*
 * Maps a category DTO and its items to the model used by the browser.
 */
using ObjectsBrowser.Scripts.DTO;
using System.Linq;
using UnityEngine;

namespace ObjectsBrowser.Scripts.Model
{
    public class Category
    {
        public string Id;
        public string Name;
        public int Order;
        public float IconsWidth;
        public float IconsHeight;
        public CategoryItem[] Items;
        public ImagesSize ImagesSize;

        /// <summary>
        /// Every item gets a new ItemImages whose AnimImages is the same shared one-sprite array,
        /// not per-item frames. dto.Items must be non-null, since Select is called on it directly.
        /// </summary>
        public static Category FromDTO(CategoryDTO dto)
        {
            return new Category
            {
                Id = dto.Id,
                Name = dto.Name,
                IconsWidth = dto.IconsWidth,
                IconsHeight = dto.IconsHeight,
                Items = dto.Items.Select(x => new CategoryItem
                {
                    Id = x.Id,
                    Images = new ItemImages
                    {
                        AnimImages = _defaultSpites,
                    },
                    Name = x.Name,
                    SearchPattern = x.SearchPattern,
                    Version = x.Version,
                    ItemType = x.ItemType,
                    Sort = x.Sort,
                    OperatorSize = x.OperatorSize,
                    Icon = x.Icon,
                }).ToArray(),
                ImagesSize = dto.ImagesSize
            };
        }

        /// <summary>
        /// Loaded once from Resources when the class is first used; Resources.Load gives null if no
        /// sprite has that name.
        /// </summary>
        private static Sprite[] _defaultSpites = new[]
        {
            Resources.Load<Sprite>("Kap-Afdichtstrip-Rubber-Rechtsvoor-Nr-2-Origineel-2"),
        };
    }
}
