/*
 * Registers the steel mill's fixed definition in the shared Buildings.buildings list when the
 * Unity runtime starts, so code that reads that list can find it under BuildingID.Steel_Mill. One
 * startup method fills a single BuildingInfo in stages: footprint tiles, per-age construction,
 * production and fuel data, storage slots that do not depend on age, and unit positions, then
 * appends it. Storage slots and unit positions point at footprint coordinates, so a layout change
 * has to be carried through all three tables together.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteelMillInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static method by itself on load, so registration does not depend on scene
    /// content; code that reads Buildings.buildings before it runs will not see the steel mill.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // Assigning a List copies only the reference, so the Add at the end changes the shared
        // registry itself.
        List<BuildingInfo> buildingInfos = Buildings.buildings;
        // The object registered is a plain BuildingInfo built by this initializer, so it carries
        // only the fields assigned in this method.
        BuildingInfo buildingInfo = new BuildingInfo {
            typeId = BuildingID.Steel_Mill,
            category = Building.Category.Item_Production,
        };
        // The footprint is a 5 by 4 grid of 20 tiles, x from -1 to 3 and y from 0 to 3. Tiles (-1,
        // 0..3), (1,1) and (1,2) are impassable, and every storage slot below sits on one of them
        // except (1,0). Heights are 12, rising to 20 on (2..3, 1..2) and 27 on (2..3, 3). Edge
        // tiles list inaccessible directions: x = 3 lists EAST, (1..3, 3) list NORTH, and (3,0)
        // also lists SOUTH.
        buildingInfo.baseOffsets = new List<BuildingBaseOffset> {
            new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0), heightOccupation = 12, isPassable = false },
            new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
            new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), heightOccupation = 12 },
            new BuildingBaseOffset { coord = new FloorIntVector2(2, 0), heightOccupation = 12 },
            new BuildingBaseOffset { coord = new FloorIntVector2(3, 0), heightOccupation = 12, inaccessibleDirections = (new List<FloorIntVector2> { FloorIntVector2.EAST, FloorIntVector2.SOUTH }) },
            new BuildingBaseOffset { coord = new FloorIntVector2(-1, 1), heightOccupation = 12, isPassable = false },
            new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), heightOccupation = 12 },
            new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), heightOccupation = 12, isPassable = false },
            new BuildingBaseOffset { coord = new FloorIntVector2(2, 1), heightOccupation = 20 },
            new BuildingBaseOffset { coord = new FloorIntVector2(3, 1), heightOccupation = 20, inaccessibleDirections = (new List<FloorIntVector2> { FloorIntVector2.EAST }) },
            new BuildingBaseOffset { coord = new FloorIntVector2(-1, 2), heightOccupation = 12, isPassable = false },
            new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), heightOccupation = 12 },
            new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), heightOccupation = 12, isPassable = false },
            new BuildingBaseOffset { coord = new FloorIntVector2(2, 2), heightOccupation = 20 },
            new BuildingBaseOffset { coord = new FloorIntVector2(3, 2), heightOccupation = 20, inaccessibleDirections = (new List<FloorIntVector2> { FloorIntVector2.EAST }) },
            new BuildingBaseOffset { coord = new FloorIntVector2(-1, 3), heightOccupation = 12, isPassable = false },
            new BuildingBaseOffset { coord = new FloorIntVector2(0, 3), heightOccupation = 12 },
            new BuildingBaseOffset { coord = new FloorIntVector2(1, 3), heightOccupation = 12, inaccessibleDirections = (new List<FloorIntVector2> { FloorIntVector2.NORTH }) },
            new BuildingBaseOffset { coord = new FloorIntVector2(2, 3), heightOccupation = 27, inaccessibleDirections = (new List<FloorIntVector2> { FloorIntVector2.NORTH }) },
            new BuildingBaseOffset { coord = new FloorIntVector2(3, 3), heightOccupation = 27, inaccessibleDirections = (new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.EAST }) },
        };
        // Only key 0 is filled, so a lookup in this dictionary by any other age finds no entry.
        buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
            {
                0,
                new List<EntityDataComponentInfo> {
                    new BuildingConstructionDataInfo {
                        // Construction has time 240 and costs 52 items in total: 12 planks, 10
                        // stone, 20 bricks and 10 iron.
                        time = 240,
                        costs = new List<Cost> {
                            new Cost {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.PLANKS,
                                quantity = 12,
                            },
                            new Cost {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.STONE,
                                quantity = 10,
                            },
                            new Cost {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.BRICKS,
                                quantity = 20,
                            },
                            new Cost {
                                type = Cost.Type.ITEM,
                                itemTypeId = ItemID.IRON,
                                quantity = 10,
                            },
                        },
                        requirements = new List<Requirement> {
                            new Requirement {
                                // The required tech is given only by the raw id 51 rather than a
                                // named constant, so this gate follows whatever tech holds that
                                // id.
                                type = Requirement.Type.Tech_Researched,
                                targetId = 51,
                            },
                        },
                    },
                    new BuildingProductionDataInfo {
                        processTime = 18f,
                        displayProcessTime = 20f,
                        itemStackGroupsProduced = new List<ItemStackGroup> {
                            new ItemStackGroup {
                                // One group holding one stack, so each production result is 2
                                // steel.
                                stacks = new List<ItemStack> {
                                    new ItemStack {
                                        itemTypeId = ItemID.STEEL,
                                        quantity = 2,
                                    },
                                },
                            },
                        },
                        itemRequirements = new List<BuildingProductionRequirement> {
                            new BuildingProductionRequirement {
                                // Each production takes 4 iron for 2 steel, a 2:1 ratio.
                                // processTime 18 and displayProcessTime 20 are separate fields, so
                                // the time shown differs from the process time by 2.
                                itemTypeId = ItemID.IRON,
                                amount = 4,
                            },
                        },
                    },
                    new BuildingFuelConsumptionDataInfo {
                        fuelRequirements = new List<BuildingFuelConsumptionRequirement> {
                            new BuildingFuelConsumptionRequirement {
                                // Fuel is matched by item category, not by item id, so any item in
                                // Item.Category.FUEL meets it, at a rate of 3 per day.
                                itemCategory = Item.Category.FUEL,
                                usageRatePerDay = 3,
                            },
                        },
                    },
                }
            },
        };
        // These components apply at every age. Each storage kind has its own list of footprint
        // tiles, with a height value for each slot.
        buildingInfo.componentInfos = new List<EntityDataComponentInfo> {
            new BuildingStorageConstructionIncomingDataInfo {
                storageOffsets = new List<StorageOffset> {
                    new StorageOffset {
                        // Construction deliveries use (1,0), the only passable tile that holds
                        // storage and the same tile where the blacksmith has both of its spots.
                        coord = new FloorIntVector2(1, 0),
                        height = 3,
                    },
                },
            },
            new BuildingStorageConstructionDataInfo {
                storageOffsets = new List<StorageOffset> {
                    new StorageOffset {
                        // Construction storage sits on impassable (1,1) with height 20, against
                        // height 3 for the delivery slot.
                        coord = new FloorIntVector2(1, 1),
                        height = 20,
                    },
                },
            },
            new BuildingStorageIncomingDataInfo {
                storageOffsets = new List<StorageOffset> {
                    new StorageOffset {
                        // Two incoming slots use (-1,0) and (-1,1). Outgoing uses (-1,2) in the
                        // same column, and (-1,3) has no storage.
                        coord = new FloorIntVector2(-1, 0),
                        height = 3,
                    },
                    new StorageOffset {
                        coord = new FloorIntVector2(-1, 1),
                        height = 3,
                    },
                },
            },
            new BuildingStorageOutgoingDataInfo {
                storageOffsets = new List<StorageOffset> {
                    new StorageOffset {
                        // The outgoing slot is the only one of its kind, so all finished output
                        // goes to this one tile.
                        coord = new FloorIntVector2(-1, 2),
                        height = 3,
                    },
                },
            },
            new BuildingStorageProductionIncomingDataInfo {
                storageOffsets = new List<StorageOffset> {
                    new StorageOffset {
                        // Production input sits on impassable (1,2) with height 2, no slot offset,
                        // and a centre shifted 0.3 along x.
                        coord = new FloorIntVector2(1, 2),
                        height = 2,
                        slotOffset = 0f,
                        centreOffset = new FloorVector2(0.3f, 0f),
                    },
                },
            },
            new BuildingStorageProductionDataInfo {
                storageOffsets = new List<StorageOffset> {
                    new StorageOffset {
                        // Coordinate, height, slot offset and centre offset all match the
                        // production input slot above. Changing one slot without the other would
                        // place the two on different positions.
                        coord = new FloorIntVector2(1, 2),
                        height = 2,
                        slotOffset = 0f,
                        centreOffset = new FloorVector2(0.3f, 0f),
                    },
                },
            },
        };
        // One blacksmith and four utility units. Only the utility units set isInitial, and only
        // the blacksmith has a work offset.
        buildingInfo.unitPositions = new List<UnitPositionInfo> {
            new UnitPositionInfo {
                // Both blacksmith spots are on tile (1,0): home at sub-position (0, -0.3) and work
                // at (0.2, 0.4).
                unitTypeId = UnitID.BLACKSMITH,
                homeLayerOffset = new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(1, 0),
                    subX = 0f,
                    subY = -0.3f,
                },
                workLayerOffset = new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(1, 0),
                    subX = 0.2f,
                    subY = 0.4f,
                },
            },
            new UnitPositionInfo {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 0),
                    subX = -0.2f,
                    subY = 0.2f,
                },
            },
            new UnitPositionInfo {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 0),
                    subX = -0.2f,
                    subY = -0.2f,
                },
            },
            new UnitPositionInfo {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 0),
                    subX = 0.2f,
                    subY = 0.2f,
                },
            },
            new UnitPositionInfo {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation {
                    coord = new FloorIntVector2(0, 0),
                    subX = 0.2f,
                    subY = -0.2f,
                },
            },
        };
        // The entry is appended only after every table is filled in. Each run of this method adds
        // exactly one entry.
        buildingInfos.Add(buildingInfo);
    }
}
