/*
 * Registers one building type, the Surface_Mine, in the shared building list when the game loads.
 * A single static method builds one BuildingInfo and then adds it to Buildings.buildings. That
 * entry holds a six-tile footprint, one set of construction, mining and fuel data for each of
 * three ages, and the spots used for storage, units and construction workers. All coordinates are
 * tile offsets from the building's origin tile, with x from -1 to 0 and y from 0 to 2.
 */
using System.Collections.Generic;
using static Game;
using UnityEngine;

// [Info][Building] Surface Mine
public class ResourceCollectorInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this static method by itself on load, with no scene object, so the mine needs no
	/// other registration call. ResourceCollectorInfo is never created here; it only hosts this
	/// method.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// The local name only shortens access to the shared list; nothing is registered until the
		// Add at the end.
		var buildings = Buildings.buildings;

		// The entry is a plain BuildingInfo, filled in one object initialiser, so it is complete
		// before anything can see it in the list.
		var building = new BuildingInfo
		{
			typeId = BuildingID.Surface_Mine,

			category = Building.Category.Resource_Collection,

			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// The six tiles form two columns (x 0 and -1) by three rows (y 0 to 2). Each
					// tile lists only its outer sides as inaccessible. Of all the outer sides,
					// only SOUTH of (0,0) and EAST of (0,1) are left unlisted. The four tiles at x
					// -1 or y 2 are set impassable, and (0,2) is the tallest tile at height 20.
					coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST },
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					inaccessibleDirections = new List<FloorIntVector2>(),
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 2),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST,
					},
					isPassable = false,
					heightOccupation = 20,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH,
					},
					isPassable = false,
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
					},
					isPassable = false,
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 2),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.NORTH,
					},
					isPassable = false,
					heightOccupation = 12,
				},
			},

			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
					Age.LEVEL_1, new List<EntityDataComponentInfo>
					{

						new BuildingConstructionDataInfo
						{
							// The dictionary is keyed by Age.LEVEL_1, (Age)1 and (Age)2. A
							// collection initialiser adds each pair with Add, so if two keys held
							// the same value, building the entry would throw at load.
							time = 20f,

							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 3 },
							},
						},

						new BuildingProductionResourceCollectorDataInfo
						{
							processTime = -1,
							additionalTime = 4,

							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									// Every age declares this same produced stack. The ages differ
									// in their mineable list, mining category, fuel item and
									// storage height change.
									stacks = new List<ItemStack>
									{
										new ItemStack { itemTypeId = ItemID._UNSPECIFIED_NATURAL_RESOURCE, quantity = 1 },
									},
								},
							},

							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement { miscCatTypeId = MiscellaneousCategory.MINING_L1 },
							},

							radius = 30,
							removeAmount = 1,

							mineableNaturalResourceInfos = new List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>
							{
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									// At this age the mine can take only stone, in group 0, at 1
									// per harvest with a processTime of 15f.
									groupId = 0,
									naturalResourceTypeId = NaturalResourceID.STONE,

									processTime = 15f,
									harvestAmount = 1,
								},
							},

							isClearanceModeAvailable = true,
						},

						new BuildingFuelConsumptionDataInfo
						{
							fuelRequirements = new List<BuildingFuelConsumptionRequirement>
							{
								new BuildingFuelConsumptionRequirement
								{
									// Each age burns its own energy item, L1 to L3, always at 2f
									// per day.
									itemTypeId = ItemID.ENERGY_L1,
									usageRatePerDay = 2f,
								},
							},
						},
					}
				},
				{
					(Age)1, new List<EntityDataComponentInfo>
					{

						new BuildingConstructionDataInfo
						{
							// This age costs more than LEVEL_1: 60f build time against 20f, 8
							// planks and 6 stone against 3 logs. It also needs two researched
							// techs, targetIds 50 and 40.
							time = 60f,

							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 8 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 6 },
							},

							requirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50 },
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 40 },
							},
						},

						new BuildingProductionResourceCollectorDataInfo
						{
							processTime = -1,
							additionalTime = 4,

							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									// This stack is the same as in the other ages.
									stacks = new List<ItemStack>
									{
										new ItemStack { itemTypeId = ItemID._UNSPECIFIED_NATURAL_RESOURCE, quantity = 1 },
									},
								},
							},

							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement { miscCatTypeId = MiscellaneousCategory.MINING_L2 },
							},

							radius = 30,
							removeAmount = 1,

							mineableNaturalResourceInfos = new List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>
							{
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									// Stone rises to 2 per harvest. Group 1 is new at this age and
									// adds coal, iron ore and clay at 1 each, all with a
									// processTime of 15f.
									groupId = 0,
									naturalResourceTypeId = NaturalResourceID.STONE,

									processTime = 15f,
									harvestAmount = 2,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 1,
									naturalResourceTypeId = NaturalResourceID.COAL,

									processTime = 15f,
									harvestAmount = 1,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 1,
									naturalResourceTypeId = NaturalResourceID.IRON_ORE,

									processTime = 15f,
									harvestAmount = 1,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 1,
									naturalResourceTypeId = NaturalResourceID.CLAY,

									processTime = 15f,
									harvestAmount = 1,
								},
							},

							isClearanceModeAvailable = true,

							storageHeightChanges = new List<BuildingProductionDataInfoStorageHeightChange>
							{
								new BuildingProductionDataInfoStorageHeightChange { storageType = EntityStorageData.StorageType.Outgoing, change = 1 },
							},
						},

						new BuildingFuelConsumptionDataInfo
						{
							fuelRequirements = new List<BuildingFuelConsumptionRequirement>
							{
								new BuildingFuelConsumptionRequirement
								{
									// Unlike LEVEL_1, this age also raises the Outgoing storage
									// height by 1 (see storageHeightChanges above).
									itemTypeId = ItemID.ENERGY_L2,
									usageRatePerDay = 2f,
								},
							},
						},
					}
				},
				{
					(Age)2, new List<EntityDataComponentInfo>
					{

						new BuildingConstructionDataInfo
						{
							// Cost rises again to 120f, 12 planks and 12 bricks. The required
							// techs move to targetIds 51 and 41.
							time = 120f,

							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 12 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 12 },
							},

							requirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 51 },
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 41 },
							},
						},

						new BuildingProductionResourceCollectorDataInfo
						{
							processTime = -1,
							additionalTime = 4,

							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									stacks = new List<ItemStack>
									{
										new ItemStack { itemTypeId = ItemID._UNSPECIFIED_NATURAL_RESOURCE, quantity = 1 },
									},
								},
							},

							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement { miscCatTypeId = MiscellaneousCategory.MINING_L3 },
							},

							radius = 30,
							removeAmount = 1,

							mineableNaturalResourceInfos = new List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>
							{
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									// Each age adds one groupId. Here stone gives 3 per harvest,
									// group 1 gives 2 each, and the new group 2 adds salt, quartz
									// and gold at 1 each. That makes seven mineable entries,
									// against four and one in the earlier ages.
									groupId = 0,
									naturalResourceTypeId = NaturalResourceID.STONE,

									processTime = 15f,
									harvestAmount = 3,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 1,
									naturalResourceTypeId = NaturalResourceID.COAL,

									processTime = 15f,
									harvestAmount = 2,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 1,
									naturalResourceTypeId = NaturalResourceID.IRON_ORE,

									processTime = 15f,
									harvestAmount = 2,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 1,
									naturalResourceTypeId = NaturalResourceID.CLAY,

									processTime = 15f,
									harvestAmount = 2,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 2,
									naturalResourceTypeId = NaturalResourceID.SALT,

									processTime = 15f,
									harvestAmount = 1,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 2,
									naturalResourceTypeId = NaturalResourceID.QUARTZ,

									processTime = 15f,
									harvestAmount = 1,
								},
								new BuildingProductionResourceCollectorDataMineableNaturalResourceInfo
								{
									groupId = 2,
									naturalResourceTypeId = NaturalResourceID.GOLD,

									processTime = 15f,
									harvestAmount = 1,
								},
							},

							isClearanceModeAvailable = true,

							storageHeightChanges = new List<BuildingProductionDataInfoStorageHeightChange>
							{
								new BuildingProductionDataInfoStorageHeightChange { storageType = EntityStorageData.StorageType.Outgoing, change = 1 },
							},
						},

						new BuildingFuelConsumptionDataInfo
						{
							fuelRequirements = new List<BuildingFuelConsumptionRequirement>
							{
								new BuildingFuelConsumptionRequirement
								{
									// The fuel rate stays at 2f per day; only the energy item
									// changes with the age.
									itemTypeId = ItemID.ENERGY_L3,
									usageRatePerDay = 2f,
								},
							},
						},
					}
				},
			},

			componentInfos = new List<EntityDataComponentInfo>
			{
				new BuildingPriorityLayersDataInfo(),

				new BuildingStorageConstructionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Storage spots reuse footprint tiles. Construction incoming and
							// normal outgoing share tile (-1,1), with heights 3 and 2.
							coord = new FloorIntVector2(-1, 1),
							height = 3,
						},
					},
				},
				new BuildingStorageConstructionDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Height 20 matches the heightOccupation of tile (0,2), the tallest
							// tile.
							coord = new FloorIntVector2(0, 2),
							height = 20,
						},
					},
				},

				new BuildingStorageIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Normal incoming storage sits alone on corner tile (-1,0).
							coord = new FloorIntVector2(-1, 0),
							height = 2,
						},
					},
				},
				new BuildingStorageProductionDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Production and production-incoming storage both sit on (0,2), next
							// to the construction storage there.
							coord = new FloorIntVector2(0, 2),
							height = 2,
							slotOffset = 0f,
						},
					},
				},
				new BuildingStorageProductionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Height 3 here, against 2 for the production storage on the same
							// tile.
							coord = new FloorIntVector2(0, 2),
							height = 3,
						},
					},
				},
				new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Outgoing storage shares tile (-1,1) with the construction-incoming
							// spot above.
							coord = new FloorIntVector2(-1, 1),
							height = 2,
						},
					},
				},
			},

			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// The collector's home is the centre tile (0,1). The utility unit, the only
					// one marked isInitial, sits on (0,0), moved by -0.3 in x and 0.1 in y.
					unitTypeId = UnitID.RESOURCE_COLLECTOR,
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 1),
						subX = 0f,
						subY = 0f,
					},
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 0),
						subX = -0.3f,
						subY = 0.1f,
					},
				},
			},

			constructionSiteIdleLoc = new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(0, 1),
				subX = 0f,
				subY = 0f,
			},

			constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
			{
				new FloorIntVector2SubLocation
				{
					// Both construction workers stand on tile (0,1) at subY 0.4, mirrored at subX
					// ±0.3. The idle spot is the centre of that same tile.
					coord = new FloorIntVector2(0, 1),
					subX = 0.3f,
					subY = 0.4f,
				},
				new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(0, 1),
					subX = -0.3f,
					subY = 0.4f,
				},
			},
		};

		// The entry is added only once it is fully built, so the list never holds a half-filled
		// mine.
		buildings.Add(building);
	}
}
