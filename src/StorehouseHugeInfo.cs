/*
 * Registers the data for a large storage building when the game starts. One static method fills a
 * BuildingInfo with a 7-by-5 tile footprint, a first-age construction recipe, storage stacks, four
 * entrance points and four utility unit home spots. It then appends that record to the shared
 * Buildings.buildings list. The class keeps no state of its own, and the append is the last step,
 * after every field is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class derives from BuildingInfo, but OnInit fills a plain BuildingInfo rather than an
/// instance of this type, so the class only hosts the start-up registration.
/// </summary>
[Serializable]
public class StorehouseHugeInfo : BuildingInfo
{	
	/// <summary>
	/// Unity runs this static method by itself when the game loads at runtime, which is how the
	/// record reaches Buildings.buildings without any caller in this code.
	/// </summary>
	[RuntimeInitializeOnLoadMethod()]
	static void OnInit()
	{
		// Local reference to the shared registry list; the new record is appended to it only after
		// all of its fields are assigned below.
		List<BuildingInfo> buildings = Buildings.buildings;
		// typeId identifies this record among the others in the registry, and category places it
		// with the storage buildings.
		BuildingInfo info = new BuildingInfo()
		{
			typeId = BuildingID.Storehouse_Huge,
            category = Building.Category.Storage
        };

		// The footprint spans columns -3 to 3 and rows 0 to 4, 35 tiles, each with
		// heightOccupation 10. In rows 0, 1, 3 and 4, columns -3, -1, 1 and 3 are impassable,
		// while columns -2, 0, 2 and all of row 2 leave isPassable unset, forming lanes. Blocked
		// sides are SOUTH on row 0, NORTH on row 4, WEST on column -3 and EAST on column 3, with
		// corners blocking two. Column 0 and row 2 set none, which leaves the gaps the custom
		// entrances use.
		info.baseOffsets = new List<BuildingBaseOffset>()
		{
			//Row 0
			new BuildingBaseOffset(){coord = new FloorIntVector2(0, 0), heightOccupation = 10},
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(-1, 0),
                isPassable = false,
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset() 
            {
                coord = new FloorIntVector2(-2, 0),
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(-3, 0),
                isPassable = false,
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
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset() 
            {
                coord = new FloorIntVector2(2, 0),
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(3, 0),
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
            new BuildingBaseOffset(){coord = new FloorIntVector2(-1, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(-2, 1), inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(-3, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.WEST }, heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(1, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(2, 1), inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(3, 1), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.EAST }, heightOccupation = 10},

            //Row 2
            new BuildingBaseOffset(){coord = new FloorIntVector2(0, 2), heightOccupation = 10},
			new BuildingBaseOffset(){coord = new FloorIntVector2(-1, 2), heightOccupation = 10},
			new BuildingBaseOffset(){coord = new FloorIntVector2(-2, 2), heightOccupation = 10},
			new BuildingBaseOffset(){coord = new FloorIntVector2(-3, 2), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(1, 2), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(2, 2), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(3, 2), heightOccupation = 10},

            //Row 3
            new BuildingBaseOffset(){coord = new FloorIntVector2(0, 3), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(-1, 3), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(-2, 3), inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(-3, 3), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.WEST }, heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(1, 3), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(2, 3), inaccessibleDirections = new List<FloorIntVector2>(), heightOccupation = 10},
            new BuildingBaseOffset(){coord = new FloorIntVector2(3, 3), isPassable = false, inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.EAST }, heightOccupation = 10},

            //Row 4
            new BuildingBaseOffset(){coord = new FloorIntVector2(0, 4), heightOccupation = 10},
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(-1, 4),
                isPassable = false,
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(-2, 4),
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(-3, 4),
                isPassable = false,
                inaccessibleDirections = new List<FloorIntVector2>()
                {
                    FloorIntVector2.NORTH,
                    FloorIntVector2.WEST
                },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(1, 4),
                isPassable = false,
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(2, 4),
                inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH },
                heightOccupation = 10
            },
            new BuildingBaseOffset()
            {
                coord = new FloorIntVector2(3, 4),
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
                        // Only Age.LEVEL_1 has an entry, so this single construction step, time 30
                        // with the two costs below, is all the age table defines for the building.
                        time = 30f,
                        costs = new()
                        {
                            new Cost()
                            {
                                // Both costs are ITEM costs given by item id and quantity: 2 LOGS
                                // plus 4 STONE, the same recipe as the standard storehouse.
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

        //Default Components
        info.componentInfos = new()
        {
            new BuildingStorageConstructionIncomingDataInfo()
            {
                // Incoming construction materials get one stack at tile (1,0) with height 3; the
                // same tile also appears in the temporary storage list below.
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
                        // The construction storage sits on tile (0,1) in the central column, which
                        // sets no isPassable value, and has height 20 against 3 for every other
                        // stack here.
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
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // The 16 temporary stacks cover exactly the 16 impassable footprint tiles:
                        // columns -3, -1, 1 and 3 in rows 0, 1, 3 and 4. Each has height 3 and
                        // slotOffset 0.2. The sign of centreOffset points towards the footprint's
                        // middle column and row. x is +0.15 in column -3, -0.15 in column 3 and 0
                        // in columns -1 and 1. y is +0.15 in row 0, -0.15 in row 4 and 0 in rows 1
                        // and 3. So (-3,0) gets (0.15, 0.15) and (3,4) gets (-0.15, -0.15).
                        coord = new FloorIntVector2(-3, 0),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0.15f, 0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-3, 1),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0.15f, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-3, 3),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0.15f, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-3, 4),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0.15f, -0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 0),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, 0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 1),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 3),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 4),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, -0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-1, 0),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, 0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-1, 1),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-1, 3),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(-1, 4),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(0, -0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(3, 0),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, 0.15f)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(3, 1),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(3, 3),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, 0)
                    },
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(3, 4),
                        height = 3,
                        slotOffset = 0.2f,
                        centreOffset = new FloorVector2(-0.15f, -0.15f)
                    },
                },
            }
        };

        //Custom Entrances
        info.customEntranceDirections = new()
        {
            new FloorIntVector2Direction()
            {
                // Each entrance pairs a tile outside the footprint with a step direction, and
                // coord plus dir gives the edge tile it enters: (0,-1)+(0,1)=(0,0),
                // (0,5)+(0,-1)=(0,4), (-4,2)+(1,0)=(-3,2), (4,2)+(-1,0)=(3,2). These four tiles,
                // one in the middle of each side, are the edge tiles whose offsets block no
                // direction.
                coord = new FloorIntVector2(0,-1),
                dir = new FloorIntVector2(0,1)
            },
            new FloorIntVector2Direction()
            {
                coord = new FloorIntVector2(0,5),
                dir = new FloorIntVector2(0,-1)
            },
            new FloorIntVector2Direction()
            {
                coord = new FloorIntVector2(-4,2),
                dir = new FloorIntVector2(1,0)
            },
            new FloorIntVector2Direction()
            {
                coord = new FloorIntVector2(4,2),
                dir = new FloorIntVector2(-1,0)
            }
        };

        // Four UTILITY units start with the building and share home tile (0,2), the centre of the
        // footprint. Sub-offsets of ±0.25 in x and y put one in each quadrant of that tile.
        info.unitPositions = new()
        {
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(0,2),
                    subX = -0.25f,
                    subY = 0.25f
                }
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(0,2),
                    subX = 0.25f,
                    subY = 0.25f
                }
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(0,2),
                    subX = 0.25f,
                    subY = -0.25f
                }
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(0,2),
                    subX = -0.25f,
                    subY = -0.25f
                }
            },
        };

        // isAvailable is set false after every other field; the standard storehouse record never
        // assigns this field.
        info.isAvailable = false;

        // Appending is the final step, so the list gains the record with all its fields already
        // filled; each run of OnInit adds one more entry.
        buildings.Add(info);
    }
}
