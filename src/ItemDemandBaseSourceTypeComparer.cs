/*
 * Equality comparer for demand source types that compares enum values directly and hashes each one
 * to its integer value, so None hashes to 255.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemDemandBaseSourceTypeComparer : IEqualityComparer<ItemDemandBase.SourceType>
{
    public static ItemDemandBaseSourceTypeComparer instance = new ItemDemandBaseSourceTypeComparer();

    public bool Equals(ItemDemandBase.SourceType x, ItemDemandBase.SourceType y)
    {
        return x == y;
    }

    public int GetHashCode(ItemDemandBase.SourceType x)
    {
        return (int) x;
    }
}
