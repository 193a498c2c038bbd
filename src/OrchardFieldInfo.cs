/*
 * Registers the orchard field definition at load time, and serialises this class's two growth-time
 * floats ahead of the base StructureInfo data. OnInit appends a TreeFieldInfo with a two-by-two
 * footprint. Each tile needs the terrain category and Orchard_Field_Slope checks. Its growthTime
 * of 300 is four times the cocoa field's 75.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrchardFieldInfo : StructureInfo {
	public float treeGrowthTime;
	public float growthTime;

	[RuntimeInitializeOnLoadMethod]
	static void OnInit(){
		List<StructureInfo> structures = Structures.structures;
		// The added entry is a TreeFieldInfo, so the Serialise and Deserialise overrides below do
		// not run for it.
		structures.Add( new TreeFieldInfo {
			typeId = StructureID.Orchard_Field,
			category = Structure.Category.Fixed_Field,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseOffsets = new List<BuildingBaseOffset>{
				new BuildingBaseOffset {
					// The footprint tiles are (0,0), (0,1), (1,0) and (1,1). Unlike the cocoa
					// field, this entry does not set canRotate or a storage component.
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
							type = Requirement.Type.Orchard_Field_Slope,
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
							type = Requirement.Type.Orchard_Field_Slope,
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
							type = Requirement.Type.Orchard_Field_Slope,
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
							type = Requirement.Type.Orchard_Field_Slope,
						}
					}
				}
			},
			growthTime = 300f
		});
	}
	/// <summary>
	/// Writes treeGrowthTime, then growthTime, then the base data, and returns the final offset.
	/// </summary>
	public override int Serialise (byte[] buffer, int offset){
		offset = DataEncoder.Encode(treeGrowthTime, buffer, offset);
		offset = DataEncoder.Encode(growthTime, buffer, offset);
		return base.Serialise(buffer,offset);
	}

	/// <summary>
	/// Must read the fields in the same order that Serialise writes them.
	/// </summary>
	public override int Deserialise (byte[] buffer, int offset){
		offset = DataEncoder.Decode(out treeGrowthTime, buffer, offset);
		offset = DataEncoder.Decode(out growthTime, buffer, offset);
		return base.Deserialise(buffer,offset);
	}
}
