/*
 * Registers the cocoa farm field definition in the shared Structures.structures list at load time,
 * and defines how this class's two growth-time floats are written to and read from a byte buffer.
 * OnInit runs through Unity's RuntimeInitializeOnLoadMethod hook and appends a TreeFieldInfo
 * describing an eight-by-two tile footprint, rotation, a growth time and one storage component.
 * Serialise and Deserialise walk the buffer in the same order: this class's fields first, then the
 * base StructureInfo data, with each step passing on the offset the previous one returned.
 */
using UnityEngine;
using System.Collections.Generic;

public class CocoaFarmFieldInfo : StructureInfo {
	/// <summary>
	/// Serialise writes this before growthTime, and Deserialise reads it back from the same
	/// position.
	/// </summary>
	public float treeGrowthTime;
	/// <summary>
	/// This is the second float in the serialised layout, after treeGrowthTime and before the base
	/// class data.
	/// </summary>
	public float growthTime;

	/// <summary>
	/// Unity calls this static method automatically during startup, so the entry is added to the
	/// list without any explicit call.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit(){
		// This is a local reference to the shared list, so the Add below changes the static list
		// itself and not a copy.
		List<StructureInfo> structures = Structures.structures;
		// The entry added is a TreeFieldInfo, not a CocoaFarmFieldInfo, so the values set here go
		// to that type's members and its serialisation, not to the fields and overrides in this
		// class.
		structures.Add( new TreeFieldInfo {
			typeId = StructureID.Cocoa_Farm_Field,
			category = Structure.Category.Fixed_Field,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseOffsets = new List<BuildingBaseOffset>{
				new BuildingBaseOffset {
					// The footprint is listed column by column, with x running from 0 to 7 and y
					// from 0 to 1. That gives 16 tiles, and every tile has the same two
					// requirements.
					coord = new FloorIntVector2(0,0),
					requirements = new List<Requirement>{
						new Requirement{
							// Each tile needs this terrain category check (match set containing 0,
							// amount 2) plus the Orchard_Field_Slope check. The orchard field uses
							// the same pair, so a change to that slope rule affects both.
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
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(2,0),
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
					coord = new FloorIntVector2(2,1),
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
					coord = new FloorIntVector2(3,0),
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
					coord = new FloorIntVector2(3,1),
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
					coord = new FloorIntVector2(4,0),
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
					coord = new FloorIntVector2(4,1),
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
					coord = new FloorIntVector2(5,0),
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
					coord = new FloorIntVector2(5,1),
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
					coord = new FloorIntVector2(6,0),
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
					coord = new FloorIntVector2(6,1),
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
					coord = new FloorIntVector2(7,0),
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
					coord = new FloorIntVector2(7,1),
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
			growthTime = 75f,
			canRotate = true,
			componentInfos = new List<EntityDataComponentInfo>{
				new EntityStorageDataInfo{
					// There is a single storage entry for the whole footprint.
					storageOffsets = new List<StorageOffset>{
						new StorageOffset{
							// Only one storage offset is defined, at the footprint's origin tile
							// (0,0), with height 1.
							coord = new FloorIntVector2(0,0),
							height = 1,
							slotOffset = 0.18f,
							centreOffset = new FloorVector2(0.25f,0.25f)
						}
					}
				}
			}
		});
	}
	/// <summary>
	/// Each Encode call returns the offset just past what it wrote; the advanced offset then goes
	/// to the base, so the base data follows the two floats. The result is the offset after
	/// everything written.
	/// </summary>
	public override int Serialise (byte[] buffer, int offset){
		offset = DataEncoder.Encode(treeGrowthTime, buffer, offset);
		offset = DataEncoder.Encode(growthTime, buffer, offset);
		return base.Serialise(buffer,offset);
	}

	/// <summary>
	/// This mirrors Serialise: the two floats are read in the same order, before the base data.
	/// Reordering either method on its own would misalign every later field.
	/// </summary>
	public override int Deserialise (byte[] buffer, int offset){
		offset = DataEncoder.Decode(out treeGrowthTime, buffer, offset);
		offset = DataEncoder.Decode(out growthTime, buffer, offset);
		return base.Deserialise(buffer,offset);
	}
}
