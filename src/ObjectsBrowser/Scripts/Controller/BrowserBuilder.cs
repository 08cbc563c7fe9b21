using System.Threading.Tasks;
using ObjectsBrowser.Scripts.View;
using TMPro;
using UnityEngine;

namespace ObjectsBrowser.Scripts.Controller
{
    public class BrowserBuilder
    {
        public BrowserBuilder(RectTransform content, TMP_InputField filterInput, ItemView itemPrefab, CategoryNameView categoryNameViewPrefab)
        {
        }

        public Task BuildAsync2() => throw new System.NotImplementedException("TODO-FILL");
    }
}
