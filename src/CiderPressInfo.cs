/*
 * Registers the cider press definition at load in the same way as the church: OnInit fills one
 * BuildingInfo and appends it to Buildings.buildings. The BuildingInfo holds a 3-by-4 footprint,
 * LEVEL_1 construction and production data, storage cells, unit spots and construction-site spots.
 * Offsets are relative to origin cell (0,0), and every storage, unit and site cell named lies
 * inside the footprint. Unlike the church, it leaves isAvailable and maxAmount at their defaults
 * and adds a BuildingStorageProductionDataInfo.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class holds only the static initializer; the registered object is a plain BuildingInfo.
/// </summary>
public class CiderPressInfo : BuildingInfo {
    /// <summary>
    /// This is the same load-time hook as the church's, so its position in the list relative to
    /// other buildings depends on Unity's unspecified call order.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // This alias points at the shared static list, so the final Add affects every reader of
        // Buildings.buildings.
        List<BuildingInfo> buildings = Buildings.buildings;
        // Fields not named in this initializer keep their BuildingInfo defaults, including
        // isAvailable and maxAmount.
        BuildingInfo buildingInfo = new BuildingInfo {
            typeId = BuildingID.Cider_Press,
            category = Building.Category.Food_Production1,
            baseOffsets = new List<BuildingBaseOffset> {
                new BuildingBaseOffset{
                    // The footprint is twelve cells, x -1..1 and y 0..3, each with
                    // heightOccupation 12. isPassable is set false on the four side cells of rows
                    // 1 and 2 and on all of row 3; the other five cells leave it at its default.
                    // The middle column (0,0), (0,1) and (0,2) sets no inaccessibleDirections at
                    // all, so (0,0) is the one front-row cell without a SOUTH mark.
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST, FloorIntVector2.SOUTH }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST, FloorIntVector2.SOUTH }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(0, 2),
                    heightOccupation = 12
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(-1, 3),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.WEST }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(0, 3),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH }
                },
                new BuildingBaseOffset{
                    coord = new FloorIntVector2(1, 3),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.EAST }
                },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo> {
                        new BuildingConstructionDataInfo {
                            // LEVEL_1 is the only age defined. Construction takes time 60 and
                            // costs 6 PLANKS and 8 STONE, against the church's 10 and 20. It uses
                            // the same Tech_Researched targetId 50.
                            time = 60,
                            costs = new List<Cost> {
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 6 },
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 8 },
                            },
                            requirements = new List<Requirement> {
                                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50},
                            }
                        },
                        new BuildingProductionDataInfo {
                            processTime = 15,
                            itemStackGroupsProduced = new List<ItemStackGroup> {
                                new ItemStackGroup {
                                    // Each production cycle of processTime 15 yields one
                                    // ItemStackGroup with a single stack.
                                    stacks = new List<ItemStack> {
                                        new ItemStack {
                                            // Per cycle, 1 APPLES goes in and 2 CIDER come out.
                                            // Over 45 time units that is three cycles: 3 APPLES in
                                            // and 6 CIDER out.
                                            itemTypeId = ItemID.CIDER,
                                            quantity = 2
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement> {
                                new BuildingProductionRequirement {
                                    // A single input item type is listed, with amount 1.
                                    itemTypeId = ItemID.APPLES,
                                    amount = 1
                                }
                            },
                            activeDirtyType = EntityDirtyType.ANIMATION
                        }
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo> {
                new BuildingStorageConstructionIncomingDataInfo {
                    // Construction incoming storage sits on (1,0) with height 3. The outgoing
                    // storage below uses the same cell.
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            coord = new FloorIntVector2(1, 0),
                            height = 3,
                        }
                    }
                },
                new BuildingStorageConstructionDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Construction storage is at (0,2) with height 10 and slotOffset 0.
                            // The production incoming and production storage below anchor on the
                            // same cell, so three components share (0,2).
                            coord = new FloorIntVector2(0, 2),
                            height = 10,
                            slotOffset = 0,
                        }
                    }
                },
                new BuildingStorageIncomingDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // General incoming storage is the only component here with two
                            // offsets: (-1,0) and (-1,1), each with height 2, along the west
                            // column. Of these, (-1,1) is marked impassable.
                            coord = new FloorIntVector2(-1, 0),
                            height = 2,
                        },
                        new StorageOffset {
                            coord = new FloorIntVector2(-1, 1),
                            height = 2,
                        }
                    }
                },
                new BuildingStorageOutgoingDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Outgoing storage has height 2 and shares (1,0) with construction
                            // incoming storage.
                            coord = new FloorIntVector2(1, 0),
                            height = 2,
                        }
                    }
                },
                new BuildingStorageProductionIncomingDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Production incoming storage has height 1 and slotOffset 0 on (0,2).
                            coord = new FloorIntVector2(0, 2),
                            height = 1,
                            slotOffset = 0,
                        }
                    }
                },
                new BuildingStorageProductionDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset {
                            // Production storage, which the church does not have, repeats the same
                            // cell, height and slotOffset as the production incoming storage
                            // above.
                            coord = new FloorIntVector2(0, 2),
                            height = 1,
                            slotOffset = 0,
                        }
                    }
                }
            },
            unitPositions = new List<UnitPositionInfo> {
                new UnitPositionInfo {
                    // The DEFAULT_WORKER's home and work locations are both (0,1) with zero
                    // sub-offsets, so the two coincide, and isInitial is unset. The two UTILITY
                    // entries set isInitial and share (0,0) at sub-offsets (0.3,0.2) and
                    // (0.2,-0.3).
                    unitTypeId = UnitID.DEFAULT_WORKER,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 1),
                        subX = 0,
                        subY = 0
                    },
                    workLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 1),
                        subX = 0,
                        subY = 0
                    }
                },
                new UnitPositionInfo {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.3f,
                        subY = 0.2f
                    }
                },
                new UnitPositionInfo {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.2f,
                        subY = -0.3f
                    }
                },
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation {
                coord = new FloorIntVector2(0, 1),
                subX = 0,
                subY = 0
            },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
                new FloorIntVector2SubLocation {
                    // The idle spot and both construction worker spots are all on (0,1), the
                    // worker's home cell. The worker spots are separated only by sub-offsets
                    // (-0.2,0) and (0.1,0.1).
                    coord = new FloorIntVector2(0, 1),
                    subX = -0.2f,
                    subY = 0f
                },
                new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 1),
                    subX = 0.1f,
                    subY = 0.1f
                },
            },
        };

        // Appending is the whole registration step. No duplicate check exists for
        // BuildingID.Cider_Press, so a repeated OnInit would add a second entry.
        buildings.Add(buildingInfo);
    }
}
