/*
 * Equality comparer for CliffID keys, matching by == and hashing by the integer cast; instance is
 * one shared comparer.
 */
using System.Collections.Generic;

public class CliffIDComparer : IEqualityComparer<CliffID>
{
    public bool Equals(CliffID x, CliffID y)
    {
        return x == y;
    }

    public int GetHashCode(CliffID x)
    {
        return (int)x;
    }

    public static CliffIDComparer instance = new CliffIDComparer();
}
