/*
 * Lets rotation heading, uniform scale and height be edited as plain fields, and pushes changes to
 * the ArcGIS location and the HPTransform. One second after Awake it copies the current heading, x
 * scale and Z into those fields and into their last-applied copies. It then polls every frame and
 * applies only the values that differ from the last-applied ones. Height changes go through
 * UpdateHeight, which other components can also call.
 */
using System.Collections;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;

public class ArcGisObjectTransform : MonoBehaviour
{
    [SerializeField] private double rotationValue;
    [SerializeField] private float scaleValue;
    [SerializeField] private double heightValue;
    [SerializeField] private ArcGISLocationComponent locationComponent;
    
    private double _lastRotationValue;
    private float _lastScaleValue;
    private double _lastHeightValue;

    private void Awake()
    {
        StartCoroutine(SetDefaulValues());
    }

    private IEnumerator SetDefaulValues()
    {
        // Edits are not watched until this wait ends, and any edit made before it is overwritten
        // by the captured values.
        yield return new WaitForSeconds(1);
        rotationValue = locationComponent.Rotation.Heading;
        scaleValue = transform.localScale.x;
        heightValue = locationComponent.Position.Z;
        
        _lastRotationValue = rotationValue;
        _lastScaleValue = scaleValue;
        _lastHeightValue = heightValue;
        
        StartCoroutine(CheckValues());
    }

    private IEnumerator CheckValues()
    {
        while (true)
        {
            yield return null;
            ApplyTransformChanges();
        }
    }

    private void ApplyTransformChanges()
    {
        if (rotationValue != _lastRotationValue)
        {
            // Only the heading is replaced; pitch and roll are read back from the current
            // rotation.
            locationComponent.Rotation = new ArcGISRotation(
                rotationValue, 
                locationComponent.Rotation.Pitch, 
                locationComponent.Rotation.Roll
            );
            _lastRotationValue = rotationValue;
        }
        
        if (scaleValue != _lastScaleValue)
        {
            // One value is applied to all three axes, so 2 gives (2, 2, 2).
            GetComponent<HPTransform>().LocalScale = new Vector3(scaleValue, scaleValue, scaleValue);
            _lastScaleValue = scaleValue;
        }

        if (heightValue != _lastHeightValue)
        {
            UpdateHeight();
        }
    }

    public void UpdateHeight()
    {
        StartCoroutine(UpdateHeightWithDelay());
    }

    private IEnumerator UpdateHeightWithDelay()
    {
        yield return null;
        yield return null;
        
        // After two frames, Z takes the value held in _lastHeightValue before the next line
        // overwrites it; X and Y stay as they are.
        locationComponent.Position = new ArcGISPoint(
            locationComponent.Position.X, 
            locationComponent.Position.Y, 
            _lastHeightValue
        );
        _lastHeightValue = heightValue;
        
        StartCoroutine(UpdatePosition(gameObject));
    }

    private IEnumerator UpdatePosition(GameObject obj)
    {
        yield return null;
        var pos = obj.GetComponent<Esri.HPFramework.HPTransform>();
        // Moves 0.001 on x, then back a frame later, so the net position is unchanged.
        pos.UniversePosition = new Unity.Mathematics.double3(
            pos.UniversePosition.x + 0.001f, 
            pos.UniversePosition.y, 
            pos.UniversePosition.z
        );
        yield return null;
        pos.UniversePosition = new Unity.Mathematics.double3(
            pos.UniversePosition.x - 0.001f, 
            pos.UniversePosition.y, 
            pos.UniversePosition.z
        );
    }
}
