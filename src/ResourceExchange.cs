/*
 * Registers the Resource_Exchange building definition in the shared Buildings.buildings list when
 * Unity runs OnInit at load time. OnInit fills one BuildingInfo in a fixed order: footprint cells,
 * per-age construction data, storage and exchange components, unit placements, then availability.
 * The entry is added to the list only after all of that, so every field is set before other code
 * can read it. The building occupies a three-by-two block at y = 0 and 1. It also reaches into
 * rows y = 2 and 3 through cells that take no space and carry an OtherOwner requirement instead.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nothing here creates an instance of this class. OnInit builds and registers a plain
/// BuildingInfo, so the class serves only to host the load hook.
/// </summary>
public class ResourceExchange : BuildingInfo {
	/// <summary>
	/// Unity calls this static method at runtime load and nothing in the code calls it, so the
	/// entry exists only after that hook has run.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit() {
		var buildings = Buildings.buildings;
		// Only typeId and category are set in the initializer; every other field is assigned below
		// on this same object.
		var info = new BuildingInfo() {
			typeId   = BuildingID.Resource_Exchange,
			category = Building.Category.Storage,
		};
		// Offsets are relative to the origin cell (0,0), with x from -1 to 1 and y from 0 to 3,
		// twelve cells in all. The six cells at y = 2 and 3 are identical apart from their
		// coordinates. They take no space, need neither owned territory nor an empty cell, use
		// AutoAdjustType.NONE, set isMatchBuilding and each require Requirement.Type.OtherOwner.
		info.baseOffsets = new List<BuildingBaseOffset>() {
			new BuildingBaseOffset() {
				// In the solid body, (1,0), (-1,1) and (1,1) are impassable. The front corners
				// (-1,0) and (1,0) also block SOUTH plus their outer side, WEST or EAST.
				coord = new FloorIntVector2(0, 0),
			},
			new BuildingBaseOffset() {
				coord                  = new FloorIntVector2(-1, 0),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.SOUTH, FloorIntVector2.WEST},
			},
			new BuildingBaseOffset() {
				coord                  = new FloorIntVector2(1,  0),
				isPassable             = false,
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.SOUTH, FloorIntVector2.EAST},
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 1),
			},
			new BuildingBaseOffset() {
				coord      = new FloorIntVector2(-1, 1),
				isPassable = false,
			},
			new BuildingBaseOffset() {
				coord      = new FloorIntVector2(1,  1),
				isPassable = false,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 2), 

				isOccupy = false,
				isOwnedTerritoryRequired = false, 
				doesNeedUnoccupied = false,
				requirements = new List<Requirement> {
					new Requirement {type = Requirement.Type.OtherOwner},
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isMatchBuilding = true,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(-1, 2), 

				isOccupy = false,
				isOwnedTerritoryRequired = false, 
				doesNeedUnoccupied = false,
				requirements = new List<Requirement> {
					new Requirement {type = Requirement.Type.OtherOwner},
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isMatchBuilding = true,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 2), 

				isOccupy = false,
				isOwnedTerritoryRequired = false, 
				doesNeedUnoccupied = false,
				requirements = new List<Requirement> {
					new Requirement {type = Requirement.Type.OtherOwner},
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isMatchBuilding = true,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 3), 

				isOccupy = false,
				isOwnedTerritoryRequired = false, 
				doesNeedUnoccupied = false,
				requirements = new List<Requirement> {
					new Requirement {type = Requirement.Type.OtherOwner},
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isMatchBuilding = true,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(-1, 3), 

				isOccupy = false,
				isOwnedTerritoryRequired = false, 
				doesNeedUnoccupied = false,
				requirements = new List<Requirement> {
					new Requirement {type = Requirement.Type.OtherOwner},
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isMatchBuilding = true,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 3), 

				isOccupy = false,
				isOwnedTerritoryRequired = false, 
				doesNeedUnoccupied = false,
				requirements = new List<Requirement> {
					new Requirement {type = Requirement.Type.OtherOwner},
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isMatchBuilding = true,
			},
		};
		// No info
		// No upgrades
		info.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>() {
			{
				Age.LEVEL_1, new List<EntityDataComponentInfo>() {
				new BuildingConstructionDataInfo() {
					// Level 1 is the only age entry, so build time 30 and the cost of 2 LOGS plus
					// 4 STONE make up the whole construction price.
					time  = 30,
					costs = new List<Cost>() {
						new Cost() {
							type         = Cost.Type.ITEM,
							itemTypeId   = ItemID.LOGS,
							quantity     = 2,
						},
						new Cost() {
							type         = Cost.Type.ITEM,
							itemTypeId   = ItemID.STONE,
							quantity     = 4,
							
						},
					},
				},
				}
			},
		};
		// Cell (1,0) carries both construction-incoming storage (height 3) and incoming storage,
		// and (0,1) holds construction storage (height 20). The west column is outgoing and the
		// east column is incoming. The final exchange component's offsetCoord (0,2) is the first
		// of the OtherOwner match cells in the footprint.
		info.componentInfos = new List<EntityDataComponentInfo>() {
			new BuildingStorageConstructionIncomingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(1, 0),
						height = 3,
					},
				},
			},
			new BuildingStorageConstructionDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(0, 1),
						height = 20,
					},
				},
			},
			new BuildingStorageOutgoingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						// The outgoing stacks mirror the incoming ones on the east side, with the
						// same height 2 and slotOffset 0.2. Their centreOffset x is +0.15 here and
						// -0.15 there, and both sides set isStorehouse with DefaultMode.NOTHING.
						coord = new FloorIntVector2(-1, 0),
						height = 2,
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0.15f),
					},
					new StorageOffset() {
						coord = new FloorIntVector2(-1, 1),
						height = 2,
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0f),
					},
				},
				isStorehouse = true,
				defaultMode = BuildingStorageData.DefaultMode.NOTHING,
			},
			new BuildingStorageIncomingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(1, 0),
						height = 2, 
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0.15f),
					},
					new StorageOffset() {
						coord = new FloorIntVector2(1, 1),
						height = 2, 
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0f),
					},
				},
				isStorehouse = true,
				defaultMode = BuildingStorageData.DefaultMode.NOTHING,
			},
			new BuildingResourceExchangeDataInfo() {
				offsetCoord = new FloorIntVector2(0, 2),
			}
		};
		// All three UTILITY units are isInitial and share home cell (0,1), the construction
		// storage cell; they differ only in sub-position.
		info.unitPositions = new List<UnitPositionInfo>() {
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 1),
					subX = 0.1f,
					subY = -0.1f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 1),
					subX = -0.15f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 1),
					subX = 0.3f,
					subY = 0.2f,
				},
			},
		};
		info.isAvailable = false;

		buildings.Add(info);
	}
}
