/*
 * Registers the Missionary Outpost, a special building limited to one copy, by adding a
 * BuildingInfo to the shared Buildings.buildings list at runtime startup. Its age-0 setup needs
 * planks and a researched tech to build, then spends divine energy to grant a church blessing
 * within a set range. A 3 by 2 footprint carries its storage spots, a preacher and a utility unit,
 * plus where workers stand while it is under construction.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Numerics;
using static Game;

/// <summary>
/// Only hosts the static initializer; the registered object is a plain BuildingInfo, not a
/// MissionaryOutpostInfo.
/// </summary>
public class MissionaryOutpostInfo : BuildingInfo
{
    /// <summary>
    /// Unity runs this on its own after the runtime loads, in no guaranteed order relative to other
    /// such methods.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // A reference to the shared list, so the later Add is seen by every reader of
        // Buildings.buildings.
        List<BuildingInfo> all_buildings = Buildings.buildings;

        BuildingInfo building = new BuildingInfo()
        {
            typeId = BuildingID.Missionary_Outpost,
            category = Building.Category.Special,
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint spans x from -1 to 1 and y from 0 to 1, six cells in all. Only
                    // row 1 sets heightOccupation (12); row 0 keeps the default. Cell (0,0) gives
                    // an empty list, so no side of it is blocked.
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections =new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH,
                    }
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections=new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH,
                    }
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections=new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.NORTH,
                    }
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12,
                    inaccessibleDirections=new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                    }
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections=new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH,
                    }
                }
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
            {
                {
                    0,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo()
                        {
                            // The only age key is 0. The build takes 30 and costs just 10 PLANKS.
                            time = 30,
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 10
                                },
                            },
                            requirements = new List<Requirement> {
                                new Requirement
                                {
                                    // The build is gated on the tech with raw id 50.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 50
                                },
                            },
                        },
                        new BuildingProductionBlessingBestowerDataInfo()
                        {
                            processTime=60f,
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    // Each 60-long process consumes 6 DIVINE_ENERGY and produces
                                    // the CHURCH_BLESSING category, not an item. It uses
                                    // blessingFactor 0.5, zzz_blessingDuration 120 and maxDistance
                                    // 50, so tuning range or strength happens here.
                                    itemTypeId = ItemID.DIVINE_ENERGY,
                                    amount = 6
                                },
                            },
                            miscCatProduced = Game.MiscellaneousCategory.CHURCH_BLESSING,
                            blessingFactor = 0.5f,
                            zzz_blessingDuration = 120,
                            maxDistance = 50,
                        },
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo>
            {
                new BuildingPriorityEntitiesDataInfo(),
                new BuildingStorageConstructionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Construction deliveries arrive at (-1,0), height 3.
                            coord = new FloorIntVector2(-1, 0),
                            height = 3,
                        },
                    },
                },
                new BuildingStorageConstructionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Construction storage, production input and production output all sit
                            // on cell (0,1) at height 80. A change to one of them leaves the other
                            // two unchanged, so they stay aligned only if all three are edited
                            // together.
                            coord = new FloorIntVector2(0, 1),
                            height = 80,
                        }
                    },
                },
                new BuildingStorageProductionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Production input adds slotOffset 0, which the other two entries on
                            // this cell leave unset.
                            coord = new FloorIntVector2(0, 1),
                            height = 80,
                            slotOffset=0f
                        }
                    },
                },
                new BuildingStorageProductionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Production output shares the same spot.
                            coord = new FloorIntVector2(0, 1),
                            height = 80,
                        }
                    },
                },
                new BuildingStorageIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // General incoming items land at (1,0). Unlike the Mint, there is no
                            // outgoing storage component, since the blessing produces no item.
                            coord = new FloorIntVector2(1, 0),
                            height = 3,
                        }
                    },
                }
            },
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // The PREACHER has only a home spot at (-1,0) and no work spot, while the
                    // UTILITY unit is the one marked isInitial.
                    unitTypeId = UnitID.PREACHER,
                    homeLayerOffset=new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(-1,0),
                        subX=-0.3f,
                        subY=0.1f,
                    },
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial=true,
                    homeLayerOffset=new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0,0),
                        subX=0.25f,
                        subY=0.40f,
                    },
                },
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation
            {
                coord = new FloorIntVector2(0, 1),
                subX = -0.3f,
                subY = -0.3f,
            },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
            {
                new FloorIntVector2SubLocation
                {
                    // During construction, idle workers stand at (0,1) offset (-0.3,-0.3) and the
                    // single worker spot is at (0,1) offset (0,0.2), so both share a cell but stay
                    // apart.
                    coord = new FloorIntVector2(0, 1),
                    subX = 0,
                    subY = 0.2f,
                },
            },
            maxAmount = 1,
        };
        // maxAmount 1 caps the outpost at one copy. It is registered already flagged as not
        // available.
        building.isAvailable = false;

        // Appends to the shared list; a repeated OnInit call would add a duplicate entry.
        all_buildings.Add(building);
    }
}
