/*
 * Registers the Monument_Small definition. When Unity runs the static OnInit hook at load, it
 * appends a BuildingInfo to Buildings.buildings. Its footprint layout, storage spots and unit home
 * match Monument_Medium. It has the lowest heights, cost, construction time and boost of the sized
 * monuments. maxAmount 1 is set, the entry is marked available, and it needs the same research
 * target as the plain Monument.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonumentSmallInfo : BuildingInfo {
    /// <summary>
    /// Unity runs this static hook on load with no instance, and the entry it adds is a plain
    /// BuildingInfo rather than a MonumentSmallInfo.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        var list = Buildings.buildings;

        // Six footprint cells span x 0 to 1 and y 0 to 2. The front row occupies height 12 and the
        // back rows 18, two less than Medium's 20. Every cell except (0,0) is marked impassable.
        list.Add(new BuildingInfo {
            typeId = BuildingID.Monument_Small,
            category = Building.Category.Special,
            baseOffsets = new List<BuildingBaseOffset> {
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), heightOccupation = 12, isPassable = false },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), heightOccupation = 18, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), heightOccupation = 18, isPassable = false },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), heightOccupation = 18, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), heightOccupation = 18, isPassable = false },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
                {
                    Age.LEVEL_1, new List<EntityDataComponentInfo> {
                        new BuildingConstructionDataInfo {
                            // A time of 480 is the shortest of the four monuments. Costs total 50
                            // items: 20 iron, 10 planks and 20 stone.
                            time = 480,
                            costs = new List<Cost> {
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.IRON,
                                    quantity = 20
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 10
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 20
                                },
                            },
                            requirements = new List<Requirement> {
                                new Requirement {
                                    // Target 50 matches the plain Monument. The boost after it has
                                    // the same four range offsets as Medium, rows 1 and 2, but
                                    // with the smallest range and boost, 5 and 0.25.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 50
                                },
                            },
                        },
                        new BuildingProximityBoostDataInfo {
                            rangeOffsets = new List<FloorIntVector2> {
                                new FloorIntVector2(0, 1),
                                new FloorIntVector2(0, 2),
                                new FloorIntVector2(1, 1),
                                new FloorIntVector2(1, 2),
                            },
                            range = 5,
                            boost = 0.25f,
                        },
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo> {
                new BuildingStorageConstructionIncomingDataInfo {
                    // Storage offsets are identical to Medium's. Incoming storage is on impassable
                    // front cell (1,0) with height 3, and construction storage is on (0,1) with
                    // height 60.
                    storageOffsets = new List<StorageOffset> {
                        new StorageOffset { coord = new FloorIntVector2(1, 0), height = 3 }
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
                    // One initial utility unit lives on (0,0), the only cell not marked
                    // impassable, offset by subY -0.25 as in Medium.
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0f,
                        subY = -0.25f
                    },
                },
            },
            maxAmount = 1,
            isAvailable = true,
        });
    }
}
