/*
 * Only defines ZombieDensity, which pairs an IntVector2 position with a count.
 */
using UnityEngine;

public class ZombieDensityMap
{
    public struct ZombieDensity
    {
        public IntVector2 pos;
        public int count;

        public ZombieDensity(IntVector2 _pos, int _count)
        {
            pos = _pos;
            count = _count;
        }
    }
}
