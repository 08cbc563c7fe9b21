/*
 * Drives a map camera from the mouse each frame. Update first holds the camera at least 500 above
 * the tracked ground elevation. HandleMouseInput then runs left-drag panning with inertia and a
 * Shift + left-drag orbit around a raycast pivot, and HandleKeyboardInput applies scroll-wheel
 * zoom. Panning and orbiting write position and rotation through the
 * ArcGISCameraControllerComponent, while the ground clamp goes through the
 * ArcGISLocationComponent. Drag state carried between frames (pointer baseline, velocity, drag
 * flags, orbit fields) is cleared by SetCameraMovementLocked, and SetZoomTargetPoint can aim zoom
 * at a fixed world point.
 */
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using PointerEventData = UnityEngine.EventSystems.PointerEventData;
using RaycastResult = UnityEngine.EventSystems.RaycastResult;
using System.Collections.Generic;
using Esri.GameEngine.Map;
using System.Linq;
using System;

#nullable enable

namespace Esri.ArcGISMapsSDK.Samples.Components
{
    /// <summary>
    /// Only HPTransform and the controller are enforced, but Update also dereferences
    /// GroundElevationTracker and ArcGISLocationComponent from this GameObject, so both must be
    /// attached as well.
    /// </summary>
    [DisallowMultipleComponent, RequireComponent(typeof(HPTransform), typeof(ArcGISCameraControllerComponent))]
    public class ArcGISCameraMovementComponent : MonoBehaviour
    {
        private ArcGISCameraControllerComponent cameraController = null;

        /// <summary>
        /// Found in OnEnable; Update returns early until it exists and has a spatial reference.
        /// </summary>
        private ArcGISMapComponent? mapComponent = null;
        private HPTransform hpTransform = null;
        private new Camera? cameraComponent = null;

        // Camera dragging related variables.
        [SerializeField] private float dragInertia = 2;
        /// <summary>
        /// Scales the last per-frame drag displacement into the inertia velocity; dragInertia sets
        /// how fast the lerp at the end of HandleMouseInput decays it.
        /// </summary>
        [SerializeField] private float dragVelocityMultiplier = 20;

        /// <summary>
        /// World-space velocity that keeps the camera moving after a left drag ends; zeroed
        /// whenever a new drag or orbit starts.
        /// </summary>
        private double3 dragVelocity;
        /// <summary>
        /// True on the first frame and after any focus change; that frame only resyncs the pointer
        /// baseline, so the jump is not treated as a drag.
        /// </summary>
        private bool firstOnFocus = true;

        /// <summary>
        /// Marker placed at the screen-centre raycast hit; it is the orbit pivot and is active only
        /// while it marks one.
        /// </summary>
        [SerializeField] private ArcGISLocationComponent rotationPoint = null;

        public double MaxSpeed = 2000000; // km/h
        public double MinSpeed = 1000; // km/h
        private float TranslationSpeed = 0;

        private const float GamepadRotationSpeed = 1000f;
        private const float MouseRotationSpeed = 100f;

        /// <summary>
        /// Baseline the next mouseDelta is measured from; every path through HandleMouseInput
        /// resets it to the current pointer.
        /// </summary>
        private Vector3 lastMouseScreenPosition;
        private bool isLeftDragging = false;
        private bool isRightDragging = false;
        
        private bool isCameraMovementLocked = false;
        
        private bool isFreeRotationMode = false;

        private GroundElevationTracker groundElevationTracker = null;

        [Tooltip("Mouse pointer ignores UI layer when dragging to pan or rotate.")]
        public bool IgnoreUI = false;
        public bool EnableLeftDragging = true;
        public bool EnableRightDragging = true;
        [Tooltip("Enable camera rotation with Shift + mouse move without clicking")]
        public bool EnableFreeRotation = true;
        private ArcGISLocationComponent _cameraLocationComponent = null;


