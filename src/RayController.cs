/*
 * Each frame, publishes the current camera target's ArcGIS altitude and position in static
 * properties, which MapUpdater's centering reads.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;

public class RayController : MonoBehaviour
{
    [SerializeField] private ModeSwitcher _modeSwitcher;
    [SerializeField] private GameObject _target;

    internal static float Height { get; set; }
    internal static ArcGISPoint CameraArcPoint { get; set; }

    private void Update()
    {
        // With no target, the last published values stay as they were.
        if (_target == null)
            return;

        Height = (float)_target.GetComponent<ArcGISLocationComponent>().Position.Z;
        CameraArcPoint = _target.GetComponent<ArcGISLocationComponent>().Position;
    }

    public void SetCameraTarget(GameObject go)
    {
        _target = go;
    }
}
