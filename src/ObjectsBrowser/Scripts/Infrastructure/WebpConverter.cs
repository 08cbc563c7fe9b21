using UnityEngine;

namespace ObjectsBrowser.Scripts.Infrastructure
{
    public static class WebpConverter
    {
        public static byte[] CaptureScreenshotAsWebP(Camera camera, int quality) => throw new System.NotImplementedException("TODO-FILL");
    }
}
