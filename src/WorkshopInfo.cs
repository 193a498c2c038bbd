/*
 * Adds the workshop's building description to Buildings.buildings when the game starts, built as
 * one nested object initializer with no other logic. The description has a 4-by-3 footprint and
 * per-age data for three ages, covering construction cost and time, research output and fuel use.
 * It also has storage spots and unit positions that do not vary by age, plus the spots where
 * construction workers stand. Every position is a FloorIntVector2 offset from the building's
 * origin cell (0,0), and fractional subX and subY values refine a position within a cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Game;

/// <summary>
/// Holds no state; its only code is the startup hook. Outside the per-age data, the entry gives
/// five storage components. Construction-incoming and incoming storage share (-1,0) at height 3,
/// and construction storage sits on (1,1) at height 80. Production incoming and production storage
/// use (1,0) and (1,1) at height 1. One researcher has both a home and a work spot on (1,1) at
/// different sub-positions, while two initial utility units have only home spots on (0,0).
/// Construction-site workers idle at sub-position (0,0) of (1,1).
/// </summary>
public class WorkshopInfo : BuildingInfo
{
    /// <summary>
    /// Unity runs static methods with this attribute by itself at startup, after the first scene
    /// has loaded when no load type is given. Anything that scans Buildings.buildings before then
    /// will not find the workshop. Each run appends a new BuildingInfo and nothing here checks for
    /// an existing Workshop entry, so running it twice would leave a duplicate.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        // The base covers twelve cells, x from -1 to 2 and y from 0 to 2, listed row by row.
        // heightOccupation is 12 on most cells, 20 on (2,0), and 25 on (0,1), (-1,1), (0,2) and
        // (-1,2). Six cells set isPassable false, and the rest keep the BuildingBaseOffset
        // default. inaccessibleDirections names sides that cannot be crossed. For example, corner
        // (-1,0) blocks WEST and SOUTH and (2,2) blocks NORTH and EAST, while (0,0), (1,1), (2,1)
        // and (1,2) list none.
        Buildings.buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Workshop,
            category = Building.Category.Research,
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset { coord = new FloorIntVector2(0, 0), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0), heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST, FloorIntVector2.SOUTH }, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 0), heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.SOUTH } },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 0), heightOccupation = 20,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST, FloorIntVector2.SOUTH }, isPassable = false },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 1), heightOccupation = 25,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.SOUTH } },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 1), heightOccupation = 25,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST}, isPassable = false },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 1), heightOccupation = 12 },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 1), heightOccupation = 12 },

                new BuildingBaseOffset { coord = new FloorIntVector2(0, 2), heightOccupation = 25, isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH } },
                new BuildingBaseOffset { coord = new FloorIntVector2(-1, 2), heightOccupation = 25, isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.WEST } },
                new BuildingBaseOffset { coord = new FloorIntVector2(1, 2), heightOccupation = 12, },
                new BuildingBaseOffset { coord = new FloorIntVector2(2, 2), heightOccupation = 12, isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.EAST } },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
            {
                {
                    Age.LEVEL_1, new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // ageComponentsDict maps each Age to the components used at that age,
                            // and all three ages repeat the same shape. Each has construction
                            // data, tech research that produces TECH_RESEARCH with a VARIOUS_ITEMS
                            // requirement, and fuel use of that age's energy item at 3 per day.
                            // LEVEL_1 has no requirements list and costs 4 logs plus 4 stone, 8
                            // items in total, with a time of 30.
                            time = 30, costs = new List<Cost>
                            {
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 4 },
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 4 },
                            }
                        },
                        new BuildingTechResearchDataInfo
                        {
                            miscCatProduced = MiscellaneousCategory.TECH_RESEARCH,
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement { miscCatTypeId = MiscellaneousCategory.VARIOUS_ITEMS }
                            }
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement { itemTypeId = ItemID.ENERGY_L1, usageRatePerDay = 3 }
                            }
                        }
                    }
                },
                {
                    Age.LEVEL_2, new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // LEVEL_2 triples the time to 90 and doubles each cost to 8 planks and
                            // 8 stone (16 items). It is gated by a Tech_Researched requirement,
                            // and its fuel switches to ENERGY_L2 at the same rate of 3.
                            time = 90, costs = new List<Cost>
                            {
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 8 },
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 8 },
                            },
                            requirements = new List<Requirement>
                            {
                                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50 },
                            }
                        },
                        new BuildingTechResearchDataInfo
                        {
                            miscCatProduced = MiscellaneousCategory.TECH_RESEARCH,
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement { miscCatTypeId = MiscellaneousCategory.VARIOUS_ITEMS }
                            }
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement { itemTypeId = ItemID.ENERGY_L2, usageRatePerDay = 3 }
                            }
                        }
                    }
                },
                {
                    Age.LEVEL_3, new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // LEVEL_3 doubles the time again to 180 and needs 12 each of bricks,
                            // planks and iron (36 items), behind its own Tech_Researched
                            // requirement. Its research and fuel components keep the same form,
                            // now using ENERGY_L3.
                            time = 180, costs = new List<Cost>
                            {
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 12 },
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 12 },
                                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.IRON, quantity = 12 },
                            },
                            requirements = new List<Requirement>
                            {
                                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 51 },
                            }
                        },
                        new BuildingTechResearchDataInfo
                        {
                            miscCatProduced = MiscellaneousCategory.TECH_RESEARCH,
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement { miscCatTypeId = MiscellaneousCategory.VARIOUS_ITEMS }
                            }
                        },
                        new BuildingFuelConsumptionDataInfo
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement { itemTypeId = ItemID.ENERGY_L3, usageRatePerDay = 3 }
                            }
                        }
                    }
                }
            },
            componentInfos = new List<EntityDataComponentInfo>
            {
                new BuildingStorageConstructionIncomingDataInfo { storageOffsets = new List<StorageOffset>
                {
                    new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 3 }
                }},
                new BuildingStorageConstructionDataInfo { storageOffsets = new List<StorageOffset>
                {
                    new StorageOffset { coord = new FloorIntVector2(1, 1), height = 80 }
                }},
                new BuildingStorageIncomingDataInfo { storageOffsets = new List<StorageOffset>
                {
                    new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 3 },
                }},
                new BuildingStorageProductionIncomingDataInfo { storageOffsets = new List<StorageOffset>
                {
                    new StorageOffset { coord = new FloorIntVector2(1, 0), height = 1 },
                }},
                new BuildingStorageProductionDataInfo { storageOffsets = new List<StorageOffset>
                {
                    new StorageOffset { coord = new FloorIntVector2(1, 1), height = 1 },
                }},
            },
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo { unitTypeId = UnitID.RESEARCHER, homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(1, 1), subX = -0.2f, subY = 0.3f }, workLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(1, 1), subX = 0.1f, subY = 0.0f } },
                new UnitPositionInfo { unitTypeId = UnitID.UTILITY, isInitial = true, homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 0), subX = -0.2f, subY = -0.3f } },
                new UnitPositionInfo { unitTypeId = UnitID.UTILITY, isInitial = true, homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 0), subX = -0.3f, subY = 0.3f } },
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation { coord = new FloorIntVector2(1, 1), subX = 0.0f, subY = 0.0f },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
            {
                new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = 0.2f, subY = 0.0f }, // 1
                new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 1), subX = -0.2f, subY = 0.1f }, // 2
                new FloorIntVector2SubLocation { coord = new FloorIntVector2(0, 1), subX = -0.2f, subY = 0.3f }, // 3
            },
        });
    }
}
