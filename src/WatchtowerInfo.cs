/*
 * Registers the watchtower's building definition when the game loads. A static initializer that
 * Unity calls on its own builds a single BuildingInfo and appends it to the shared
 * Buildings.buildings collection. The definition has four parts: a 2x2 footprint, construction and
 * military data per level keyed by Age, storage components that are not keyed by age, and unit
 * placement offsets. Most military and storage positions point at tile (0,1). That is the only
 * footprint tile with a Special_Tile requirement and a height occupation.
 */
using System.Collections.Generic;
using UnityEngine;

public class WatchtowerInfo : BuildingInfo
{
	/// <summary>
	/// Unity invokes this static method itself when the runtime loads, so no caller is needed.
	/// Anything that reads Buildings.buildings before it has run will not find the watchtower
	/// entry.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		var buildings = Buildings.buildings;
		// The whole definition is nested inside this one object initializer, so the object is
		// fully populated before the Add at the end publishes it.
		var info = new BuildingInfo
		{
			typeId = BuildingID.Watchtower,
			category = Building.Category.Military,
			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// The footprint covers four tiles, from offset (0,0) to (1,1). Each
					// inaccessibleDirections list marks sides of its own tile: (0,0) is closed to
					// the west, (1,0) to the east and south, and both top-row tiles to the west,
					// north and east. Tile (0,1) alone adds the Special_Tile requirement and a
					// heightOccupation of 26, which is above the target height of 20 used at every
					// level.
					coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					}
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST,
						FloorIntVector2.SOUTH
					}
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST
					},
					requirements = new List<Requirement> { new Requirement { type = Requirement.Type.Special_Tile } },
					heightOccupation = 26
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST
					}
				}
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
					Age.LEVEL_1, new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// Every level shares the same construction time and level 1 costs no
							// energy. Only the materials and the research requirements vary
							// between levels.
							time = 90,
							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 8 }
							},
							energyCost = 0
						},
						new BuildingMilitaryDataInfo
						{
							ownershipPower = 8,
							ownershipRange = 11,
							hitPoints = 100,
							canAttack = false,
							attackItemRequirement = new BuildingMilitaryAttackRequirement
							{ itemTypeId = ItemID._NONE, amount = 0 },
							attackRange = 16,
							armourDamageReductionMultiplier = 1,
							hitPointsPerRepair = 10,
							repairItemRequirements = new List<BuildingMilitaryRepairRequirement>
							{
								new BuildingMilitaryRepairRequirement
								{ itemTypeId = ItemID.LOGS, amount = 1 }
							},
							zzz_repairItemTypeIds = new List<ItemID> { ItemID.LOGS },
							repairTime = 15,
							targetLocations = new List<BuildingMilitaryFireLocationOffset>
							{
								new BuildingMilitaryFireLocationOffset
								{
									// Level 1 sets canAttack to false, with attack item _NONE and
									// amount 0. It lists a target location but no fire locations.
									// Repairs here take one log and restore 10 of the 100 hit
									// points, so ten repairs bring the tower from empty to full.
									coord = new FloorIntVector2(0, 1),
									height = 20
								}
							}
						}
					}
				},
				{
					Age.LEVEL_2, new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// Level 2 needs both research IDs 50 and 20. ID 20 is also the tower's
							// attack requirement at this level, so the tower cannot be built
							// without already meeting the condition to fire.
							time = 90,
							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 8 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 8 }
							},
							requirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50 },
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 20 }
							}
						},
						new BuildingMilitaryDataInfo
						{
							ownershipPower = 8,
							ownershipRange = 14,
							hitPoints = 250,
							canAttack = true,
							attackRange = 16,
							attackRequirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 20 }
							},
							zzz_attackItemTypeId = ItemID.ARROWS,
							attackItemRequirement = new BuildingMilitaryAttackRequirement
							{ itemTypeId = ItemID.ARROWS, amount = 1 },
							preparingFireTime = 0.5f,
							fireTime = 0.15f,
							fireAmount = 6,
							reloadTime = 15,
							armourDamageReductionMultiplier = 1,
							hitPointsPerRepair = 15,
							repairItemRequirements = new List<BuildingMilitaryRepairRequirement>
							{
								new BuildingMilitaryRepairRequirement
								{ itemTypeId = ItemID.STONE, amount = 1 },
								new BuildingMilitaryRepairRequirement
								{ itemTypeId = ItemID.PLANKS, amount = 1 }
							},
							zzz_repairItemTypeIds = new List<ItemID>
							{
								ItemID.STONE,
								ItemID.PLANKS
							},
							repairTime = 15,
							fireLocations = new List<BuildingMilitaryFireLocationOffset>
							{
								new BuildingMilitaryFireLocationOffset
								{
									// From level 2 onward, fire locations are given, and their
									// height differs per level: 12 here, 15 at level 3. One volley
									// of 6 shots at fireTime 0.15, after preparingFireTime 0.5,
									// spans 0.5 + 6 × 0.15 = 1.4 if the shots run back to back.
									// That is followed by a reloadTime of 15. The
									// attackItemRequirement asks for one arrow, matching
									// zzz_attackItemTypeId.
									coord = new FloorIntVector2(0, 1),
									height = 12
								}
							},
							targetLocations = new List<BuildingMilitaryFireLocationOffset>
							{
								new BuildingMilitaryFireLocationOffset
								{
									// At level 2, ownershipRange grows from 11 to 14 while
									// ownershipPower stays at 8. Each repair asks for one stone
									// and one plank and restores 15 hit points. Refilling 250 hit
									// points therefore takes 17 repairs, since 16 × 15 = 240 falls
									// short.
									coord = new FloorIntVector2(0, 1),
									height = 20
								}
							}
						}
					}
				},
				{
					Age.LEVEL_3, new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// Level 3 follows the same pattern as level 2, with IDs 51 and 25. ID
							// 25 again gates both construction and attacking.
							time = 90,
							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 10 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.IRON, quantity = 6 }
							},
							requirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 51 },
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 25 }
							}
						},
						new BuildingMilitaryDataInfo
						{
							ownershipPower = 8,
							ownershipRange = 17,
							hitPoints = 500,
							canAttack = true,
							attackRange = 18,
							attackRequirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 25 }
							},
							zzz_attackItemTypeId = ItemID.CANNONBALLS,
							attackItemRequirement = new BuildingMilitaryAttackRequirement
							{ itemTypeId = ItemID.CANNONBALLS, amount = 1 },
							preparingFireTime = 0.5f,
							fireTime = 0.15f,
							fireAmount = 6,
							reloadTime = 15,
							armourDamageReductionMultiplier = 1,
							hitPointsPerRepair = 20,
							repairItemRequirements = new List<BuildingMilitaryRepairRequirement>
							{
								new BuildingMilitaryRepairRequirement
								{ itemTypeId = ItemID.BRICKS, amount = 1 },
								new BuildingMilitaryRepairRequirement
								{ itemTypeId = ItemID.IRON, amount = 1 }
							},
							zzz_repairItemTypeIds = new List<ItemID>
							{
								ItemID.BRICKS,
								ItemID.IRON
							},
							repairTime = 15,
							fireLocations = new List<BuildingMilitaryFireLocationOffset>
							{
								new BuildingMilitaryFireLocationOffset
								{
									// Level 3 swaps arrows for cannonballs and raises attackRange
									// from 16 to 18. The volley timing is unchanged from level 2.
									// Ownership range rises by three again, to 17, keeping the
									// step of 3 per level.
									coord = new FloorIntVector2(0, 1),
									height = 15
								}
							},
							targetLocations = new List<BuildingMilitaryFireLocationOffset>
							{
								new BuildingMilitaryFireLocationOffset
								{
									// At level 3, each repair needs one brick and one iron and
									// restores 20 hit points, so 500 hit points take 25 repairs.
									// At every level, zzz_repairItemTypeIds lists the same items,
									// in the same order, as repairItemRequirements.
									coord = new FloorIntVector2(0, 1),
									height = 20
								}
							}
						}
					}
				}
			},
			componentInfos = new List<EntityDataComponentInfo>
			{
				new BuildingStorageConstructionIncomingDataInfo
				{
					// These storage components sit outside ageComponentsDict, so one layout serves
					// all three levels. The two incoming storages for construction and general use
					// sit on tile (1,1) at heights 3 and 4. The remaining storages use tile (0,1).
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(1, 1),
							height = 3
						}
					}
				},
				new BuildingStorageConstructionDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Construction storage and repair storage both sit at height 20 on
							// tile (0,1). That is the same height as every targetLocations entry.
							coord = new FloorIntVector2(0, 1),
							height = 20,
							slotOffset = 0
						}
					}
				},
				new BuildingStorageIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(1, 1),
							height = 4
						}
					}
				},
				new BuildingStorageProductionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Production incoming storage shares tile (0,1) but sits low, at
							// height 2. Like the other (0,1) storages, it sets slotOffset to 0.
							coord = new FloorIntVector2(0, 1),
							height = 2,
							slotOffset = 0
						}
					}
				},
				new BuildingStorageRepairDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 1),
							height = 20,
							slotOffset = 0
						}
					}
				}
			},
			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// The repairer has only fixed home and work offsets on tile (0,0), with no
					// per-age dictionaries. The soldier's per-age dictionaries give identical home
					// and work positions at each level. Its plain homeLayerOffset and
					// workLayerOffset sit on tile (0,1) with zero sub-offsets. The utility unit is
					// marked isInitial and has a home offset only.
					unitTypeId = UnitID.MILITARY_REPAIRER,
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 0),
						subX = -0.3f,
						subY = 0.3f
					},
					workLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 0),
						subX = -0f,
						subY = 0.4f
					}
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.SOLDIER,
					homeLayerOffsetDict = new Dictionary<Age, FloorIntVector2SubLocation>
					{
						{
							Age.LEVEL_1, new FloorIntVector2SubLocation
							{
								coord = new FloorIntVector2(0, 1),
								subX = -0.05f,
								subY = -0.06f
							}
						},
						{
							Age.LEVEL_2, new FloorIntVector2SubLocation
							{
								coord = new FloorIntVector2(0, 1),
								subX = 0f,
								subY = 0.09f
							}
						},
						{
							Age.LEVEL_3, new FloorIntVector2SubLocation
							{
								coord = new FloorIntVector2(0, 1),
								subX = 0.15f,
								subY = -0.175f
							}
						}
					},
					workLayerOffsetDict = new Dictionary<Age, FloorIntVector2SubLocation>
					{
						{
							Age.LEVEL_1, new FloorIntVector2SubLocation
							{
								coord = new FloorIntVector2(0, 1),
								subX = -0.05f,
								subY = -0.06f
							}
						},
						{
							Age.LEVEL_2, new FloorIntVector2SubLocation
							{
								coord = new FloorIntVector2(0, 1),
								subX = 0f,
								subY = 0.09f
							}
						},
						{
							Age.LEVEL_3, new FloorIntVector2SubLocation
							{
								coord = new FloorIntVector2(0, 1),
								subX = 0.15f,
								subY = -0.175f
							}
						}
					},
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 1),
						subX = -0f,
						subY = 0f
					},
					workLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 1),
						subX = -0f,
						subY = 0f
					}
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 0),
						subX = 0.3f,
						subY = 0f
					}
				}
			}
		};
		// The local taken at the top and this Add are the only accesses to the shared collection
		// in this method.
		buildings.Add(info);
	}
}
