/*
 * Holds two growth timings for tree fields and writes them as treeGrowthTime then growthTime ahead
 * of the base StructureInfo bytes. Deserialise mirrors that order with no version gating.
 */
using Newtonsoft.Json;
using UnityEngine;

public class TreeFieldInfo : StructureInfo
{
  //---PROPERTIES---
  public float treeGrowthTime;
  public float growthTime;
  //---END-PROPERTIES---

  //---SERIALISATION---
  public override int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(treeGrowthTime, buffer, offset);
    offset = DataEncoder.Encode(growthTime, buffer, offset);
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out treeGrowthTime, buffer, offset);
    offset = DataEncoder.Decode(out growthTime, buffer, offset);
    return base.Deserialise(buffer, offset);    
  }
  //---END-SERIALISATION---
}
