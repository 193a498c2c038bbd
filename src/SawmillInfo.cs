/*
 * Registers the sawmill building in the shared Buildings.buildings list when Unity runs the static
 * OnInit hook at startup. The hook fills one plain BuildingInfo with a three-by-three footprint, a
 * single age 0 tier that turns logs into planks, six storage spots and three unit positions, and
 * then appends it. All values are literals, and the entry reaches the list only after every field
 * is set. Unlike the road layer entry, the construction block here lists no tech requirements, and
 * the building has no higher-age tier.
 */
using System.Collections.Generic;
using UnityEngine;

public class SawmillInfo : BuildingInfo
{
    /// <summary>
    /// Unity runs this once at startup with no instance; Buildings.buildings must already be
    /// non-null or Add throws.
    /// </summary>
    [RuntimeInitializeOnLoadMethodAttribute]
    private static void OnInit()
    {
        List<BuildingInfo> buildings = Buildings.buildings;
        {
            // The entry is a plain BuildingInfo; SawmillInfo itself only carries the hook.
            BuildingInfo i = new BuildingInfo();
            i.typeId = BuildingID.Sawmill;
            i.category = Building.Category.Item_Production;
            // Nine tiles, with x from -1 to 1 and y from 0 to 2. The middle tiles (0,0) and (0,1)
            // set no flags or height, so they keep the defaults, while (1,0) and (1,1) are marked
            // not passable. The west tiles close west, north and south, except (-1,2), which
            // closes west and north. Every tile in the y = 2 row closes north.
            i.baseOffsets = new List<BuildingBaseOffset>()
            {
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 0),
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.WEST, FloorIntVector2.NORTH, FloorIntVector2.SOUTH},
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 0),
                    inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.EAST, FloorIntVector2.SOUTH},
                    isPassable = false,
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 1),
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 1),
                    inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.WEST, FloorIntVector2.NORTH, FloorIntVector2.SOUTH},
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 1),
                    isPassable = false,
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(0, 2),
                    inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.NORTH},
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(-1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.WEST, FloorIntVector2.NORTH},
                    heightOccupation = 12,
                },
                new BuildingBaseOffset()
                {
                    coord = new FloorIntVector2(1, 2),
                    inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.EAST, FloorIntVector2.NORTH},
                    heightOccupation = 12,
                },
            };
            // Only one key is present, the literal 0, which converts to the Age whose value is
            // zero.
            i.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
            {
                {
                    0,
                    new List<EntityDataComponentInfo>()
                    {
                        new BuildingConstructionDataInfo()
                        {
                            // Construction takes 30 time units and costs 6 logs plus 3 stone;
                            // energyCost is set to 0 explicitly.
                            time = 30f,
                            costs = new List<Cost>()
                            {
                                new Cost()
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.LOGS,
                                    quantity = 6,
                                },
                                new Cost()
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 3,
                                },
                            },
                            energyCost = 0,
                        },
                        new BuildingProductionDataInfo()
                        {
                            processTime = 13f,
                            displayProcessTime = 15f,
                            itemStackGroupsProduced = new List<ItemStackGroup>()
                            {
                                new ItemStackGroup()
                                {
                                    // Each cycle's output is one group holding a single stack of
                                    // one plank.
                                    stacks = new List<ItemStack>()
                                    {
                                        new ItemStack()
                                        {
                                            itemTypeId = ItemID.PLANKS,
                                            quantity = 1,
                                        },
                                    },
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>()
                            {
                                new BuildingProductionRequirement()
                                {
                                    // Each plank needs two logs, so 6 planks take 12 logs. The
                                    // processTime of 13 and the displayProcessTime of 15 are set
                                    // separately, so editing one does not change the other.
                                    itemTypeId = ItemID.LOGS,
                                    amount = 2,
                                },
                            },
                            activeDirtyType = EntityDirtyType.ANIMATION,
                        },
                    }
                },
            };
            // Construction input and outgoing goods both use the impassable tile (1,1) at height
            // 3. Construction stock sits on (0,1) at height 20, and production input and output
            // share (0,1) at height 1.
            i.componentInfos = new List<EntityDataComponentInfo>()
            {
                new BuildingStorageConstructionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            coord = new FloorIntVector2(1, 1),
                            height = 3,
                        }
                    },
                },
                new BuildingStorageConstructionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            coord = new FloorIntVector2(0, 1),
                            height = 20,
                        }
                    },
                },
                new BuildingStorageIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            // Incoming goods use the other impassable tile, (1,0), at height 2.
                            // This spot is shifted from the tile centre by (-0.2, 0.2) and is the
                            // only one with a centre offset.
                            coord = new FloorIntVector2(1, 0),
                            centreOffset = new FloorVector2(-0.2f, 0.2f),
                            height = 2,
                        }
                    },
                },
                new BuildingStorageOutgoingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            coord = new FloorIntVector2(1, 1),
                            height = 3,
                        }
                    },
                },
                new BuildingStorageProductionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            coord = new FloorIntVector2(0, 1),
                            height = 1,
                        }
                    },
                },
                new BuildingStorageProductionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset()
                        {
                            coord = new FloorIntVector2(0, 1),
                            height = 1,
                        }
                    },
                },
            };
            // The three home spots on (0,0) are distinct: the worker at (-0.3, 0.2) and the two
            // initial utility units at subX -0.25 and 0.25.
            i.unitPositions = new List<UnitPositionInfo>()
            {
                new UnitPositionInfo()
                {
                    // The worker's home and work spots are on different tiles: home is (0,0)
                    // offset by (-0.3, 0.2), and work is the west tile (-1,1) offset by (0.4,
                    // 0.25).
                    unitTypeId = UnitID.DEFAULT_WORKER,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = -0.3f,
                        subY = 0.2f,
                    },
                    workLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(-1, 1),
                        subX = 0.4f,
                        subY = 0.25f,
                    },
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = -0.25f,
                        subY = 0f,
                    },
                },
                new UnitPositionInfo()
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(0, 0),
                        subX = 0.25f,
                        subY = 0f,
                    },
                },
            };
            // Add runs only after all fields are set, so an exception above leaves the list
            // without a partial entry.
            buildings.Add(i);
        }
    }
}
