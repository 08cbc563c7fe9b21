/*
 * On start, asynchronously builds the object browser into the content RectTransform, with the item
 * and header prefabs and the first TMP_InputField found in the scene as filter.
 */
using ObjectsBrowser.Scripts.Controller;
using TMPro;
using UnityEngine;

namespace ObjectsBrowser.Scripts
{
    public class BuilderTest : MonoBehaviour
    {
        public ObjectsBrowser.Scripts.View.ItemView itemPrefab;
        public ObjectsBrowser.Scripts.View.CategoryNameView categoryNameViewPrefab;
        public Transform content;
        
        private async void Start()
        {
            var builder = new BrowserBuilder(content.GetComponent<RectTransform>(),  FindAnyObjectByType<TMP_InputField>(), itemPrefab, categoryNameViewPrefab);
            await builder.BuildAsync();
        }
    }
}
