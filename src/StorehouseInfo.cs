/*
 * Registers the data for the standard storage building when the game starts. A static method fills
 * a BuildingInfo with a 3-by-3 footprint, the same first-age recipe as the huge storehouse,
 * storage stacks and three utility unit home spots. It then appends the record to
 * Buildings.buildings. Unlike the huge variant, it sets zzz_maxFlags, defines no custom entrances
 * and leaves isAvailable untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// OnInit fills a plain BuildingInfo, not an instance of this subclass, so the class only hosts the
/// registration.
/// </summary>
[Serializable]
public class StorehouseInfo : BuildingInfo
{	
	/// <summary>
	/// Unity calls this on runtime load; no code here calls it.
	/// </summary>
	[RuntimeInitializeOnLoadMethod()]
	static void OnInit()
	{
		List<BuildingInfo> buildings = Buildings.buildings;
		BuildingInfo info = new BuildingInfo()
		{
			typeId = BuildingID.Storehouse,
            category = Building.Category.Storage
        };

		// Columns -1 to 1 and rows 0 to 2, heightOccupation 10 each. Five tiles are impassable:
		// (1,0), (-1,1), (1,1), (-1,2) and (1,2). Tile (-1,0) blocks SOUTH and WEST like a corner
		// but leaves isPassable unset. (0,0) sets nothing, so the south side is open only at
		// (0,0), while row 2 blocks NORTH across its full width.
		info.baseOffsets = new List<BuildingBaseOffset>()
		{
			//Row 0
			new BuildingBaseOffset(){coord = new FloorIntVector2(0, 0), heightOccupation = 10},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(-1, 0),
				inaccessibleDirections = new List<FloorIntVector2>()
				{
					FloorIntVector2.SOUTH,
					FloorIntVector2.WEST
				},
                heightOccupation = 10
            },
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(1, 0),
				isPassable = false,
				inaccessibleDirections = new List<FloorIntVector2>()
				{
					FloorIntVector2.SOUTH,
					FloorIntVector2.EAST
				},
                heightOccupation = 10
            },

			//Row 1
			new BuildingBaseOffset(){coord = new FloorIntVector2(0, 1), heightOccupation = 10},
			new BuildingBaseOffset(){coord = new FloorIntVector2(-1, 1), isPassable = false, heightOccupation = 10},
			new BuildingBaseOffset(){coord = new FloorIntVector2(1, 1), isPassable = false, heightOccupation = 10},

			//Row 2
			new BuildingBaseOffset(){
				coord = new FloorIntVector2(0, 2),
				inaccessibleDirections = new List<FloorIntVector2>()
				{
					FloorIntVector2.NORTH
				},
                heightOccupation = 10
            },
			new BuildingBaseOffset(){
				coord = new FloorIntVector2(-1,2),
				isPassable = false,
				inaccessibleDirections = new List<FloorIntVector2>()
				{
					FloorIntVector2.NORTH,
					FloorIntVector2.WEST
				},
                heightOccupation = 10
            },
			new BuildingBaseOffset(){
				coord = new FloorIntVector2(1, 2),
				isPassable = false,
				inaccessibleDirections = new List<FloorIntVector2>()
				{
					FloorIntVector2.NORTH,
					FloorIntVector2.EAST
				},
                heightOccupation = 10
            },
		};

        //Ages
        info.ageComponentsDict = new()
        {
            {
                Age.LEVEL_1, new() //Stone Age
                {
                    new BuildingConstructionDataInfo() //Construction Data
                    {
                        // Construction takes time 30 and costs 2 LOGS plus 4 STONE, matching the
                        // huge storehouse.
                        time = 30f,
                        costs = new()
                        {
                            new Cost()
                            {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.LOGS,
                                quantity = 2,
                            },
                            new Cost()
                            {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.STONE,
                                quantity = 4
                            }
                        },
                    }
                }
            },
        };

        // Set to 2 here; the huge storehouse never assigns zzz_maxFlags.
        info.zzz_maxFlags = 2;

        //Default Components
        info.componentInfos = new()
        {
            new BuildingStorageConstructionIncomingDataInfo()
            {
                // Incoming construction materials stack at (1,0) with height 3 and construction
                // storage at (0,1) with height 20, the same tiles and heights as the huge variant.
                storageOffsets = new()
                {
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 0),
                        height = 3
                    },
                }
            },
            new BuildingStorageConstructionDataInfo()
            {
                storageOffsets = new()
                {
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(0, 1),
                        height = 20
                    },
                }
            },
			new BuildingStorageTemporaryDataInfo()
			{
                isStorehouse = true,
                isAllowedRules = true,
                defaultMode = BuildingStorageData.DefaultMode.NOTHING,
                storageOffsets = new()
				{
					new StorageOffset()
					{
						// The five temporary stacks sit exactly on the five impassable tiles, each
						// with height 2 against 3 in the huge variant. centreOffset leans towards
						// the middle: x is +0.15 in column -1 and -0.15 in column 1, and y is
						// +0.15 in row 0 and -0.15 in row 2. So (1,2) gets (-0.15, -0.15).
						coord = new FloorIntVector2(1, 0),
						height = 2,
						slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, 0.15f)
                    },
					new StorageOffset()
					{
						coord = new FloorIntVector2(-1, 1),
						height = 2,
						slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0.15f, 0)
                    },
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 1),
						height = 2,
						slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, 0)
                    },
					new StorageOffset()
					{
						coord = new FloorIntVector2(-1, 2),
						height = 2,
						slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0.15f, -0.15f)
                    },
					new StorageOffset()
					{
						coord = new FloorIntVector2(1, 2),
						height = 2,
						slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, -0.15f)
                    },
                }
            }
        };

        // Three UTILITY units start with the building and share home tile (-1,0), the corner tile
        // that is neither marked impassable nor used for storage, at sub-offsets (0.1,-0.1),
        // (-0.15,0.25) and (0.3,0.2).
        info.unitPositions = new()
        {
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(-1,0),
                    subX = 0.1f,
                    subY = -0.1f
                }
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(-1,0),
                    subX = -0.15f,
                    subY = 0.25f
                }
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(-1,0),
                    subX = 0.3f,
                    subY = 0.2f
                }
            },
        };

        // The record is appended last, once every field has been set.
        buildings.Add(info);
    }
}
