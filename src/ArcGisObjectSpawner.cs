/*
 * Places prefab instances at the shared TargetPosition, lifted 210 above its Z, records each
 * placed location, and can later move the placed objects back to their recorded X and Y. Spawning
 * stores the location at once but adds the object to the spawned list only after a three-frame
 * coroutine, and restoring pairs the two lists by index.
 */
using System.Collections;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class ArcGisObjectSpawner : MonoBehaviour
{
    [SerializeField] private VideoRecorder videoRecorder;
    [SerializeField] private Button startButton;
    [SerializeField] private Button stopButton;
    [SerializeField] private Button recButton;
    [SerializeField] private Button[] spawnButtons;
    [SerializeField] private GameObject[] prefabs;
    
    private Transform _objectContainer;
    private readonly List<GameObject> _spawnedObjects = new ();
    private readonly List<ArcGISPoint> _originalLocations = new ();
    
    /// <summary>
    /// Static, so other code can set the spawn point before a spawn; x, y and z are read straight
    /// into an ArcGISPoint as X, Y and Z.
    /// </summary>
    public static double3 TargetPosition { get; set; }

    private void Awake() 
    {
    }

    private void SpawnPrefab(int index)
    {
        var pointSet = TargetPosition;
        var targetPosition = new ArcGISPoint(pointSet.x, pointSet.y, pointSet.z);
        var obj = Instantiate(prefabs[index], _objectContainer);
        var locationComponent = obj.GetComponent<ArcGISLocationComponent>();
        // X and Y are kept while Z gets 210 added, so a target Z of 50 gives 260.
        locationComponent.Position = new ArcGISPoint(targetPosition.X, targetPosition.Y, targetPosition.Z + 210);
        
        _originalLocations.Add(locationComponent.Position);
        
        StartCoroutine(UpdatePosition(obj));
    }

    private IEnumerator UpdatePosition(GameObject obj)
    {
        yield return null;
        var pos = obj.GetComponent<Esri.HPFramework.HPTransform>();
        // Shifts the universe position by 0.001 on x for one frame and back on the next, leaving
        // the object where it was.
        pos.UniversePosition = new Unity.Mathematics.double3(pos.UniversePosition.x + 0.001f, pos.UniversePosition.y, pos.UniversePosition.z);
        yield return null;
        pos.UniversePosition = new Unity.Mathematics.double3(pos.UniversePosition.x - 0.001f, pos.UniversePosition.y, pos.UniversePosition.z);
        
        yield return null;
        _spawnedObjects.Add(obj);
    }

    private void ResetPosition()
    {
        for (var i = 0; i < _spawnedObjects.Count; i++)
        {
            var obj = _spawnedObjects[i];
            if (obj == null) 
                continue;
                
            var locationComponent = obj.GetComponent<ArcGISLocationComponent>();
            var objectTransform = obj.GetComponent<ArcGisObjectTransform>();
            
            // Skips objects that lack either component or have no recorded location at the same
            // index.
            if (locationComponent == null || objectTransform == null || i >= _originalLocations.Count) 
                continue;
                
            // Only X and Y are restored and the current Z is kept; UpdateHeight then rewrites Z
            // from the object's own stored height.
            locationComponent.Position = new ArcGISPoint(
                _originalLocations[i].X,
                _originalLocations[i].Y,
                locationComponent.Position.Z
            );
            
            objectTransform.UpdateHeight();
        }
    }
}
