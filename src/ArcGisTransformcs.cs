/*
 * Uses the same edit-and-poll pattern for heading and uniform scale only. One second after Awake
 * it captures the location's heading and the transform's x scale, then each frame it applies
 * whichever field differs from its last-applied copy.
 */
using System.Collections;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using Esri.HPFramework;
using UnityEngine;

public class ArcGisTransformcs : MonoBehaviour
{
    [SerializeField] private double rotationValue;
    /// <summary>
    /// The 200 default lasts only until the capture, which replaces it with transform.localScale.x.
    /// </summary>
    [SerializeField] private float scaleValue = 200f;
    [SerializeField] private ArcGISLocationComponent _locationComponent;
    
    private double _lastRotationValue;
    private float _lastScaleValue;

    private void Awake()
    {
        StartCoroutine(SetDefaulValues());
    }

    private IEnumerator SetDefaulValues()
    {
        yield return new WaitForSeconds(1);
        rotationValue = _locationComponent.Rotation.Heading;
        scaleValue = transform.localScale.x;
        
        _lastRotationValue = rotationValue;
        _lastScaleValue = scaleValue;
        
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
            // Pitch and roll are kept from the current rotation; only the heading changes.
            _locationComponent.Rotation = new ArcGISRotation(
                rotationValue, 
                _locationComponent.Rotation.Pitch, 
                _locationComponent.Rotation.Roll
            );
            _lastRotationValue = rotationValue;
        }
        
        if (scaleValue != _lastScaleValue)
        {
            // One value drives all three axes of the HPTransform's local scale.
            GetComponent<HPTransform>().LocalScale = new Vector3(scaleValue, scaleValue, scaleValue);
            _lastScaleValue = scaleValue;
        }
    }
}
