/*
 * Registers the cow field definition at load time by appending an AnimalFieldInfo to the shared
 * Structures.structures list. The footprint is a two-by-two block of tiles, and each tile needs
 * the terrain category check and the Cow_Field_Slope check. The entry also sets minimumNeighbours
 * to 2 and the animal type to COW.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Declares no members of its own; the registered entry is a plain AnimalFieldInfo, not an instance
/// of this class.
/// </summary>
public class CowFieldInfo : AnimalFieldInfo {

	[RuntimeInitializeOnLoadMethod]
	static void OnInit(){
		List<StructureInfo> structures = Structures.structures;

		structures.Add( new AnimalFieldInfo{
			typeId = StructureID.Cow_Field,
			category = Structure.Category.Custom_Field,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseOffsets = new List<BuildingBaseOffset>{
				new BuildingBaseOffset {
					// Tiles (0,0), (0,1), (1,0) and (1,1) make up the 2x2 footprint.
					coord = new FloorIntVector2(0,0),
					requirements = new List<Requirement>{
						new Requirement{
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int>{
								0
							},
							amount = 2
						},
						new Requirement{
							type = Requirement.Type.Cow_Field_Slope,
						}
					}
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(0,1),
					requirements = new List<Requirement>{
						new Requirement{
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int>{
								0
							},
							amount = 2
						},
						new Requirement{
							type = Requirement.Type.Cow_Field_Slope,
						}
					}
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(1,0),
					requirements = new List<Requirement>{
						new Requirement{
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int>{
								0
							},
							amount = 2
						},
						new Requirement{
							type = Requirement.Type.Cow_Field_Slope,
						}
					}
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(1,1),
					requirements = new List<Requirement>{
						new Requirement{
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int>{
								0
							},
							amount = 2
						},
						new Requirement{
							type = Requirement.Type.Cow_Field_Slope,
						}
					}
				}
			},
			minimumNeighbours = 2,
			animalTypeId = AnimalID.COW
		});
	}
}
