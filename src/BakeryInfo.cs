/*
 * Registers the bakery's fixed definition into Buildings.buildings when Unity loads, built as a
 * single object initializer. It sets a 4 by 4 footprint with per-cell height occupation and a
 * level-1 construction step with item costs and two tech requirements. It also adds a recipe that
 * turns flour and water into bread with fuel consumption, six storage components, a baker plus
 * three starting utility units, and where construction workers wait and stand. Storage
 * coordinates, unit offsets and construction locations are all footprint offsets, so changing the
 * footprint means rechecking each of them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class derives from BuildingInfo but only hosts the load hook; the object it registers is a
/// plain BuildingInfo, not a BakeryInfo.
/// </summary>
public class BakeryInfo : BuildingInfo {

    /// <summary>
    /// Unity runs this static, parameterless method once on load, and nothing in this file calls
    /// it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // The catalogue list is shared with every other building file that appends its entry on
        // load.
        var buildings = Buildings.buildings;
        buildings.Add(new BuildingInfo() {
            typeId = BuildingID.Bakery,
            category = Building.Category.Food_Production2,
            baseOffsets = new List<BuildingBaseOffset>() {
                /* Base Offset Data
                    Total Count: 16
                    Grid Size x: 4, z: 4
                    Negative Extents x: 1, z: 0
                    Positive Extents x: 2, z: 3
                 */
                new BuildingBaseOffset() {
                    // x runs from -1 to 2 and z from 0 to 3, which gives the 16 cells of the note
                    // above. Every cell occupies height 12 except (0,2), which takes 17 and is
                    // impassable. The other impassable cells are the two south corners, (-1,1) and
                    // (-1,3). Cells that list no inaccessibleDirections keep that field's default.
                    // (0,3) stays passable but blocks north and south.
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false,
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(2, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false,
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST,
                        FloorIntVector2.NORTH
                    },
                    isPassable = false,
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(2, 1),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 2),
                    isPassable = false,
                    heightOccupation = 17
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(2, 2),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 3),
                    isPassable = false,
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 3),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.NORTH,
                        FloorIntVector2.SOUTH
                    },
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 3),
                    heightOccupation = 12
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(2, 3),
                    heightOccupation = 12
                }
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>() {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo>() {
                        new BuildingConstructionDataInfo() {
                            // Construction takes 480 and consumes 10 planks, 5 stone, 10 bricks
                            // and 5 iron, which is 30 items in total.
                            time = 480f,
                            costs = new List<Cost>(){new Cost() {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.PLANKS,
                                quantity = 10
                            },
                            new Cost() {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.STONE,
                                quantity = 5
                            },
                            new Cost() {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.BRICKS,
                                quantity = 10
                            },
                            new Cost() {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.IRON,
                                quantity = 5
                            }},
                            requirements = new List<Requirement>() {new Requirement() {
                                // Requirements sit next to costs in the same construction
                                // component. This age lists two Tech_Researched entries,
                                // identified only by the raw targetId numbers.
                                type = Requirement.Type.Tech_Researched,
                                targetId = 51
                            },new Requirement() {
                                type = Requirement.Type.Tech_Researched,
                                targetId = 105
                            }}
                        },
                        new BuildingProductionDataInfo() {
                            processTime = 10f,
                            itemStackGroupsProduced = new List<ItemStackGroup>() {new ItemStackGroup() {
                                // One cycle yields a single stack group holding 2 bread. The
                                // processTime of 10 and the additionalTime of 5 are kept as
                                // separate fields.
                                stacks = new List<ItemStack>() {new ItemStack() {
                                    itemTypeId = ItemID.BREAD,
                                    quantity = 2
                                }}
                            }},
                            itemRequirements = new List<BuildingProductionRequirement>() {new BuildingProductionRequirement() {
                                // Each cycle takes 2 flour and 1 water. For example, 10 bread
                                // needs five cycles, 10 flour and 5 water.
                                itemTypeId = ItemID.FLOUR,
                                amount = 2
                            },new BuildingProductionRequirement() {
                                itemTypeId = ItemID.WATER,
                                amount = 1
                            }},
                            additionalTime = 5f
                        },
                        new BuildingFuelConsumptionDataInfo() {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>() {new BuildingFuelConsumptionRequirement() {
                                // Fuel is matched by Item.Category.FUEL rather than by one item
                                // type. It is used at 0.5 per day, so at that rate one unit lasts
                                // two days.
                                itemCategory = Item.Category.FUEL,
                                usageRatePerDay = 0.5f
                            }}
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>() {new BuildingStorageConstructionIncomingDataInfo() {
                // Construction deliveries arrive at (1,0) with height 3. The construction stock
                // sits at (1,2) with height 10, which is the same cell the construction workers
                // stand on at the end of the definition.
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        coord = new FloorIntVector2(1, 0),
                        height = 3
                    }
                }
            }
                ,new BuildingStorageConstructionDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        coord = new FloorIntVector2(1, 2),
                        height = 10
                    }
                }
            }
                ,new BuildingStorageIncomingDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // Incoming storage uses the west cells (-1,0) and (-1,1), both impassable,
                        // each with height 2.
                        coord = new FloorIntVector2(-1, 0),
                        height = 2
                    },new StorageOffset() {
                        coord = new FloorIntVector2(-1, 1),
                        height = 2
                    }
                }
            }
                ,new BuildingStorageOutgoingDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // Outgoing goods sit on the impassable south-east corner (2,0), with
                        // height 2.
                        coord = new FloorIntVector2(2, 0),
                        height = 2
                    }
                }
            }
                ,new BuildingStorageProductionIncomingDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // Production-incoming storage (height 2) and production storage (height 1)
                        // share cell (0,3), the passable cell that blocks north and south, and
                        // both use slotOffset 0.
                        coord = new FloorIntVector2(0, 3),
                        height = 2,
                        slotOffset = 0f
                    }
                }
            }
                ,new BuildingStorageProductionDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        coord = new FloorIntVector2(0, 3),
                        height = 1,
                        slotOffset = 0f
                    }
                }
            }},
            unitPositions = new List<UnitPositionInfo>() {new UnitPositionInfo() {
                // The baker has no isInitial flag, unlike the three utility units, and it has
                // separate home and work offsets. Its home is (2,3) shifted -0.3 in x, and its
                // work spot is the impassable (-1,3) shifted +0.4 in x. The three initial UTILITY
                // units all share home cell (0,1), spread to sub-offsets (-0.25,-0.2), (0.25,-0.2)
                // and (-0.25,0.2).
                unitTypeId = UnitID.BAKER,
                homeLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(2, 3),
                    subX = -0.3f,
                    subY = 0f
                },
                workLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(-1, 3),
                    subX = 0.4f,
                    subY = 0f
                }
            },
            new UnitPositionInfo() {unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(0, 1),
                    subX = -0.25f,
                    subY = -0.2f
                }
            },new UnitPositionInfo() {unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(0, 1),
                    subX = 0.25f,
                    subY = -0.2f
                }
            },new UnitPositionInfo() {unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(0, 1),
                    subX = -0.25f,
                    subY = 0.2f
                }
            }},
            constructionSiteIdleLoc = new FloorIntVector2SubLocation() {
                coord = new FloorIntVector2(0, 2),
                subX = 0f,
                subY = 0f
            },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>() {new FloorIntVector2SubLocation() {
                // Construction workers stand at two sub-locations of (1,2): (0.2,0) and
                // (-0.2,-0.4). The idle spot next to them is (0,2), the impassable cell that is 17
                // high.
                coord = new FloorIntVector2(1, 2),
                subX = 0.2f,
                subY = 0f
            },new FloorIntVector2SubLocation() {
                coord = new FloorIntVector2(1, 2),
                subX = -0.2f,
                subY = -0.4f
            }}
        });
    }
}
