/*
 * Applies the camera-height width rule to a single line. Each frame it averages the altitude of
 * every point in this object's track and maps the gap to the camera altitude onto wMin..wMax.
 */
using System.Linq;
using UnityEngine;
using PeldarenGIS.Geointerface;

public class LineScaler : MonoBehaviour
{
    [SerializeField] private float hMin = 200f; // ←реальная минимальная высота, при которой толщина=wMin
    [SerializeField] private float hMaxBase = 500000; // берём фиксированный эталон “500 000 м”, независимо от размеров мира
    [SerializeField] private float wMin = 2f;
    [SerializeField] private float wMax = 5000f;

    private LineRenderer _lineRenderer;
    private TrackObject _trackObject;
    
    private double _averageTrackAltitude;
    
    void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _trackObject = GetComponent<TrackObject>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        if (_lineRenderer == null)
            return;
        
        // The context is cast directly, so a TrackObject whose Context is not a TrackContext
        // throws here instead of being skipped.
        var context = (TrackContext)_trackObject.Context;
        if (context == null)
            return;
        
        _averageTrackAltitude = context.Points.Average(p => p.Altitude);
        
        //Тип направление маштабирования линий относительно камеры
        
        double t = (System.Math.Clamp(System.Math.Abs(RayController.CameraArcPoint.Z - _averageTrackAltitude), hMin, hMaxBase) - hMin) / (hMaxBase - hMin);
        double computedWidth = (wMin + (wMax - wMin) * t);

        _lineRenderer.widthMultiplier = (float)computedWidth;
    }
}
