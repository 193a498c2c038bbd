/*
 * Registers three building definitions, for BuildingID.Flour_Mill, BuildingID.Forestry and
 * BuildingID.Glassworks. Each is appended as one BuildingInfo to the shared Buildings.buildings
 * list by a static method that Unity runs at load. Each definition is a single object initializer
 * with footprint tiles as offsets from the (0,0) origin, Age.LEVEL_1 components for construction
 * and production, storage components that do not depend on age, and unit slots.
 * GenericBuildingInfo holds building-wide tuning floats with a binary encoder. Its Deserialise
 * must read fields in the same order Serialise writes them, and it reads two of them only for
 * newer bundle versions.
 */
using UnityEngine;
using System.Collections.Generic;

using static Game;

/// <summary>
/// Serves only as a host for the load-time registration below; OnInit builds a plain BuildingInfo,
/// not a FlourMillInfo instance.
/// </summary>
public class FlourMillInfo : BuildingInfo
{
	/// <summary>
	/// Unity invokes this private static method once at load through the attribute; nothing in this
	/// code calls it directly, so without the attribute the flour mill would never be added.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// b refers to the shared list itself, so the Add below changes the global registry rather
		// than a copy.
		var b = Buildings.buildings;
		// The footprint is 3x3 tiles, with x from -1 to 1 and y from 0 to 2. The four side tiles
		// at y 1 and 2 are impassable, leaving the middle column and the whole y=0 row open.
		// Height occupation follows the rows: 12 at y=0, 40 at y=1 and 29 at y=2.
		var buildingInfo = new BuildingInfo()
		{
			typeId = BuildingID.Flour_Mill,
			category = Building.Category.Food_Production2,
			baseOffsets = new List<BuildingBaseOffset>() {
					new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
					new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), heightOccupation = 40 },
					new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), heightOccupation = 29 },
					new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), heightOccupation = 12 },
					new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), heightOccupation = 40, isPassable = false },
					new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), heightOccupation = 29, isPassable = false },
					new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0), heightOccupation = 12 },
					new BuildingBaseOffset { coord = new FloorIntVector2(-1, 1), heightOccupation = 40, isPassable = false },
					new BuildingBaseOffset { coord = new FloorIntVector2(-1, 2), heightOccupation = 29, isPassable = false },
				},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
			{{ Age.LEVEL_1,
				new List<EntityDataComponentInfo>() {
					new BuildingConstructionDataInfo
					{
						time = 120f,
						costs = new List<Cost>() {
							new Cost {
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.PLANKS,
								quantity = 10
							},
							new Cost {
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.STONE,
								quantity = 10
							}
						},
						requirements = new List<Requirement>() {
							new Requirement
							{
								type = Requirement.Type.Tech_Researched,
								targetId = 50
							},
							new Requirement
							{
								type = Requirement.Type.Tech_Researched,
								targetId = 105
							},
						},
					},
					new BuildingProductionDataInfo
					{
						processTime = 26f,
						displayProcessTime = 30f,
						itemStackGroupsProduced = new List<ItemStackGroup>() {
							new ItemStackGroup() {
								// A single group with a single stack, so each cycle yields exactly
								// 4 flour.
								stacks = new List<ItemStack>() {
									new ItemStack { itemTypeId = ItemID.FLOUR, quantity = 4 }
								}
							},
						},
						itemRequirements = new List<BuildingProductionRequirement>() {
							new BuildingProductionRequirement {
								// With 4 wheat required and 4 flour produced, the mill converts
								// one for one; for example, 12 wheat gives 12 flour over three
								// cycles.
								itemTypeId = ItemID.WHEAT,
								amount = 4
							},
						},
						activeDirtyType = EntityDirtyType.ANIMATION,
					},
				}
			}},
			componentInfos = new List<EntityDataComponentInfo>()
			{
				new BuildingStorageConstructionIncomingDataInfo {
					// Several storage roles share tiles. Construction-incoming (height 3) and
					// outgoing (height 2) both sit at (-1,0), and production-incoming and
					// production are identical at (0,2).
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 3 }
					}
				},
				new BuildingStorageConstructionDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(0, 1), height = 10 }
					}
				},
				new BuildingStorageIncomingDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(1, 0), height = 2 }
					}
				},
				new BuildingStorageOutgoingDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 2 }
					}
				},
				new BuildingStorageProductionIncomingDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(0, 2), height = 1, slotOffset = 0f }
					}
				},
				new BuildingStorageProductionDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset { coord = new FloorIntVector2(0, 2), height = 1, slotOffset = 0f }
					}
				},
			},
			unitPositions = new List<UnitPositionInfo>()
			{
				new UnitPositionInfo
				{
					// The worker's home and work offsets are the same point, 0.2 below the centre
					// of tile (0,1). The two initial utility units share tile (0,0) at x -0.2 and
					// +0.2, so they stand 0.4 apart.
					unitTypeId = UnitID.DEFAULT_WORKER,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = 0f, subY = -0.2f },
					workLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = 0f, subY = -0.2f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 0), subX = -0.2f, subY = 0f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 0), subX = 0.2f, subY = 0f }
				},
			}
		};

		// Add appends without checking for an existing entry with the same typeId.
		b.Add(buildingInfo);
	}
}
/// <summary>
/// Like FlourMillInfo, this class only hosts the load-time registration; the object added is a
/// plain BuildingInfo.
/// </summary>
public class ForestryInfo : BuildingInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		var b = Buildings.buildings;
		var buildingInfo = new BuildingInfo()
		{
			typeId = BuildingID.Forestry,
			category = Building.Category.Resource_Collection,
			baseOffsets = new List<BuildingBaseOffset>()
			{
				new BuildingBaseOffset
				{
					// The footprint is six tiles, with x from -1 to 1 and y from 0 to 1; no tile
					// sets isPassable to false, unlike the other two buildings. Each tile lists
					// its own blocked directions. For example, (1,0) blocks north, east and south,
					// leaving only west open, while the origin's empty list blocks none.
					coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2>(),
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST,
						FloorIntVector2.SOUTH,
					},
					heightOccupation = 8,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH,
					},
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.WEST,
						FloorIntVector2.EAST,
					},
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST,
					},
					heightOccupation = 8,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.WEST,
					},
					heightOccupation = 12,
				},
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
					Age.LEVEL_1,
					new List<EntityDataComponentInfo>()
					{
						new BuildingConstructionDataInfo
						{
							// Construction is quick and cheap: 10 time units and 2 logs, with
							// energyCost set explicitly to 0 and no tech requirements listed,
							// unlike the other two buildings.
							time = 10f,
							costs = new List<Cost>
							{
								new Cost
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.LOGS,
									quantity = 2
								}
							},
							energyCost = 0
						},
						new BuildingProductionForestryDataInfo
						{
							processTime = 10f,
							additionalTime = 5f,
							miscCatProduced = MiscellaneousCategory.TREES,
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement
								{
									// This requirement names a miscellaneous category, SEEDS,
									// instead of an item type, and leaves amount unset, unlike the
									// item requirements of the other buildings.
									miscCatTypeId = MiscellaneousCategory.SEEDS,
								}
							},
							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									// Output is one sapling per cycle in group id 0, the only
									// group here, while miscCatProduced separately marks the TREES
									// category.
									id = 0,
									stacks = new List<ItemStack>
									{
										new ItemStack
										{
											itemTypeId = ItemID.SAPLING,
											quantity = 1,
										}
									}
								},
							},
							plantableFloraSpecs = new List<BuildingProductionForestryDataPlantableFloraSpec>
							{
								new BuildingProductionForestryDataPlantableFloraSpec {
									floraTypeId = FloraID.CYPRESS_TREE
								},
								new BuildingProductionForestryDataPlantableFloraSpec {
									floraTypeId = FloraID.FIR_TREE
								},
								new BuildingProductionForestryDataPlantableFloraSpec {
									floraTypeId = FloraID.PALM_TREE
								},
								new BuildingProductionForestryDataPlantableFloraSpec {
									floraTypeId = FloraID.CACTUS_TREE
								},
								new BuildingProductionForestryDataPlantableFloraSpec {
									floraTypeId = FloraID.SNOWMAN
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
							// Forestry has only the two construction storages:
							// construction-incoming at (1,0) with height 3, and construction at
							// (-1,1) with height 10. There are no production, incoming or outgoing
							// storages, and BuildingPriorityLayersDataInfo appears only in this
							// building.
							coord = new FloorIntVector2(1, 0),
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
							coord = new FloorIntVector2(-1, 1),
							height = 10
						}
					}
				},
			},
			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// The forester has a home offset but no work offset, unlike the flour mill
					// worker and the blacksmith. The single initial utility unit sits on (1,0),
					// the tile that also holds the construction-incoming storage.
					unitTypeId = UnitID.FORESTER,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 0), subX = 0f, subY = 0f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(1, 0), subX = 0f, subY = 0f }
				},
			}
		};

		// Same unchecked append as the flour mill registration.
		b.Add(buildingInfo);
	}
}
/// <summary>
/// The binary layout is four consecutive floats in declaration order: the AI distance factor, the
/// fixed distance amount, the deploy gap and the destruction time.
/// </summary>
public class GenericBuildingInfo : ISerialisable
{
	/// <summary>
	/// This is the only field left visible to Newtonsoft.Json; the three below are JsonIgnore and
	/// so appear only in the binary encoding.
	/// </summary>
	public float aiMilitaryBuildingMinimumDistanceFactor = 0.7f;

