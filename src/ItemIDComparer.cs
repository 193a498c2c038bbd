/*
 * Compares ItemID dictionary keys by equality and hashes each by its integer value, via one shared
 * instance.
 */
using System.Collections.Generic;

public class ItemIDComparer : IEqualityComparer<ItemID>
{
  public static ItemIDComparer instance = new ItemIDComparer();

  public bool Equals(ItemID x, ItemID y)
  {
    return x == y;
  }

  public int GetHashCode(ItemID x)
  {
    return (int) x;
  }
}