        /// <summary>
        /// The camera sits at orbitTarget + orbitOffset while orbiting; the offset is rotated in
        /// place each step.
        /// </summary>
        private double3 orbitTarget;
        private double3 orbitOffset;
        private double orbitYaw;
        private double orbitPitch;
        /// <summary>
        /// Set once a pivot is captured on entering free rotation; orbit steps run only while it is
        /// true.
        /// </summary>
        private bool orbitInitialized = false;
#region Monobehavior functions

        /// <summary>
        /// When set, scroll zoom heads toward this world point instead of along the mouse ray.
        /// </summary>
        private double3? zoomTargetPoint = null;
        
        private void Awake()
        {   
            // Unsubscribed in OnDestroy so the static event doesn't keep calling a destroyed
            // component.
            Application.focusChanged += FocusChanged;
            
            hpTransform = GetComponent<HPTransform>();
            cameraComponent = GetComponent<Camera>();
            cameraController = GetComponent<ArcGISCameraControllerComponent>();
            groundElevationTracker = GetComponent<GroundElevationTracker>();
            _cameraLocationComponent = GetComponent<ArcGISLocationComponent>();
        }

        private void OnEnable()
        {
            // Searches this GameObject and its ancestors, so the map may sit on either.
            mapComponent = gameObject.GetComponentInParent<ArcGISMapComponent>();
            // Disabling stops Update, so no input is processed without a controller.
            if (!cameraController)
            {
                Debug.LogError("ArcGISCameraControllerComponent not found on the same GameObject");
                enabled = false;
                return;
            }
        }
        
        

        private void OnDisable()
        {
        }

        private void OnDestroy()
        {
            Application.focusChanged -= FocusChanged;
        }
    
        #endregion // Monobehavior functions

        
        
        private Vector3 GetPointerPosition()
        {
             return Input.mousePosition;
        }

        private double3 GetTotalTranslation()
        {
            double3 forward = new double3(hpTransform.Forward.x, hpTransform.Forward.y, hpTransform.Forward.z);
            double3 right   = new double3(hpTransform.Right.x,   hpTransform.Right.y,   hpTransform.Right.z);
            double3 up      = new double3(hpTransform.Up.x,      hpTransform.Up.y,      hpTransform.Up.z);

            return double3.zero;
        }
        

        private bool IsMousePresent()
        {
            return Input.mousePresent;
        }

        private float GetMouseScrollValue()
        {
            return Input.mouseScrollDelta.y;
        }

        private bool WasMouseButtonPressed(int mouseIndex)
        {
                return Input.GetMouseButtonDown(mouseIndex);
        }

        private bool WasMouseButtonReleased(int mouseIndex)
        {
            return Input.GetMouseButtonUp(mouseIndex);
        }
        private bool IsShiftPressed()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        private void Start()
        {
            // Seeds the baseline so the first mouseDelta is measured from where the pointer
            // starts.
            lastMouseScreenPosition = GetPointerPosition();
            // OnEnable only searched for the map; here a missing one disables the component.
            if (!mapComponent)
            {
                Debug.LogError("An ArcGISMapComponent could not be found. Please make sure this GameObject is a child of a GameObject with an ArcGISMapComponent attached");
                enabled = false;
                return;
            }
        }


        private void Update()
        {          
            if (!mapComponent || !mapComponent.HasSpatialReference())
            {
                return;
            }

            // Example: ground at 200 and camera at 600 gives 600 < 700, so the camera switches to
            // RelativeToGround with a 500 offset; at 700 or higher it goes back to AbsoluteHeight.
            var cameraAltitude = _cameraLocationComponent.Position.Z;
            var groundAltitude = groundElevationTracker.GetElevation + 500;

            if (cameraAltitude < groundAltitude)
            {
                _cameraLocationComponent.SurfacePlacementMode = ArcGISSurfacePlacementMode.RelativeToGround;
                _cameraLocationComponent.SurfacePlacementOffset = 500;
            }
            else
            {
                _cameraLocationComponent.SurfacePlacementMode = ArcGISSurfacePlacementMode.AbsoluteHeight;
            }

            
            // Mouse runs first, so drag and orbit are applied before zoom moves the camera in the
            // same frame.
            HandleMouseInput();
            HandleKeyboardInput();
        }
        


