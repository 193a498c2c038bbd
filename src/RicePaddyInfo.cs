/*
 * Registers the Rice_Paddy building in Buildings.buildings when Unity runs OnInit at load. It
 * fills the footprint, level-1 construction and production data, storage components and unit
 * placements, sets availability, and only then adds the entry. The level-1 entry bundles three
 * things in one age: the build cost, a production recipe, and a structure allowance for
 * Rice_Paddy_Field.
 */
using System.Collections.Generic;
using UnityEngine;

public class RicePaddyInfo : BuildingInfo {
	[RuntimeInitializeOnLoadMethod]
	static void OnInit() {
		var buildings = Buildings.buildings;
		var info = new BuildingInfo() {
			typeId   = BuildingID.Rice_Paddy,
			category = Building.Category.Food_Production1,
		};
		// A three-by-three block, x from -1 to 1 and y from 0 to 2, with heightOccupation 12 on
		// every cell. The west corners (-1,0) and (-1,2) are impassable. The east column blocks
		// EAST and NORTH on every cell and SOUTH on all but (1,2). Only (0,2) lists a side to
		// adjust, NORTH.
		info.baseOffsets = new List<BuildingBaseOffset>() {
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 0),
				heightOccupation = 12,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 1),
				heightOccupation = 12,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 2),
				heightOccupation = 12,
				sidesToAdjust = new List<FloorIntVector2>() {FloorIntVector2.NORTH},
			},
			new BuildingBaseOffset() {
				coord                  = new FloorIntVector2(1, 0),
				heightOccupation       = 12,
				inaccessibleDirections = new List<FloorIntVector2> {FloorIntVector2.EAST, FloorIntVector2.SOUTH, FloorIntVector2.NORTH},
			},
			new BuildingBaseOffset() {
				coord                  = new FloorIntVector2(1, 1),
				heightOccupation       = 12,
				inaccessibleDirections = new List<FloorIntVector2> {FloorIntVector2.EAST,          FloorIntVector2.NORTH, FloorIntVector2.SOUTH},
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 2),
				heightOccupation       = 12,
				inaccessibleDirections = new List<FloorIntVector2> {FloorIntVector2.EAST,          FloorIntVector2.NORTH},
			},
			new BuildingBaseOffset() {
				coord                  = new FloorIntVector2(-1, 0),
				heightOccupation       = 12,
				isPassable             = false,
				inaccessibleDirections = new List<FloorIntVector2> {FloorIntVector2.WEST, FloorIntVector2.SOUTH},
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(-1, 1),
				heightOccupation       = 12,
				inaccessibleDirections = new List<FloorIntVector2> {FloorIntVector2.WEST},
			},
			new BuildingBaseOffset() {
				coord                  = new FloorIntVector2(-1, 2),
				heightOccupation       = 12,
				isPassable             = false,
				inaccessibleDirections = new List<FloorIntVector2> {FloorIntVector2.WEST, FloorIntVector2.NORTH},
			},
		};
		// No info
		// No upgrades
		info.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>() {
			{
				Age.LEVEL_1, new List<EntityDataComponentInfo>() {
				new BuildingConstructionDataInfo() {
					// Construction costs only 2 LOGS, with build time 15.
					time  = 15,
					costs = new List<Cost>() {
						new Cost() {
							type         = Cost.Type.ITEM,
							itemTypeId   = ItemID.LOGS,
							quantity     = 2,
						},
					},
				},
				new BuildingProductionDataInfo() {
					processTime = 37.5f,
					minProcessTime = 7.5f,
					itemStackGroupsProduced = new List<ItemStackGroup>() {
						new ItemStackGroup() {
							// The single produced group, id 0, yields one MEAT, and the item
							// requirement is a SHEEP. minProcessTime 7.5 is one fifth of
							// processTime 37.5, and defaultProductionBalance is 0.
							id = 0,
							stacks = new List<ItemStack>() {		
								new ItemStack() {
									itemTypeId = ItemID.MEAT, 
									quantity = 1,
								},
							},
						},
					},
					defaultProductionBalance = 0,
					itemRequirements = new List<BuildingProductionRequirement>() {
						new BuildingProductionRequirement() {
							animalTypeId = AnimalID.SHEEP,
						}
					},
				},
				new BuildingStructuresDataInfo() {
					structureAllowances = new List<BuildingStructureAllowanceDataInfo>() {
						new BuildingStructureAllowanceDataInfo() {
							// Allows up to 20 Rice_Paddy_Field structures with a minimum of 10,
							// sets reductionInProcessTime to 1 and has doesRequiresContinuous set.
							structureTypeId = StructureID.Rice_Paddy_Field,
							amount = 20,
 							minAmount = 10,
							reductionInProcessTime = 1,
							doesRequiresContinuous = true,
						},
					},
				},
				}
			},
		};
		// Cells are shared between roles. (-1,0) holds construction-incoming storage (height 3)
		// and the WOOL outgoing stack, and (1,0) holds construction storage (height 20) and
		// production storage (height 1).
		info.componentInfos = new List<EntityDataComponentInfo>() {
			new BuildingStorageConstructionIncomingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(-1, 0),
						height = 3,
					},
				},
			},
			new BuildingStorageConstructionDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(1, 0),
						height = 20,
					},
				},
			},
			new BuildingStorageOutgoingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						// Each outgoing stack is restricted to one item, MEAT at (-1,2) and WOOL
						// at (-1,0), so the two items go to separate cells.
						coord = new FloorIntVector2(-1, 2),
						height = 2,
						restrictedItemTypeId = ItemID.MEAT,
					},
					new StorageOffset() {
						coord = new FloorIntVector2(-1, 0),
						height = 2,
						restrictedItemTypeId = ItemID.WOOL,
					},
				},
			},
			new BuildingStorageProductionDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(1, 0),
						height = 1,
					},
				},
			},
		};
		// The worker's work cell (1,0) is the production storage cell, and its home is the
		// neighbouring (1,1). The initial UTILITY unit lives at (-1,1), between the two outgoing
		// stacks.
		info.unitPositions = new List<UnitPositionInfo>() {
			new UnitPositionInfo() {
				unitTypeId = UnitID.DEFAULT_WORKER,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(1, 1),
					subX = -0.2f,
					subY = 0f,
				},
				workLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(1, 0),
					subX = -0.4f,
					subY = 0.4f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(-1, 1),
					subX = 0f,
					subY = 0f,
				},
			},
		};
		info.isAvailable = false;

		buildings.Add(info);
	}
}
