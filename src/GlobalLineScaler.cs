/*
 * Sets one shared width on every line renderer among the opened event's scene entities, based on
 * the altitude gap between the camera and the track point nearest to it. Init must be called first
 * to subscribe to event open and quit. Until an event is opened, or after it is quit, Update does
 * nothing. Each frame it scans all track world positions, picks the one closest to the camera, and
 * maps the altitude difference linearly from the hMin..hMaxBase range onto wMin..wMax.
 */
using Unity.Mathematics;
using UnityEngine;


public class GlobalLineScaler : MonoBehaviour
{
    [SerializeField] private float hMin    = 200f;     // низ калибровки (высота, где wMin)
    [SerializeField] private float hMaxBase = 500_000; // эталонный мир (500 000 м)
    [SerializeField] private float wMin    = 2f;        // ширина при h = hMin
    [SerializeField] private float wMax    = 5000f;     // ширина при h = hMaxBase
    
    private SceneEntitiesController _sceneEntitiesController;
    private EventController _eventController;
    private float _currentWidth;
    private EventContext _currentContext;

    /// <summary>
    /// This is the only place the controllers are assigned, so calling it a second time subscribes
    /// the handlers twice.
    /// </summary>
    public void Init(EventController eventController, SceneEntitiesController sceneEntitiesController)
    {
        _eventController = eventController;
        _sceneEntitiesController = sceneEntitiesController;
        _eventController.OnEventOpened += OnEventOpened;
        _eventController.OnEventQuit += OnEventQuit;
    }

    private void OnDestroy()
    {
        if (_eventController != null)
        {
            _eventController.OnEventOpened -= OnEventOpened;
            _eventController.OnEventQuit -= OnEventQuit;
        }
    }

    private void OnEventOpened(EventContext ctx)
    {
        _currentContext = ctx;
    }

    private void OnEventQuit(EventContext ctx)
    {
        _currentContext = null;
    }

    void Update()
    {
        if (_currentContext == null || _sceneEntitiesController == null)
            return;
   
        // Выбираем события, которые ищем
        if (!_sceneEntitiesController.SceneObjectsStorage.SceneEntities.TryGetValue(_currentContext.EventTable.Id, out var events))
            return;

        // считываем позицию камеры как double3 
        var rc = RayController.CameraArcPoint;
        double cameraAlt = rc.Z;
        var geoPoint = new GeoPoint(rc.X, rc.Y, rc.Z);
        var geo = (ArcGISHelper.ConvertGeographicToWorld(geoPoint));
        double3 camPos = new double3(geo.x, geo.y, geo.z);
  
        LineRenderer closestLine = null;
        double closestDistance = double.MaxValue;
        TrackContext closestTrack = null;
        
        double closestPointAlt = 0;
        
        // Выбираем линию с минимальным кратчайшим расстоянием до камеры
        foreach (var ev in events.Values)
        {
            // Only track entities are measured for distance, but the width computed below is
            // written to every entity that has a LineRenderer.
            if (ev.Context is not TrackContext trackContext)
                continue;

            var lr = ev.SceneObject?.GetComponent<LineRenderer>();
            if (lr == null)
                continue;
            if (trackContext.WorldPositions.Count == 0)
                continue;
                
            for (int i = 0; i < trackContext.WorldPositions.Count; i ++)
            {
                // Distance is measured in world space, but the altitude for the winner comes from
                // Points at the same index. Points and WorldPositions must therefore be
                // index-aligned, and Points must be at least as long.
                double distance = math.distance(camPos, trackContext.WorldPositions[i]);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestLine = lr;
                    closestTrack = trackContext;
                    closestPointAlt = trackContext.Points[i].Altitude;
                }
            }
        }

        if (closestLine == null || closestTrack == null)
            return;

        // Расчитываем и применяем новую толщину
        double t = (math.clamp(math.abs(cameraAlt - closestPointAlt), hMin, hMaxBase) - hMin) / (hMaxBase - hMin);
        _currentWidth = (float)(wMin + (wMax - wMin) * t);

        foreach (var ev in events.Values)
        {
            var lr = ev.SceneObject?.GetComponent<LineRenderer>();
            if (lr != null)
                lr.widthMultiplier = _currentWidth;
        }
    }
    
}
