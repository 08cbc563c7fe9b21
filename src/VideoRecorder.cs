using FFmpegOut;
using UnityEngine;

public class VideoRecorder : MonoBehaviour
{
    [SerializeField] private Camera _worldCamera;
    [SerializeField] private Camera _mapCamera;
    
    [SerializeField] private FrameRateController _mapUiRateController;
    [SerializeField] private CameraCapture _mapUiRecorder;
    [SerializeField] private Camera _mapUiCamera;
    [SerializeField] private CaptureTileLoadController _mapUiLoadController;
    
    [SerializeField] private Camera _worldUiCamera;
    [SerializeField] private FrameRateController _worldUiRateController;
    [SerializeField] private CameraCapture _worldUiRecorder;
    [SerializeField] private CaptureTileLoadController _worldUiLoadController;
    
    private CustomRenderTexture _renderTexture;
    private RenderTexture _originalTargetTexture;

    /// <summary>
    /// True routes the world camera and world UI camera into one shared screen-sized texture and
    /// enables the world UI capture path; false turns the map UI camera back on.
    /// </summary>
    public void SwitchRecorder(bool isActive)
    {
        _mapUiCamera.enabled = !isActive;
        
        _worldUiCamera.enabled = isActive;
        _worldUiRecorder.enabled = isActive;
        _worldUiRateController.enabled = isActive;
        _worldUiLoadController.enabled = isActive ;
        
        if (isActive)
        {
            // A texture of an earlier activation is let go; the target saved with it stays.
            if (_renderTexture == null)
                _originalTargetTexture = _worldCamera.targetTexture;
            else
                Destroy(_renderTexture);
            
            // Sized to the screen at the moment of the call, with a transparent starting colour
            // applied by Update().
            _renderTexture = new CustomRenderTexture(Screen.width, Screen.height)
            {
                initializationColor = new Color(0, 0, 0, 0)
            };

            _worldCamera.targetTexture = _renderTexture;
            _worldUiCamera.targetTexture = _renderTexture;

            _renderTexture.Update();
        }
        else
        {
            // Both cameras get the world camera's target saved on the first activation since the
            // last switch off; before any activation that is null, which renders to the screen.
            _worldCamera.targetTexture = _originalTargetTexture;
            _worldUiCamera.targetTexture = _originalTargetTexture;
            Destroy(_renderTexture);
            _renderTexture = null;
        }
    }
}
