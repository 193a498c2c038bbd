/*
 * Builds one BuildingInfo record for BuildingID.Shaft_Mine when Unity loads the runtime, and
 * appends it to the shared Buildings.buildings collection. The record has four parts: a tile
 * footprint, a per-age table of construction, mountain-mine production and fuel components, a set
 * of storage components, and positions for units and construction workers. Many of these parts
 * repeat the same footprint coordinates. When one of them moves, the baseOffsets tiles, the
 * production entrance and track offsets, the storage offsets and the unit positions must all stay
 * consistent.
 */
using UnityEngine;

/// <summary>
/// The class only hosts the static initializer. The record it registers is created as a plain
/// BuildingInfo, not as a ShaftMineInfo.
/// </summary>
public class ShaftMineInfo : BuildingInfo {
	
	/// <summary>
	/// Unity calls this static method by itself once at load time, so no other code has to invoke
	/// it. Buildings.buildings must already be non-null by then, or the Add at the end fails.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit() {

		// The registry is only read here and written once at the very end. The entry is complete
		// before any other code can reach it through the registry.
		var buildingInfos = Buildings.buildings;

		var newInfo = new BuildingInfo() {
			typeId = BuildingID.Shaft_Mine,
			category = Building.Category.Resource_Collection,
		};

		// Footprint offsets are relative to the placement origin (0,0). The six tiles with
		// heightOccupation 12 (x from -1 to 1, y from 0 to 1) form a 3 by 2 block. Of these,
		// (-1,0), (-1,1) and (1,1) set isPassable false, while (0,0), (1,0) and (0,1) leave it
		// unset. All five tiles at y 2 to 4 set both isOccupy and isOwnedTerritoryRequired to
		// false.
		var baseOffsets = new System.Collections.Generic.List< BuildingBaseOffset>() {
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 0),
				heightOccupation = 12,
				inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>(),
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(-1, 0),
				heightOccupation = 12,
				inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>() {
					FloorIntVector2.WEST,
					FloorIntVector2.SOUTH,
				},
				isPassable = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 0),
				heightOccupation = 12,
				inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>() {
					FloorIntVector2.EAST,
					FloorIntVector2.SOUTH,
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 1),
				heightOccupation = 12,
				inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>() {
					FloorIntVector2.NORTH,
				},
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(-1, 1),
				heightOccupation = 12,
				inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>() {
					FloorIntVector2.WEST,
					FloorIntVector2.NORTH,
				},
				isPassable = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 1),
				heightOccupation = 12,
				inaccessibleDirections = new System.Collections.Generic.List<FloorIntVector2>() {
					FloorIntVector2.EAST,
					FloorIntVector2.SOUTH,
				},
				isPassable = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 2),
				heightOccupation = 12,
				requirements = new System.Collections.Generic.List<Requirement>() {
					new Requirement() { type = Requirement.Type.Mountain_Mine_Occupier, targetId = 0 },
				},
				isBypassVerify = true,
				isOccupy = false,
				isOwnedTerritoryRequired = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 3),
				requirements = new System.Collections.Generic.List<Requirement>() {
					new Requirement() { type = Requirement.Type.Mountain_Mine_Occupier, targetId = 255 },
				},
				isBypassVerify = true,
				isOccupy = false,
				isOwnedTerritoryRequired = false,
				showFootprintHighlight = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(0, 2),
				heightOccupation = 20,
				isOccupy = false,
				isOwnedTerritoryRequired = false,
				doesNeedUnoccupied = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(2, 2),
				heightOccupation = 20,
				isOccupy = false,
				isOwnedTerritoryRequired = false,
				doesNeedUnoccupied = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
			new BuildingBaseOffset() {
				coord = new FloorIntVector2(1, 4),
				isOccupy = false,
				isOwnedTerritoryRequired = false,
				doesNeedUnoccupied = false,
				showFootprintHighlight = false,
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
			},
		};

		// The footprint is shared with the component tables below. (1,2) and (1,3) carry the
		// Mountain_Mine_Occupier requirements with isBypassVerify, and are the two
		// externalTrackOffsets in both production entries. (1,4) is the entranceTileOffset. (1,3)
		// and (1,4) are also the two tiles that hide their footprint highlight.
		newInfo.baseOffsets = baseOffsets;

		// Components are keyed by Age. Both entries hold the same three component types in the
		// same order: construction, mountain-mine production, then fuel consumption. Moving from
		// the LEVEL_1 entry to the (Age)1 entry changes four things: cost rises from 8 planks to
		// 12 planks plus 12 bricks, the tech requirements change, the mining and energy categories
		// switch from L2 to L3, and group 2 is added to the mineable resources.
		newInfo.ageComponentsDict = new System.Collections.Generic.Dictionary<Age, System.Collections.Generic.List<EntityDataComponentInfo>> {
			{
				Age.LEVEL_1,
				new System.Collections.Generic.List<EntityDataComponentInfo> {
					new BuildingConstructionDataInfo() {
						// In this entry the component-level processTime is -1f, and
						// intoProcessTime and outOfProcessTime are 5f each. Per resource, stone in
						// group 0 has processTime 30, and coal, iron ore and clay in group 1 have
						// 45. The output is a single stack of 4 of
						// ItemID._UNSPECIFIED_NATURAL_RESOURCE, so the mined resource is not fixed
						// in the stack itself.
						time = 60f,
						costs = new System.Collections.Generic.List<Cost>() {
							new Cost(){ type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 8 },
						},
						requirements = new System.Collections.Generic.List<Requirement>() {
							new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 50 },
							new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 40 },
						},
					},
					new BuildingProductionMountainMineDataInfo() {
						processTime = -1f,
						intoProcessTime = 5f,
						outOfProcessTime = 5f,
						additionalTime = 0f,
						miscCatProduced = Game.MiscellaneousCategory.VARIOUS_ITEMS,
						itemStackGroupsProduced = new System.Collections.Generic.List<ItemStackGroup>() {
							new ItemStackGroup(){ stacks = new System.Collections.Generic.List<ItemStack>() {
								new ItemStack(){ itemTypeId = ItemID._UNSPECIFIED_NATURAL_RESOURCE, quantity = 4 }
							} },
						},
						itemRequirements = new System.Collections.Generic.List<BuildingProductionRequirement>() {
							new BuildingProductionRequirement(){ miscCatTypeId = Game.MiscellaneousCategory.MINING_L2 }
						},
						mineableNaturalResourceInfos = new System.Collections.Generic.List<BuildingProductionMountainMineDataMineableNaturalResourceInfo>() {
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 0, naturalResourceTypeId = NaturalResourceID.STONE, processTime = 30 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 1, naturalResourceTypeId = NaturalResourceID.COAL, processTime = 45 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 1, naturalResourceTypeId = NaturalResourceID.IRON_ORE, processTime = 45 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 1, naturalResourceTypeId = NaturalResourceID.CLAY, processTime = 45 },
						},
						entranceTileOffset = new FloorIntVector2(1, 4),
						externalTrackOffsets = new System.Collections.Generic.List<FloorIntVector2>() {
							new FloorIntVector2(1, 2),
							new FloorIntVector2(1, 3),
						},
					},
					new BuildingFuelConsumptionDataInfo() {
						fuelRequirements = new System.Collections.Generic.List<BuildingFuelConsumptionRequirement>() {
							new BuildingFuelConsumptionRequirement(){ itemTypeId = ItemID.ENERGY_L2, usageRatePerDay = 2 }
						},
					},
				}
			},
			{
				(Age)1,
				new System.Collections.Generic.List<EntityDataComponentInfo> {
					new BuildingConstructionDataInfo() {
						// Compared with the LEVEL_1 entry, every shared resource is quicker: stone
						// drops from 30 to 20 and the group 1 resources from 45 to 30. The new
						// group 2 entries (salt, quartz, gold) take 45. The component-level
						// processTime is 15f, into and out of process drop to 2.5f each, and
						// additionalTime rises from 0f to 2f. Fuel stays at 2 per day but switches
						// to ENERGY_L3.
						time = 60f,
						costs = new System.Collections.Generic.List<Cost>() {
							new Cost(){ type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 12 },
							new Cost(){ type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 12 },
						},
						requirements = new System.Collections.Generic.List<Requirement>() {
							new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 51 },
							new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 41 },
						},
					},
					new BuildingProductionMountainMineDataInfo() {
						processTime = 15f,
						intoProcessTime = 2.5f,
						outOfProcessTime = 2.5f,
						additionalTime = 2f,
						miscCatProduced = Game.MiscellaneousCategory.VARIOUS_ITEMS,
						itemStackGroupsProduced = new System.Collections.Generic.List<ItemStackGroup>() {
							new ItemStackGroup(){ stacks = new System.Collections.Generic.List<ItemStack>() {
								new ItemStack(){ itemTypeId = ItemID._UNSPECIFIED_NATURAL_RESOURCE, quantity = 4 }
							} },
						},
						itemRequirements = new System.Collections.Generic.List<BuildingProductionRequirement>() {
							new BuildingProductionRequirement(){ miscCatTypeId = Game.MiscellaneousCategory.MINING_L3 }
						},
						mineableNaturalResourceInfos = new System.Collections.Generic.List<BuildingProductionMountainMineDataMineableNaturalResourceInfo>() {
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 0, naturalResourceTypeId = NaturalResourceID.STONE, processTime = 20 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 1, naturalResourceTypeId = NaturalResourceID.COAL, processTime = 30 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 1, naturalResourceTypeId = NaturalResourceID.IRON_ORE, processTime = 30 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 1, naturalResourceTypeId = NaturalResourceID.CLAY, processTime = 30 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 2, naturalResourceTypeId = NaturalResourceID.SALT, processTime = 45 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 2, naturalResourceTypeId = NaturalResourceID.QUARTZ, processTime = 45 },
							new BuildingProductionMountainMineDataMineableNaturalResourceInfo{ groupId = 2, naturalResourceTypeId = NaturalResourceID.GOLD, processTime = 45 },
						},
						entranceTileOffset = new FloorIntVector2(1, 4),
						externalTrackOffsets = new System.Collections.Generic.List<FloorIntVector2>() {
							new FloorIntVector2(1, 2),
							new FloorIntVector2(1, 3),
						},
					},
					new BuildingFuelConsumptionDataInfo() {
						fuelRequirements = new System.Collections.Generic.List<BuildingFuelConsumptionRequirement>() {
							new BuildingFuelConsumptionRequirement(){ itemTypeId = ItemID.ENERGY_L3, usageRatePerDay = 2 }
						},
					},
				}
			},
		};

		// These storage components are set once on componentInfos rather than inside each age
		// entry. Each places one stack on a tile of the 3 by 2 block. Construction-incoming and
		// outgoing share (-1,1), construction and production-incoming share (1,1), incoming uses
		// (-1,0), and production uses (1,0) raised by heightOffset 0.75f. Reshaping that block
		// means moving these offsets too.
		newInfo.componentInfos = new System.Collections.Generic.List<EntityDataComponentInfo> {
			new BuildingStorageConstructionIncomingDataInfo() {
				storageOffsets = new System.Collections.Generic.List<StorageOffset> {
					new StorageOffset() { coord = new FloorIntVector2(-1, 1), height = 3 },
				},
			},
			new BuildingStorageConstructionDataInfo() {
				storageOffsets = new System.Collections.Generic.List<StorageOffset> {
					new StorageOffset() { coord = new FloorIntVector2(1, 1), height = 10, slotOffset = 0 },
				},
			},
			new BuildingStorageIncomingDataInfo() {
				storageOffsets = new System.Collections.Generic.List<StorageOffset> {
					new StorageOffset() { coord = new FloorIntVector2(-1, 0), height = 2 },
				},
			},
			new BuildingStorageOutgoingDataInfo() {
				storageOffsets = new System.Collections.Generic.List<StorageOffset> {
					new StorageOffset() { coord = new FloorIntVector2(-1, 1), height = 2 },
				},
			},
			new BuildingStorageProductionIncomingDataInfo() {
				storageOffsets = new System.Collections.Generic.List<StorageOffset> {
					new StorageOffset() { coord = new FloorIntVector2(1, 1), height = 2 },
				},
			},
			new BuildingStorageProductionDataInfo() {
				storageOffsets = new System.Collections.Generic.List<StorageOffset> {
					new StorageOffset() { coord = new FloorIntVector2(1, 0), height = 2, heightOffset = 0.75f },
				},
			},
		};

		// The MOUNTAIN_MINER lives at (1,1) and works at (1,3), one of the track tiles, shifted by
		// subY 0.4f. The two UTILITY units marked isInitial share tile (0,1). Their subX values of
		// -0.2f and 0.2f mirror each other so the two units stand apart on that tile.
		newInfo.unitPositions = new System.Collections.Generic.List<UnitPositionInfo>() {
			new UnitPositionInfo() {
				unitTypeId = UnitID.MOUNTAIN_MINER,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(1, 1),
					subX = 0f,
					subY = 0f,
				},
				workLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(1, 3),
					subX = 0f,
					subY = 0.4f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 1),
					subX = -0.2f,
					subY = 0.2f,
				},
			},
			new UnitPositionInfo() {
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation() {
					coord = new FloorIntVector2(0, 1),
					subX = 0.2f,
					subY = 0.2f,
				},
			},
		};
		// During construction, the idle spot is tile (1,0). The two worker spots below share tile
		// (1,1) and subY 0.4f, with subX mirrored at 0.3f and -0.3f so the two workers do not
		// overlap.
		newInfo.constructionSiteIdleLoc = new FloorIntVector2SubLocation() {
			coord = new FloorIntVector2(1, 0),
			subX = 0f,
			subY = 0f,
		};
		newInfo.constructionSiteWorkerSubLocs = new System.Collections.Generic.List<FloorIntVector2SubLocation> {
			new FloorIntVector2SubLocation() {
				coord = new FloorIntVector2(1, 1),
				subX = 0.3f,
				subY = 0.4f,
			},
			new FloorIntVector2SubLocation() {
				coord = new FloorIntVector2(1, 1),
				subX = -0.3f,
				subY = 0.4f,
			},
		};
		// Registration is the last step, after every field of the record has been filled.
		newInfo.isAvailable = true;

		buildingInfos.Add(newInfo);
	}
}
