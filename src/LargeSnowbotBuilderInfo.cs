/*
 * Registers the LargeSnowbotBuilder definition at start-up by building one BuildingInfo and
 * appending it to Buildings.buildings, the same pattern as the colony ship definition. It combines
 * a 3 by 2 footprint, a Level 1 construction cost, a forestry production step that requires logs
 * and coal and plants Large_Snowbot flora, age-independent storage components, and two unit slots.
 * Storage and unit offsets index into the footprint cells, so they must be kept in step with it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static Game;

/// <summary>
/// The class adds no members and only hosts OnInit. The registered object is a plain BuildingInfo.
/// </summary>
public class LargeSnowbotBuilderInfo : BuildingInfo

{
    /// <summary>
    /// Runs once at Unity start-up, with no defined order relative to HeadquartersInfo.OnInit.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        List<BuildingInfo> buildingInfos = Buildings.buildings;

        // The footprint covers x from -1 to 1 and y from 0 to 1, six cells. The east column
        // occupies height 8 and the rest 12, and no cell sets isPassable. Besides outer faces,
        // some inner faces are listed: (1, 0) lists NORTH toward (1, 1), and (0, 1) lists WEST and
        // EAST toward its neighbours. (0, 0) is the only cell listing no face.
        var buildingInfo = new BuildingInfo()
        {
            typeId = BuildingID.LargeSnowbotBuilder,
            category = Building.Category.Resource_Collection,
            baseOffsets = new List<BuildingBaseOffset>()
            {
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                    },
                    heightOccupation = 12,

                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH,
                    },
                    heightOccupation = 8,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 1),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST,
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST,
                    },
                    heightOccupation = 8,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>()
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST,
                    },
                    heightOccupation = 12,
                },
            },
        };
        // Only Age.LEVEL_1 carries construction and production data.
        buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
        {
            {
                Age.LEVEL_1, new List<EntityDataComponentInfo>()
                {
                    new BuildingConstructionDataInfo()
                    {
                        // One item cost of 2 LOGS, a time of 10 and an energyCost of 0.
                        time = 10,
                costs = new List<Cost>()
                {
                    new Cost()
                    {
                        type = Cost.Type.ITEM,
                itemTypeId = ItemID.LOGS,
                quantity = 2,
                    },
                },
                        energyCost = 0,
                    },
                    new BuildingProductionForestryDataInfo()
                    {
                        processTime = 10f,
                        additionalTime = 5f,
                        miscCatProduced = Game.MiscellaneousCategory.LARGE_SNOWBOT,
                        itemRequirements = new List<BuildingProductionRequirement>()
                        {
                            new BuildingProductionRequirement()
                            {
                                // Requirements are 2 LOGS and 1 COAL, with processTime 10 plus
                                // additionalTime 5. Output is the LARGE_SNOWBOT miscellaneous
                                // category rather than item stack groups like the colony ship's.
                                itemTypeId = ItemID.LOGS,
                                amount = 2,
                            },
                            new BuildingProductionRequirement()
                            {
                                itemTypeId = ItemID.COAL,
                                amount = 1,
                            },
                        },
                        plantableFloraSpecs = new List<BuildingProductionForestryDataPlantableFloraSpec>()
                        {
                            new BuildingProductionForestryDataPlantableFloraSpec()
                            {
                                // Lists a single plantable flora spec.
                                floraTypeId = FloraID.Large_Snowbot,
                            },
                        },
                    },
                }
            }
        };
        // The priority layers component is added with no fields set, so it carries only its
        // defaults.
        buildingInfo.componentInfos = new List<EntityDataComponentInfo>()
        {
            new BuildingPriorityLayersDataInfo()
            {
            },
            new BuildingStorageIncomingDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // Incoming storage and construction-incoming storage both use the east
                        // cell (1, 0) at height 3, which is within that cell's occupied height of
                        // 8.
                        coord = new FloorIntVector2(1, 0),
                        height = 3,
                    },
                },
            },
            new BuildingStorageProductionIncomingDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // Production-incoming storage is on the opposite west cell, (-1, 0).
                        coord = new FloorIntVector2(-1, 0),
                        height = 3,
                    },
                },
            },
            new BuildingStorageConstructionIncomingDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        coord = new FloorIntVector2(1, 0),
                        height = 3,
                    },
                },
            },
            new BuildingStorageConstructionDataInfo()
            {
                storageOffsets = new List<StorageOffset>()
                {
                    new StorageOffset()
                    {
                        // Construction storage is at (-1, 1), height 10, under the 12 that cell
                        // occupies.
                        coord = new FloorIntVector2(-1, 1),
                        height = 10,
                    },
                },
            },
        };
        buildingInfo.unitPositions = new List<UnitPositionInfo>()
        {
            new UnitPositionInfo()
            {
                // Both units live in cell (0, 0), which is offset along subX by -0.2 and +0.2.
                // Only the UTILITY entry sets isInitial, and neither sets a work offset.
                unitTypeId = UnitID.FORESTER,
                homeLayerOffset = new FloorIntVector2SubLocation()
                { coord = new FloorIntVector2(0, 0), subX = -0.2f, subY = 0.3f },
            },
            new UnitPositionInfo()
            {
                unitTypeId = UnitID.UTILITY,
                isInitial = true,
                homeLayerOffset = new FloorIntVector2SubLocation()
                { coord = new FloorIntVector2(0, 0), subX = 0.2f, subY = 0f },
            },
        };
        // Appends the finished definition to the shared list.
        buildingInfos.Add(buildingInfo);
    }
}
