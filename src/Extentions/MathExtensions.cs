/*
 * Extension methods that convert angles between degrees and radians by multiplying with a fixed
 * factor. The float overload widens its input to double and returns a double.
 */
using System;
using System.Runtime.CompilerServices;

namespace Extentions
{
    public static class MathExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ToDegs(this double radians)
        {
            // Example: Math.PI.ToDegs() gives 180.
            return radians * (180.0 / Math.PI);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ToRads(this double degrees)
        {
            return degrees * (Math.PI / 180.0);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ToRads(this float degrees)
        {
            return degrees * (Math.PI / 180.0);
        }
    }
}
