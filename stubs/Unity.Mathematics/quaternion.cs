// Stand-in for Unity.Mathematics (Unity math library): the quaternion rotation (x, y, z, w).
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct quaternion
    {
        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public float4 value;

        public quaternion(float x, float y, float z, float w)
        {
            value = new float4(x, y, z, w);
        }

        // From a rotation matrix given by its columns (the rotated x, y and z axes).
        private static quaternion FromColumns(float3 c0, float3 c1, float3 c2)
        {
            double m00 = c0.x, m10 = c0.y, m20 = c0.z;
            double m01 = c1.x, m11 = c1.y, m21 = c1.z;
            double m02 = c2.x, m12 = c2.y, m22 = c2.z;
            double trace = m00 + m11 + m22;
            double x, y, z, w;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                w = 0.25 * s;
                x = (m21 - m12) / s;
                y = (m02 - m20) / s;
                z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2.0;
                w = (m21 - m12) / s;
                x = 0.25 * s;
                y = (m01 + m10) / s;
                z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2.0;
                w = (m02 - m20) / s;
                x = (m01 + m10) / s;
                y = 0.25 * s;
                z = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2.0;
                w = (m10 - m01) / s;
                x = (m02 + m20) / s;
                y = (m12 + m21) / s;
                z = 0.25 * s;
            }
            double n = Math.Sqrt(x * x + y * y + z * z + w * w);
            return new quaternion((float)(x / n), (float)(y / n), (float)(z / n), (float)(w / n));
        }

        // angle in radians; axis is expected to be of unit length.
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(0.5f * angle);
            float c = MathF.Cos(0.5f * angle);
            return new quaternion(axis.x * s, axis.y * s, axis.z * s, c);
        }

        // Unity axes: the result turns +z onto forward and +y as near to up as possible (+x = up x forward).
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 f = math.normalize(forward);
            float3 r = math.normalize(math.Cross(up, f));
            float3 u = math.Cross(f, r);
            return FromColumns(r, u, f);
        }

        // Angles in radians. ZXY: about z first, then x, then y (fixed axes).
        public static quaternion Euler(float x, float y, float z, math.RotationOrder order = math.RotationOrder.ZXY)
        {
            quaternion qx = AxisAngle(new float3(1f, 0f, 0f), x);
            quaternion qy = AxisAngle(new float3(0f, 1f, 0f), y);
            quaternion qz = AxisAngle(new float3(0f, 0f, 1f), z);
            return math.mul(qy, math.mul(qx, qz));
        }

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
