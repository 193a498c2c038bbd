/*
 * Registers the Monument_Large definition. When Unity runs the static OnInit hook at load, it
 * appends a BuildingInfo to Buildings.buildings. Its five-by-five footprint surrounds a taller,
 * impassable three-by-three core. Its single Age.LEVEL_1 stage pairs a construction cost and
 * research requirement with a proximity boost. Two initial utility units, an idle spot and three
 * worker spots for the construction site, and maxAmount 1 complete the entry, which is marked
 * available.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonumentLargeInfo : BuildingInfo {
    /// <summary>
    /// As in the other monument registrations, Unity invokes this without an instance, and the
    /// entry added is a BuildingInfo rather than a MonumentLargeInfo.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        var list = Buildings.buildings;

        // The footprint has 25 cells, x from -2 to 2 and y from 0 to 4, listed row by row. The
        // core, x -1 to 1 and y 1 to 3, occupies height 50 and is marked impassable. Every other
        // cell occupies 12. Among those, only (-1,0) is also marked impassable, and it is the cell
        // the incoming storage uses. Cells that omit isPassable keep its default.
        list.Add(new BuildingInfo {
            typeId = BuildingID.Monument_Large,
            category = Building.Category.Special,
            baseOffsets = new List<BuildingBaseOffset> {
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12, },

                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0), heightOccupation = 12, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-2, 0), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 0), heightOccupation = 12 },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 1), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-2, 1), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 1), heightOccupation = 12 },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 2), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-2, 2), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 2), heightOccupation = 12 },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 3), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 3), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(-2, 3), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 3), heightOccupation = 50, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 3), heightOccupation = 12 },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 4), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 4), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(-2, 4), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 4), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 4), heightOccupation = 12 },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
                { 
                    Age.LEVEL_1, new List<EntityDataComponentInfo> {
                        new BuildingConstructionDataInfo {
                            // A time of 1800 is the longest of the four monuments. Costs total 280
                            // items: 60 steel, 60 planks, 80 gold and 80 glass, against 60 items
                            // for the plain and Medium monuments.
                            time = 1800,
                            costs = new List<Cost> {
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STEEL,
                                    quantity = 60
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 60
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.GOLD,
                                    quantity = 80
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.GLASS,
                                    quantity = 80
                                },
                            },
                            requirements = new List<Requirement> {
                                new Requirement {
                                    // Target 59 differs from the 50 and 51 used by the other
                                    // monuments. The boost after it lists the four corner cells of
                                    // the height-50 core as range offsets, with range 7 and boost
                                    // 0.5. These are the highest values of the three boosted
                                    // variants: Medium uses 6 and 0.4, Small 5 and 0.25.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 59
                                },
                            },
                        },
                        new BuildingProximityBoostDataInfo {
                            rangeOffsets = new List<FloorIntVector2> {
                                new FloorIntVector2(-1, 1),
                                new FloorIntVector2(-1, 3),
                                new FloorIntVector2(1, 1),
                                new FloorIntVector2(1, 3),
                            },
                            range = 7,
                            boost = 0.5f,
                        },
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo> {
                new BuildingStorageConstructionIncomingDataInfo {
                    // Storage placement matches the plain Monument. Incoming storage is on (-1,0)
                    // with height 3. Construction storage is on (0,1), a height-50 core cell, with
                    // height 60.
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 3 }
                    },
                },
                new BuildingStorageConstructionDataInfo {
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset { coord = new FloorIntVector2(0, 1), height = 60, slotOffset = 0, },
                    },
                },
            },
            unitPositions = new List<UnitPositionInfo> {
                new UnitPositionInfo {
                    // Both initial utility units share origin cell (0,0) and differ only by their
                    // sub-offsets, (0.3, 0.3) and (0.2, -0.1).
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.3f,
                        subY = 0.3f
                    },
                },
                new UnitPositionInfo {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.2f,
                        subY = -0.1f
                    },
                },
            },

            constructionSiteIdleLoc = new FloorIntVector2SubLocation {
                coord = new FloorIntVector2(0, 1),
                subX = 0, subY = -0.3f
            },

            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
                new FloorIntVector2SubLocation {
                    // The idle location and all three worker sub-locations sit on cell (0,1), the
                    // same core cell as the construction storage, and are spread apart only by
                    // sub-offsets. The idle spot uses (0, -0.3), and the workers use (-0.4, 0.3),
                    // (0.3, 0.4) and (0, 0.45).
                    coord = new FloorIntVector2(0, 1),
                    subX = -0.4f, subY = 0.3f
                },
                new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 1),
                    subX = 0.3f, subY = 0.4f
                },
                new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 1),
                    subX = 0f, subY = 0.45f
                },
            },
            maxAmount = 1,
            isAvailable = true,
        });
    }
}