        /// <summary>
        /// Clears drag, orbit and free-rotation state as soon as locking starts, so unlocking later
        /// neither resumes a drag nor jumps from a stale pointer position.
        /// </summary>
        public void SetCameraMovementLocked(bool locked)
        {
            isCameraMovementLocked = locked;
            if (locked)
            {
                isLeftDragging = false;
                isRightDragging = false;
                isFreeRotationMode = false;
                cameraController.firstDragStep = true;
                lastMouseScreenPosition = GetPointerPosition();
            }
        }
        
        private bool SetRotationPointToScreenCenter()
        {
            if (rotationPoint == null || cameraComponent == null)
                return false;

            // Integer division picks the centre pixel, e.g. 1920x1080 gives (960, 540).
            Vector3 screenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
            Ray ray = cameraComponent.ScreenPointToRay(screenCenter);

            // Tries 31 rays from the camera position, 0 to 60 degrees in 2-degree steps about the
            // camera's right axis, each tilting the view direction further down; the first Physics
            // hit wins, so a pivot is found even when the centre ray misses.
            for (int i = 0; i <= 30; i++)
            {
                Vector3 rotatedDir = Quaternion.AngleAxis(i * 2f, cameraComponent.transform.right) * ray.direction;
                Ray rotatedRay = new Ray(cameraComponent.transform.position, rotatedDir);

                if (Physics.Raycast(rotatedRay, out RaycastHit hit))
                {
                    // The engine-space hit becomes a geographic point, rebuilt with the same
                    // spatial reference for the marker.
                    var hitGeo = mapComponent.EngineToGeographic(hit.point);
                    rotationPoint.Position = new ArcGISPoint(hitGeo.X, hitGeo.Y, hitGeo.Z, hitGeo.SpatialReference);

                    rotationPoint.gameObject.SetActive(true);
                    
                    return true;
                }
            }
            // No hit within 60 degrees: the location rotation is reset to (0,0,0) and the marker
            // stays inactive, so the orbit setup below captures no pivot.
            _cameraLocationComponent.Rotation = new ArcGISRotation(0, 0, 0);
            return false;
        }
        
