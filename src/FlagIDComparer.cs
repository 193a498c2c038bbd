/*
 * Equality comparer for FlagID that compares values directly and hashes by the int value, shared
 * through instance.
 */
using System.Collections.Generic;


public class FlagIDComparer : IEqualityComparer<FlagID>
{
    public bool Equals(FlagID x, FlagID y)
    {
        return x == y;
    }

    public int GetHashCode(FlagID x)
    {
        return (int)x;
    }

    public static FlagIDComparer instance = new FlagIDComparer();
}
