using System.Collections.Generic;
using System.Threading.Tasks;
using ObjectsBrowser.Scripts.Infrastructure;
using UnityEngine;

namespace Preview
{
    /// <summary>
    /// Makes the preview frames of a catalogue item: the main camera's picture, one a frame, while the camera
    /// circles the object or the object turns.
    /// </summary>
    public class PreviewMaker : MonoBehaviour
    {
        private const int Quality = 40;

        public static PreviewMaker Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// The camera goes once round the object, about the object's up axis, in frameCount equal steps, and ends
        /// where it began.
        /// </summary>
        public async Task<List<byte[]>> MakePreviewRotateCamera(GameObject target, int frameCount, bool clockwise)
        {
            var camera = Camera.main;
            var step = (clockwise ? 360f : -360f) / frameCount;
            var frames = new List<byte[]>();
            for (int i = 0; i < frameCount; i++)
            {
                // The next frame is drawn with the camera where it now is.
                await Task.Yield();
                frames.Add(WebpConverter.CaptureScreenshotAsWebP(camera, Quality));
                camera.transform.RotateAround(target.transform.position, target.transform.up, step);
            }
            return frames;
        }

        /// <summary>
        /// The object turns through rotateAngle in all, from its heading, in frameCount equal steps; its heading is
        /// put back after the last frame.
        /// </summary>
        public async Task<List<byte[]>> MakePreviewRotateObject(ArcGisObjectMovement target, int frameCount, float rotateAngle, bool clockwise)
        {
            var camera = Camera.main;
            var heading = target.GetRotationDeg();
            var step = (clockwise ? rotateAngle : -rotateAngle) / frameCount;
            var frames = new List<byte[]>();
            for (int i = 0; i < frameCount; i++)
            {
                target.SetRotationY(heading + step * i);
                await Task.Yield();
                frames.Add(WebpConverter.CaptureScreenshotAsWebP(camera, Quality));
            }
            target.SetRotationY(heading);
            return frames;
        }
    }
}
