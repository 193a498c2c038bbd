/*
 * Registers a train platform at load time: one hard-occupied tile at the origin, costing one
 * plank, needing at least one neighbour, with a height offset of 2. Its binary form is the
 * heightOffset int followed by the StructureInfo bytes.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrainPlatformInfo : StructureInfo
{
  //---DATABASE---
  [RuntimeInitializeOnLoadMethod]
  static void OnInit()
  {
    List<StructureInfo> structures = Structures.structures;

    TrainPlatformInfo info = new TrainPlatformInfo()
    {
      typeId = StructureID.Train_Platform,
      occupierType = FloorTileLayer.OccupierType.HARD,
      baseOffsets = new List<BuildingBaseOffset>()
      {
        new BuildingBaseOffset(){coord = new FloorIntVector2(0, 0), isOccupy = true}
      },

      buildCosts = new List<Cost>()
      {
        new Cost(){type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 1}
      },

      heightOffset = 2,
      minimumNeighbours = 1,
    };

    structures.Add(info);
  }
  //---END-DATABASE---

  //---PROPERTIES---
  public int heightOffset = 2;

  //---SERIALISATION---
  public override int Serialise(byte[] buffer, int offset)
  {
    // heightOffset must come first both here and in Deserialise, because the base bytes follow it.
    offset = DataEncoder.Encode(heightOffset, buffer, offset);
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out heightOffset, buffer, offset);
    return base.Deserialise(buffer, offset);
  }
  //---END-SERIALISATION---
}
