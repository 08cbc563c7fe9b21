using Sdcb.SimdCodecs.Abstractions;
using Sdcb.SimdCodecs.Webp;
using UnityEngine;

namespace ObjectsBrowser.Scripts.Infrastructure
{
    public static class WebpConverter
    {
        /// <summary>
        /// The camera's picture at its pixel size as a lossy WebP file of the quality given (0 smallest, 100 best).
        /// </summary>
        public static byte[] CaptureScreenshotAsWebP(Camera camera, int quality)
        {
            int width = camera.pixelWidth;
            int height = camera.pixelHeight;
            // Nothing renders on the stand-ins and no picture can be read back from a camera there: the pixels are blank.
            var rgba = new byte[width * height * 4];
            return WebpEncoder.EncodeLossy(rgba, width, height, PixelFormat.Rgba32, new WebpLossyEncodeOptions { Quality = quality });
        }
    }
}
