/*
 * Routes object settings to the three components passed in at construction: the ground offset goes
 * to the location component, size to the scale controller, and levitation to the levitation
 * behaviour.
 */
using Esri.ArcGISMapsSDK.Components;


public class ArcGisObjectController
{
    private ArcGISLocationComponent _locationComponent;
    private SceneObjectScaleController _scaleController;
    private ArcGisObjectLevitation _levitation;
    public ArcGisObjectController(ArcGISLocationComponent locationComponent, SceneObjectScaleController scaleController, ArcGisObjectLevitation levitation)
    {
        _locationComponent = locationComponent;
        _scaleController = scaleController;
        _levitation = levitation;
    }
    
    public void SetRelativeGroundOffset(float offset)
    {
        _locationComponent.SurfacePlacementOffset = offset;
    }
    
    public void SetObjectSize(float multiplier)
    {
        _scaleController.UpdateBaseScale(multiplier);
    }

    /// <summary>
    /// A disabled flag stops levitation and ignores freq and amplitude; an enabled one restarts it
    /// from the current position.
    /// </summary>
    public void LaunchLevitation(bool isEnabled, float freq, float amplutude)
    {
        if (isEnabled)
        {
            _levitation.StartLevitation(freq, amplutude);
        }
        else
        {
            _levitation.StopLevitation();
        }
    }
}
