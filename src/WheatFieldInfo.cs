/*
 * Builds the wheat field definition once, at runtime load, and appends it to the shared
 * Structures.structures list that the other definitions also use. The definition is a
 * PlantableFieldInfo covering a 4 by 4 square, with x and y each running from 0 to 3, and the same
 * placement requirements on all sixteen tiles. Its timings are seedTime 5, growthTime 105,
 * harvestTileTime 0.9, unitSpeedFactor 0.8 and an expiration time of 300000. plantTypeCount and
 * canRotate are not set, so they stay 0 and false.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The registered object is a PlantableFieldInfo, so this class only serves as the host of the load
/// hook.
/// </summary>
public class WheatFieldInfo : StructureInfo
{
  //---DATABASE---
  [RuntimeInitializeOnLoadMethod]
  static void OnInit(){
    // This is a reference to the static list itself, so the Add at the end changes the list that
    // Structures.Get returns to every caller.
    List<StructureInfo> structures = Structures.structures;

    // typeId is StructureID.Wheat_Field, and the category is Fixed_Field. The entry's position in
    // the list relative to the other definitions depends on the order in which their load hooks
    // run, since each hook simply appends.
    PlantableFieldInfo info = new PlantableFieldInfo(){
      typeId = StructureID.Wheat_Field,
      category = Structure.Category.Fixed_Field,
      occupierType = FloorTileLayer.OccupierType.HARD,
      baseOffsets = new List<BuildingBaseOffset>(){
        new BuildingBaseOffset(){
          // The sixteen offsets go x outer and y inner, from (0,0) to (3,3). Each carries its own
          // copy of two requirements: IsTerrainCategory matching id 0 with amount 2, and
          // Wheat_Field_Slope. No tile sets isOccupy, so changing one tile's rules means editing
          // that entry alone.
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
          coord = new FloorIntVector2(1, 0),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(1, 1),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(1, 2),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(1, 3),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(2, 0),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(2, 1),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(2, 2),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(2, 3),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(3, 0),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(3, 1),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(3, 2),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
        new BuildingBaseOffset(){
          coord = new FloorIntVector2(3, 3),
          requirements = new List<Requirement>(){
            new Requirement{type = Requirement.Type.IsTerrainCategory, matchIdHash = new HashSet<int>() { 0 }, amount = 2},
            new Requirement{type = Requirement.Type.Wheat_Field_Slope},
          }
        },
      },
      seedTime = 5f,
      growthTime = 105f,
      harvestTileTime = 0.9f,
      unitSpeedFactor = 0.8f,
      zzz_expirationTime = 300000f,
    };
    // The object is fully built by the initializer before it is added. When it is serialised,
    // PlantableFieldInfo writes every field, including the unset plantTypeCount as 0.
    structures.Add(info);


  }
  //---END-DATABASE---

}
