/*
 * Spawns 3D models for a batch of entity contexts in two passes. The first pass places a
 * placeholder prefab at each entity's geographic position and records it by table Id. The second
 * pass fetches each entity's asset bundle, instantiates its "Model" asset at the same position and
 * asks the placeholder to remove itself. Bundle lookups share an in-memory cache and a map of
 * in-flight loads, both guarded by one lock. A bundle not held in memory is read from a local
 * cache or downloaded from the server and then saved to the local cache.
 */
using Esri.ArcGISMapsSDK.Components;
using MVC.EntityProperty;
using MVC.Login;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using SceneObjects.SceneSpawners;
using UnityEngine;
using UnityEngine.Networking;
public class Object3DBuilder : ObjectBuilder
{
    [SerializeField]
    private GameObject prefab;
    /// <summary>
    /// Keyed by table Id, so if two entities share an Id, the later placeholder replaces the
    /// earlier one in the map.
    /// </summary>
    private Dictionary<int, GameObject> _placeHolders = new Dictionary<int, GameObject>();
    /// <summary>
    /// Returns only the models that loaded. An entity whose bundle comes back null is skipped. A
    /// download error is rethrown from the await and ends the whole batch.
    /// </summary>
    public override async Task<List<GameObject>> HandleEntitiesBatchCreated(List<IEntityContext> contexts)
    {
        List<GameObject> createdObjects = new List<GameObject>(contexts.Count);
        foreach (IEntityContext context in contexts)
        {
            if (context.Table is ObjectTable table && context is ObjectContext objectContext)
            {
                PropertyObjectTable propertyTable = objectContext.PropertyObjectTable;
                if (propertyTable != null)
                {
                    // All placeholders are created before the first await, so every entity shows
                    // up at once while the bundles load one after another.
                    GameObject placeholder = Instantiate(prefab, transform);
                    ArcGISLocationComponent locationComponent = placeholder.GetComponent<ArcGISLocationComponent>();
                    locationComponent.Position = new Esri.GameEngine.Geometry.ArcGISPoint(
                       table.Longitude,
                       table.Latitude,
                       table.Altitude,
                       new Esri.GameEngine.Geometry.ArcGISSpatialReference(4326)
                    );
                    locationComponent.SurfacePlacementMode = ArcGISSurfacePlacementMode.OnTheGround;
                    locationComponent.SurfacePlacementOffset = propertyTable.Height;
                    ArcGisObjectMovement movement = placeholder.GetComponent<ArcGisObjectMovement>();
                    movement.UpdateFrom(objectContext);
                    _placeHolders[table.Id] = placeholder;
                }
            }
        }
        // Bundles are awaited in list order, so models appear in the same order as the contexts.
        foreach (IEntityContext context in contexts)
        {
            if (context.Table is ObjectTable table && context is ObjectContext objectContext)
            {
                PropertyObjectTable propertyTable = objectContext.PropertyObjectTable;
                if (propertyTable != null)
                {
                    AssetBundle assetBundle = await GetOrLoadAssetBundleAsync(table.PrefabId);
                    if (assetBundle == null)
                    {
                        Debug.LogError($"Не удалось загрузить бандл {table.PrefabId}, объект {table.Id} пропущен");
                        // The placeholder of a skipped entity is left in the scene and stays in
                        // the map.
                        continue;
                    }
                    GameObject spawnGameObject = await LoadAssetFromBundleInternal(assetBundle);
                    GameObject gameObject = Instantiate(spawnGameObject, transform);
                    ArcGISLocationComponent locationComponent = gameObject.GetComponent<ArcGISLocationComponent>();
                    // Unlike the placeholder, the loaded model may lack a location component;
                    // without one it keeps its instantiated position.
                    if (locationComponent != null)
                    {
                        locationComponent.Position = new Esri.GameEngine.Geometry.ArcGISPoint(
                           table.Longitude,
                           table.Latitude,
                           table.Altitude,
                           new Esri.GameEngine.Geometry.ArcGISSpatialReference(4326)
                        );
                        locationComponent.SurfacePlacementMode = ArcGISSurfacePlacementMode.OnTheGround;
                        locationComponent.SurfacePlacementOffset = propertyTable.Height;
                    }
                    var movement = gameObject.GetComponent<ArcGisObjectMovement>();
                    movement.UpdateFrom(objectContext);
                    // Adds an Object3DHider only when the model does not already carry one, so it
                    // never gets a second.
                    if (!gameObject.TryGetComponent<Object3DHider>(out _))
                    {
                        gameObject.AddComponent<Object3DHider>();
                    }
                    createdObjects.Add(gameObject);
                    Debug.Log("Добавлен объект " + gameObject.name);
                    Debug.Log("Удалим плейсхолдер для объекта " + gameObject.GetInstanceID().ToString());
                    // The lookup uses the table Id, the same key the first pass used.
                    if (_placeHolders.TryGetValue(table.Id, out var placeholder))
                    {
                        placeholder.GetComponent<FadeOuter>()?.Remove();
                        _placeHolders.Remove(table.Id);
                    }
                }
            }

        }

        return createdObjects;
    }

