// Stand-in for UnityEngine.AssetBundle (Unity engine): a bundle here is a text file that names its prefabs' objects and their component types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // The bytes start with the Header line; each line after it is "PATH[ @LAYER]: TYPE, TYPE…", PATH being the asset's
    // name, then its children's names, joined by '/'. A type is a full type name from any loaded assembly. Other bytes
    // are no bundle (null, as Unity's failed load).
    public class AssetBundle : Object
    {
        private const string Header = "UnityFS stand-in bundle";

        private readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            var request = new AssetBundleCreateRequest();
            string text = binary == null ? "" : Encoding.UTF8.GetString(binary);
            if (text.StartsWith(Header))
            {
                var bundle = new AssetBundle { name = "bundle" };
                foreach (string line in text.Split('\n').Skip(1).Where(l => l.Contains(':')))
                {
                    bundle.Add(line);
                }
                request.assetBundle = bundle;
            }
            request.Finish();
            return request;
        }

        private void Add(string line)
        {
            string[] head = line.Substring(0, line.IndexOf(':')).Trim().Split('@');
            string[] path = head[0].Trim().Split('/');
            if (!assets.TryGetValue(path[0], out GameObject go))
            {
                go = new GameObject(path[0]) { asset = true };
                assets[path[0]] = go;
            }
            foreach (string child in path.Skip(1))
            {
                Transform found = go.transform.Find(child);
                if (found == null)
                {
                    found = new GameObject(child).transform;
                    found.SetParent(go.transform, false);
                }
                go = found.gameObject;
            }
            if (head.Length > 1)
            {
                go.layer = LayerMask.NameToLayer(head[1].Trim());
            }
            foreach (string typeName in line.Substring(line.IndexOf(':') + 1).Split(',').Select(t => t.Trim()).Where(t => t.Length > 0))
            {
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                if (type == null)
                {
                    Debug.LogWarning($"The referenced script ({typeName}) on {go.name} is missing!");
                    continue;
                }
                if (go.GetComponent(type) == null)
                {
                    go.AddComponent(type);
                }
            }
        }

        // The named prefab, or null when the bundle holds none of that name and type.
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            assets.TryGetValue(name, out GameObject go);
            Object asset = typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object) ? go : go?.GetComponent(typeof(T));
            var request = new AssetBundleRequest { asset = asset };
            request.Finish();
            return request;
        }
    }
}
