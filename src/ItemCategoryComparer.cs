/*
 * Equality comparer for item categories that compares enum values directly and hashes each
 * category to its integer value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemCategoryComparer : IEqualityComparer<Item.Category>
{
    public static ItemCategoryComparer instance = new ItemCategoryComparer();

    public bool Equals(Item.Category x, Item.Category y)
    {
        return x == y;
    }

    public int GetHashCode(Item.Category x)
    {
        return (int) x;
    }
}