    /// <summary>
    /// Bundles finished in earlier calls, reused by every later request for the same id.
    /// </summary>
    private Dictionary<string, AssetBundle> _loadedAssetBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Loads still running, so a second request for an id waits on the first request's task instead
    /// of starting another download.
    /// </summary>
    private Dictionary<string, Task<AssetBundle>> _loadingTasks = new Dictionary<string, Task<AssetBundle>>();
    private readonly object _bundleLock = new object();

    /// <summary>
    /// Takes the lock to check the finished cache, then joins a running load or starts a new one.
    /// For example, two requests for id "7" both await one task; whichever finishes first caches
    /// the bundle, and later calls return from the first lookup. A null result is not cached, so
    /// the next request starts a new load.
    /// </summary>
    private async Task<AssetBundle> GetOrLoadAssetBundleAsync(string id)
    {
        Task<AssetBundle> loadingTask = null;

        lock (_bundleLock)
        {
            if (_loadedAssetBundles.TryGetValue(id, out var cachedBundle))
                return cachedBundle;

            if (_loadingTasks.TryGetValue(id, out var activeTask))
                loadingTask = activeTask;
            else
            {
                loadingTask = LoadAssetBundleInternal(id);
                _loadingTasks[id] = loadingTask;
            }
        }

        AssetBundle result = null;
        try
        {
            result = await loadingTask;

            lock (_bundleLock)
            {
                if (result != null)
                    _loadedAssetBundles[id] = result;
            }

            return result;
        }
        finally
        {
            // Runs on success and on exceptions alike, so a failed load leaves no stale task and a
            // later request can retry.
            lock (_bundleLock)
            {
                _loadingTasks.Remove(id);
            }
        }
    }

    private static async Task<AssetBundle> LoadAssetBundleInternal(string id)
    {
        // The "_mac" suffix applies only to the download URL and the log lines. The local cache is
        // read and written with the bare id.
        var platformId = id.ToString() + "_mac";
        var bundle = await AssetBundleCache.LoadFromCache(id);
        if (bundle != null)
        {
            Debug.Log($"Бандл {platformId} загружен из кэша");
            return bundle;
        }
        // The base address is joined without a separator. With a base ending in "/" and id "12",
        // the path ends in "api/bundle/12_mac".
        var url = $"{HttpClientsHolder.Instance.ServerClient.BaseAddress.ToString()}api/bundle/{platformId}";
        Debug.Log($"Скачивание бандла {platformId}: {url}");
            using var webRequest = UnityWebRequest.Get(url);
            // UnityWebRequest takes this timeout in seconds.
            webRequest.timeout = 60;
            var operation = webRequest.SendWebRequest();
            // Polls the operation once per yield until it is done.
            while (!operation.isDone)
            {
                await Task.Yield();
            }

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            throw new Exception($"Network error: {webRequest.error}, bundle {url}");
        }
        var bytes = webRequest.downloadHandler.data;
        // The raw downloaded bytes go to the local cache before the bundle is built from them.
        AssetBundleCache.SaveToCache(id, bytes);
        var loadRequest = AssetBundle.LoadFromMemoryAsync(bytes);
        while (!loadRequest.isDone)
        {
            await Task.Yield();
        }
        // Can be null when the bytes do not form a valid bundle; the caller then skips the entity.
        return loadRequest.assetBundle;
    }
    private static async Task<GameObject> LoadAssetFromBundleInternal(AssetBundle bundle)
    {
        // Each bundle is expected to contain an asset named "Model". The as-cast yields null when
        // that asset is missing or is not a GameObject.
        var loadOperation = bundle.LoadAssetAsync<GameObject>("Model");
        while (!loadOperation.isDone)
        {
            await Task.Yield();
        }
        return loadOperation.asset as GameObject;
    }

}
