/*
 * Equality comparer for FloraID that compares values directly and hashes by the int value, shared
 * through instance.
 */
using System.Collections.Generic;


public class FloraIDComparer : IEqualityComparer<FloraID>
{
    public bool Equals(FloraID x, FloraID y)
    {
        return x == y;
    }

    public int GetHashCode(FloraID x)
    {
        return (int)x;
    }

    public static FloraIDComparer instance = new FloraIDComparer();
}
