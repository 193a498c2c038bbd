/*
 * Registers the Brewery's building definition in the shared Buildings.buildings list when the game
 * starts. One object initializer holds all of it: the footprint cells, the level-one construction
 * and production components, the storage slots and the unit positions. Nothing here is computed.
 * Every value is data that other code reads back from that list, so an edit here directly changes
 * the building's layout, costs or recipe. All coordinates are FloorIntVector2 cell offsets, and
 * the storage and unit coordinates reuse cells of the footprint.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BreweryInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static, parameterless method by itself when the runtime loads, so no game
    /// code calls it. It must stay static for the attribute to take effect.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // The shared list is fetched first, but the definition is added only at the end. The entry
        // therefore never appears half-built in the list.
        List<BuildingInfo> buildings = Buildings.buildings;

        // typeId BuildingID.Brewery is the value that identifies this entry among the others in
        // the list. category files it under Food_Production2.
        BuildingInfo buildingInfo = new BuildingInfo()
        {
            typeId = BuildingID.Brewery,
            category = Building.Category.Food_Production2,
            baseOffsets = new List<BuildingBaseOffset>()
            {
                new BuildingBaseOffset()
                {
                    // The footprint has twelve cells, with x from -2 to 1 and y from 0 to 2. Row
                    // y=0 occupies height 12, and rows y=1 and y=2 occupy 26. Only (-1,0) and
                    // (-2,0) set isPassable false. In row y=0, (0,0) is the only cell with no
                    // inaccessible direction; the other three each list SOUTH, and (1,0) and
                    // (-2,0) also close EAST and WEST respectively. Every cell in row y=2 lists
                    // NORTH.
                    coord = new FloorIntVector2(-1, 0),
                    isPassable = false,
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.SOUTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-2, 0),
                    isPassable = false,
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 26
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 26
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 26,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-2, 1),
                    heightOccupation = 26,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 26,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 2),
                    heightOccupation = 26,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 26,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-2, 2),
                    heightOccupation = 26,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST
                    }
                }
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
            {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo>()
                    {
                        new BuildingConstructionDataInfo()
                        {
                            // At level one, construction has time 120 and two ITEM costs: 10
                            // PLANKS and 15 STONE, for 25 items in total. This is the only Age key
                            // in the dictionary.
                            time = 120f,
                            costs = new List<Cost>()
                            {
                                new Cost()
                                {
                                    // Each Cost sets its type along with an item id and quantity.
                                    // Both costs here use Cost.Type.ITEM.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 10
                                },
                                new Cost()
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 15
                                }
                            },
                            requirements = new List<Requirement>()
                            {
                                new Requirement()
                                {
                                    // Each requirement is Tech_Researched, and its targetId holds
                                    // the ResearchID enum value cast to int. The list names two
                                    // techs, Cellarwork and Brewing.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = (int)ResearchID.Cellarwork
                                },
                                new Requirement()
                                {
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = (int)ResearchID.Brewing
                                }
                            }
                        },
                        new BuildingProductionDataInfo()
                        {
                            processTime = 10f,
                            displayProcessTime = 15f,
                            itemStackGroupsProduced = new List<ItemStackGroup>()
                            {
                                new ItemStackGroup()
                                {
                                    stacks = new List<ItemStack>()
                                    {
                                        new ItemStack()
                                        {
                                            // The output is one stack group holding a single stack
                                            // of 3 BEER. processTime is 10 and displayProcessTime
                                            // is 15, so the shown time and the process time are
                                            // separate values that can differ.
                                            itemTypeId = ItemID.BEER,
                                            quantity = 3
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>()
                            {
                                new BuildingProductionRequirement()
                                {
                                    // The inputs are 2 WHEAT and 2 WATER, which puts four input
                                    // items against three BEER out. activeDirtyType is set to
                                    // ANIMATION only on this production component.
                                    itemTypeId = ItemID.WHEAT,
                                    amount = 2
                                },
                                new BuildingProductionRequirement()
                                {
                                    itemTypeId = ItemID.WATER,
                                    amount = 2
                                }
                            },
                            activeDirtyType = EntityDirtyType.ANIMATION
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>()
            {
                new BuildingStorageConstructionIncomingDataInfo()
                {
                    // Six storage components follow, each with a single StorageOffset. Every
                    // coordinate they use is a footprint cell, so moving or removing a footprint
                    // cell means checking these offsets too.
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Incoming construction goods go to (1,0) with height 3.
                            coord = new FloorIntVector2(1, 0),
                            height = 3
                        }
                    }
                },
                new BuildingStorageConstructionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // The construction store is at (1,2) with height 10, the tallest of
                            // the six.
                            coord = new FloorIntVector2(1, 2),
                            height = 10
                        }
                    }
                },
                new BuildingStorageIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Ordinary incoming goods use (-1,0) and outgoing goods use (-2,0),
                            // both with height 3. These are the two cells marked impassable in the
                            // footprint.
                            coord = new FloorIntVector2(-1, 0),
                            height = 3
                        }
                    }
                },
                new BuildingStorageOutgoingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Outgoing goods sit on the west corner of the front row, next to the
                            // incoming cell.
                            coord = new FloorIntVector2(-2, 0),
                            height = 3
                        }
                    }
                },
                new BuildingStorageProductionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Production input sits in corner cell (-2,2) with height 3.
                            // centreOffset (0.35, -0.25) shifts it within that cell, and
                            // slotOffset is 0.
                            coord = new FloorIntVector2(-2, 2),
                            height = 3,
                            slotOffset = 0f,
                            centreOffset = new FloorVector2(0.35f, -0.25f)
                        }
                    }
                },
                new BuildingStorageProductionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // The production store at (0,2) has height 1, the smallest of the six.
                            coord = new FloorIntVector2(0, 2),
                            height = 1
                        }
                    }
                }
            },
            unitPositions = new List<UnitPositionInfo>()
            {
                new UnitPositionInfo()
                {
                    // The single DEFAULT_WORKER has its home and work positions in the same cell,
                    // (0,1), told apart by sub-cell offsets: home at (0.4, 0) and work at (-0.2,
                    // 0.2). The three UTILITY entries set isInitial true and give only
                    // homeLayerOffset. All three are in cell (0,0), with distinct sub-positions
                    // (-0.25, 0.4), (0.25, 0.4) and (0.4, -0.3) so they do not overlap.
                    unitTypeId = UnitID.DEFAULT_WORKER,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = 0.4f,
                        subY = 0f
                    },
                    workLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = -0.2f,
                        subY = 0.2f
                    }
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = -0.25f,
                        subY = 0.4f
                    }
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.25f,
                        subY = 0.4f
                    }
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.4f,
                        subY = -0.3f
                    }
                }
            }
        };

        // Add appends to the end of the list, so the Brewery's index depends on how many
        // definitions were added before this method ran.
        buildings.Add(buildingInfo);
    }
}
