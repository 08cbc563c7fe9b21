/*
 * Sums the straight-line distances between consecutive positions. Lists of zero or one point give
 * 0, and (0,0,0), (3,4,0), (3,4,12) gives 5 + 12 = 17.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZendeLor.MapsSDK.UI
{
    public static class RouteConverter
    {
        public static float CalculateTotalLength(List<Vector3> positions)
        {
            float total = 0;
            for (int i = 1; i < positions.Count; ++i)
            {
                total += Vector3.Distance(positions[i - 1], positions[i]);
            }

            return total;
        }
    }
}
