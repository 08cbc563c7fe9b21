using System;
using System.Collections.Generic;
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Samples.Components;
using Esri.GameEngine.Geometry;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MVC.EntityProperty.Object3D.Movement
{
    /// <summary>
    /// While the properties panel is open, the open entity's map object can be dragged over the
    /// globe with the left mouse button; its row takes the new place when the button is released.
    /// Its levitation pauses during the drag and resumes around the new place.
    /// </summary>
    public class SceneObjectDragController : MonoBehaviour
    {
        public event Action<IEntityContext> OnEntityContextChanged;

        private SceneEntitiesController _sceneEntitiesController;
        private ArcGISMapComponent _map;
        private IEntityClipContext _context;
        private ArcGISLocationComponent _location;
        private ArcGisObjectLevitation _levitation;
        private ArcGISCameraMovementComponent _cameraMovement;
        private bool _isDragging;

        public void Init()
        {
            _sceneEntitiesController = FindAnyObjectByType<SceneEntitiesController>();
            _map = FindAnyObjectByType<ArcGISMapComponent>();
            _cameraMovement = FindAnyObjectByType<ArcGISCameraMovementComponent>();
        }

        public void Enable(IEntityClipContext context)
        {
            _context = context;
            var sceneObject = _sceneEntitiesController.GetObjectById(context.Table.EventTableId, context.Table.Id, context.GetType());
            _location = sceneObject != null && sceneObject.GetComponent<IDraggable>() != null
                ? sceneObject.GetComponent<ArcGISLocationComponent>()
                : null;
            _levitation = _location != null ? _location.GetComponent<ArcGisObjectLevitation>() : null;
        }

        public void Disable()
        {
            _context = null;
            _location = null;
            _levitation = null;
            _isDragging = false;
        }

        private void Update()
        {
            if (_location == null || Camera.main == null)
                return;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Input.GetMouseButtonDown(0) && !IsPointerOverUI()
                && Physics.Raycast(ray, out RaycastHit objectHit) && objectHit.collider.transform.IsChildOf(_location.transform))
            {
                _isDragging = true;
                if (_levitation != null) _levitation.SetDragging(true);
                // The camera stays put while an object is dragged.
                if (_cameraMovement != null) _cameraMovement.SetCameraMovementLocked(true);
            }

            if (_isDragging && Input.GetMouseButton(0)
                && Physics.Raycast(ray, out RaycastHit groundHit, float.MaxValue, LayerMask.GetMask("Default")))
            {
                ArcGISPoint ground = _map.EngineToGeographic(groundHit.point);
                ArcGISPoint old = _location.Position;
                _location.Position = new ArcGISPoint(ground.X, ground.Y, old.Z, old.SpatialReference);
            }

            if (_isDragging && Input.GetMouseButtonUp(0))
            {
                _isDragging = false;
                if (_levitation != null) _levitation.SetDragging(false);
                if (_cameraMovement != null) _cameraMovement.SetCameraMovementLocked(false);
                if (_context.Table is ObjectTable table)
                {
                    table.Longitude = _location.Position.X;
                    table.Latitude = _location.Position.Y;
                }
                OnEntityContextChanged?.Invoke(_context);
            }
        }

        // The object the event system sees under the pointer: the map object itself takes it through the camera's
        // physics raycaster, anything else (the UI) stops the drag.
        private bool IsPointerOverUI()
        {
            if (EventSystem.current == null)
                return false;
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, results);
            return results.Count > 0 && !results[0].gameObject.transform.IsChildOf(_location.transform);
        }
    }
}
