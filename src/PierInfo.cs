/*
 * Registers the pier's structure definition in the shared Structures list when Unity loads the
 * runtime. The definition is a single hard-occupied tile at the origin that must meet a
 * Terrain_Type requirement with targetId 1, and it costs one plank.
 */
using System.Collections.Generic;
using UnityEngine;

public class PierInfo : StructureInfo
{
  //---DATABASE---
  [RuntimeInitializeOnLoadMethod]
  static void OnInit(){
    List<StructureInfo> structures = Structures.structures;

    PierInfo info = new PierInfo(){
      typeId = StructureID.Pier,
      occupierType = FloorTileLayer.OccupierType.HARD,
      baseOffsets = new List<BuildingBaseOffset>(){
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(0, 0),
          isOccupy = true,
          requirements = new List<Requirement>(){
            new Requirement { 
              type = Requirement.Type.Terrain_Type, 
              targetId = 1 
            }
          }
        }
      },
      buildCosts = new List<Cost>(){
        new Cost(){type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 1},
      }
    };
    structures.Add(info);
  }
  //---END-DATABASE---
  
  //---SERIALISATION---
  public override int Serialise(byte[] buffer, int offset)
  {


    // The pier adds no fields, so its bytes are exactly those of StructureInfo. Deserialise must
    // stay symmetrical with this method.
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset){


    return base.Deserialise(buffer, offset);    
  }
  //---END-SERIALISATION---
}
