/*
 * Compares Age values with == and hashes each one by its int cast; instance is one shared
 * comparer.
 */
using System.Collections.Generic;

public class AgeComparer : IEqualityComparer<Age> {
    public bool Equals(Age x, Age y) {
        return x == y;
    }

    public int GetHashCode(Age x) {
        return (int)x;
    }

    public static AgeComparer instance = new AgeComparer();
}
