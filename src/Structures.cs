/*
 * Holds the one static list that structure definitions add themselves to at load time. Get returns
 * that same list, not a copy.
 */
using System.Collections.Generic;

public class Structures
{
  //---GENERIC-STATIC-CACHING---
  public static List<StructureInfo> structures = new List<StructureInfo>();
  public static List<StructureInfo> Get(){
    return structures;
  }
  //---END-GENERIC-STATIC-CACHING---

}
