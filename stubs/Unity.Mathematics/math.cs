// Stand-in for Unity.Mathematics (Unity math library): the math functions.
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        /// <summary>
        /// Only ZXY is defined here, while Unity.Mathematics has all six axis orders.
        /// </summary>
        public enum RotationOrder : byte
        {
            ZXY
        }

        public static float3 up() => new float3(0f, 1f, 0f);
        public static float3 right() => new float3(1f, 0f, 0f);
        public static float3 forward() => new float3(0f, 0f, 1f);

        public static float radians(float degrees) => degrees * (MathF.PI / 180f);
        public static double radians(double degrees) => degrees * (Math.PI / 180.0);

        public static int min(int a, int b) => Math.Min(a, b);
        public static double min(double a, double b) => Math.Min(a, b);
        public static float abs(float x) => Math.Abs(x);
        public static double abs(double x) => Math.Abs(x);
        public static double sin(double x) => Math.Sin(x);
        public static double cos(double x) => Math.Cos(x);
        public static double acos(double x) => Math.Acos(x);

        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
        public static double clamp(double x, double a, double b) => Math.Max(a, Math.Min(b, x));

        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static double lerp(double x, double y, double s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);
        public static double3 lerp(double3 x, double3 y, double s) => x + s * (y - x);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);

        public static double dot(double3 a, double3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static double3 cross(double3 a, double3 b) =>
            new double3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static double lengthsq(double3 v) => dot(v, v);
        public static double length(double3 v) => Math.Sqrt(dot(v, v));
        public static double distance(double3 a, double3 b) => length(b - a);
        public static float distance(float3 a, float3 b)
        {
            float3 d = b - a;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        // Like Unity, a zero vector gives NaN components.
        public static double3 normalize(double3 v) => v * (1.0 / length(v));
        public static float3 normalize(float3 v) => (1f / MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z)) * v;

        public static bool3 isnan(double3 v) => new bool3(double.IsNaN(v.x), double.IsNaN(v.y), double.IsNaN(v.z));
        public static bool3 isinf(double3 v) =>
            new bool3(double.IsInfinity(v.x), double.IsInfinity(v.y), double.IsInfinity(v.z));
        public static bool all(bool3 b) => b.x && b.y && b.z;
        public static bool any(bool3 b) => b.x || b.y || b.z;

        // a * b: rotate by b, then by a.
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value;
            float4 q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        public static float3 mul(quaternion q, float3 v)
        {
            float3 u = new float3(q.value.x, q.value.y, q.value.z);
            float3 t = 2f * Cross(u, v);
            return v + q.value.w * t + Cross(u, t);
        }

        public static quaternion inverse(quaternion q)
        {
            float4 v = q.value;
            float n = v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w;
            return new quaternion(-v.x / n, -v.y / n, -v.z / n, v.w / n);
        }

        public static quaternion slerp(quaternion q1, quaternion q2, float t)
        {
            float4 a = q1.value;
            float4 b = q2.value;
            float d = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (d < 0f)
            {
                d = -d;
                b = new float4(-b.x, -b.y, -b.z, -b.w);
            }
            float wa, wb;
            if (d < 0.9995f)
            {
                float angle = MathF.Acos(d);
                float s = MathF.Sin(angle);
                wa = MathF.Sin((1f - t) * angle) / s;
                wb = MathF.Sin(t * angle) / s;
            }
            else
            {
                wa = 1f - t;
                wb = t;
            }
            float4 r = new float4(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float n = MathF.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
            return new quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
        }

        /// <summary>
        /// The float3 cross product is internal here; Unity.Mathematics exposes it publicly as
        /// math.cross.
        /// </summary>
        internal static float3 Cross(float3 a, float3 b)
        {
            return new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }
}
