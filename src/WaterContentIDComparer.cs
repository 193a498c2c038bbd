/*
 * Equality comparer for WaterContentID that compares values directly and hashes by the enum's int
 * value, shared through instance.
 */
using System.Collections.Generic;

public class WaterContentIDComparer : IEqualityComparer<WaterContentID>
{
    public bool Equals(WaterContentID x, WaterContentID y)
    {
        return x == y;
    }

    public int GetHashCode(WaterContentID x)
    {
        return (int)x;
    }

    public static WaterContentIDComparer instance = new WaterContentIDComparer();
}
