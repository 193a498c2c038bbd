/*
 * Describes the small storehouse and adds it to Buildings.buildings when Unity runs the load hook
 * below. The record covers a 2-by-2 footprint, a log construction cost with no tech requirement,
 * three storage components and two utility unit homes. It sets no heightOccupation, bot creation,
 * custom entrances or isAvailable.
 */
using System.Collections.Generic;


using UnityEngine;

public class StorehouseSmallInfo : BuildingInfo
{
	[ RuntimeInitializeOnLoadMethod ]
	static void OnInit ()
	{
		var buildings = Buildings.buildings;

		var info = new BuildingInfo();
		info.typeId = BuildingID.Storehouse_Small;
		info.category = Building.Category.Storage;

		// Tiles span x from -1 to 0 and y from 0 to 1. The left column is impassable. The right
		// column stays walkable but blocks its outer faces, so (0,0) blocks only EAST and leaves
		// its south face open.
		info.baseOffsets = new List<BuildingBaseOffset>()
		{
			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 0), inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.EAST }, },
			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 0), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH, FloorIntVector2.WEST }, },

			new BuildingBaseOffset() { coord = new FloorIntVector2(0, 1), inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH, FloorIntVector2.EAST }, },
			new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH, FloorIntVector2.WEST }, },
		};

		// At LEVEL_1 the build takes time 15 and 3 logs, with no requirements list.
		info.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
		{
			{
				Age.LEVEL_1,
				new List<EntityDataComponentInfo>()
				{
					new BuildingConstructionDataInfo()
					{
						time = 15,
						costs = new List<Cost>()
						{
							new Cost()
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.LOGS,
								quantity = 3,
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
						coord = new FloorIntVector2(-1, 0),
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
						height = 20,
					},
				},
			},
			new BuildingStorageTemporaryDataInfo()
			{
				storageOffsets = new List<StorageOffset>()
				{
					new StorageOffset()
					{
						// Two temporary slots of height 2 sit on the left column. A centreOffset x
						// of +0.15 moves the stacks toward the walkable column, and a y of +0.15
						// or -0.15 moves each toward the building's middle.
						coord = new FloorIntVector2(-1, 0),
						height = 2,
						
						slotOffset = 0.15f,
						centreOffset = new FloorVector2(0.15f, 0.15f),
					},
					new StorageOffset()
					{
						coord = new FloorIntVector2(-1, 1),
						height = 2,
						
						slotOffset = 0.15f,
						centreOffset = new FloorVector2(0.15f, -0.15f),
					},
				},
				isStorehouse = true,
				isAllowedRules = true,
				
				defaultMode = BuildingStorageData.DefaultMode.NOTHING,
			},
		};

		info.unitPositions = new List<UnitPositionInfo>()
		{
			new UnitPositionInfo()
			{
				// Both utility units start present on tile (0,0), at subY +0.25 and -0.25.
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 0),
					subX = 0.15f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo()
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 0),
					subX = 0.15f,
					subY = -0.25f,
				},
			},
		};

		buildings.Add(info);
	}
}
