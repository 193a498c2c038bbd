/*
 * Registers the Blacksmith building type's definition in Buildings.buildings once Unity loads; the
 * building turns 1 IRON plus 1 PLANKS into 1 TOOLS. ageComponentsDict holds only Age.LEVEL_1, so
 * its construction, production and fuel settings exist for that single age. The footprint, storage
 * spots and unit positions are offsets from the origin tile, and every storage coordinate points
 * at one of the nine footprint tiles. Unlike the lumberjack hut entry, this one sets no
 * construction-site positions and no BuildingPriorityLayersDataInfo.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only hosts the static hook; the registered entry is a plain BuildingInfo with typeId
/// BuildingID.Blacksmith.
/// </summary>
public class MetalsmithInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this once after the first scene loads by default. Its order against other
    /// registration hooks is not guaranteed.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // Appends without checking whether a Blacksmith entry already exists.
        Buildings.buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Blacksmith,
            category = Building.Category.Item_Production,
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint is a 3x3 square covering x -1..1 and y 0..2. Rows y=0 and y=1
                    // set heightOccupation 12 and the back row y=2 sets 16. Only (-1,0), (1,0) and
                    // (0,2) set isPassable false. Tiles (0,0) and (0,1) list no inaccessible
                    // directions, so on the south edge only (0,0) leaves SOUTH unlisted.
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    },
                    heightOccupation = 12,
                    isPassable = false
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    },
                    heightOccupation = 12,
                    isPassable = false
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST
                    },
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST
                    },
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 2),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    },
                    heightOccupation = 16,
                    isPassable = false
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST
                    },
                    heightOccupation = 16
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST
                    },
                    heightOccupation = 16
                }
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
            {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // Construction takes time 120 and costs 10 PLANKS plus 10 STONE, 20
                            // items in all.
                            time = 120f,
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 10
                                },
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 10
                                }
                            },
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // Requires tech 50, the same integer id that the lumberjack
                                    // hut's second tier requires.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 50
                                }
                            }
                        },
                        new BuildingProductionDataInfo
                        {
                            processTime = 13f,
                            displayProcessTime = 15f,
                            itemStackGroupsProduced = new List<ItemStackGroup>
                            {
                                new ItemStackGroup
                                {
                                    // One group with a single stack of 1 TOOLS per process.
                                    // processTime is 13 and displayProcessTime is 15; they are
                                    // separate fields, so changing one leaves the other as it is.
                                    stacks = new List<ItemStack>
                                    {
                                        new ItemStack
                                        {
                                            itemTypeId = ItemID.TOOLS,
                                            quantity = 1
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    // Inputs use itemTypeId with an amount: 1 IRON and 1 PLANKS
                                    // per process. PLANKS therefore serve as both a construction
                                    // cost and a recipe input.
                                    itemTypeId = ItemID.IRON,
                                    amount = 1
                                },
                                new BuildingProductionRequirement
                                {
                                    itemTypeId = ItemID.PLANKS,
                                    amount = 1
                                }
                            }
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement
                                {
                                    // Fuel is matched by itemCategory FUEL rather than by one item
                                    // id, at usageRatePerDay 1.
                                    itemCategory = Item.Category.FUEL,
                                    usageRatePerDay = 1f
                                }
                            }
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>
            {
                new BuildingStorageConstructionIncomingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Construction-incoming storage (height 3) and outgoing storage
                            // (height 2) share tile (1,0), which is impassable and marks NORTH,
                            // EAST and SOUTH as inaccessible.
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
                            // Construction storage at height 10 uses tile (0,1), which is also the
                            // blacksmith unit's home tile.
                            coord = new FloorIntVector2(0, 1),
                            height = 10
                        }
                    }
                },
                new BuildingStorageIncomingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Incoming storage uses corner tile (-1,0), which marks both WEST and
                            // SOUTH as inaccessible.
                            coord = new FloorIntVector2(-1, 0),
                            height = 3
                        }
                    }
                },
                new BuildingStorageOutgoingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(1, 0),
                            height = 2
                        }
                    }
                },
                new BuildingStorageProductionIncomingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Production-incoming storage sits on back-row tile (-1,2) at height
                            // 1. It is the only storage entry in either definition that sets a
                            // centreOffset, here shifted 0.4 along x.
                            coord = new FloorIntVector2(-1, 2),
                            height = 1,
                            slotOffset = 0f,
                            centreOffset = new FloorVector2(0.4f, 0f)
                        }
                    }
                },
                new BuildingStorageProductionDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Production output storage uses tile (1,1), the same tile as the
                            // blacksmith's work position.
                            coord = new FloorIntVector2(1, 1),
                            height = 1
                        }
                    }
                }
            },
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // The BLACKSMITH unit has its home at the centre of (0,1) and its work spot on
                    // (1,1) at subX -0.4 with rotationY 290; it is the only unit in either
                    // definition with a work offset. Both UTILITY units set isInitial true and
                    // share tile (0,0), separated by sub offsets of (-0.2,0) and (0,0.3).
                    unitTypeId = UnitID.BLACKSMITH,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = 0f,
                        subY = 0f
                    },
                    workLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(1, 1),
                        subX = -0.4f,
                        subY = 0f,
                        rotationY = 290f
                    }
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = -0.2f,
                        subY = 0f
                    }
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0f,
                        subY = 0.3f
                    }
                }
            }
        });
    }
}