        /// <summary>
        /// Per-frame mouse state machine: marker visibility, drag start and end, the Shift orbit,
        /// the left-drag pan, then inertia.
        /// </summary>
        private void HandleMouseInput()
        {
            // Reset runs every locked frame, not only in SetCameraMovementLocked, so buttons held
            // through the lock are dropped.
            if (isCameraMovementLocked)
            {
                isLeftDragging = false;
                isRightDragging = false;
                isFreeRotationMode = false;
                lastMouseScreenPosition = GetPointerPosition();
                cameraController.firstDragStep = true;
                return;
            }
            
            bool shiftPressed = IsShiftPressed();
            bool leftMousePressed = Input.GetMouseButton(0);
            bool leftMouseJustPressed = WasMouseButtonPressed(0);
            
            var pointerPosition = GetPointerPosition();
            
            // Shift + left press, when not already orbiting, drops the pivot marker at the
            // screen-centre hit.
            if (shiftPressed && leftMouseJustPressed && EnableLeftDragging && rotationPoint != null && !isFreeRotationMode)
            {
                if (SetRotationPointToScreenCenter())
                {

                }
            }
            else if (!shiftPressed || !leftMousePressed)
            {
                // Releasing Shift or the left button hides the marker, except while orbiting,
                // where the exit branch below hides it.
                if (rotationPoint != null && !isFreeRotationMode)
                {
                    rotationPoint.gameObject.SetActive(false);
                }
            }
            
            // Shift + left is reserved for orbiting, so it never starts a pan; presses over UI are
            // ignored too.
            if (EnableLeftDragging && WasMouseButtonPressed(0) && !MouseOverUI() && !shiftPressed)
            {
                // A new drag discards leftover inertia and re-baselines the pointer.
                dragVelocity = double3.zero;
                isLeftDragging = true;
                cameraController.firstDragStep = true;
                lastMouseScreenPosition = pointerPosition;
            }

            // Release is checked without the UI test so a drag that ends over a panel still stops.
            if (WasMouseButtonReleased(0))
            {
                isLeftDragging = false;
                cameraController.firstDragStep = true;
                lastMouseScreenPosition = pointerPosition;
            }

            // Right drag only sets state; further down it just advances the baseline and does not
            // move the camera.
            if (EnableRightDragging && WasMouseButtonPressed(1) && !MouseOverUI() && !shiftPressed)
            {
                dragVelocity = double3.zero;
                isRightDragging = true;
                lastMouseScreenPosition = pointerPosition;
            }

            if (WasMouseButtonReleased(1))
            {
                isRightDragging = false;
                lastMouseScreenPosition = pointerPosition;
            }
            
            // Pixels moved since the last frame, e.g. (500,300) to (520,290) gives (20,-10).
            Vector3 mouseDelta = pointerPosition - lastMouseScreenPosition;

            // Checked every frame: holding Shift with the left button enters or continues the
            // orbit, and letting go of either falls into the exit branch.
            if (EnableFreeRotation && shiftPressed && Input.GetMouseButton(0) && !MouseOverUI())
            {
                // On entry the pivot is placed if needed and the camera's offset from it is
                // captured; without a pivot orbitInitialized stays false and the mouse does
                // nothing.
                if (!isFreeRotationMode)
                {
                    dragVelocity = double3.zero;
                    isFreeRotationMode = true;
                    
                    if (rotationPoint != null && !rotationPoint.gameObject.activeSelf)
                    {
                        SetRotationPointToScreenCenter();
                    }

                    if (rotationPoint != null && rotationPoint.gameObject.activeSelf)
                    {
                        var geoPos = rotationPoint.Position;
                        if (geoPos is not null)
                        {
                            // The pivot goes to world space so the offset can be rotated as a
                            // vector around it.
                            orbitTarget = ArcGISHelper.ConvertGeographicToWorld(geoPos);
                            orbitOffset = cameraController.Position - orbitTarget;
                            orbitYaw = 0;
                            orbitPitch = 0;
                            orbitInitialized = true;
                        }
                    }
                }
                if (orbitInitialized && mouseDelta != Vector3.zero)
                    {
                        // 0.25 degrees per pixel: a 20-pixel move right gives 5 degrees of yaw.
                        float sensitivity = 0.25f;
                        
                        float deltaYaw = mouseDelta.x * sensitivity;
                        float deltaPitch = -mouseDelta.y * sensitivity;
                        // Pitch is kept in 0..70 from the location component's current pitch: at
                        // 65, a 40-pixel move down gives deltaPitch 10, newPitch 75 exceeds 70, so
                        // deltaPitch becomes 5.
                        float currentPitch = (float)_cameraLocationComponent.Rotation.Pitch;
                        const float minPitch = 0f;
                        const float maxPitch = 70f;
    
                        float newPitch = currentPitch + deltaPitch;
                        if (newPitch > maxPitch)
                        {
                            deltaPitch = maxPitch - currentPitch;
                        }
                        else if (newPitch < minPitch)
                        {
                            deltaPitch = minPitch - currentPitch;
                        }
                        
                        // The direction from the world origin to the pivot serves as local up, so
                        // yaw turns the offset around the vertical through the pivot.
                        double3 up = math.normalize(orbitTarget);
                        
                        quaternion yawRotation = quaternion.AxisAngle((float3)up, math.radians(deltaYaw));
                        orbitOffset = math.mul(yawRotation, (float3)orbitOffset);
                         
                        // The pitch axis is perpendicular to up and to the yawed offset, so pitch
                        // tilts along the new heading.
                        float3 right = (float3)math.normalize(math.cross(up, math.normalize(orbitOffset)));
                        quaternion pitchRotation = quaternion.AxisAngle(right, math.radians(deltaPitch));
                        orbitOffset = math.mul(pitchRotation, (float3)orbitOffset);
                        
                        double3 newCamWorldPos = orbitTarget + orbitOffset;
                        cameraController.Position = newCamWorldPos;    
                      
                        double3 lookDir = math.normalize(orbitTarget - newCamWorldPos);
                        // Looks at the pivot, with the camera's own position direction as up.
                        cameraController.Rotation = quaternion.LookRotation((float3)lookDir, (float3)math.normalize(newCamWorldPos));
                    }
            }
            else if (isFreeRotationMode)
            {
                // Leaving the orbit drops inertia, clears the pivot state and hides the marker.
                dragVelocity = double3.zero;
                isFreeRotationMode = false;
                orbitInitialized = false;
                
                if (rotationPoint != null)
                {
                    rotationPoint.gameObject.SetActive(false);
                }
            }

            if (firstOnFocus == false)
            {
                // Global maps pan with GlobalDragging, which may also change rotation; other map
                // types use LocalDragging, which changes only position.
                if (!isFreeRotationMode && isLeftDragging && mouseDelta != Vector3.zero)
                {
                    double3 prevCamPosition = cameraController.Position;
                    double3 newCamPosition = cameraController.Position;
                    quaternion newCamRotation = cameraController.Rotation;

                    if (mapComponent.MapType == ArcGISMapType.Global)
                    {
                        cameraController.GlobalDragging(ref newCamPosition, ref newCamRotation);
                    }
                    else
                    {
                        cameraController.LocalDragging(ref newCamPosition);
                    }

                    cameraController.Position = newCamPosition;
                    cameraController.Rotation = newCamRotation;

                    // store the velocity for inertia calculation in next update
                    dragVelocity = (newCamPosition - prevCamPosition) * dragVelocityMultiplier;
                    lastMouseScreenPosition = pointerPosition;
                }
                else if (isRightDragging && mouseDelta != Vector3.zero)
                {
                    lastMouseScreenPosition = pointerPosition;
                }
                else if (!isLeftDragging && !isRightDragging && !isFreeRotationMode)
                {
                    lastMouseScreenPosition = pointerPosition;
                }
                else
                {
                    lastMouseScreenPosition = pointerPosition;
                }
            }

            else
            {
                // First frame after a focus change only resyncs the baseline, so the jump from
                // outside the window is not applied as a drag.
                firstOnFocus = false;
                lastMouseScreenPosition = pointerPosition;
            }

            // apply left dragging inertia
            if (!isLeftDragging && !isFreeRotationMode && math.lengthsq(dragVelocity) > 0.0001)
            {
                // Runs only while neither panning nor orbiting and the speed exceeds 0.01 (0.0001
                // squared). Altitude is read before the move and restored after it, so inertia
                // slides the camera along the surface.
                var previosCameraAltitude = mapComponent.View.AltitudeAtCartesianPosition(cameraController.Position);
                cameraController.MoveCamera(dragVelocity * Time.deltaTime);

                // align cameraPanning and zoom level with the surface of the ellipsoid so inertia reduces gradually
                var panning = mapComponent.View.WorldToGeographic(cameraController.Position);
                panning = new ArcGISPoint(panning.X, panning.Y, previosCameraAltitude, panning.SpatialReference);
                cameraController.Position = mapComponent.View.GeographicToWorld(panning);

                // With dragInertia 2 at 60 fps, t = 2/60, so about 96.7% of the velocity is kept
                // each frame.
                dragVelocity = math.lerp(dragVelocity, double3.zero, dragInertia * Time.deltaTime);
            }
        }

