/*
 * Registers the RoadBridge_ConstructionDepot building in Buildings.buildings when Unity runs
 * OnInit at load. The BuildingInfo is added only after its footprint, level-1 data, storage and
 * unit positions are set. It is a two-by-two depot whose production step requires VARIOUS_ITEMS
 * and yields the ROAD_BRIDGES miscellaneous category.
 */
using System.Collections.Generic;
using UnityEngine;
using static Game;

public class RoadBridgeConstructionYardInfo : BuildingInfo {
	[RuntimeInitializeOnLoadMethod]
	static void OnInit() {
		var info = new BuildingInfo() {
			typeId   = BuildingID.RoadBridge_ConstructionDepot,
			category = Building.Category.Road_Bridge_Construction,
		};
		// Cell (1,0) is impassable, and only the origin sets heightOccupation 12. The x = 0 cells
		// block WEST and the x = 1 cells block EAST. The y = 1 row also blocks NORTH, and (1,0)
		// also blocks SOUTH.
		info.baseOffsets = new List<BuildingBaseOffset>() {
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 0),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST},
				heightOccupation = 12,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 0),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.EAST, FloorIntVector2.SOUTH},
				isPassable             = false,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 1),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST,          FloorIntVector2.NORTH},
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 1),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.EAST,          FloorIntVector2.NORTH},
			},
		};
		// No info
		// No upgrades
		info.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>() {
			{
				Age.LEVEL_1, new List<EntityDataComponentInfo>() {
				new BuildingConstructionDataInfo() {
					// The cost list is empty, so the only gate on construction is the
					// Tech_Researched requirement with targetId 130.
					time  = 15,
					costs = new List<Cost>() {
					},
					requirements = new List<Requirement>() {
						new Requirement {type = Requirement.Type.Tech_Researched, targetId = 130},
					},
				},
				new BuildingProductionRoadBridgeConstructionDepotDataInfo() {
					itemRequirements = new List<BuildingProductionRequirement>() {
						new BuildingProductionRequirement {
							miscCatTypeId = MiscellaneousCategory.VARIOUS_ITEMS,
						},
					},
					miscCatProduced = MiscellaneousCategory.ROAD_BRIDGES,
				},
				}
			},
		};
		// Incoming storage sits at (1,0), the impassable cell, and sets isAllowedRules;
		// production-incoming storage sits at (0,1) with slotOffset 0.
		info.componentInfos = new List<EntityDataComponentInfo>() {
			new BuildingStorageIncomingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(1, 0),
						height = 3,
					},
				},
				isAllowedRules = true,
			},
			new BuildingStorageProductionIncomingDataInfo() {
				storageOffsets = new List<StorageOffset>() {
					new StorageOffset() {
						coord = new FloorIntVector2(0, 1),
						height = 3,
						slotOffset = 0f,
					},
				},
			},
		};
		// The ROAD_BRIDGE_BUILDER is the only unit without isInitial. The two UTILITY units share
		// the origin cell, with subY mirrored at +0.25 and -0.25.
		info.unitPositions = new List<UnitPositionInfo>() {
			new UnitPositionInfo() {
				unitTypeId = UnitID.ROAD_BRIDGE_BUILDER,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(1, 1),
					subX = -0.3f,
					subY = 0f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 0),
					subX = 0.2f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 0),
					subX = 0.2f,
					subY = -0.25f,
				},
			},
		};
		info.isAvailable = false;

		Buildings.buildings.Add(info);
	}
}
