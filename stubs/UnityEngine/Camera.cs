// Stand-in for UnityEngine (Unity engine): Camera projection from its transform, field of view and screen size (no rendering).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        public static Camera main =>
            Engine.FindAll(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        private float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>
        /// Only perspective projection exists here; Unity also supports orthographic cameras.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 p)
        {
            float t = TanHalf;
            var local = new Vector3((p.x * 2 - 1) * t * aspect, (p.y * 2 - 1) * t, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);

        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / pixelWidth, p.y / pixelHeight, 0));

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float t = TanHalf;
            float z = local.z;
            float d = Math.Abs(z) < 1e-12f ? 1e-12f : z;
            float vx = local.x / (d * t * aspect) * 0.5f + 0.5f;
            float vy = local.y / (d * t) * 0.5f + 0.5f;
            return new Vector3(vx * pixelWidth, vy * pixelHeight, z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Ray r = ScreenPointToRay(p);
            Vector3 forward = transform.forward;
            float cos = Vector3.Dot(r.direction, forward);
            return r.origin + r.direction * (p.z / cos);
        }

        /// <summary>
        /// Draws nothing here; Unity's renders the view into the camera's target.
        /// </summary>
        public void Render()
        {
        }
    }
}
