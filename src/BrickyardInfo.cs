/*
 * Registers the Brickyard's building definition in the shared Buildings.buildings list at game
 * start, in one object initializer. It describes a three-by-three footprint, level-one
 * construction, a production recipe that turns CLAY into BRICKS, and a fuel consumption component
 * that the Brewery's definition lacks. Storage slots and unit positions follow, all placed on
 * footprint cells. Nothing is computed, so each value is read as-is by the code that consumes the
 * list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BrickyardInfo : BuildingInfo
{
    /// <summary>
    /// Unity runs this static method by itself when the runtime loads, so nothing in game code has
    /// to call it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // The list is read once, and the finished definition is appended only after the whole
        // initializer has built it.
        List<BuildingInfo> buildings = Buildings.buildings;

        // typeId BuildingID.Brickyard identifies the entry, and category places it under
        // Item_Production.
        BuildingInfo buildingInfo = new BuildingInfo()
        {
            typeId = BuildingID.Brickyard,
            category = Building.Category.Item_Production,
            baseOffsets = new List<BuildingBaseOffset>()
            {
                new BuildingBaseOffset()
                {
                    // The footprint is nine cells, with x from -1 to 1 and y from 0 to 2, all
                    // occupying height 12. Only (-1,0) and (1,0) set isPassable false. In row y=0,
                    // (0,0) is the only cell that lists no inaccessible direction, while its two
                    // neighbours close SOUTH and their outer side. Every cell in row y=2 lists
                    // NORTH, and the two corners there also list WEST or EAST.
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.NORTH
                    }
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.NORTH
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
                            // At level one, construction has time 60 and costs 6 PLANKS plus 8
                            // STONE, 14 items in total. That is about half the Brewery's 120 and
                            // 25.
                            time = 60f,
                            costs = new List<Cost>()
                            {
                                new Cost()
                                {
                                    // Both costs use Cost.Type.ITEM with an item id and quantity.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 6
                                },
                                new Cost()
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 8
                                }
                            },
                            requirements = new List<Requirement>()
                            {
                                new Requirement()
                                {
                                    // There are two Tech_Researched requirements, with each
                                    // targetId being the ResearchID cast to int: Cellarwork and
                                    // Masonry.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = (int)ResearchID.Cellarwork
                                },
                                new Requirement()
                                {
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = (int)ResearchID.Masonry
                                }
                            }
                        },
                        new BuildingProductionDataInfo()
                        {
                            processTime = 14f,
                            displayProcessTime = 15f,
                            itemStackGroupsProduced = new List<ItemStackGroup>()
                            {
                                new ItemStackGroup()
                                {
                                    // The output is one group with a single stack.
                                    stacks = new List<ItemStack>()
                                    {
                                        new ItemStack()
                                        {
                                            // Each recipe entry yields 1 BRICKS. processTime is 14
                                            // and displayProcessTime is 15, so the two values are
                                            // close here but still separate.
                                            itemTypeId = ItemID.BRICKS,
                                            quantity = 1
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>()
                            {
                                new BuildingProductionRequirement()
                                {
                                    // The only input is 1 CLAY, a one-to-one ratio with the BRICKS
                                    // produced. Unlike the Brewery, no activeDirtyType is set
                                    // here.
                                    itemTypeId = ItemID.CLAY,
                                    amount = 1
                                }
                            }
                        },
                        new BuildingFuelConsumptionDataInfo()
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>()
                            {
                                new BuildingFuelConsumptionRequirement()
                                {
                                    // Fuel is matched by item category FUEL rather than a specific
                                    // item id, at usageRatePerDay 2.
                                    itemCategory = Item.Category.FUEL,
                                    usageRatePerDay = 2f
                                }
                            }
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>()
            {
                new BuildingStorageConstructionIncomingDataInfo()
                {
                    // Each of the six storage components lists one StorageOffset, and several
                    // components share a cell. Changing one coordinate can therefore split or
                    // merge slots that other components use.
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Incoming construction goods use (-1,0) with height 3.
                            coord = new FloorIntVector2(-1, 0),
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
                            // The construction store uses (1,0) with height 10.
                            coord = new FloorIntVector2(1, 0),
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
                            // Ordinary incoming goods share cell (-1,0) and height 3 with the
                            // incoming construction goods.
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
                            // Outgoing goods share cell (1,0) with the construction store, but
                            // with height 2.
                            coord = new FloorIntVector2(1, 0),
                            height = 2
                        }
                    }
                },
                new BuildingStorageProductionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Production input sits at (1,1) with height 1. centreOffset (0, 0.3)
                            // shifts it within the cell.
                            coord = new FloorIntVector2(1, 1),
                            height = 1,
                            slotOffset = 0f,
                            centreOffset = new FloorVector2(0f, 0.3f)
                        }
                    }
                },
                new BuildingStorageProductionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Production output sits directly behind, at (1,2). Its centreOffset
                            // (0, -0.3) mirrors the input's, pulling the two slots toward the
                            // shared edge between those cells.
                            coord = new FloorIntVector2(1, 2),
                            height = 1,
                            slotOffset = 0f,
                            centreOffset = new FloorVector2(0f, -0.3f)
                        }
                    }
                }
            },
            unitPositions = new List<UnitPositionInfo>()
            {
                new UnitPositionInfo()
                {
                    // The DEFAULT_WORKER has home and work in cell (-1,1), at sub-offsets (-0.3,
                    // 0) and (0.4, 0.3). The two UTILITY entries set isInitial true and give only
                    // a home in cell (0,0), at (0, 0.3) and (-0.2, 0).
                    unitTypeId = UnitID.DEFAULT_WORKER,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(-1, 1),
                        subX = -0.3f,
                        subY = 0f
                    },
                    workLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(-1, 1),
                        subX = 0.4f,
                        subY = 0.3f
                    }
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0f,
                        subY = 0.3f
                    }
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = -0.2f,
                        subY = 0f
                    }
                }
            }
        };

        // Add appends, so the Brickyard's position in the list depends on which definitions were
        // added earlier.
        buildings.Add(buildingInfo);
    }
}
