/*
 * Registers the Monument_Medium definition. When Unity runs the static OnInit hook at load, it
 * appends a BuildingInfo to Buildings.buildings. It shares its two-by-three footprint, passability
 * layout, storage spots and unit home with Monument_Small. It differs in occupied heights, costs,
 * construction time, research target and a stronger proximity boost. maxAmount 1 is set and the
 * entry is marked available.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonumentMediumInfo : BuildingInfo {
    /// <summary>
    /// Unity calls this static method on load without an instance, and the entry it adds is a plain
    /// BuildingInfo.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        var list = Buildings.buildings;

        // The footprint spans x 0 to 1 and y 0 to 2. The front row occupies height 12 and the two
        // back rows occupy 20. Only the origin (0,0) omits isPassable = false, so it alone keeps
        // the field's default.
        list.Add(new BuildingInfo {
            typeId = BuildingID.Monument_Medium,
            category = Building.Category.Special,
            baseOffsets = new List<BuildingBaseOffset> {
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), heightOccupation = 12, isPassable = false },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), heightOccupation = 20, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), heightOccupation = 20, isPassable = false },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), heightOccupation = 20, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), heightOccupation = 20, isPassable = false },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
                {
                    Age.LEVEL_1, new List<EntityDataComponentInfo> {
                        new BuildingConstructionDataInfo {
                            // A time of 600 falls between Small's 480 and the plain Monument's
                            // 900. Costs total 60 items: 25 iron, 10 planks and 25 bricks.
                            time = 600,
                            costs = new List<Cost> {
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.IRON,
                                    quantity = 25,
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 10,
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.BRICKS,
                                    quantity = 25,
                                },
                            },
                            requirements = new List<Requirement> {
                                new Requirement {
                                    // Target 51 is unique to this variant. The boost after it uses
                                    // the four cells of rows 1 and 2 as range offsets, with range
                                    // 6 and boost 0.4, one step above Small's 5 and 0.25.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 51,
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
                            range = 6,
                            boost = 0.4f,
                        },
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo> {
                new BuildingStorageConstructionIncomingDataInfo {
                    // Incoming storage uses (1,0), the impassable front cell, with height 3.
                    // Construction storage uses (0,1) with height 60.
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
                    // The single utility unit is homed on (0,0), the one cell not marked
                    // impassable, shifted by subY -0.25.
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