        /// <summary>
        /// Handles scroll zoom: the step scales with altitude, and one MoveCamera call applies it.
        /// </summary>
        private void HandleKeyboardInput()
        {
            
            if (isCameraMovementLocked)
                return;
            
            var height = mapComponent.View.AltitudeAtCartesianPosition(cameraController.Position);
            UpdateSpeed(height);

            // Starts at zero because GetTotalTranslation returns double3.zero, so scroll zoom is
            // the only movement added here.
            double3 totalTranslation = GetTotalTranslation();

            // Zooms only when a mouse exists, the wheel moved this frame, and the pointer is
            // inside the view and not over UI.
            if (IsMousePresent() && GetMouseScrollValue() != 0 && MouseCanScroll())
            {
                double3 mouseRaycastDirection;
                if (zoomTargetPoint.HasValue)
                {
                    mouseRaycastDirection = math.normalize(zoomTargetPoint.Value - cameraController.Position);
                }
                else
                {
                    mouseRaycastDirection = cameraController.GetMouseRayCastDirection();
                }

                // Height 101.8 with one notch gives max(1, 100) * 0.1 = 10; height 2 gives max(1,
                // 0.2) * 0.1 = 0.1. Negative wheel values move away.
                float zoomDelta = Mathf.Max(1.0f, (float)(height - 1.8)) * 0.1f * GetMouseScrollValue();

                totalTranslation += mouseRaycastDirection * zoomDelta;
            }

            if (!totalTranslation.Equals(double3.zero))
                cameraController.MoveCamera(totalTranslation);
        }
        
