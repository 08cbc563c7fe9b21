using System.Threading.Tasks;
using UnityEngine;

namespace SceneObjects.SceneSpawners
{
    public static class AssetBundleCache
    {
        public static Task<AssetBundle> LoadFromCache(string id) => throw new System.NotImplementedException("TODO-FILL");

        public static void SaveToCache(string id, byte[] bytes) => throw new System.NotImplementedException("TODO-FILL");
    }
}
