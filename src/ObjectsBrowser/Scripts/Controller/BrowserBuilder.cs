using System;
using System.Linq;
using System.Threading.Tasks;
using MVC.Login;
using Newtonsoft.Json;
using ObjectsBrowser.Scripts.DTO;
using ObjectsBrowser.Scripts.Model;
using ObjectsBrowser.Scripts.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ObjectsBrowser.Scripts.Controller
{
    /// <summary>
    /// Fills the browser from the server's catalogue: per category its name and then its item tiles in rows, laid
    /// out down the content from its top left. The filter input hides the tiles whose name and search pattern do
    /// not contain its text, and the names of the categories left without tiles.
    /// </summary>
    public class BrowserBuilder
    {
        private readonly RectTransform _content;
        private readonly TMP_InputField _filterInput;
        private readonly ItemView _itemPrefab;
        private readonly CategoryNameView _categoryNameViewPrefab;

        public BrowserBuilder(RectTransform content, TMP_InputField filterInput, ItemView itemPrefab, CategoryNameView categoryNameViewPrefab)
        {
            _content = content;
            _filterInput = filterInput;
            _itemPrefab = itemPrefab;
            _categoryNameViewPrefab = categoryNameViewPrefab;
        }

        public async Task BuildAsync()
        {
            var response = await HttpClientsHolder.Instance.ServerClient.GetAsync("api/categories");
            response.EnsureSuccessStatusCode();
            var dtos = JsonConvert.DeserializeObject<CategoryDTO[]>(await response.Content.ReadAsStringAsync());
            CategoriesHolder.Categories = dtos.Select(Category.FromDTO).ToArray();

            CategoryItemsCache.CategoryItems.Clear();
            CategoryItemsCache.CategoryIdToCategoryViews.Clear();
            foreach (var category in CategoriesHolder.Categories)
            {
                var nameView = Object.Instantiate(_categoryNameViewPrefab, _content);
                nameView.SetText(category.Name);
                CategoryItemsCache.CategoryIdToCategoryViews[category.Id] = nameView;
                foreach (var item in category.Items)
                {
                    var itemView = Object.Instantiate(_itemPrefab, _content);
                    // The prefab's border colour is the colour of a tile that is not selected.
                    itemView.Initialize(Sprites(item), item.Id, item.Name, category.IconsWidth, category.IconsHeight,
                        itemView.GetComponent<Image>().color, item.ItemType, item.SearchPattern);
                    CategoryItemsCache.CategoryItems[item.Id] = itemView;
                }
            }

            _filterInput.onValueChanged.AddListener(Filter);
            Filter(_filterInput.text);
        }

        // The icon is the tile's one frame; an item without an icon shows the default frames.
        private static Sprite[] Sprites(CategoryItem item)
        {
            if (string.IsNullOrEmpty(item.Icon))
                return item.Images.AnimImages;
            var texture = new Texture2D(2, 2);
            texture.LoadImage(Convert.FromBase64String(item.Icon));
            return new[] { Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) };
        }

        // An empty filter shows every tile; otherwise a tile shows when its name or search pattern contains the text,
        // in any case. Tiles go in the order of their Sort, as many a row as the content's width holds.
        private void Filter(string filter)
        {
            filter = filter?.Trim() ?? "";
            float y = 0;
            foreach (var category in CategoriesHolder.Categories)
            {
                var shown = category.Items.OrderBy(x => x.Sort).Where(x => filter.Length == 0
                    || (x.Name ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase)
                    || (x.SearchPattern ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var item in category.Items)
                    CategoryItemsCache.CategoryItems[item.Id].gameObject.SetActive(shown.Contains(item));

                var nameView = CategoryItemsCache.CategoryIdToCategoryViews[category.Id];
                if (shown.Count == 0)
                {
                    nameView.Hide();
                    continue;
                }
                nameView.Show();
                nameView.SetPosition(new Vector2(0, -y));
                y += nameView.GetComponent<RectTransform>().rect.height;

                float x = 0, rowHeight = 0;
                foreach (var item in shown)
                {
                    var tile = CategoryItemsCache.CategoryItems[item.Id].RectTransform;
                    if (x > 0 && x + tile.rect.width > _content.rect.width)
                    {
                        x = 0;
                        y += rowHeight;
                        rowHeight = 0;
                    }
                    tile.anchoredPosition = new Vector2(x, -y);
                    x += tile.rect.width;
                    rowHeight = Mathf.Max(rowHeight, tile.rect.height);
                }
                y += rowHeight;
            }
            _content.sizeDelta = new Vector2(_content.sizeDelta.x, y);
        }
    }
}