        /// <summary>
        /// Requires viewport coordinates strictly inside (0,1) on both axes, so pointers on or
        /// beyond the edge of the view don't zoom.
        /// </summary>
        private bool MouseCanScroll()
        {
            Vector3 viewportPoint = cameraComponent.ScreenToViewportPoint(Input.mousePosition);
            return viewportPoint.x > 0 && viewportPoint.x < 1 && viewportPoint.y > 0 && viewportPoint.y < 1 && !MouseOverUI();
        }
        
        /// <summary>
        /// Only hits on layers named UI or ExplorerPanel count; NameToLayer gives -1 for an
        /// undefined name, which matches no object.
        /// </summary>
        private bool MouseOverUI()
        {
            if (IgnoreUI || EventSystem.current == null)
            {
                return false;
            }

            int uiLayerID = LayerMask.NameToLayer("UI");
            int explorerPanelLayerID = LayerMask.NameToLayer("ExplorerPanel");

            // main camera -> screen point -> ray
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, results);

            return results.Where(r => r.gameObject.layer == uiLayerID || r.gameObject.layer == explorerPanelLayerID)
                   .Any();
        }


        /// <summary>
        /// Any gain or loss of focus arms the one-frame resync in HandleMouseInput.
        /// </summary>
        private void FocusChanged(bool isFocus)
        {
            firstOnFocus = true;
        }


#region Keyboard Input Calculations

        /// <summary>
        /// Speed rises with the square of height / 100000, capped at MaxSpeed from 100000 up; both
        /// limits are converted from km/h to m/s. Height 50000: 0.25 * (555555.6 - 277.8) + 277.8 ≈
        /// 139097 m/s.
        /// </summary>
        private void UpdateSpeed(double height)
        {
            var maxSpeedInMetersPerSecond = MaxSpeed * 1000 / 3600;
            var minSpeedInMetersPerSecond = MinSpeed * 1000 / 3600;
            TranslationSpeed = (float)(Math.Pow(Math.Min(height / 100000, 1), 2) * (maxSpeedInMetersPerSecond - minSpeedInMetersPerSecond) + minSpeedInMetersPerSecond);
        }

        #endregion



        /// <summary>
        /// Passing null makes zoom follow the mouse ray again.
        /// </summary>
        public void SetZoomTargetPoint(double3? targetPoint)
        {
            zoomTargetPoint = targetPoint;
        }
    }
}
