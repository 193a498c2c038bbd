/*
 * Equality comparer for PlayerColourId that compares with == and hashes by casting to int, shared
 * through one static instance.
 */
using System.Collections;
using System.Collections.Generic;

public class PlayerColourIdComparer : IEqualityComparer<PlayerColourId> {
    public static PlayerColourIdComparer instance = new PlayerColourIdComparer();

    public bool Equals(PlayerColourId x, PlayerColourId y) {
        return x == y;
    }
    
    public int GetHashCode(PlayerColourId x) {
        return (int) x;
    }
}
