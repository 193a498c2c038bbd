/*
 * Registers the Mint as a building definition once, at runtime startup, by adding a fully
 * populated BuildingInfo to the shared list returned by Buildings.buildings. The definition has
 * four parts. It has a 5 by 5 footprint of cells with heights and blocked sides, and one age-0
 * entry that sets the construction cost, a gold-to-coin production recipe and fuel use. It also
 * has fixed storage spots on the footprint, plus the home and work spots for the units tied to the
 * building. Nothing else in the class runs, so the list entry is the only effect of this code.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Numerics;
using static Game;

/// <summary>
/// The class only hosts the static initializer; OnInit builds and registers a plain BuildingInfo,
/// so the registered entry is not a MintInfo instance.
/// </summary>
public class MintInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this static method on its own after the runtime loads, with no scene object
    /// needed; Unity does not promise an order among such methods, so code reading
    /// Buildings.buildings must not assume this entry is already present at any earlier point.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // Holds a reference to the shared list rather than a copy of it, so the Add at the end of
        // the method changes what every other reader of Buildings.buildings sees.
        List<BuildingInfo> all_buildings = Buildings.buildings;

        // Everything except isAvailable is set in this one initializer expression; the object
        // exists only in this local until it is added to the shared list, so no other code can
        // observe it half built.
        BuildingInfo building = new BuildingInfo()
        {
            typeId = BuildingID.Mint,
            category = Building.Category.Item_Production,

            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint covers x from -2 to 2 and y from 0 to 4, one entry per cell,
                    // 25 in all. Columns -2 and -1 occupy height 16 and columns 0 to 2 height 12.
                    // Outer cells block their outer sides, and (0,0) is the only bottom-row cell
                    // that sets no blocked side. Cells (0,1) and (0,2) also block WEST and EAST,
                    // and (2,0) also blocks NORTH. Only (-2,0) and (-2,1) set isPassable to false.
                    // Cells (0,0) and (0,3) leave inaccessibleDirections at its default instead of
                    // giving an empty list.
                    coord = new FloorIntVector2(-2, 0),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    },
                    isPassable=false
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.SOUTH,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.SOUTH,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.NORTH,
                        FloorIntVector2.SOUTH,
                    },
                },

                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-2, 1),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                    },
                    isPassable=false
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.EAST,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                    },
                },

                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-2, 2),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.EAST,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                    },
                },

                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-2, 3),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 3),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 3),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 3),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                    },
                },

                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-2, 4),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.WEST,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 4),
                    heightOccupation = 16,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 4),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,

                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 4),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                    },
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 4),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
                        FloorIntVector2.EAST,
                    },
                },
            },

            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
            {
                {
                    0,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo()
                        {
                            // The key 0 is the only age entry, so these three components
                            // (construction, production, fuel) form the whole age-dependent setup;
                            // the build time is 45 and the costs below must all be met for it.
                            time = 45f,
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    // The build needs three item costs, 10 BRICKS, 6 PLANKS and 6
                                    // IRON, for a total of 22 items across the three types.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.BRICKS,
                                    quantity = 10
                                },
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 6
                                },
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.IRON,
                                    quantity = 6
                                },
                            },
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // The build is gated on the tech with id 51, used as a raw
                                    // number rather than a named constant, so a renumbered tech
                                    // list would need this value changed by hand.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 51
                                },
                            },
                        },
                        new BuildingProductionDataInfo()
                        {
                            processTime = 13.5f,
                            displayProcessTime = 15f,
                            itemStackGroupsProduced = new List<ItemStackGroup>
                            {
                                new ItemStackGroup
                                {
                                    // Two timings are kept, a processTime of 13.5 and a separate
                                    // displayProcessTime of 15, so changing one leaves the other
                                    // as it is. The output is one group holding a single stack.
                                    stacks = new List<ItemStack>
                                    {
                                        new ItemStack
                                        {
                                            // Each produced group yields 1 GOLD_COINS.
                                            itemTypeId = ItemID.GOLD_COINS,
                                            quantity = 1
                                        }
                                    }
                                }
                            },
                            itemRequirements = new List<BuildingProductionRequirement>
                            {
                                new BuildingProductionRequirement
                                {
                                    // Paired with the single coin above, this sets the recipe at 2
                                    // GOLD for every 1 GOLD_COINS; for example, 10 gold supports 5
                                    // coins.
                                    itemTypeId = ItemID.GOLD,
                                    amount = 2
                                }
                            }
                        },
                        new BuildingFuelConsumptionDataInfo()
                        {
                            fuelRequirements = new List<BuildingFuelConsumptionRequirement>
                            {
                                new BuildingFuelConsumptionRequirement()
                                {
                                    // Fuel is matched by item category rather than by item id, so
                                    // any item in the FUEL category counts, at a usage rate of 1
                                    // per day.
                                    itemCategory = Item.Category.FUEL,
                                    usageRatePerDay = 1f,
                                },
                            },
                        },
                    }
                },
            },
            componentInfos = new List<EntityDataComponentInfo>
            {
                new BuildingStorageConstructionIncomingDataInfo()
                {
                    // Each storage role gets exactly one spot on the footprint, given as a cell
                    // and a height. Some cells are shared: (1,2) serves both construction storage
                    // (height 20) and production input (height 2). The incoming and outgoing spots
                    // sit on (-2,0) and (-2,1), the two cells marked not passable.
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Construction materials arrive at cell (-1,1), height 3.
                            coord = new FloorIntVector2(-1, 1),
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
                            // Construction storage sits at cell (1,2) with height 20, the tallest
                            // storage spot in this building.
                            coord = new FloorIntVector2(1, 2),
                            height = 20,
                        }
                    },
                },
                new BuildingStorageIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // General incoming items land at (-2,0), height 3.
                            coord = new FloorIntVector2(-2, 0),
                            height = 3,
                        }
                    },
                },
                new BuildingStorageOutgoingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Outgoing items wait at (-2,1), one cell north of the incoming spot.
                            coord = new FloorIntVector2(-2, 1),
                            height = 3,
                        }
                    },
                },
                new BuildingStorageProductionIncomingDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Production inputs share cell (1,2) with construction storage but use
                            // height 2; slotOffset is set to 0 explicitly.
                            coord = new FloorIntVector2(1, 2),
                            height = 2,
                            slotOffset=0,
                        }
                    },
                },
                new BuildingStorageProductionDataInfo()
                {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset()
                        {
                            // Production output is stored at (-1,2), height 2, again with
                            // slotOffset 0.
                            coord = new FloorIntVector2(-1, 2),
                            height = 2,
                            slotOffset=0,
                        }
                    },
                }
            },
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // The MINTER is the only unit here with a work spot: it lives at cell (2,0)
                    // and works at (1,3), each nudged by a sub-cell offset. It does not set
                    // isInitial, unlike the two UTILITY units. Both UTILITY units live at cell
                    // (-1,0), kept apart by different sub offsets: (-0.2, 0) and (0, 0.3).
                    unitTypeId = UnitID.MINTER,
                    homeLayerOffset=new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(2,0),
                        subX=-0.20f,
                        subY=0.1f,
                    },
                    workLayerOffset=new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(1,3),
                        subX=-0.2f,
                        subY=0
                    },
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial=true,
                    homeLayerOffset=new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(-1,0),
                        subX=-0.2f,
                        subY=0f,
                    },
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial=true,
                    homeLayerOffset=new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(-1,0),
                        subX=0,
                        subY=0.3f
                    },
                }
            },
        };

        // Set after the initializer, so the Mint is registered but flagged as not available from
        // the start.
        building.isAvailable = false;

        // Registering is the method's only lasting effect; because it appends, running OnInit a
        // second time would add a second Mint entry to the shared list.
        all_buildings.Add(building);
    }
}
