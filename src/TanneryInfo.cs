/*
 * Describes the tannery, a 3-by-3 production building that turns hide and salt into leather, and
 * adds it to Buildings.buildings when Unity runs the load hook below. Construction and production
 * data sit together under Age.LEVEL_1 in ageComponentsDict, while the storage components in
 * componentInfos are not keyed by age. The record also places one worker, two utility units, and a
 * construction-site idle spot and work spot.
 */
using System.Collections.Generic;


using UnityEngine;

public class TanneryInfo : BuildingInfo
{
	[ RuntimeInitializeOnLoadMethod ]
	static void OnInit ()
	{
		var buildings = Buildings.buildings;

		var info = new BuildingInfo();
		info.typeId = BuildingID.Tannery;
		info.category = Building.Category.Item_Production;

		// Only (0,0), (0,1) and (1,1) leave isPassable unset, forming a walkable path from the
		// south edge; the other six tiles are impassable. Every tile has heightOccupation 12.
		info.baseOffsets = new List<BuildingBaseOffset>()
		{
			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 0), heightOccupation = 12, isPassable = false },
			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 0), heightOccupation = 12, isPassable = false },
			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 1), heightOccupation = 12, isPassable = false },
			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 1), heightOccupation = 12 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 1), heightOccupation = 12 },
			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 2), heightOccupation = 12, isPassable = false },
			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 2), heightOccupation = 12, isPassable = false },
			new BuildingBaseOffset() { coord = new FloorIntVector2(1, 2), heightOccupation = 12, isPassable = false },
		};

		info.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
		{
			{
				Age.LEVEL_1,
				new List<EntityDataComponentInfo>()
				{
					new BuildingConstructionDataInfo()
					{
						// The build takes time 120 and 10 each of planks, stone and bricks, and it
						// requires BRICKWORK_1.
						time = 120,
						costs = new List<Cost>()
						{
							new Cost()
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.PLANKS,
								quantity = 10,
							},
							new Cost()
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.STONE,
								quantity = 10,
							},
							new Cost()
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.BRICKS,
								quantity = 10,
							},
						},
						requirements = new List<Requirement>()
						{
							new Requirement()
							{
								type = Requirement.Type.Tech_Researched,
								targetId = (int)TechID.BRICKWORK_1,
							},
						},
					},
					new BuildingProductionDataInfo()
					{
						processTime = 13.5f,
						itemRequirements = new List<BuildingProductionRequirement>()
						{
							new BuildingProductionRequirement()
							{
								// One cycle uses 1 hide and 1 salt and yields 1 leather in stack
								// group id 0. processTime is 13.5, while displayProcessTime is set
								// separately to 15.
								itemTypeId = ItemID.HIDE,
								amount = 1,
							},
							new BuildingProductionRequirement()
							{
								itemTypeId = ItemID.SALT,
								amount = 1,
							},
						},
						
						displayProcessTime = 15,
						
						itemStackGroupsProduced = new List<ItemStackGroup>()
						{
							new ItemStackGroup()
							{
								id = 0,
								stacks = new List<ItemStack>()
								{
									new ItemStack()
									{
										itemTypeId = ItemID.LEATHER,
										quantity = 1,
									},
								},
							},
						},
					},
				}
			},
		};
		info.componentInfos = new List<EntityDataComponentInfo>()
		{
			new BuildingStorageConstructionIncomingDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 0),
						height = 3,
					},
				},
			},
			new BuildingStorageConstructionDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						coord = new FloorIntVector2(0, 1),
						height = 10,
					},
				},
			},
			new BuildingStorageIncomingDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						// Incoming items use (-1,0). Outgoing items use (1,0), the same tile as
						// the construction-incoming store.
						coord = new FloorIntVector2(-1, 0),
						height = 3,
					},
				},
			},
			new BuildingStorageOutgoingDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 0),
						height = 2,
					},
				},
			},
			new BuildingStorageProductionIncomingDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						// Both production stores share tile (1,2), each one stack high.
						coord = new FloorIntVector2(1, 2),
						height = 1,
					},
				},
			},
			new BuildingStorageProductionDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 2),
						height = 1,
					},
				},
			},
		};

		info.unitPositions = new List<UnitPositionInfo>()
		{
			new UnitPositionInfo()
			{
				// The worker is not present initially. It is homed on (0,1) and works at subY 0.4
				// on (1,1); both are walkable tiles.
				unitTypeId = UnitID.DEFAULT_WORKER,
				isInitial = false,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 1),
					subX = -0.1f,
					subY = 0.1f,
				},
				workLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(1, 1),
					subX = 0,
					subY = 0.4f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 0),
					subX = 0.2f,
					subY = 0,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 0),
					subX = 0,
					subY = -0.3f,
				},
			},
		};

		// The construction-site idle spot is the centre of (0,1), and the single worker
		// sub-location is 0.2 further along y on the same tile.
		info.constructionSiteIdleLoc = new FloorIntVector2SubLocation()
		{
			coord = new FloorIntVector2(0, 1),
			subX = 0,
			subY = 0,
		};
		info.constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>()
		{
			new FloorIntVector2SubLocation()
			{
				coord = new FloorIntVector2(0, 1),
				subX = 0,
				subY = 0.2f,
			},
		};

		// Unlike the large storehouse, this record sets no isAvailable before it is registered.
		buildings.Add(info);
	}
}
