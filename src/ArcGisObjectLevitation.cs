/*
 * Makes an object bob along its up direction by rewriting its high-precision universe position
 * from a coroutine, and pauses the bob while the object is dragged. StartLevitation captures the
 * current position as the base and launches the coroutine. StopLevitation and the start of a drag
 * both halt it and snap the object back to that base. SetDragging records whether bobbing was on
 * when the drag began, so releasing the drag or calling RestartLevitation can resume it from the
 * new resting place. Awake must run first to cache the transform, the location and the parent map.
 */
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

public class ArcGisObjectLevitation : MonoBehaviour
{
    [SerializeField]
    private float _positionUpdateInterval = 0.1f;
    private ArcGISLocationComponent _location;
    private HPTransform _hpTransform;
    private ArcGISMapComponent _mapComponent;
    private Coroutine _levitationCoroutine;
    private double3 _startUniversePosition;
    private double3 _upDirection;
    /// <summary>
    /// Last swing applied along the up direction; subtracting it from the live position recovers
    /// the base without the bob.
    /// </summary>
    private double3 _offsetVector;
    private float _freq;
    private float _amplitude;
    private bool _isDragging;
    private bool _isLevitationEnabled;
    /// <summary>
    /// Snapshot of _isLevitationEnabled taken when a drag starts; drag release and
    /// RestartLevitation resume only when it is true.
    /// </summary>
    private bool _wasLevitationEnabledBeforeDrag;

    private float _lastPositionUpdateTime;
    
    private void Awake()
    {
        _location = GetComponent<ArcGISLocationComponent>();
        _hpTransform = GetComponent<HPTransform>();
        _mapComponent = GetComponentInParent<ArcGISMapComponent>();
    }

    public void StartLevitation(float freq, float amplitude)
    {
        _isLevitationEnabled = true;
        _freq = freq;
        _amplitude = amplitude;
        // Stopping the old coroutine first restores the base position, so the new base captured
        // below is not taken mid-swing.
        if (_levitationCoroutine != null)
        {
            StopLevitationCoroutine();
        }
        UpdateBasePosition();
        _levitationCoroutine = StartCoroutine(Levitation());
    }
    
    public void RestartLevitation()
    {
        if (!_wasLevitationEnabledBeforeDrag)
        {
            return;
        }
        
        // With both values zero there is nothing to resume; a single nonzero value is enough to
        // restart.
        if (_freq == 0f && _amplitude == 0f)
        {
            return;
        }
        
        StartLevitation(_freq, _amplitude);
    }

    public void StopLevitation()
    {
        _isLevitationEnabled = false;
        StopLevitationCoroutine();
    }

    private void StopLevitationCoroutine()
    {
        if (_levitationCoroutine == null)
        {
            return;
        }

        StopCoroutine(_levitationCoroutine);
        _levitationCoroutine = null;

        if (_hpTransform != null)
        {
            _hpTransform.UniversePosition = _startUniversePosition;
        }
    }

    public void SetDragging(bool isDragging)
    {
        _isDragging = isDragging;

        if (_isDragging)
        {
            // _isLevitationEnabled is left unchanged, so only the coroutine halts and the setting
            // survives the drag.
            _wasLevitationEnabledBeforeDrag = _isLevitationEnabled;

            if (_levitationCoroutine != null)
            {
                StopCoroutine(_levitationCoroutine);
                _levitationCoroutine = null;
            }

            if (_hpTransform != null && _wasLevitationEnabledBeforeDrag)
            {
                _hpTransform.UniversePosition = _startUniversePosition;
            }
        }
        else
        {
            // Here both frequency and amplitude must be nonzero; the base is re-captured at the
            // dropped position before bobbing resumes.
            if (_wasLevitationEnabledBeforeDrag && _freq != 0f && _amplitude != 0f)
            {
                UpdateBasePosition();
                _levitationCoroutine = StartCoroutine(Levitation());
            }
        }
    }

    private void UpdateBasePosition()
    {
        if (_hpTransform == null)
        {
            return;
        }
        _startUniversePosition = _hpTransform.UniversePosition;
        _upDirection = CalculateUpDirection(_startUniversePosition);
        // Zeroed because the object now sits exactly at the base, so the coroutine's next re-read
        // subtracts nothing.
        _offsetVector = default;
    }

    private double3 CalculateUpDirection(double3 universePosition)
    {
        // In global coordinates, "up" is the direction from the Earth's center through the object
        if (_mapComponent != null && _mapComponent.MapType == Esri.GameEngine.Map.ArcGISMapType.Global)
        {
            // Normalize the position vector to get the up direction (from center to object)
            return math.normalize(universePosition);
        }
        
        // For local scenes, use the Y-axis (standard up in Unity)
        return new double3(0.0, 1.0, 0.0);
    }

    private System.Collections.IEnumerator Levitation()
    {
        while (_isLevitationEnabled)
        {
            if(!_isDragging && _hpTransform != null)
            {
                // Check if levitation is still enabled before each operation
                if (!_isLevitationEnabled)
                {
                    yield break;
                }
                 // Only update the base position periodically, not every frame
                if (Time.time - _lastPositionUpdateTime >= _positionUpdateInterval)
                {
                    // With the 0.1 s default, the base and up direction are re-read about ten
                    // times a second, less the swing last applied, so the base does not drift.
                    _lastPositionUpdateTime = Time.time;
                    _startUniversePosition = _hpTransform.UniversePosition - _offsetVector;
                    _upDirection = CalculateUpDirection(_startUniversePosition);
                }
                
                // Example: freq 2, amplitude 0.5 and Time.time 0.785 give sin(1.57) ≈ 1, an offset
                // of 0.5 along up; freq is in radians per second.
                float levitationOffset = Mathf.Sin(Time.time * _freq) * _amplitude;
                _offsetVector = _upDirection * levitationOffset;
                double3 levitatedPosition = _startUniversePosition + _offsetVector;
                _hpTransform.UniversePosition = levitatedPosition;
            }
            
            yield return null;
        }
    }
}
