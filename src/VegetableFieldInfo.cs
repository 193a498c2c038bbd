/*
 * At load time, registers the vegetable field in Structures.structures as a PlantableFieldInfo.
 * Its footprint is a rotatable single column of five tiles, (0,0) through (0,4). Every tile needs
 * terrain category 0 with amount 2 and must pass the Wheat_Field_Slope check. Its timings are
 * seedTime 5, growthTime 90, harvestTileTime 1 and unitSpeedFactor 0.75, with three plant types.
 */
using System.Collections.Generic;
using UnityEngine;

public class VegetableFieldInfo : StructureInfo
{
  //---DATABASE---
  [RuntimeInitializeOnLoadMethod]
  static void OnInit(){
    List<StructureInfo> structures = Structures.structures;

    // The object is a PlantableFieldInfo, not a VegetableFieldInfo, so it serialises with
    // PlantableFieldInfo's fields. The enclosing class only hosts the load hook.
    PlantableFieldInfo info = new PlantableFieldInfo(){
      typeId = StructureID.Vegetable_Field,
      category = Structure.Category.Fixed_Field,
      occupierType = FloorTileLayer.OccupierType.HARD,
      baseOffsets = new List<BuildingBaseOffset>(){
        new BuildingBaseOffset(){
          // Unlike the pier and the train platform, no offset here sets isOccupy, so every tile
          // keeps that field's default.
          coord = new FloorIntVector2(0, 0),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(0, 1),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(0, 2),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(0, 3),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(0, 4),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
      },
      canRotate = true,
      seedTime = 5f,
      plantTypeCount = 3,
      growthTime = 90f,
      harvestTileTime = 1f,
      unitSpeedFactor = 0.75f,
      zzz_expirationTime = 300000f,
    };
    // Add runs each time OnInit is invoked, so a second call would append a second vegetable field
    // entry.
    structures.Add(info);


  }
  //---END-DATABASE---

}
