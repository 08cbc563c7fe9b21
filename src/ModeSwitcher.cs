/*
 * Switches between following the scene camera and the map controller camera. It tells listeners
 * and RayController which object is now current.
 */
using System;
using UnityEngine;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;

public class ModeSwitcher : MonoBehaviour
{
    [SerializeField] private RayController _rayController;
    [SerializeField] private MapUpdater _mapUpdater;
    [SerializeField] private ArcGISCameraControllerComponent _mapController;
    [SerializeField] private Camera _uiMapCamera;
    [SerializeField] private GameObject _camera;

    internal Action<GameObject> OnSetCurrentCamera { get; set; }

    internal Camera GetUiCamera => _uiMapCamera;

    public void Switch(bool cameraFocus)
    {
        if (cameraFocus)
        {
            OnSetCurrentCamera?.Invoke(_camera.gameObject);
            _rayController.SetCameraTarget(_camera.gameObject);
        }
        else
        {
            // Leaving camera focus first copies the camera's location into the map view, before
            // the handover, so the map controller starts where the camera was.
            var cameraLocation = _camera.GetComponent<ArcGISLocationComponent>();
            _mapUpdater.SetMapFocusToCamera(cameraLocation);

            OnSetCurrentCamera?.Invoke(_mapController.gameObject);
            _rayController.SetCameraTarget(_mapController.gameObject);
        }
    }
}
