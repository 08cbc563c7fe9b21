// Stand-in for FFmpegOut's capture helpers: FrameRateController fixes the frame time to the capture rate while enabled;
// CaptureTileLoadController only holds its enabled state (the stand-in globe has no tiles to wait for).
using UnityEngine;

namespace FFmpegOut
{
    public class FrameRateController : MonoBehaviour
    {
        [SerializeField] private int _frameRate = 30;

        private void OnEnable() => Time.captureFramerate = _frameRate;

        private void OnDisable() => Time.captureFramerate = 0;
    }

    public class CaptureTileLoadController : MonoBehaviour
    {
    }
}
