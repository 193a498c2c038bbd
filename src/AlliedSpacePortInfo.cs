/*
 * Registers the allied space port's fixed definition into the shared Buildings.buildings catalogue
 * when Unity loads the runtime. The whole definition is one object initializer. It sets a 3 by 5
 * footprint, a construction step with no item costs, six storage components, a trade-terminal
 * component with ship timings, and two starting utility units. Every coordinate below is an offset
 * from the building origin at (0,0), so changing the footprint means rechecking each storage and
 * unit position against it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class derives from BuildingInfo but only hosts the load hook; the object it registers is a
/// plain BuildingInfo built by the initializer, not an AlliedSpacePortInfo.
/// </summary>
public class AlliedSpacePortInfo : BuildingInfo {

    /// <summary>
    /// Unity finds and runs this static, parameterless method once on load, and nothing in this
    /// file calls it.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // The catalogue is shared with every other building file that appends its own entry on
        // load.
        var buildings = Buildings.buildings;
        // The last two values in the initializer are maxAmount 1 and isAvailable false.
        buildings.Add(new BuildingInfo() {
            typeId = BuildingID.Allied_Space_Port,
            category = Building.Category.Transport,
            baseOffsets = new List<BuildingBaseOffset>() {
                /* Base Offset Data
                    Total Count: 15
                    Grid Size x: 3, z: 5
                    Negative Extents x: 1, z: 0
                    Positive Extents x: 1, z: 4
                 */
                new BuildingBaseOffset() {
                    // x runs from -1 to 1 and z from 0 to 4, which gives the 15 cells in the note
                    // above. The centre column x=0 stays passable. Both side columns are
                    // impassable and block the direction that faces out of the footprint. The
                    // corner cells also block south at z=0 or north at z=4, and the far end of the
                    // centre column, (0,4), blocks north.
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new List<FloorIntVector2>()
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 1),
                    inaccessibleDirections = new List<FloorIntVector2>()
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.EAST
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 2),
                    inaccessibleDirections = new List<FloorIntVector2>()
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.EAST
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 3),
                    inaccessibleDirections = new List<FloorIntVector2>()
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 3),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 3),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.EAST
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(0, 4),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.NORTH
                    }
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(-1, 4),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.WEST,
                        FloorIntVector2.NORTH
                    },
                    isPassable = false
                },new BuildingBaseOffset() {
                    coord = new FloorIntVector2(1, 4),
                    inaccessibleDirections = new List<FloorIntVector2>(){ 
                        FloorIntVector2.EAST,
                        FloorIntVector2.NORTH
                    },
                    isPassable = false
                }
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>() {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo>() {
                        new BuildingConstructionDataInfo() {
                            // Construction time is 60 and the cost list is empty, so building it
                            // consumes no items.
                            time = 60f,
                            costs = new List<Cost>()
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>() {new BuildingStorageConstructionIncomingDataInfo() {
                // Each storage component places its slots on footprint cells, each with its own
                // height value. Construction deliveries arrive at (-1,0), which is one of the
                // impassable side cells, with height 3.
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        coord = new FloorIntVector2(-1, 0),
                        height = 3
                    }
                }
            }
                ,new BuildingStorageConstructionDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // The construction stock sits in the passable centre column at (0,2) with
                        // height 20. That is far above the 2 or 3 used by the other general
                        // storages.
                        coord = new FloorIntVector2(0, 2),
                        height = 20
                    }
                }
            }
                ,new BuildingStorageIncomingDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // Incoming storage uses two east-side cells, (1,0) and (1,1), each with
                        // height 2. This component alone sets zzz_maximumIncomingSimultaneously,
                        // here to 8.
                        coord = new FloorIntVector2(1, 0),
                        height = 2
                    },new StorageOffset() {
                        coord = new FloorIntVector2(1, 1),
                        height = 2
                    }
                },
                zzz_maximumIncomingSimultaneously = 8
            }
                ,new BuildingStorageOutgoingDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // Outgoing storage sits on the west cell (-1,1) with height 2. It is set
                        // to DefaultMode.NOTHING and isAllowedRules false, and no other storage in
                        // this definition sets either field.
                        coord = new FloorIntVector2(-1, 1),
                        height = 2
                    }
                },
                defaultMode = BuildingStorageData.DefaultMode.NOTHING,
                isAllowedRules = false
            }
                ,new BuildingStorageTradeShipSaleDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // The sale storage and the purchase storage for trade ships both use cell
                        // (0,3), with height 999 and slotOffset 0. The two components overlap on
                        // one cell, so moving one without the other separates them.
                        coord = new FloorIntVector2(0, 3),
                        height = 999,
                        slotOffset = 0f
                    }
                }
            }
                ,new BuildingStorageTradeShipPurchaseDataInfo() {
                storageOffsets = new List<StorageOffset>() {
                    new StorageOffset() {
                        // This is the same cell as the sale storage above. The trade terminal
                        // component that follows anchors its floorCoord at (0,1), two cells south
                        // of this pair, and also sets a ship interval and dock duration of 30,
                        // landing and departure durations of 7, and at most 16 sales per visit.
                        coord = new FloorIntVector2(0, 3),
                        height = 999,
                        slotOffset = 0f
                    }
                }
            },new BuildingAlliedTradeTerminalDataInfo() {
                shipInterval = 30,
                minShipDockDuration = 30,
                shipLandingDuration = 7,
                shipDepartDuration = 7,
                maxSalesPerVisit = 16,
                floorCoord = new FloorIntVector2(0, 1)
            }},
            unitPositions = new List<UnitPositionInfo>() {new UnitPositionInfo() {
                // Both starting UTILITY units share the home cell (-1,0). They are split by subY
                // +0.25 and -0.25 so that they do not stand on the same point.
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(-1, 0),
                    subX = 0f,
                    subY = 0.25f
                }
            },
            new UnitPositionInfo() {unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation() {
                    coord = new FloorIntVector2(-1, 0),
                    subX = 0f,
                    subY = -0.25f
                }
            }},
            maxAmount = 1,
            isAvailable = false
        });
    }
}
