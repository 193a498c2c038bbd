/*
 * Compares IceID values by equality and hashes each by its integer value, through one shared
 * instance.
 */
using System.Collections.Generic;

public class IceIDComparer : IEqualityComparer<IceID>
{
  public static IceIDComparer instance = new IceIDComparer();

  public bool Equals(IceID x, IceID y)
  {
    return x == y;
  }

  public int GetHashCode(IceID x)
  {
    return (int) x;
  }
}
