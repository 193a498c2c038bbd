/*
 * Registers one building definition, the floating watchtower, in the shared Buildings.buildings
 * list when the game starts. The definition is built as a single nested object initializer and
 * contains no logic. It has a 3x4 footprint of tile offsets around the origin, each with its own
 * placement requirements. Construction and military data are keyed by age, while storage, port,
 * pier and bot-creation components apply at every age. It also lists the spots where units live
 * and work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds no instance members to BasePortInfo; its only member is the static registration hook below.
/// </summary>
public class FloatingWatchtowerInfo : BasePortInfo
{
    /// <summary>
    /// Unity calls this private static method by itself once the runtime loads, after the first
    /// scene by the attribute's default timing. Nothing calls it directly, and the building entry
    /// exists only after it has run.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // Add appends without checking for an existing entry with the same typeId, so each run
        // adds one more entry. Each BuildingBaseOffset below describes one tile relative to the
        // building origin.
        Buildings.buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Floating_Watchtower,
            category = Building.Category.Military,
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint spans x = -1..1 and y = -2..1, twelve tiles in all. Only this
                    // origin tile has heightOccupation 30. The other tiles use 12, and the y = -2
                    // row uses 0. The origin lists both EAST and WEST as inaccessible directions.
                    coord = new FloorIntVector2(0, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.WEST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // Every footprint tile carries this same Terrain_Type requirement with
                            // targetId 1, so the whole 3x4 area must meet it. Only the three y = 0
                            // tiles also set amount to 1 explicitly.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1,
                            amount = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 30
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // East end of the middle row. Only its outer EAST side is listed as
                            // inaccessible, so together with the origin's own EAST/WEST entries
                            // the middle row is closed on both outer edges.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1,
                            amount = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // Mirror of the east tile. WEST is the outer edge here. Like the other
                            // two y = 0 tiles, it leaves isBypassVerify unset.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1,
                            amount = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    inaccessibleDirections = new List<FloorIntVector2>(),
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // From this y = 1 row downward, every tile sets isBypassVerify to
                            // true, unlike the y = 0 row. This centre tile of the north row lists
                            // no inaccessible directions and is marked not passable.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    isPassable = false,
                    isBypassVerify = true,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // North-east corner. It closes its two outer edges, NORTH and EAST,
                            // and, like the centre tile of this row, sets isPassable to false.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    isPassable = false,
                    isBypassVerify = true,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // North-west corner. It closes NORTH and WEST, the two outer edges,
                            // mirroring the north-east tile.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    isBypassVerify = true,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, -1),
                    inaccessibleDirections = new List<FloorIntVector2>(),
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // The y = -1 row starts here. Its centre tile lists no inaccessible
                            // directions, matching the north row's centre.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    isBypassVerify = true,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, -1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // Closes only its outer EAST edge. Besides the PlayerOwnerOrUnowned
                            // ownership type that every tile shares, it also sets
                            // isOwnedTerritoryRequired to false.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    isBypassVerify = true,
                    isOwnedTerritoryRequired = false,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, -1),
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST
                    },
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // Mirror of (1, -1), with WEST as the outer edge. It also sets
                            // isOwnedTerritoryRequired to false.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    layerTypeToCreate = FloorTileLayer.Type.PIER,
                    isBypassVerify = true,
                    isOwnedTerritoryRequired = false,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 12
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, -2),
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // The y = -2 row differs from the rows above. It creates no PIER
                            // layer, sets no inaccessible directions, has heightOccupation 0 and
                            // sets isOccupy. The port's queue-buoy search offset and the pier's
                            // docking offset both point at (0, -2) in this row.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    isBypassVerify = true,
                    isOccupy = true,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 0
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, -2),
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // East tile of the y = -2 row. The pier's docking location below
                            // starts on this coordinate.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    isBypassVerify = true,
                    isOccupy = true,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 0
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, -2),
                    requirements = new List<Requirement>
                    {
                        new Requirement
                        {
                            // West tile of the y = -2 row. Of the three tiles in this row, only
                            // this one sets isOwnedTerritoryRequired to false.
                            type = Requirement.Type.Terrain_Type,
                            targetId = 1
                        }
                    },
                    autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
                    isBypassVerify = true,
                    isOccupy = true,
                    isOwnedTerritoryRequired = false,
                    territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                    heightOccupation = 0
                }
            },
            constructionSiteIdleLoc = new FloorIntVector2SubLocation
            {
                coord = new FloorIntVector2(1, 0),
                subX = 0.25f,
                subY = 0f
            },
            constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
            {
                new FloorIntVector2SubLocation
                {
                    // Both worker spots, and the idle spot above, sit on tile (1, 0). They are
                    // told apart only by sub-tile offsets: idle at (0.25, 0), workers at (-0.2,
                    // -0.1) and (-0.3, 0.1). That gives two worker positions in total.
                    coord = new FloorIntVector2(1, 0),
                    subX = -0.2f,
                    subY = -0.1f
                },
                new FloorIntVector2SubLocation
                {
                    coord = new FloorIntVector2(1, 0),
                    subX = -0.3f,
                    subY = 0.1f
                }
            },
            customEntranceDirections = new List<FloorIntVector2Direction>
            {
                new FloorIntVector2Direction
                {
                    // The only entrance entry uses FloorIntVector2.INVALID as its coordinate
                    // rather than a tile of the footprint. The building-level ownership type set
                    // next matches the one on every footprint tile.
                    coord = FloorIntVector2.INVALID
                }
            },
            territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned,
                ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
                {
                    {
                        Age.LEVEL_1,
                        new List<EntityDataComponentInfo>
                        {
                            new BuildingConstructionDataInfo
                            {
                                // ageComponentsDict holds a key only for Age.LEVEL_1, so the
                                // construction and military data below are defined for that age
                                // alone. Construction takes a time value of 120.
                                time = 120f,
                                costs = new List<Cost>
                                {
                                    new Cost
                                    {
                                        // The construction cost is one item cost of 12 PLANKS.
                                        // Another cost would be another Cost entry in this list.
                                        type = Cost.Type.ITEM,
                                        itemTypeId = ItemID.PLANKS,
                                        quantity = 12
                                    }
                                },
                                requirements = new List<Requirement>
                                {
                                    new Requirement
                                    {
                                        // Construction lists two Tech_Researched requirements, ids
                                        // 50 and 20. Id 20 also appears in the attackRequirements
                                        // further down.
                                        type = Requirement.Type.Tech_Researched,
                                        targetId = 50
                                    },
                                    new Requirement
                                    {
                                        type = Requirement.Type.Tech_Researched,
                                        targetId = 20
                                    }
                                }
                            },
                            new BuildingMilitaryDataInfo
                            {
                                ownershipPower = 8,
                                ownershipRange = 15,
                                hitPoints = 400,
                                canAttack = true,
                                attackRange = 16,
                                attackRequirements = new List<Requirement>
                                {
                                    new Requirement
                                    {
                                        // Attacking needs tech 20 and, per attackItemRequirement,
                                        // 1 ARROWS item. attackRange is 16 and ownershipRange is
                                        // 15, so the stated attack reach is one larger than the
                                        // ownership reach. Firing is set by preparingFireTime 0.5,
                                        // fireTime 0.15, fireAmount 6 and reloadTime 15.
                                        type = Requirement.Type.Tech_Researched,
                                        targetId = 20
                                    }
                                },
                                attackItemRequirement = new BuildingMilitaryAttackRequirement
                                {
                                    itemTypeId = ItemID.ARROWS,
                                    amount = 1
                                },
                                preparingFireTime = 0.5f,
                                fireTime = 0.15f,
                                fireAmount = 6,
                                reloadTime = 15f,
                                armourDamageReductionMultiplier = 1f,
                                hitPointsPerRepair = 20,
                                repairItemRequirements = new List<BuildingMilitaryRepairRequirement>
                                {
                                    new BuildingMilitaryRepairRequirement
                                    {
                                        // If each repair restores hitPointsPerRepair and uses the
                                        // listed items, then bringing all 400 hit points back from
                                        // zero takes 400 / 20 = 20 repairs, which is 40 PLANKS at
                                        // 2 each. repairTime is 15.
                                        itemTypeId = ItemID.PLANKS,
                                        amount = 2
                                    }
                                },
                                repairTime = 15f,
                                fireLocations = new List<BuildingMilitaryFireLocationOffset>
                                {
                                    new BuildingMilitaryFireLocationOffset
                                    {
                                        // Shots come from the origin tile at height 20, below the
                                        // origin's heightOccupation of 30.
                                        coord = new FloorIntVector2(0, 0),
                                        height = 20
                                    }
                                },
                                targetLocations = new List<BuildingMilitaryFireLocationOffset>
                                {
                                    new BuildingMilitaryFireLocationOffset
                                    {
                                        // The point where this building is targeted uses the same
                                        // tile and height as its fire location.
                                        coord = new FloorIntVector2(0, 0),
                                        height = 20
                                    }
                                }
                            }
                        }
                    }
                },
                componentInfos = new List<EntityDataComponentInfo>
                {
                    new BuildingStorageConstructionIncomingDataInfo
                    {
                        // Unlike ageComponentsDict, componentInfos has no age key, so these
                        // components are the same at every age. Each storage component places its
                        // slots as a tile plus a height.
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Incoming construction goods are stored on the west tile of the
                                // middle row at height 10.
                                coord = new FloorIntVector2(-1, 0),
                                height = 10
                            }
                        }
                    },
                    new BuildingStorageConstructionDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Construction storage sits on the origin at height 10. The repair
                                // storage further down uses the same tile and height.
                                coord = new FloorIntVector2(0, 0),
                                height = 10
                            }
                        }
                    },
                    new BuildingStorageTransportOutgoingDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Outgoing transport has two slots. The second, (-1, 2), lies one
                                // row north of the footprint, which ends at y = 1.
                                coord = new FloorIntVector2(-1, 1),
                                height = 3
                            },
                            new StorageOffset
                            {
                                coord = new FloorIntVector2(-1, 2),
                                height = 3
                            }
                        }
                    },
                    new BuildingStorageTransportIncomingDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Incoming transport uses (1, 2), also north of the footprint,
                                // matching the north side used by the outgoing slot (-1, 2).
                                coord = new FloorIntVector2(1, 2),
                                height = 3
                            }
                        }
                    },
                    new BuildingStorageHarbourExpeditionDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Harbour expedition storage is on the north-east corner tile (1,
                                // 1) at height 3.
                                coord = new FloorIntVector2(1, 1),
                                height = 3
                            }
                        }
                    },
                    new BuildingStorageTransportBufferDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Transport buffer storage is on tile (1, 1) at height 3.
                                coord = new FloorIntVector2(1, 1),
                                height = 3
                            }
                        }
                    },
                    new BuildingStorageIncomingDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // General incoming storage is on (1, 0) at height 4, the same tile
                                // that holds the construction idle and worker spots.
                                coord = new FloorIntVector2(1, 0),
                                height = 4
                            }
                        }
                    },
                    new BuildingStorageProductionIncomingDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Production incoming storage is on (0, 1) at height 2. This is
                                // the only storage offset in the definition that sets slotOffset
                                // explicitly, here to 0.
                                coord = new FloorIntVector2(0, 1),
                                height = 2,
                                slotOffset = 0f
                            }
                        }
                    },
                    new BuildingStorageRepairDataInfo
                    {
                        storageOffsets = new List<StorageOffset>
                        {
                            new StorageOffset
                            {
                                // Repair storage shares the origin tile and height 10 with
                                // construction storage. The port component after it caps supported
                                // boats at 6 and accepts only BoatID.Clipper.
                                coord = new FloorIntVector2(0, 0),
                                height = 10
                            }
                        }
                    },
                    new BuildingPortDataInfo
                    {
                        queueBuoyStartOffset = new FloorIntVector2(0, -4),
                        queueBuoyCustomSearchOffset = new FloorIntVector2(0, -2),
                        maxSupportedBoats = 6,
                        supportedBoatTypeHash = new HashSet<BoatID>
                        {
                            BoatID.Clipper
                        }
                    },
                    new BuildingPierDataInfo
                    {
                        isCustomisable = false,
                        zzz_mainDockingOffset = new FloorIntVector2(0, 2),
                        zzz_mainDockingRotation = new FloorIntVector2(1, 0),
                        dockingOffsets = new List<FloorIntVector2>
                        {
                            new FloorIntVector2(0, -2)
                        },
                        dockingRotations = new List<FloorIntVector2>
                        {
                            new FloorIntVector2(1, 0)
                        },
                        visualDockingOffset = new FloorIntVector2(0, -2),
                        visualPierLoadingOffset = new FloorIntVector2(0, -1),
                        dockingLocations = new List<BuildingPierDataInfoDockingLocation>
                        {
                            new BuildingPierDataInfoDockingLocation
                            {
                                // The pier is not customisable. Its docking offset and visual
                                // docking offset both use (0, -2), and its loading offset uses (0,
                                // -1). This one docking location starts at (1, -2), points WEST
                                // and has length 3, so it lies in the footprint's southern row.
                                coord = new FloorIntVector2(1, -2),
                                direction = FloorIntVector2.WEST,
                                length = 3
                            }
                        }
                    },
                    new BuildingBotCreationDataInfo
                    {
                        creationDuration = 2f,
                        floorCoord = new FloorIntVector2(0, 1),
                        floorRotation = FloorIntVector2.EAST
                    }
                },
                unitPositions = new List<UnitPositionInfo>
                {
                    new UnitPositionInfo
                    {
                        // Two UTILITY units are marked isInitial and share home tile (0, -1),
                        // separated by subX -0.25 and 0.25. The SOLDIER entry has per-age home and
                        // work dictionaries for LEVEL_1 to LEVEL_3 with identical values, so
                        // editing one without the other makes its home and work spots differ. It
                        // also sets plain offsets at the tile centre.
                        unitTypeId = UnitID.UTILITY,
                        isInitial = true,
                        homeLayerOffset = new FloorIntVector2SubLocation
                        {
                            coord = new FloorIntVector2(0, -1),
                            subX = -0.25f,
                            subY = 0.2f
                        }
                    },
                    new UnitPositionInfo
                    {
                        unitTypeId = UnitID.UTILITY,
                        isInitial = true,
                        homeLayerOffset = new FloorIntVector2SubLocation
                        {
                            coord = new FloorIntVector2(0, -1),
                            subX = 0.25f,
                            subY = 0.15f
                        }
                    },
                    new UnitPositionInfo
                    {
                        unitTypeId = UnitID.MILITARY_REPAIRER,
                        homeLayerOffset = new FloorIntVector2SubLocation
                        {
                            coord = new FloorIntVector2(-1, 0),
                            subX = -0.3f,
                            subY = 0.3f
                        },
                        workLayerOffset = new FloorIntVector2SubLocation
                        {
                            coord = new FloorIntVector2(0, -1),
                            subX = -0f,
                            subY = 0.4f
                        }
                    },
                    new UnitPositionInfo
                    {
                        unitTypeId = UnitID.SOLDIER,
                        homeLayerOffsetDict = new Dictionary<Age, FloorIntVector2SubLocation>
                        {
                            {
                                Age.LEVEL_1,
                                new FloorIntVector2SubLocation
                                {
                                    coord = new FloorIntVector2(0, 0),
                                    subX = -0.05f,
                                    subY = -0.06f
                                }
                            },
                            {
                                Age.LEVEL_2,
                                new FloorIntVector2SubLocation
                                {
                                    coord = new FloorIntVector2(0, 0),
                                    subX = 0f,
                                    subY = 0.09f
                                }
                            },
                            {
                                Age.LEVEL_3,
                                new FloorIntVector2SubLocation
                                {
                                    coord = new FloorIntVector2(0, 0),
                                    subX = 0.15f,
                                    subY = -0.175f
                                }
                            }
                        },
                        workLayerOffsetDict = new Dictionary<Age, FloorIntVector2SubLocation>
                        {
                            {
                                Age.LEVEL_1,
                                new FloorIntVector2SubLocation
                                {
                                    coord = new FloorIntVector2(0, 0),
                                    subX = -0.05f,
                                    subY = -0.06f
                                }
                            },
                            {
                                Age.LEVEL_2,
                                new FloorIntVector2SubLocation
                                {
                                    coord = new FloorIntVector2(0, 0),
                                    subX = 0f,
                                    subY = 0.09f
                                }
                            },
                            {
                                Age.LEVEL_3,
                                new FloorIntVector2SubLocation
                                {
                                    coord = new FloorIntVector2(0, 0),
                                    subX = 0.15f,
                                    subY = -0.175f
                                }
                            }
                        },
                        homeLayerOffset = new FloorIntVector2SubLocation
                        {
                            coord = new FloorIntVector2(0, 0),
                            subX = -0f,
                            subY = 0f
                        },
                        workLayerOffset = new FloorIntVector2SubLocation
                        {
                            coord = new FloorIntVector2(0, 0),
                            subX = -0f,
                            subY = 0f
                        }
                    }
                }
        });
    }
}
