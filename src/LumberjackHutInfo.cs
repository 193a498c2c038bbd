/*
 * Registers the lumberjack hut's definition in the shared Buildings.buildings list when Unity
 * loads, so nothing has to call it directly. One object initializer describes a six-tile
 * footprint, three tiers keyed by Age, storage spots and unit positions, all as offsets from the
 * building's origin tile. Construction, log production and fuel settings are per tier in
 * ageComponentsDict, while componentInfos and the position lists apply to every tier. Every
 * storage and unit coordinate reuses a tile declared in baseOffsets, so moving a footprint tile
 * means updating those references as well.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class derives from BuildingInfo but only hosts the static hook; the entry it registers is a
/// plain BuildingInfo, not an instance of this class.
/// </summary>
public class LumberjackHutInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static method once, after the first scene loads by default. Its order
    /// relative to other such hooks is not guaranteed, so no code should rely on where this entry
    /// sits in Buildings.buildings.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // Appends without checking for an existing Lumberjack_Hut entry, so running OnInit a
        // second time would add a second definition.
        Buildings.buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Lumberjack_Hut,
            category = Building.Category.Resource_Collection,
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint covers x -1..0 and y 0..2, which is six tiles. Column x=0
                    // marks EAST as inaccessible and column x=-1 marks WEST, its two outer edges;
                    // the y=2 row also marks NORTH, and (-1,0) marks SOUTH. Of all the outer
                    // sides, only the south side of (0,0) is left off these lists. Tile (0,2) and
                    // the whole x=-1 column set isPassable false, while (0,0) and (0,1) keep the
                    // type's default. Only (0,2) sets heightOccupation.
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST
                    }
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST
                    }
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 2),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST
                    },
                    isPassable = false,
                    heightOccupation = 23
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST
                    },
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
                    isPassable = false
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
                            // The first tier costs 2 LOGS with time 5 and energyCost 0, and it has
                            // no requirements list. Each of the two later tiers needs a researched
                            // tech.
                            time = 5f,
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    // The first tier is paid in the same LOGS item that this
                                    // tier's production component outputs.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.LOGS,
                                    quantity = 2
                                }
                            },
                            energyCost = 0
                        },
                        new BuildingProductionLumberjackDataInfo
                        {
                            processTime = 7.5f,
                            additionalTime = 7.5f,
                            itemStackGroupsProduced = new List<ItemStackGroup>
                            {
                                new ItemStackGroup
                                {
                                    // Each tier produces one group holding one LOGS stack.
                                    // Quantities run 1, 2 and 3 across the tiers while processTime
                                    // runs 7.5, 8.5 and 9. That gives about 0.13, 0.24 and 0.33
                                    // logs per unit of processTime.
                                    stacks = new List<ItemStack>
                                    {
                                        new ItemStack
                                        {
                                            itemTypeId = ItemID.LOGS,
                                            quantity = 1
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    // The input requirement names a miscellaneous category, TREES,
                                    // and gives no item and no amount. Radius 50 and
                                    // isClearanceModeAvailable are repeated on every tier, so
                                    // changing the search area means editing all three.
                                    miscCatTypeId = Game.MiscellaneousCategory.TREES
                                }
                            },
                            radius = 50,
                            isClearanceModeAvailable = true
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement
                                {
                                    // The fuel item follows the tier: ENERGY_L1 here, then
                                    // ENERGY_L2 and ENERGY_L3, all at usageRatePerDay 1.
                                    itemTypeId = ItemID.ENERGY_L1,
                                    usageRatePerDay = 1f
                                }
                            }
                        }
                    }
                },
                {
                    (Age)1,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // The later keys are integer casts, (Age)1 and (Age)2, not named
                            // members. A collection initializer calls Dictionary.Add, which throws
                            // ArgumentException on a duplicate key, so each key must differ from
                            // Age.LEVEL_1 and from each other. This tier builds in time 60.
                            time = 60f,
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    // The second tier costs 6 STONE plus 6 PLANKS, 12 items in
                                    // all. The first tier costs 2 items and the third costs 24 (8
                                    // STONE, 8 BRICKS, 8 PLANKS).
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 6
                                },
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 6
                                }
                            },
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // The tech is referenced by the plain integer 50, and the
                                    // third tier uses 51. Nothing here checks that these ids name
                                    // existing techs.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 50
                                }
                            }
                        },
                        new BuildingProductionLumberjackDataInfo
                        {
                            processTime = 8.5f,
                            additionalTime = 8.2f,
                            itemStackGroupsProduced = new List<ItemStackGroup>
                            {
                                new ItemStackGroup
                                {
                                    // This is the only tier where the two times differ:
                                    // processTime 8.5 and additionalTime 8.2. It outputs 2 LOGS
                                    // per process.
                                    stacks = new List<ItemStack>
                                    {
                                        new ItemStack
                                        {
                                            itemTypeId = ItemID.LOGS,
                                            quantity = 2
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    // Each tier's list is built with fresh objects, so no
                                    // requirement, stack or cost instance is shared between tiers,
                                    // and editing one leaves the others unchanged.
                                    miscCatTypeId = Game.MiscellaneousCategory.TREES
                                }
                            },
                            radius = 50,
                            isClearanceModeAvailable = true
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement
                                {
                                    // The second tier's fuel is ENERGY_L2, at the same rate of 1
                                    // per day.
                                    itemTypeId = ItemID.ENERGY_L2,
                                    usageRatePerDay = 1f
                                }
                            }
                        }
                    }
                },
                {
                    (Age)2,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // Construction time 120 is double the second tier's 60 and 24 times
                            // the first tier's 5.
                            time = 120f,
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 8
                                },
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.BRICKS,
                                    quantity = 8
                                },
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 8
                                }
                            },
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // The third tier needs tech 51.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 51
                                }
                            }
                        },
                        new BuildingProductionLumberjackDataInfo
                        {
                            processTime = 9f,
                            additionalTime = 9f,
                            itemStackGroupsProduced = new List<ItemStackGroup>
                            {
                                new ItemStackGroup
                                {
                                    stacks = new List<ItemStack>
                                    {
                                        new ItemStack
                                        {
                                            // The third tier outputs 3 LOGS per process, with both
                                            // times set to 9.
                                            itemTypeId = ItemID.LOGS,
                                            quantity = 3
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    miscCatTypeId = Game.MiscellaneousCategory.TREES
                                }
                            },
                            radius = 50,
                            isClearanceModeAvailable = true
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement
                                {
                                    // The third tier's fuel is ENERGY_L3.
                                    itemTypeId = ItemID.ENERGY_L3,
                                    usageRatePerDay = 1f
                                }
                            }
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>
            {
                new BuildingPriorityLayersDataInfo(),
                new BuildingStorageConstructionDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // The entries in componentInfos are set once and apply to every tier.
                            // Construction storage uses tile (0,2) at height 10, and the
                            // production output storage further down uses the same tile at height
                            // 3. Both therefore sit on the impassable tile that carries
                            // heightOccupation 23.
                            coord = new FloorIntVector2(0, 2),
                            height = 10,
                            slotOffset = 0f
                        }
                    }
                },
                new BuildingStorageConstructionIncomingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Construction-incoming storage and outgoing storage both use tile
                            // (-1,1) at height 3.
                            coord = new FloorIntVector2(-1, 1),
                            height = 3
                        }
                    }
                },
                new BuildingStorageIncomingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Incoming storage uses the corner tile (-1,0), which marks both WEST
                            // and SOUTH as inaccessible.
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
                            coord = new FloorIntVector2(-1, 1),
                            height = 3
                        }
                    }
                },
                new BuildingStorageProductionIncomingDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Production-incoming storage uses tile (0,1). This tile keeps its
                            // default passability and is also the home tile of both units.
                            coord = new FloorIntVector2(0, 1),
                            height = 3
                        }
                    }
                },
                new BuildingStorageProductionDataInfo
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            // Production output storage is at (0,2) with slotOffset 0, matching
                            // the construction storage entry on that tile.
                            coord = new FloorIntVector2(0, 2),
                            height = 3,
                            slotOffset = 0f
                        }
                    }
                }
            },
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // Both units have their home on tile (0,1) but at distinct sub offsets:
                    // LUMBERJACK at (0,0) and UTILITY at (-0.4,-0.3). Only the UTILITY entry sets
                    // isInitial true; LUMBERJACK keeps the default.
                    unitTypeId = UnitID.LUMBERJACK,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = 0f,
                        subY = 0f
                    }
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = -0.4f,
                        subY = -0.3f
                    }
                }
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation
            {
                coord = new FloorIntVector2(0, 1),
                subX = 0f,
                subY = 0f
            },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
            {
                new FloorIntVector2SubLocation
                {
                    // The construction idle spot and both worker spots are on tile (0,1). The
                    // worker subX values of +0.3 and -0.3 mirror each other at subY 0.4, and the
                    // idle spot sits at the centre.
                    coord = new FloorIntVector2(0, 1),
                    subX = 0.3f,
                    subY = 0.4f
                },
                new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(0, 1),
                    subX = -0.3f,
                    subY = 0.4f
                }
            }
        });
    }
}
