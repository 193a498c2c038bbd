/*
 * Compares StructureID keys by plain equality and hashes each key by its integer value. A single
 * static instance is shared.
 */
using System.Collections;
using System.Collections.Generic;
public class StructureIDComparer : IEqualityComparer<StructureID>
{
  public static StructureIDComparer instance = new StructureIDComparer();
  
  public bool Equals(StructureID x, StructureID y)
  {
    return x == y;
  }

  public int GetHashCode(StructureID x)
  {     
    return (int)x;
  }
}
