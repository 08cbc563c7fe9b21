/*
 * Drives a map-placed object from a property record: UpdateFrom pushes size, tilt, heading,
 * animation, position, height and levitation settings into the ArcGIS location component and the
 * first child transform. Each frame, Update spins the heading by rotationSpeed and, when
 * levitation is on, swings the surface placement offset around the stored height. Awake and Start
 * both cache the location and its position, and Start also reads the initial heading. Most setters
 * return early when the location or child is missing. Height lives in _height, and every write of
 * the placement offset starts from it.
 */
using System;
using System.Linq;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using ObjectsBrowser.Scripts.Model;
using Unity.Mathematics;
using UnityEngine;


public class ArcGisObjectMovement : MonoBehaviour
{
    [SerializeField]
    public float movementSpeed;
    [SerializeField]
    public float rotationSpeed;
    [SerializeField]
    public float verticalSpeed;

    private bool _levitationEnabled;
    private double _levitationSpeed;
    private double _levitationHeight;

    private Animator _animator;

    private ArcGISLocationComponent _location;
    private HPTransform _hpTransform;

    private ArcGISPoint _basePosition;
    private ArcGISPoint _currentPosition;
    private ArcGISPoint _levitationBasePosition;

    /// <summary>
    /// The first child holds the model; tilt and size go to it, while heading and placement go to
    /// the root's location component.
    /// </summary>
    private Transform _childTr;
    
    /// <summary>
    /// Last X and Z tilts, kept so that setting one axis rebuilds the rotation without losing the
    /// other.
    /// </summary>
    private float _currentX;
    private float _currentZ;

    private double _movementHeading;
    private double _height;

    private const double EarthRadius = 6378137.0;

    public void SetAnimationProps(float speed, bool randomStart)
    {
        if (_animator == null)
        {
            return;
        }
        _animator.speed = speed;
        if (randomStart)
        {
            // Plays from a random normalized time in 0..1, so copies of the object do not animate
            // in step.
            _animator.Play(0, -1, UnityEngine.Random.Range(0f, 1f));
        }
    }

    public void SetLevitationProps(bool isEnabled, float freq, float amplutude)
    {
        // Only an off-to-on switch snapshots the base position, so repeated enables do not move
        // the levitation base.
        if (isEnabled && !_levitationEnabled)
        {
            _levitationBasePosition = _basePosition;
        }

        _levitationEnabled = isEnabled;
        _levitationSpeed = freq;
        _levitationHeight = amplutude;
    }

    private void Awake()
    {
        _location = GetComponent<ArcGISLocationComponent>();
        _location.SurfacePlacementMode = ArcGISSurfacePlacementMode.RelativeToGround;

        _hpTransform = GetComponent<HPTransform>();
        if (_hpTransform != null)
        {
            _hpTransform.UniverseRotation = quaternion.identity;
        }

        _animator = GetComponent<Animator>();

        if (transform.childCount > 0)
        {
            _childTr = transform.GetChild(0);
        }
        
        if (_location != null)
        {
            _basePosition = _location.Position;
            _currentPosition = _location.Position;
            _levitationBasePosition = _location.Position;
        }
    }

    private void Start()
    {
        if (_location != null)
        {
            _basePosition = _location.Position;
            _currentPosition = _location.Position;
            _levitationBasePosition = _location.Position;
            _movementHeading = _location.Rotation.Heading;
        }
    }

    private void Update()
    {
        if (_location == null)
        {
            return;
        }

        MoveObject();
        ApplyPosition();
        RotateYAxis();
    }
    
    // ==== Simple setters ====

    public void SetPos(double x, double y)
    {
        if (_location == null)
        {
            return;
        }

        if (_basePosition == null)
        {
            _basePosition = _location.Position;
        }

        // x is longitude and y is latitude as passed by UpdateFrom; Z stays at its current value
        // and the spatial reference comes from the base.
        var newPos = new ArcGISPoint(
            x,
            y,
            _location.Position.Z,
            _basePosition.SpatialReference
        );

        _location.Position = newPos;
        _basePosition = newPos;
        // Reapplies the stored height so the new point keeps the same offset above ground.
        _location.SurfacePlacementOffset = _height;
    }

