/*
 * Base definition for every buildable structure. It holds the type id, placement rules (occupier
 * type, flat requirement, neighbour count, slope, rotation, footprint offsets), build costs and an
 * optional animal type. Serialise writes these fields in a fixed order and then hands off to
 * EntityInfo. Deserialise reads them back in the same order, reading a field only when
 * Game.instance.currentBundleVersion is high enough. Subclasses encode their own fields first and
 * then call these methods, so a subclass's bytes always come before the base bytes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
public class StructureInfo : EntityInfo
{
  //---PROPERTIES-DATABASE---
  public StructureID typeId;
  /// <summary>
  /// Exposes typeId as a single byte. The cast keeps only the low 8 bits, so the round trip holds
  /// only for StructureID values from 0 to 255.
  /// </summary>
  [JsonIgnore] public override byte byteTypeId { get => (byte)typeId; set => typeId = (StructureID)value; }
  //---END-PROPERTIES-DATABASE---

  //---PROPERTIES-DESIGNER---

  public Structure.Category category;
  public FloorTileLayer.OccupierType occupierType;
  [JsonIgnore] public float buildTime;

  public bool isRequiresFlat;
  public int minimumNeighbours;
  /// <summary>
  /// Defaults to -1 when nothing sets it. It is skipped by JSON but still written and read in
  /// binary.
  /// </summary>
  [JsonIgnore] public float zzz_maximumSlope = -1;
  public bool canRotate;

  public List<BuildingBaseOffset> baseOffsets = new List<BuildingBaseOffset>();
  public List<Cost> buildCosts = new List<Cost>();

  public AnimalID animalTypeId = AnimalID._NONE;

  //---END-PROPERTIES-DESIGNER---

  //---SERIALISATION---
  public override int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(occupierType, buffer, offset);
    offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);
    offset = DataEncoder.EncodeList(buildCosts, buffer, offset);
    offset = DataEncoder.Encode(buildTime, buffer, offset);
    offset = DataEncoder.Encode(isRequiresFlat, buffer, offset);
    offset = DataEncoder.Encode(minimumNeighbours, buffer, offset);
    offset = DataEncoder.Encode(zzz_maximumSlope, buffer, offset);
    offset = DataEncoder.Encode(canRotate, buffer, offset);
    offset = DataEncoder.Encode(category, buffer, offset);
    offset = DataEncoder.Encode(animalTypeId, buffer, offset);


    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    float dummy_slope; //old versions used this
    // Cow and sheep field bundles older than 1068 carry an extra float before occupierType. It is
    // read into dummy_slope and discarded so the following fields line up. typeId must therefore
    // be set before Deserialise runs.
    if(typeId == StructureID.Cow_Field && Game.instance.currentBundleVersion < 1068){
      offset = DataEncoder.Decode(out dummy_slope, buffer, offset);
    } 
    else if(typeId == StructureID.Sheep_Field && Game.instance.currentBundleVersion < 1068){
      offset = DataEncoder.Decode(out dummy_slope, buffer, offset);
    }
    offset = DataEncoder.Decode(out occupierType, buffer, offset);
    offset = DataEncoder.DecodeList(out baseOffsets, buffer, offset);
    offset = DataEncoder.DecodeList(out buildCosts, buffer, offset);
    offset = DataEncoder.Decode(out buildTime, buffer, offset);
    offset = DataEncoder.Decode(out isRequiresFlat, buffer, offset);
    offset = DataEncoder.Decode(out minimumNeighbours, buffer, offset);
    offset = DataEncoder.Decode(out zzz_maximumSlope, buffer, offset);
    // For a bundle of version 1000, canRotate is read, but category and animalTypeId are not, so
    // they keep their current values.
    if(Game.instance.currentBundleVersion >= 452) {offset = DataEncoder.Decode(out canRotate, buffer, offset);}
    if(Game.instance.currentBundleVersion >= 1022) {
      offset = DataEncoder.Decode(out category, buffer, offset);
      offset = DataEncoder.Decode(out animalTypeId, buffer, offset);
    }

    return base.Deserialise(buffer, offset);    
  }
  //---END-SERIALISATION---
}
