/*
 * Extension helpers for Unity components and vectors. They cover name lookup among child
 * components, copying a Vector3 with one axis replaced and projecting it to the XZ plane. They
 * also give squared distances and Lerp wrappers that read as instance calls.
 */
using UnityEngine;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Extentions
{
    public static class UnityExtensions
    {
        public static T GetInChildren<T>(this MonoBehaviour mb, string name, bool includeInactive = false) where T : Component
        {
            // Single throws InvalidOperationException when no matching component has this name or
            // when more than one does; GetComponentsInChildren also searches the object itself.
            return mb.GetComponentsInChildren<T>(includeInactive).Single(x => x.name == name);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithY(this Vector3 vec, float y) => new Vector3(vec.x, y, vec.z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithX(this Vector3 vec, float x) => new Vector3(x, vec.y, vec.z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithZ(this Vector3 vec, float z) => new Vector3(vec.x, vec.y, z);

        /// <summary>
        /// Drops y, putting x into the result's x and z into its y.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 ToXZ(this Vector3 lhs) => new Vector2(lhs.x, lhs.z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float DistSqr(this Vector3 lhs, Vector3 rhs)
        {
            var x = lhs.x - rhs.x;
            var y = lhs.y - rhs.y;
            var z = lhs.z - rhs.z;

            return x * x + y * y + z * z;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float DistSqr(this Vector2 lhs, Vector2 rhs)
        {
            var x = lhs.x - rhs.x;
            var y = lhs.y - rhs.y;

            return x * x + y * y;
        }

        /// <summary>
        /// Both Lerp wrappers clamp t to the range 0 to 1, as Unity's Lerp methods do.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 Lerp(this Vector3 from, Vector3 to, float t) => Vector3.Lerp(from, to, t);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Quaternion Lerp(this Quaternion from, Quaternion to, float t) => Quaternion.Lerp(from, to, t);
    }
}