    private void ApplyPosition()
    {
        if (_levitationEnabled)
        {
            // Example: speed 2, height 0.5 and _height 3 at Time.time 0.785 give 3 + 0.5 = 3.5;
            // half a period later the offset is 2.5.
            double levitationOffset = Math.Sin(Time.time * _levitationSpeed) * _levitationHeight;
            _location.SurfacePlacementOffset = _height + levitationOffset;
        }
    }

    public void SetRotationX(float val)
    {
        _currentX = val;
        UpdateXZRotation();
    }

    public void SetRotationZ(float val)
    {
        _currentZ = val;
        UpdateXZRotation();
    }

    private void UpdateXZRotation()
    {
        if (_childTr == null)
        {
            return;
        }

        Quaternion xRot = Quaternion.Euler(_currentX, 0f, 0f);
        Quaternion zRot = Quaternion.Euler(0f, 0f, _currentZ);

        // Combine them: apply X first, then Z
        _childTr.localRotation = xRot * zRot;
    }

    public void SetRotationY(double val)
    {
        if (_location == null)
        {
            return;
        }

        _movementHeading = val;
        var rotation = _location.Rotation;
        rotation.Heading = val;
        _location.Rotation = rotation;
    }

    public double GetRotationDeg()
    {
        return _location.Rotation.Heading;
    }

    public ArcGISPoint GetCurrentPosition()
    {
        return _currentPosition;
    }

    public void SetSize(float val)
    {
        if (_childTr == null)
        {
            return;
        }
        _childTr.localScale = new Vector3(val, val, val);
    }

    public void SetHeight(float val)
    {
        if (_location == null)
        {
            return;
        }

        _height = val;
        _location.SurfacePlacementOffset = _height;
    }

    //================================================================================
    // RotateYAxis()
    //
    // Rotates the object around the Y axis by updating the heading 'movementHeading'
    //================================================================================
    private void RotateYAxis()
    {
        if (rotationSpeed == 0f)
        {
            return;
        }

        // Example: heading 359, speed 30 and deltaTime 0.1 give 362, wrapped to 2; heading 1 with
        // speed -30 gives -2, wrapped to 358. One wrap per frame keeps the range only while a
        // frame's step stays under 360.
        _movementHeading += rotationSpeed * Time.deltaTime;

        // Keep heading in [0..360)
        if (_movementHeading >= 360.0)
        {
            _movementHeading -= 360.0;
        }

        if (_movementHeading < 0.0)
        {
            _movementHeading += 360.0;
        }

        var rotation = _location.Rotation;
        rotation.Heading = _movementHeading;
        _location.Rotation = rotation;
    }

    private void MoveObject()
    {
    }

    public void UpdateFrom(ObjectContext ctx)
    {
        PropertyObjectTable po = ctx.PropertyObjectTable;
        // The explicit cast throws if the context table is not an ObjectTable, before the null
        // check below is reached.
        ObjectTable commonTable = (ObjectTable)ctx.Table;

        
        if (po == null)
        {
            return;
        }

        SetLevitationProps(po.LevitationEnabled, po.LevitationFrequency, po.LevitationAmplitude);

        this.movementSpeed = po.HMovementSpeed;
        // Clockwise maps to a positive speed and counterclockwise to a negative one, which
        // RotateYAxis adds to the heading.
        this.rotationSpeed = po.RotationSpeed * (po.Clockwise ? 1 : -1);
        
        // Finds the prefab's item across all categories; null Categories or no match leaves the
        // size factor at 1.0, and SingleOrDefault throws if two items share the id.
        var category = CategoriesHolder.Categories?.SelectMany(x => x.Items).SingleOrDefault(x => x.Id == commonTable.PrefabId);
        var categorySize = category?.OperatorSize ?? 1.0;
        
        // Fractions stay: size 0.015 with category 1.0 gives scale 1.5, and 0.005 gives 0.5.
        SetSize((float)(po.ObjectSize * 100f * categorySize));
        SetRotationZ(po.RotationZDeg);
        SetRotationX(po.RotationXDeg);
        this.verticalSpeed = po.VMovementSpeed * (po.VMovementIsUp ? 1 : -1);
        SetAnimationProps(po.AnimationSpeed, po.AnimationRandomStart);
        // SetPos reapplies the old _height, then SetHeight writes the new one, so the height must
        // be set last.
        SetPos(commonTable.Longitude, commonTable.Latitude);
        SetRotationY(po.YDeg);
        SetHeight(po.Height);
    }
}
