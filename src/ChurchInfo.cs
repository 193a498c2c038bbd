/*
 * Registers the church's building definition at startup: Unity runs OnInit on load, and it fills
 * one BuildingInfo with a footprint, per-age construction and production data, storage spots, unit
 * spots and construction-site spots, then appends it to the shared Buildings.buildings list. Every
 * coordinate is a cell offset from the building's origin cell (0,0), read against the 5-by-4 grid
 * laid out in baseOffsets. All the storage, unit and site cells named later lie inside that grid.
 * Nothing is computed here, so changing the building means editing these literals.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ChurchInfo declares no members of its own; it only hosts the static initializer, and the entry
/// it registers is a plain BuildingInfo, not a ChurchInfo instance.
/// </summary>
public class ChurchInfo : BuildingInfo {
    /// <summary>
    /// Unity calls this parameterless static method once at load with no caller in game code. The
    /// order among such methods in different classes is not specified, so this entry's position in
    /// the shared list depends on that order.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // This is a local alias for the static registry, so the Add at the end changes the shared
        // list itself and every later reader of Buildings.buildings sees the church.
        List<BuildingInfo> buildings = Buildings.buildings;
        // It is built with an object initializer, so any BuildingInfo field not named below keeps
        // its declared default.
        BuildingInfo buildingInfo = new BuildingInfo {
            typeId = BuildingID.Church,
            category = Building.Category.Special,
            baseOffsets = new List<BuildingBaseOffset> {
                new BuildingBaseOffset {
                    // The footprint is twenty cells covering x -2..2 and y 0..3, each with
                    // heightOccupation 12. The outer edges carry marks: WEST on every x=-2 cell,
                    // EAST on every x=2 cell, NORTH on every y=3 cell, and SOUTH on every y=0 cell
                    // except (0,0). Interior marks also appear, such as EAST on (-1,1) paired with
                    // WEST on (0,1). Only (2,0) and (1,1) set isPassable to false, and both carry
                    // storage below.
                    coord = new FloorIntVector2(-2, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST, FloorIntVector2.SOUTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.SOUTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.SOUTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(2, 0),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.SOUTH, FloorIntVector2.EAST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-2, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST, FloorIntVector2.NORTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(2, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-2, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(0, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(2, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-2, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.WEST }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(-1, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(0, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(1, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH }
                },
                new BuildingBaseOffset {
                    coord = new FloorIntVector2(2, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.EAST }
                },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo> {
                        new BuildingConstructionDataInfo {
                            // Age.LEVEL_1 is the only key, so this is the only construction and
                            // production data defined. Construction takes time 60, costs 10 PLANKS
                            // and 20 STONE, and has a Tech_Researched requirement with targetId
                            // 50.
                            time = 60,
                            costs = new List<Cost> {
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10 },
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 20 },
                            },
                            requirements = new List<Requirement> {
                                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50},
                            }
                        },
                        new BuildingProductionDataInfo {
                            processTime = 10,
                            itemStackGroupsProduced = new List<ItemStackGroup> {
                                new ItemStackGroup {
                                    // Each production cycle of processTime 10 yields one
                                    // ItemStackGroup holding a single stack.
                                    stacks = new List<ItemStack> {
                                        new ItemStack {
                                            // Per cycle, 2 ENERGY_L2 go in and 1 DIVINE_ENERGY
                                            // comes out, a 2-to-1 conversion. Over 30 time units
                                            // that is three cycles: 6 ENERGY_L2 in and 3
                                            // DIVINE_ENERGY out.
                                            itemTypeId = ItemID.DIVINE_ENERGY,
                                            quantity = 1
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement> {
                                new BuildingProductionRequirement {
                                    // One input item type is listed. The activeDirtyType that
                                    // follows is set to ANIMATION.
                                    itemTypeId = ItemID.ENERGY_L2,
                                    amount = 2
                                }
                            },
                            activeDirtyType = EntityDirtyType.ANIMATION
                        }
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo> {
                new BuildingStorageConstructionIncomingDataInfo {
                    // Construction incoming storage sits on (1,1), one of the two impassable
                    // cells, with height 3. The outgoing storage below shares the same cell.
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            coord = new FloorIntVector2(1, 1),
                            height = 3,
                        }
                    }
                },
                new BuildingStorageConstructionDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Construction storage at (1,2) has height 80. The single
                            // construction-site worker spot defined near the end is on this same
                            // cell.
                            coord = new FloorIntVector2(1, 2),
                            height = 80
                        }
                    }
                },
                new BuildingStorageProductionIncomingDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Production incoming storage is at (-1,2) with height 80 and
                            // slotOffset 0. This is the same cell that the PRIEST's
                            // workLayerOffset points to.
                            coord = new FloorIntVector2(-1, 2),
                            height = 80,
                            slotOffset = 0
                        }
                    }
                },
                new BuildingStorageOutgoingDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Outgoing storage has height 1 and a single shelf slot. It is shifted
                            // inside cell (1,1) by centreOffset (0,-0.38) and raised by
                            // heightOffset 0.2, apparently to keep it apart from the construction
                            // incoming storage on the same cell.
                            coord = new FloorIntVector2(1, 1),
                            height = 1,
                            shelfItemSlotCount = 1,
                            slotOffset = 0,
                            centreOffset = new FloorVector2(0, -0.38f),
                            heightOffset = 0.2f
                        }
                    }
                },
                new BuildingStorageIncomingDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // General incoming storage sits on (2,0), the other impassable
                            // footprint cell, with height 80. Unlike the cider press, the church
                            // lists no BuildingStorageProductionDataInfo.
                            coord = new FloorIntVector2(2, 0),
                            height = 80
                        }
                    }
                },
            },
            unitPositions = new List<UnitPositionInfo> {
                new UnitPositionInfo {
                    // The PRIEST has its home on (-1,0), shifted by (-0.3,-0.1), and its work spot
                    // on (-1,2), and it leaves isInitial unset. The two UTILITY entries set
                    // isInitial, share cell (0,0) at different sub-offsets, and have no work
                    // location.
                    unitTypeId = UnitID.PRIEST,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(-1, 0),
                        subX = -0.3f,
                        subY = -0.1f
                    },
                    workLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(-1, 2),
                        subX = 0,
                        subY = 0
                    }
                },
                new UnitPositionInfo {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = -0.15f,
                        subY = 0.2f
                    }
                },
                new UnitPositionInfo {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.3f,
                        subY = 0.3f
                    }
                },
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation {
                coord = new FloorIntVector2(0, 0),
                subX = 0,
                subY = -0.3f
            },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
                new FloorIntVector2SubLocation {
                    // The idle spot at (0,0) and the lone worker spot at (1,2) both fall inside
                    // the footprint. isAvailable false and maxAmount 1 are set here but not in the
                    // cider press definition.
                    coord = new FloorIntVector2(1, 2),
                    subX = 0,
                    subY = 0.2f
                },
            },
            isAvailable = false,
            maxAmount = 1,
        };

        // Appending is the whole registration step. Nothing checks for an existing
        // BuildingID.Church entry, so a second run of OnInit would add a duplicate.
        buildings.Add(buildingInfo);
    }
}