	[Newtonsoft.Json.JsonIgnore]
	public float zzz_militaryBuildingMinimumDistanceFixedAmount = 8f;
	[Newtonsoft.Json.JsonIgnore]
	public float zzz_deployUnitGap = 0.7f;	// Gap between units when being deployed out of a building
	[Newtonsoft.Json.JsonIgnore]
	public float zzz_buildingDestructionTime = 30f; // 30f

	/// <summary>
	/// Writes all four floats unconditionally, each call taking the current offset and returning
	/// the next one. It returns the offset just past the last value so the caller can chain further
	/// writes into the same buffer.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.aiMilitaryBuildingMinimumDistanceFactor, buffer, offset);
		offset = DataEncoder.Encode(this.zzz_militaryBuildingMinimumDistanceFixedAmount, buffer, offset);
		offset = DataEncoder.Encode(this.zzz_deployUnitGap, buffer, offset);
		offset = DataEncoder.Encode(this.zzz_buildingDestructionTime, buffer, offset);
		return offset;
	}

	/// <summary>
	/// Reads the floats back in the same order, but two of them only when
	/// Game.instance.currentBundleVersion is high enough; a skipped field keeps the value it
	/// already holds. Example: at version 300 it reads the factor, skips the fixed amount (still 8
	/// on a new object), then reads the gap and the destruction time, consuming three floats.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.aiMilitaryBuildingMinimumDistanceFactor, buffer, offset);
		// Bundles before version 434 do not contain this float, so reading it unconditionally
		// would shift every later field by one value.
		if (Game.instance.currentBundleVersion >= 434)
		{
			offset = DataEncoder.Decode(out this.zzz_militaryBuildingMinimumDistanceFixedAmount, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.zzz_deployUnitGap, buffer, offset);
		// Below 273 both gated floats are skipped and only two values are read. Because Serialise
		// always writes four, its output decodes fully only at version 434 or later.
		if (Game.instance.currentBundleVersion >= 273)
		{
			offset = DataEncoder.Decode(out this.zzz_buildingDestructionTime, buffer, offset);
		}
		// The returned offset points past the last float actually read, so it depends on the two
		// version checks.
		return offset;
	}
}
/// <summary>
/// Like the other Info classes, this class hosts the load-time registration of a plain
/// BuildingInfo.
/// </summary>
public class GlassworksInfo : BuildingInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		var b = Buildings.buildings;
		var buildingInfo = new BuildingInfo()
		{
			typeId = BuildingID.Glassworks,
			category = Building.Category.Item_Production,
			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// The footprint is two rows of three tiles, with x from -1 to 1 and y from 0
					// to 1. The four side tiles are impassable, leaving (0,0) and (0,1) open, and
					// the west column occupies height 19 against 12 for the rest.
					coord = new FloorIntVector2(0, 0),
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.SOUTH,
						FloorIntVector2.WEST,
					},
					heightOccupation = 19,
					isPassable = false,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.SOUTH,
						FloorIntVector2.EAST,
					},
					heightOccupation = 12,
					isPassable = false,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					heightOccupation = 12,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.WEST,
					},
					heightOccupation = 19,
					isPassable = false,
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST,
					},
					heightOccupation = 12,
					isPassable = false,
				},
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{Age.LEVEL_1,
					new List<EntityDataComponentInfo>()
					{
						new BuildingConstructionDataInfo
						{
							time = 120f,
							costs = new List<Cost>
							{
								new Cost
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.PLANKS,
									quantity = 6,
								},
								new Cost
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.STONE,
									quantity = 12,
								},
								new Cost
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.BRICKS,
									quantity = 6,
								}
							},
							requirements = new List<Requirement>
							{
								new Requirement
								{
									type = Requirement.Type.Tech_Researched,
									targetId = 51,
								},
								new Requirement
								{
									type = Requirement.Type.Tech_Researched,
									targetId = 57,
								},
							},
						},
						new BuildingProductionDataInfo
						{
							processTime = 13f,
							displayProcessTime = 15f,
							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									stacks = new List<ItemStack>
									{
										new ItemStack
										{
											itemTypeId = ItemID.GLASS,
											quantity = 1,
										},
									},
								},
							},
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement
								{
									// Each cycle takes 2 quartz and yields 1 glass, so 10 glass
									// needs 20 quartz.
									itemTypeId = ItemID.QUARTZ,
									amount = 2,
								},
							},
						},
						new BuildingFuelConsumptionDataInfo
						{
							fuelRequirements = new List<BuildingFuelConsumptionRequirement>
							{
								new BuildingFuelConsumptionRequirement
								{
									// Fuel is named by Item.Category.FUEL rather than by a
									// specific item id, at a rate of 2.0 per day; of the three
									// buildings, only the glassworks has this component.
									itemCategory = Item.Category.FUEL,
									usageRatePerDay = 2.0f,
								},
							},
						},
					}
				},
			},
			componentInfos = new List<EntityDataComponentInfo>
			{
				new BuildingStorageConstructionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(-1, 0),
							height = 3,
						}
					}
				},
				new BuildingStorageConstructionDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 1),
							height = 10,
						}
					}
				},
				new BuildingStorageIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(1, 0),
							height = 3,
						}
					}
				},
				new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(1, 1),
							height = 2,
						}
					}
				},
				new BuildingStorageProductionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// The production-incoming slot on (-1,1) is shifted within its tile by
							// centreOffset (0.4, -0.4). The blacksmith's work offset on the same
							// tile is (0.3, -0.4), close to that point.
							coord = new FloorIntVector2(-1, 1),
							height = 1,
							slotOffset = 0f,
							centreOffset = new FloorVector2(0.4f, -0.4f)
						}
					}
				},
				new BuildingStorageProductionDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Production storage shares tile (0,1) with construction storage, at
							// height 1 against 10.
							coord = new FloorIntVector2(0, 1),
							height = 1
						}
					}
				},
			},
			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// The blacksmith's home is on (0,1) and its work spot is on (-1,1), beside the
					// production-incoming slot. The two initial utility units both sit on (0,0),
					// at (-0.2, 0) and (-0.3, -0.3).
					unitTypeId = UnitID.BLACKSMITH,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = 0f, subY = 0.2f },
					workLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 1), subX = 0.3f, subY = -0.4f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 0), subX = -0.2f, subY = 0f },
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 0), subX = -0.3f, subY = -0.3f },
				},
			}
		};

		// Appended to the same shared list as the flour mill and forestry entries, again without a
		// duplicate check.
		b.Add(buildingInfo);
	}
}
