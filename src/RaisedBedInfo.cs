/*
 * Holds a production gap, defaulting to 20, and a radius. Both are written as two floats ahead of
 * the base StructureInfo bytes and read back in the same order with no version check.
 */
using Newtonsoft.Json;
using UnityEngine;

public class RaisedBedInfo : StructureInfo
{
  //---PROPERTIES---
  public float tempProductionGap = 20f;
  public float radius;
  //---END-PROPERTIES---

  //---SERIALISATION---
  public override int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(tempProductionGap, buffer, offset);
    offset = DataEncoder.Encode(radius, buffer, offset);
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out tempProductionGap, buffer, offset);
    offset = DataEncoder.Decode(out radius, buffer, offset);
    return base.Deserialise(buffer, offset);    
  }
  //---END-SERIALISATION---
}
