// Stand-in for Unity.Mathematics (Unity math library): vector types.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct bool3
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// No ToString override here, so a float3 prints as its type name, while Unity.Mathematics
    /// prints its components.
    /// </summary>
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Only a scalar on the left is defined here; Unity.Mathematics also has float3 * float and
        /// the component-wise product.
        /// </summary>
        public static float3 operator *(float s, float3 a) => new float3(a.x * s, a.y * s, a.z * s);

        public static explicit operator float3(double3 v) => new float3((float)v.x, (float)v.y, (float)v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct double3 : IEquatable<double3>
    {
        public static readonly double3 zero = default;

        public double x;
        public double y;
        public double z;

        public double3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double3(float3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public static double3 operator +(double3 a, double3 b) => new double3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator -(double3 a, double3 b) => new double3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator -(double3 a) => new double3(-a.x, -a.y, -a.z);
        public static double3 operator *(double3 a, double s) => new double3(a.x * s, a.y * s, a.z * s);
        public static double3 operator *(double s, double3 a) => a * s;
        public static bool3 operator ==(double3 a, double3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator !=(double3 a, double3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);

        public static implicit operator double3(float3 v) => new double3(v);

        public bool Equals(double3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is double3 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct double4
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public double4(double3 xyz, double w)
        {
            x = xyz.x;
            y = xyz.y;
            z = xyz.z;
            this.w = w;
        }

        public double3 xyz => new double3(x, y, z);
    }
}
