/*
 * Registers the Monument building definition. When Unity runs the static OnInit hook at load, it
 * appends one BuildingInfo to Buildings.buildings. The entry has a three-by-three footprint, a
 * single Age.LEVEL_1 construction stage with item costs and a research requirement, two
 * construction storages and one initial utility unit. It is flagged unavailable, and unlike the
 * sized variants it sets no maxAmount, heightOccupation or proximity boost.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonumentInfo : BuildingInfo {
    /// <summary>
    /// Unity calls this static method on load without creating an instance, so no scene object is
    /// needed; the entry added is a plain BuildingInfo, not a MonumentInfo.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        var list = Buildings.buildings;

        // Footprint offsets cover x from -1 to 1 and y from 0 to 2, nine cells including the
        // origin (0,0); no cell sets heightOccupation or isPassable, so both keep their defaults.
        list.Add(new BuildingInfo {
            typeId = BuildingID.Monument,
            category = Building.Category.Special,
            baseOffsets = new List<BuildingBaseOffset> {
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 0) },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0) },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 0) },
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 1) },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 1) },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 1) },
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 2) },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 2) },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 2) },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
                {
                    Age.LEVEL_1, new List<EntityDataComponentInfo> {
                        new BuildingConstructionDataInfo {
                            // A time of 900 is half the Large variant's 1800. Costs total 60
                            // items, 20 each of planks, stone and iron.
                            time = 900,
                            costs = new List<Cost> {
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 20
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 20
                                },
                                new Cost {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.IRON,
                                    quantity = 20
                                },
                            },
                            requirements = new List<Requirement> {
                                new Requirement {
                                    // Target 50 is the same research target that the Small variant
                                    // requires.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 50
                                },
                            },
                        },
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo> {
                new BuildingStorageConstructionIncomingDataInfo {
                    // Incoming storage sits on footprint cell (-1,0) with height 3, and the
                    // construction storage on (0,1) with height 60, so both lie inside the nine
                    // cells.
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
                    // One initial utility unit is homed on the origin cell with zero sub-offsets.
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0f,
                        subY = 0f
                    },
                },
            },
            isAvailable = false,
        });
    }
}
