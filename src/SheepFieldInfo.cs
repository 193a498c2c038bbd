/*
 * At load time, adds a sheep field definition to Structures.structures. It is a custom field on
 * one hard tile that needs at least one neighbour and is tied to the sheep animal type. Its base
 * must meet an IsTerrainCategory requirement over ids 0 and 4 with amount 2, plus the
 * Sheep_Field_Slope check.
 */
using System.Collections.Generic;
using UnityEngine;

public class SheepFieldInfo : AnimalFieldInfo
{
  //---DATABASE---
  [RuntimeInitializeOnLoadMethod]
  static void OnInit(){
    List<StructureInfo> structures = Structures.structures;

    // The registered object's runtime type is AnimalFieldInfo, not SheepFieldInfo.
    AnimalFieldInfo info = new AnimalFieldInfo(){
      typeId = StructureID.Sheep_Field,
      category = Structure.Category.Custom_Field,
      occupierType = FloorTileLayer.OccupierType.HARD,
      baseOffsets = new List<BuildingBaseOffset>(){
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(0, 0),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0, 4 }, amount = 2},
            new Requirement{type = Requirement.Type.Sheep_Field_Slope},
          }
        }
      },
      minimumNeighbours = 1,
      animalTypeId = AnimalID.SHEEP,
    };

    structures.Add(info);
  }
  //---END-DATABASE---
}
