/*
 * Maps level-of-detail keys 0 through 23 to values that shrink as the level rises, from 11000000
 * at level 0 down to 590 at level 23.
 */
using System.Collections.Generic;

public static class LOD_levels
{
    public static Dictionary<int, double> LodLevels = new Dictionary<int, double>()
    {
        {0,11000000},
        {1,7184459},
        {2,3717527},
        {3,1876035},
        {4,920438},
        {5,461970},
        {6,232406},
        {7,117062},
        {8,59009},
        {9,29903},
        {10,15355},
        {11,8062},
        {12,4443},
        {13,2620},
        {14,1709},
        {15,1246},
        {16,1011},
        {17,903},
        {18,840},
        {19,780},
        {20,725},
        {21,675},
        {22,630},
        {23,590}
    };
}
