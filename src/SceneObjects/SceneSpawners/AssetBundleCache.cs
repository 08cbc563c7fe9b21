using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace SceneObjects.SceneSpawners
{
    /// <summary>
    /// Downloaded asset bundles, kept as files named after the bundle id in AssetBundles under persistentDataPath.
    /// </summary>
    public static class AssetBundleCache
    {
        private static string CacheFolder => Path.Combine(Application.persistentDataPath, "AssetBundles");

        /// <summary>
        /// The bundle saved for the id, or null when none is.
        /// </summary>
        public static async Task<AssetBundle> LoadFromCache(string id)
        {
            var path = Path.Combine(CacheFolder, id);
            if (!File.Exists(path))
                return null;
            var loadRequest = AssetBundle.LoadFromMemoryAsync(await File.ReadAllBytesAsync(path));
            while (!loadRequest.isDone)
            {
                await Task.Yield();
            }
            return loadRequest.assetBundle;
        }

        public static void SaveToCache(string id, byte[] bytes)
        {
            Directory.CreateDirectory(CacheFolder);
            File.WriteAllBytes(Path.Combine(CacheFolder, id), bytes);
        }
    }
}
