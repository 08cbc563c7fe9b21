/*
 * Tints the HDRP camera background by the altitude of an ArcGIS location. Each frame the height is
 * normalized, shaped by a curve and turned into an HDR clear color.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

[RequireComponent(typeof(Camera))]
public class SkyColorController : MonoBehaviour
{
    [SerializeField] private ArcGISLocationComponent arGISLocation;

    [SerializeField] private Color maxValueColor = Color.black;
    [SerializeField] private Color minValueColor = new Color(0.0627451f, 0.20392157f, 0.7490196f);
    [SerializeField] private float minValueIntensity = 2.409709f;

    [SerializeField] private AnimationCurve colorCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

    private Camera targetCamera;
    private HDAdditionalCameraData hdData;

    private void Awake()
    {
        targetCamera = GetComponent<Camera>();
        hdData = targetCamera.GetComponent<HDAdditionalCameraData>();
    }

    private void Update()
    {
        if (arGISLocation == null)
            return;

        float value = (float)arGISLocation.Position.Z;
        SetSkyByValue(value);
    }

    public void SetSkyByValue(float value)
    {
        if (hdData == null)
            return;

        // Altitude is clamped to 0 to 11,000,000 and scaled to 0 to 1, so 5,500,000 gives t 0.5.
        float t = Mathf.Clamp(value, 0f, 11000000) / 11000000f;
        // With the default curve, ground level gives 1, which is minValueColor at full intensity.
        // The top of the range gives 0, which is black at zero intensity.
        float curveValue = colorCurve.Evaluate(t);

        Color baseColor = Color.Lerp(maxValueColor, minValueColor, curveValue);
        float intensity = Mathf.Lerp(0f, minValueIntensity, curveValue);
        // The color is multiplied by intensity for HDR, and alpha is set to 0.
        Color finalColor = new Color(baseColor.r * intensity, baseColor.g * intensity, baseColor.b * intensity, 0);

        hdData.clearColorMode = HDAdditionalCameraData.ClearColorMode.Color;
        hdData.backgroundColorHDR = finalColor;
    }
}
