/*
 * Flies the map camera to the scene object of an entity chosen in the event or clip panels or in
 * the scene. A UI selection is held back for DoubleClickThreshold seconds, and a double click
 * arriving in that time cancels it and takes over. The context is resolved to its SceneObject
 * through the scene entities storage. A single click skips the flight when the object is already
 * on screen in the camera's hemisphere. A double click ignores that check as well and flies close.
 * Flights run as one tracked coroutine: a new focus, a null context or any left mouse press stops
 * the current one.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using System.Collections;
using Esri.HPFramework;
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

namespace PeldarenGIS.Geointerface
{
    public class FocusCameraJumper : MonoBehaviour
    {
        [SerializeField] private MapMover mapMover;
        [SerializeField] private HPTransform mapCameraHpTransform;
        [SerializeField] private ArcGISLocationComponent mapLocation;

        /// <summary>
        /// Height in metres added above the object's altitude for close flights; an Object3D
        /// replaces it with three times its render radius.
        /// </summary>
        [SerializeField] private float closeApproachDistance = 20000f;

        private EventController _eventController;
        private ClipController _clipController;
        private SceneEntitiesController _sceneEntitiesController;

        /// <summary>
        /// Only one flight runs at a time; StopFlight cancels it and clears this handle.
        /// </summary>
        private Coroutine _currentFlightCoroutine;
        
        /// <summary>
        /// Holds the delayed single-click handling while a double click may still arrive.
        /// </summary>
        private Coroutine _pendingSingleClickCoroutine;
        /// <summary>
        /// Seconds a UI selection waits before it is handled as a single click.
        /// </summary>
        private const float DoubleClickThreshold = 0.25f;
        /// <summary>
        /// Init must run before any click events reach this component; OnDestroy removes the same
        /// five handlers.
        /// </summary>
        public void Init(
            EventController eventController,
            ClipController clipController,
            SceneEntitiesController sceneEntitiesController)
        {
            _eventController         = eventController;
            _clipController          = clipController;
            _sceneEntitiesController = sceneEntitiesController;

            _eventController.OnEntityUISelected         += OnEntitySelectedFromUI;
            _clipController.OnEntityUISelected          += OnEntitySelectedFromUI;
            _eventController.OnEntityUIClicked          += OnEntityDoubleClicked;
            _clipController.OnEntityUIClicked           += OnEntityDoubleClicked;
            _sceneEntitiesController.OnSceneDoubleClicked    += OnEntityDoubleClicked;
        }

        private void Update()
        {
            // Any left mouse press cancels an in-progress flight, so the user can take the camera
            // back at once.
            if (Input.GetMouseButtonDown(0)) {
                StopFlight();
            }
        }

        /// <summary>
        /// Restarts the delay on every selection, so only the last of several quick selections is
        /// acted on.
        /// </summary>
        private void OnEntitySelectedFromUI(IEntityContext context)
        {
            if (_pendingSingleClickCoroutine != null) {
                StopCoroutine(_pendingSingleClickCoroutine);
            }

            _pendingSingleClickCoroutine = StartCoroutine(DelayedSingleClick(context));
        }

        private IEnumerator DelayedSingleClick(IEntityContext context)
        {
            yield return new WaitForSeconds(DoubleClickThreshold);

            // A null context, such as a cleared selection, just stops any flight.
            if (context == null) {
                StopFlight();
                yield break;
            }
            
            // An ObjectContext gets the full double-click behaviour, a forced close flight, even
            // on a single click.
            if (context is ObjectContext) {
                OnEntityDoubleClicked(context);
            } else {
                // The map mover's own fly coroutine is stopped for every context except a
                // ClipContext.
                if (context is not ClipContext)     mapMover.StopFlyCoroutine();
                SceneObject sceneObject = FindSceneObject(context);
                if (sceneObject != null) OnSetFocus(sceneObject, checkVisibility: true, forceClose: false);
                
                _pendingSingleClickCoroutine = null;
            }
        }

        /// <summary>
        /// Cancels any pending single click first, so a double click within 0.25 s is not followed
        /// by a later non-forced flight.
        /// </summary>
        private void OnEntityDoubleClicked(IEntityContext context)
        {
            if (_pendingSingleClickCoroutine != null) {
                StopCoroutine(_pendingSingleClickCoroutine);
                _pendingSingleClickCoroutine = null;
            }
            if (context == null) {
                StopFlight();
                return;
            }

            if (context is not ClipContext)     mapMover.StopFlyCoroutine();
            SceneObject sceneObject = FindSceneObject(context);
            if (sceneObject != null) OnSetFocus(sceneObject, checkVisibility: true, forceClose: true);
        }

        /// <summary>
        /// Two-level lookup: first by event table id, then by the pair (entity table id, runtime
        /// context type). For example, an entity with Id 7 in event 3 is found under [3][(7, its
        /// type)]. A miss at either level returns null.
        /// </summary>
        private SceneObject FindSceneObject(IEntityContext context)
        {
            int evtId  = context.Table.EventTableId;
            var key     = (context.Table.Id, context.GetType());
            if (_sceneEntitiesController.SceneObjectsStorage.SceneEntities
                    .TryGetValue(evtId, out var inner)
                && inner.TryGetValue(key, out var conn))
                return conn.SceneObject;
            return null;
        }

        private void OnSetFocus(SceneObject sceneObject, bool checkVisibility, bool forceClose)
        {
            if (sceneObject == null) {
                StopFlight();
                return;
            }

            // The on-screen test is trusted only when camera and object lie in the same
            // hemisphere, meaning the dot product of their normalised positions is positive.
            // Otherwise the flight starts without it.
            if (checkVisibility) {
                double3 camUP = mapCameraHpTransform.UniversePosition;
                double3 objUP = sceneObject.GetComponent<HPTransform>().UniversePosition;
                
                if (IsSameHemisphere(camUP, objUP)) {       
                    bool isTrack = sceneObject is TrackObject;
                    // Tracks are tested as whole game objects, and other objects by their
                    // transform position.
                    if (isTrack && IsObjectVisible(sceneObject.gameObject)) {
                        StopFlight();
                        return;
                    }
                    if (!isTrack && IsObjectVisible(sceneObject.transform.position)) {
                        StopFlight();
                        return;
                    }
                }
            }

            StopFlight();
            _currentFlightCoroutine = StartCoroutine(FlightCoroutine(sceneObject, forceClose));
        }
        
        /// <summary>
        /// Radius of the combined renderer bounds, taken as the length of their extents. With no
        /// renderers it falls back to 50.
        /// </summary>
        private float GetObjectRadius(SceneObject target)
        {
            Bounds bounds = new Bounds(target.transform.position, Vector3.zero);
            bool hasRenderer = false;
            foreach (var renderer in target.GetComponentsInChildren<Renderer>()) {
                if (!hasRenderer) {
                    bounds = renderer.bounds;
                    hasRenderer = true;
                } else {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
            return hasRenderer ? bounds.extents.magnitude : 50f;
        }
        
        private IEnumerator FlightCoroutine(SceneObject target, bool forceClose)
        {
            double3 camUP = mapCameraHpTransform.UniversePosition;
            if (!IsValid(camUP)) {
                yield break;
            }

            ArcGISPoint objGeo = target.GetComponent<ArcGISLocationComponent>().Position;
            // The object is dropped to altitude 0 so the camera aims at its ground point; the
            // arrival altitude is chosen separately below.
            ArcGISPoint objGeoAtSL = new ArcGISPoint(objGeo.X, objGeo.Y, 0.0, objGeo.SpatialReference);
            double3 objUP = ArcGISHelper.ConvertGeographicToWorld(objGeoAtSL);
            
            double3 arrivePos;
            
            if (forceClose) {
                double objMSL = objGeo.Z;
                double objLocalAlt = target.Coordinate.Altitude ?? 0.0;
                
                // Example: an Object3D with radius 10 arrives at objMSL + 30, while other
                // non-track objects arrive at objMSL + 20000.
                float renderSpecificTargetDistance = closeApproachDistance;
                if (target is Object3D && target is Object3D object3D) {
                    float radius = GetObjectRadius(object3D);
                    Debug.Log($"Radius {radius}");
                    renderSpecificTargetDistance = radius * 3f; 
                }
                
                // Tracks use twice their own stored altitude instead. An altitude of 500 gives
                // 1000, and a missing altitude gives 0.
                double targetMSL = (target is TrackObject)
                    ? objLocalAlt * 2 
                    : objMSL + renderSpecificTargetDistance;

                arrivePos = ArcGISHelper.ComputeCameraPositionAtFixedAltitudeLookingAtTarget(
                    objUP, mapCameraHpTransform, targetMSL, tilt: 1.8);
            }
            else {
                // A non-forced flight keeps the camera's current height above the object. With the
                // object at Z 100 and the camera at 3000, the camera arrives at 3100.
                double capturedHeight = mapCameraHpTransform.GetComponent<ArcGISLocationComponent>().Position.Z;
                double destHeight = objGeo.Z + capturedHeight;

                arrivePos = ArcGISHelper.ComputeCameraPositionAtFixedAltitudeLookingAtTarget(
                    objUP, mapCameraHpTransform, destHeight, tilt: 1.8);
            }

            if (!IsValid(arrivePos)) {
                yield break;
            }

            double distance = math.distance(camUP, arrivePos);
            // Flights shorter than 5,000,000 get an arc half their length, and longer ones an arc
            // equal to it. A flight of 2,000,000 arcs 1,000,000, and a flight of 8,000,000 arcs
            // 8,000,000.
            var arcHeight = (float)(distance < 50e5 ? 0.5 * distance : distance);

            List<double3> wayPoints =
                OrbitalCurveBuilder.CreateShortBezierWayWithHeight(camUP, arrivePos, arcHeight);

            // A single NaN or infinite waypoint abandons the whole flight before any camera
            // movement.
            foreach (double3 pt in wayPoints) {
                if (!IsValid(pt)) {
                    yield break;
                }
            }

            yield return mapMover.FlyThroughPoints(wayPoints, camUP, 5f);
            _currentFlightCoroutine = null;
        }

        private bool IsObjectVisible(GameObject go) {
            return ScreenHelper.IsObjectVisibleOnScreen(go, Camera.main);
        }

        private bool IsObjectVisible(Vector3 pos) {
            return ScreenHelper.IsObjectVisibleOnScreen(pos, Camera.main);
        }

        private void StopFlight()
        {
            if (_currentFlightCoroutine != null) {
                StopCoroutine(_currentFlightCoroutine);
                _currentFlightCoroutine = null;
            }
        }

        /// <summary>
        /// True when the angle between the two position vectors is under 90 degrees.
        /// </summary>
        private bool IsSameHemisphere(double3 camPos, double3 objPos)
        {
            double3 nCam = math.normalize(camPos);
            double3 nObj = math.normalize(objPos);
            return math.dot(nCam, nObj) > 0.0;
        }
        
        private void OnDestroy()
        {
            StopFlight();
            _eventController.OnEntityUISelected         -= OnEntitySelectedFromUI;
            _eventController.OnEntityUIClicked          -= OnEntityDoubleClicked;
            _clipController.OnEntityUISelected          -= OnEntitySelectedFromUI;
            _clipController.OnEntityUIClicked           -= OnEntityDoubleClicked;
            _sceneEntitiesController.OnSceneDoubleClicked    -= OnEntityDoubleClicked;
        }

        /// <summary>
        /// Rejects vectors with any NaN or infinite component; the flight steps use it to stop
        /// before moving the camera to an impossible position.
        /// </summary>
        private bool IsValid(double3 v) {
            return !double.IsNaN(v.x)  && !double.IsNaN(v.y)  && !double.IsNaN(v.z)
                   && !double.IsInfinity(v.x)
                   && !double.IsInfinity(v.y)
                   && !double.IsInfinity(v.z);
        }
    }
}
