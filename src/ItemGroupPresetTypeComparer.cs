/*
 * Equality comparer for item group preset types that compares enum values directly and hashes each
 * one to its integer value.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGroupPresetTypeComparer : IEqualityComparer<ItemGroupPreset.Type>
{
    public static ItemGroupPresetTypeComparer instance = new ItemGroupPresetTypeComparer();

    public bool Equals(ItemGroupPreset.Type x, ItemGroupPreset.Type y)
    {
        return x == y;
    }

    public int GetHashCode(ItemGroupPreset.Type x)
    {
        return (int) x;
    }
}
