/*
 * Each frame, sets this camera's near and far clip planes from the altitude of the
 * ArcGISLocationComponent on it or a parent, so both planes grow as the camera rises. Awake looks
 * up both components once, and Update relies on them.
 */
using UnityEngine;
using Esri.ArcGISMapsSDK.Components;
public class ClippingPlanesController : MonoBehaviour
{
    private Camera _targetCamera;
    private ArcGISLocationComponent _locationComponent;

    private void Awake()
    {
        _targetCamera = GetComponent<Camera>();
        _locationComponent = GetComponentInParent<ArcGISLocationComponent>();
    }

    private void Update()
    {
        UpdateClippingPlanes();
    }

    private void UpdateClippingPlanes()
    {
        float cameraAltitude = (float)_locationComponent.Position.Z;

        // Вычисляем новое значение Ближней Плоскости Отсечения
        float nearClippingPlane;

        // The near plane is 0.5 up to 18000. Above that it jumps to 8000 and rises linearly to
        // 200000 at 236550, then stays clamped, so an altitude of 127275 gives 104000.
        if (cameraAltitude <= 18000)
            nearClippingPlane = 0.5f;
        else
            nearClippingPlane = Mathf.Lerp(8000, 200000, Mathf.InverseLerp(18000, 236550, cameraAltitude));

        // Вычисляем новое значение Дальней Плоскости Отсечения
        float farClippingPlane = CalculateFarClippingPlane(cameraAltitude);

        // Применяем новые значения напрямую к камере
        _targetCamera.nearClipPlane = nearClippingPlane;
        _targetCamera.farClipPlane = farClippingPlane;
    }

    /// <summary>
    /// A piecewise-linear lookup: altitudes outside 0..11000000 take the end values, and anything
    /// else interpolates within its bracketing pair, so 5000 gives 203649.6.
    /// </summary>
    private float CalculateFarClippingPlane(float altitude)
    {
        float[] altitudesArray = new float[] { 0, 10000, 250000, 500000, 1000000, 2500000, 5000000, 11_000_000 };

        float[] farPlaneArray = new float[] {
            50_000f,
            357299.2f,
            1803211f,
            2574517f,
            3708945f,
            6175815f,
            9422388f,
            16165370f
        };

        if (altitude <= altitudesArray[0])
            return farPlaneArray[0];
        if (altitude >= altitudesArray[altitudesArray.Length - 1])
            return farPlaneArray[farPlaneArray.Length - 1];

        for (int i = 0; i < altitudesArray.Length - 1; i++)
        {
            if (altitude >= altitudesArray[i] && altitude <= altitudesArray[i + 1])
            {
                float t = Mathf.InverseLerp(altitudesArray[i], altitudesArray[i + 1], altitude);
                return Mathf.Lerp(farPlaneArray[i], farPlaneArray[i + 1], t);
            }
        }

        // Reached only when no pair matches, such as for a NaN altitude.
        return farPlaneArray[0];
    }
}
