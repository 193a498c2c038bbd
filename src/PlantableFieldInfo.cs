/*
 * Adds planting and harvest timings to a structure definition and encodes them in a fixed order
 * ahead of the base StructureInfo bytes. Deserialise reads the same order, but only reads fields
 * that Game.instance.currentBundleVersion says the bundle holds.
 */
using Newtonsoft.Json;
using UnityEngine;

public class PlantableFieldInfo : StructureInfo
{
  //---PROPERTIES---
  public float seedTime;
  public float growthTime;


  /// <summary>
  /// This field is ignored by JSON but is still written and read in the binary form.
  /// </summary>
  [JsonIgnore] public float zzz_expirationTime;


  public float harvestTileTime;
  public float unitSpeedFactor;

  public int plantTypeCount;
  //---END-PROPERTIES---

  //---SERIALISATION---
  public override int Serialise(byte[] buffer, int offset)
  {
    // This order must match Deserialise field for field, because each call returns the offset the
    // next one starts from.
    offset = DataEncoder.Encode(seedTime, buffer, offset);
    offset = DataEncoder.Encode(growthTime, buffer, offset);
    offset = DataEncoder.Encode(zzz_expirationTime, buffer, offset);
    offset = DataEncoder.Encode(harvestTileTime, buffer, offset);
    offset = DataEncoder.Encode(unitSpeedFactor, buffer, offset);
    offset = DataEncoder.Encode(plantTypeCount, buffer, offset);
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out seedTime, buffer, offset);
    offset = DataEncoder.Decode(out growthTime, buffer, offset);
    offset = DataEncoder.Decode(out zzz_expirationTime, buffer, offset);
    // For a bundle of version 490, only the first three floats are read. harvestTileTime,
    // unitSpeedFactor and plantTypeCount then keep the values the object already had, and the base
    // read starts right after zzz_expirationTime.
    if(Game.instance.currentBundleVersion >= 491){
      offset = DataEncoder.Decode(out harvestTileTime, buffer, offset);
      offset = DataEncoder.Decode(out unitSpeedFactor, buffer, offset);
    }
    if(Game.instance.currentBundleVersion >= 1035){
      offset = DataEncoder.Decode(out plantTypeCount, buffer, offset);
    }
    return base.Deserialise(buffer, offset);    
  }
  //---END-SERIALISATION---
}
