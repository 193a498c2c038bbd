/*
 * Registers the Fletcher building definition in the shared Buildings.buildings list when Unity
 * runs the load-time hook. The definition is one BuildingInfo object built by an initializer. It
 * sets a 3×2 tile footprint, then the construction and production data for Age.LEVEL_1. It then
 * places storage slots and unit positions, all as tile offsets inside that footprint. Nothing here
 * runs again after registration, and the class keeps no state of its own.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The class only hosts the static hook; the object it registers is a plain BuildingInfo, not a
/// FletcherInfo.
/// </summary>
public class FletcherInfo : BuildingInfo
{
    /// <summary>
    /// With no load type given, Unity calls this once after the first scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // Each call appends a new entry; the list is not checked for an existing Fletcher entry
        // first.
        Buildings.buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Fletcher,
            category = Building.Category.Military,
            baseOffsets = new List<BuildingBaseOffset>() {
                new BuildingBaseOffset()
                {
                    // The footprint spans x = -1..1 and y = 0..1, with every tile 12 high. Only
                    // outward-facing sides are listed as inaccessible. Tile (0,0) lists none, so
                    // its south side is the one outer edge left open.
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH, FloorIntVector2.WEST },
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.SOUTH, FloorIntVector2.EAST },
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH },
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.WEST },
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>() { FloorIntVector2.NORTH, FloorIntVector2.EAST },
                }
            },

            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
            {
                {
                    Age.LEVEL_1, new List<EntityDataComponentInfo>()
                    {
                        new BuildingConstructionDataInfo()
                        {
                            // This construction step lasts 30 (time units as the consumer reads
                            // them) and costs 4 planks plus 4 stone.
                            time = 30f,
                            costs = new List<Cost>()
                            {
                                new Cost()
                                {
                                    // Both costs are of type ITEM and so use itemTypeId; the tech
                                    // requirements after them use raw target ids 50 and 20.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 4,
                                },
                                new Cost()
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 4,
                                }
                            },
                            requirements = new List< Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 50 }, new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 20 }},
                        },
                        new BuildingProductionDataInfo()
                        {
                            processTime = 7.5f,
                            itemStackGroupsProduced = new List<ItemStackGroup>()
                            {
                                new ItemStackGroup()
                                {
                                    // One production cycle of 7.5 yields 1 arrow. If cycles ran
                                    // back to back, a span of 30 would give 4 arrows.
                                    stacks = new List<ItemStack>()
                                    {
                                        new ItemStack()
                                        {
                                            // The output is one group holding one stack, so each
                                            // cycle produces a single item type.
                                            itemTypeId = ItemID.ARROWS,
                                            quantity = 1
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>()
                            {
                                new BuildingProductionRequirement
                                {
                                    // Each cycle needs 1 log in, which makes the logs-to-arrows
                                    // ratio 1:1.
                                    itemTypeId = ItemID.LOGS,
                                    amount = 1,
                                },
                            }
                        },
                    }
                }
            },

            componentInfos = new List<EntityDataComponentInfo>()
            {
                new BuildingStorageConstructionIncomingDataInfo()
                {
                    // Every storage slot below sits on a footprint tile, and height sets how tall
                    // each slot is stacked.
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Tile (-1,1) is shared by incoming construction storage (height 3)
                            // and outgoing storage (height 2).
                            coord = new FloorIntVector2(-1, 1),
                            height = 3
                        }
                    }
                },
                new BuildingStorageConstructionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // The construction store at (1,1) is the tallest slot at height 10,
                            // and the worker's home uses the same tile.
                            coord = new FloorIntVector2(1, 1),
                            height = 10,
                        },
                    }
                },

                new BuildingStorageIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Incoming goods stack at (1,0), a side tile whose south and east
                            // sides are blocked.
                            coord = new FloorIntVector2(1, 0),
                            height = 2,
                        },
                    }
                },
                new BuildingStorageOutgoingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Finished goods leave from (-1,1), the same tile used for incoming
                            // construction material.
                            coord = new FloorIntVector2(-1, 1),
                            height = 2,
                        },
                    }
                },
                new BuildingStorageProductionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Production input and production storage both use (0,1), height 1
                            // each. That tile is also the worker's work position.
                            coord = new FloorIntVector2(0, 1),
                            height = 1,
                        },
                    }
                },
                new BuildingStorageProductionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Both production slots sit on the same tile, so moving one without
                            // the other separates them from the worker's work tile.
                            coord = new FloorIntVector2(0, 1),
                            height = 1,
                        },
                    }
                }
            },
            unitPositions = new List<UnitPositionInfo>()
            {
                new UnitPositionInfo()
                {
                    // The worker is not marked isInitial. The two UTILITY units are, and they
                    // share tile (0,0) but are offset by subX -0.25 and 0.25 (and subY 0 and
                    // -0.1), so their home spots differ.
                    unitTypeId = UnitID.DEFAULT_WORKER,
                    homeLayerOffset = new FloorIntVector2SubLocation(){coord = new FloorIntVector2(1, 1), subX = 0, subY = 0 },
                    workLayerOffset = new FloorIntVector2SubLocation(){coord = new FloorIntVector2(0, 1), subX = 0, subY = 0 },
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation(){ coord = new FloorIntVector2(0, 0), subX = -0.25f, subY = 0 },
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation(){ coord = new FloorIntVector2(0, 0), subX = 0.25f, subY = -0.1f },
                }
            }
        });
    }
}
