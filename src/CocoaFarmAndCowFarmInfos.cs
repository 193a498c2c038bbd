/*
 * Registers two building definitions, a cocoa farm and a cow farm, in the shared
 * Buildings.buildings list when Unity loads the runtime. Each definition is one object
 * initializer: a footprint laid out tile by tile around an origin, age-keyed construction and
 * production components, storage slots, and unit home and work spots. Storage offsets, unit
 * positions and construction spots use the same grid as baseOffsets, so moving a footprint tile
 * means moving everything anchored on it. The two registrations run from separate static OnInit
 * methods, and neither reads the other's entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CocoaFarmInfo adds no members of its own; what matters is its static initializer, and the object
/// it registers is itself a CocoaFarmInfo.
/// </summary>
public class CocoaFarmInfo : BuildingInfo
{
    /// <summary>
    /// Unity calls this parameterless static method automatically at startup. The order of such
    /// methods across classes is not defined, so this registration must not rely on the cow farm's
    /// having run.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // Buildings.buildings is shared state; CowFarmInfo adds its entry to this same list.
        var buildings = Buildings.buildings;

        // Exactly one entry is added per call, and nothing here checks whether a Cocoa_Farm typeId
        // is already present.
        buildings.Add(new CocoaFarmInfo
        {
            typeId = BuildingID.Cocoa_Farm,
            category = Building.Category.Food_Production2,

            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The footprint is a 3 by 4 block of twelve tiles: x from -1 to 1, y from 0 to
                    // 3. Rows 0 to 2 occupy height 12 and row 3 occupies 18. Tile (0,0) lists no
                    // inaccessible directions, so it is the only first-row tile open on every
                    // side; (-1,1), (-1,2) and (-1,3) are marked not passable.
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                        FloorIntVector2.SOUTH
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                        FloorIntVector2.SOUTH
                    }
                },
                
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    isPassable = false,
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 2),
                    heightOccupation = 12,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.WEST,
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.SOUTH,
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 2),
                    heightOccupation = 12,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.EAST,
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 3),
                    heightOccupation = 18,
                    isPassable = false,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 3),
                    heightOccupation = 18,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
						FloorIntVector2.SOUTH
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 3),
                    heightOccupation = 18,
                    inaccessibleDirections = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH,
						FloorIntVector2.EAST
                    }
                },
            },
			
            
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
            {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // Construction takes 60 and costs three item stacks totalling 35
                            // items: 10 planks, 15 bricks and 10 iron. All of this sits under
                            // LEVEL_1, the only age this dictionary defines.
                            time = 60,
                        
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    // Each Cost names its kind through type; ITEM entries pair an
                                    // itemTypeId with a quantity.
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 10
                                },
                            
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.BRICKS,
                                    quantity = 15
                                },
                            
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.IRON,
                                    quantity = 10
                                }
                            },
                        
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // Construction is gated on a researched tech identified by
                                    // targetId. The cow farm checks the same targetId, so changing
                                    // it here alone would split their gating.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 51
                                }
                            }
                        },
						
						new BuildingProductionTreeFarmDataInfo
						{
							processTime = 30f,
							displayProcessTime = 45f,
							additionalTime = 0,
							
							itemStackGroupsProduced = new List<ItemStackGroup>()
                            {
                                new ItemStackGroup()
                                {
                                    // One cycle yields a single stack of 6 cocoa beans.
                                    // processTime 30 and displayProcessTime 45 are separate
                                    // values, so the time shown and the time run differ by 15.
                                    stacks = new List<ItemStack>()
									{
										new ItemStack(){itemTypeId = ItemID.COCOA_BEANS, quantity = 6}, 
                                    }
                                }
                            },
							
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement()
								{
									// Production depends on a miscellaneous category,
									// COCOA_FARM_FIELD, rather than on an animal as the cow farm's
									// requirement does.
									miscCatTypeId = Game.MiscellaneousCategory.COCOA_FARM_FIELD
								}
							}
						},
						
						new BuildingStructuresDataInfo
                        {
                            structureAllowances = new List<BuildingStructureAllowanceDataInfo>
                            {
                                new BuildingStructureAllowanceDataInfo
                                {
                                    // Up to 2 Cocoa_Farm_Field structures are allowed. No minimum,
                                    // base coordinate or process-time reduction is set, unlike the
                                    // cow farm's allowance.
                                    structureTypeId = StructureID.Cocoa_Farm_Field,
                                    amount = 2
                                }
                            },
                        },
                    }
                },
            },
			
			
			componentInfos = new List<EntityDataComponentInfo>()
            {
                new BuildingStorageConstructionIncomingDataInfo
                {
                    // Incoming construction materials land on tile (1,0) with stack height 3. The
                    // picker's home spot is on this same tile.
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(1,0),
                            height = 3,
                        },
                    }
                },
				
				new BuildingStorageConstructionDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// Delivered construction items are held on back-row tile (1,3) with
							// height 20, far above the 3 used by the other slots.
							coord= new FloorIntVector2(1,3),
							height =20,
						},
					}
				},

                new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// Outgoing storage is split across two components with one slot each.
							// This one sits on (-1,1), a tile marked not passable.
							coord= new FloorIntVector2(-1,1),
							height =3,
						},
					}
				},
				
				new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// The second outgoing slot is on corner tile (-1,0), whose west and
							// south sides are blocked in the footprint.
							coord= new FloorIntVector2(-1,0),
							height =3,
						},
					}
				},
				
				new BuildingStorageProductionDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// Produced beans collect on (0,3), the middle of the height-18 back
							// row, with no slot offset.
							coord= new FloorIntVector2(0,3),
							height =3,
							slotOffset=0f
						},
					}
				}
            },
			
            
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // The picker is not marked isInitial, unlike the two UTILITY units. Its home
                    // sits 0.1 along y inside tile (1,0).
                    unitTypeId = UnitID.COCOA_FARM_PICKER,
					homeLayerOffset = new FloorIntVector2SubLocation()
					{
						coord = new FloorIntVector2(1, 0),
						subX = 0f,
                        subY = 0.1f,
					},
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = FloorIntVector2.ZERO,
                        subX = -0.3f,
                        subY = -0.3f
                    }
                },
				new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = FloorIntVector2.ZERO,
                        subX = -0.2f,
                        subY = 0.2f
                    }
                },
            },
			
			constructionSiteIdleLoc = new FloorIntVector2SubLocation() // idle worker spot during construction
			{
				coord = new FloorIntVector2(1,2),
				subX = 0f,
                subY = 0f
			},
			
			constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>() // worker spots at the construction site
			{
				new FloorIntVector2SubLocation()
				{
					// Both worker spots share tile (0,2) and differ only by sub offsets, (-0.2,
					// 0.2) and (-0.3, 0.1). The idle spot is at the centre of the neighbouring
					// tile (1,2).
					coord = new FloorIntVector2(0,2),
					subX = -0.2f,
					subY = 0.2f
				},
				new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0,2),
					subX = -0.3f,
					subY = 0.1f
				}
			}
		});
    }

}

/// <summary>
/// This definition follows the cocoa farm's shape but adds non-occupying field tiles and a field
/// allowance with its own process-time settings.
/// </summary>
public class CowFarmInfo : BuildingInfo
{
    /// <summary>
    /// The same startup hook as the cocoa farm; it runs independently of it, in no defined order.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        // This is the same shared list that CocoaFarmInfo writes into.
        var buildings = Buildings.buildings;

        // The entry is keyed by Cow_Farm and placed in the same Food_Production2 category as the
        // cocoa farm.
        buildings.Add(new BuildingInfo
        {
            typeId = BuildingID.Cow_Farm,
            category = Building.Category.Food_Production2,
			
            baseOffsets = new List<BuildingBaseOffset>
            {
                new BuildingBaseOffset
                {
                    // The occupied block is 4 by 2: x from -1 to 2, y of 0 and 1. Columns -1 and 0
                    // occupy height 12 and columns 1 and 2 occupy 15. Both x = -1 tiles are not
                    // passable. The two y = 1 tiles at x -1 and 0 adjust their NORTH side.
                    coord = new FloorIntVector2(-1, 0),
                    heightOccupation = 12,
                    isPassable = false,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 0),
                    heightOccupation = 12,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 0),
                    heightOccupation = 15,
                },
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 0),
                    heightOccupation = 15,
                },
                
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 1),
                    heightOccupation = 12,
                    isPassable = false,
                    sidesToAdjust = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH
                    },
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 1),
                    heightOccupation = 12,
                    sidesToAdjust = new List<FloorIntVector2>
                    {
                        FloorIntVector2.NORTH
                    }
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(1, 1),
                    heightOccupation = 15,
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(2, 1),
                    heightOccupation = 15,
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 2),
                    isOccupy = false,
                    isBypassVerify = true,
					structureToCreate = StructureID.Cow_Field,
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
					
					requirements = new List<Requirement>()
					{
						new Requirement()
						{
							// Tiles (-1,2), (0,2), (-1,3) and (0,3) set isOccupy false and
							// isBypassVerify true, and instead require a terrain category whose id
							// is in matchIdHash. Only (-1,2) has structureToCreate, so placement
							// creates one Cow_Field there.
							type = Requirement.Type.IsTerrainCategory, 
							matchIdHash = new HashSet<int>{0}
						}
					}
                },
                
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 2),
                    isOccupy = false,
                    isBypassVerify = true,
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
					
					requirements = new List<Requirement>()
					{
						new Requirement()
						{
							// This tile uses the same terrain rule as (-1,2) but creates no
							// structure; it only has to pass the terrain check. It is also the
							// baseCoord of the field allowance below.
							type = Requirement.Type.IsTerrainCategory, 
							matchIdHash = new HashSet<int>{0}
						}
					}
                },
				
				new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(-1, 3),
                    isOccupy = false,
                    isBypassVerify = true,
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
					
					requirements = new List<Requirement>()
					{
						new Requirement()
						{
							// Back-row field tile; together with (0,3) it extends the unoccupied
							// patch to a 2 by 2 square.
							type = Requirement.Type.IsTerrainCategory, 
							matchIdHash = new HashSet<int>{0}
						}
					}
                },
				
                new BuildingBaseOffset
                {
                    coord = new FloorIntVector2(0, 3),
                    isOccupy = false,
                    isBypassVerify = true,
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
					
					requirements = new List<Requirement>()
					{
						new Requirement()
						{
							// This is the last of the four terrain-checked tiles and has the same
							// single requirement.
							type = Requirement.Type.IsTerrainCategory, 
							matchIdHash = new HashSet<int>{0}
						}
					}
                },
            },
            ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>()
            {
                {
                    Age.LEVEL_1,
                    new List<EntityDataComponentInfo>
                    {
                        new BuildingConstructionDataInfo
                        {
                            // Construction takes 90, 30 more than the cocoa farm, yet costs only
                            // 20 items: 8 stone, 8 planks and 4 bricks.
                            time = 90,
                        
                            costs = new List<Cost>
                            {
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.STONE,
                                    quantity = 8
                                },
                            
                                new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.PLANKS,
                                    quantity = 8
                                },
								
								new Cost
                                {
                                    type = Cost.Type.ITEM,
                                    itemTypeId = ItemID.BRICKS,
                                    quantity = 4
                                },
                            },
                        
                            requirements = new List<Requirement>
                            {
                                new Requirement
                                {
                                    // The same tech targetId as the cocoa farm gates this
                                    // building.
                                    type = Requirement.Type.Tech_Researched,
                                    targetId = 51
                                }
                            }
                        },
						
						new BuildingProductionDataInfo()
                        {
                            processTime = 60,
                            minProcessTime = 15,
                            itemStackGroupsProduced = new List<ItemStackGroup>
                            {
								new ItemStackGroup
								{
									// There are two stack groups, id 0 for milk and id 1 for hide.
									// The outgoing storage keeps one slot restricted to each item.
									id = 0,
									stacks = new List<ItemStack>
                                    {
										new ItemStack()
                                        {
                                            // Each cycle puts out 2 milk in group 0.
                                            itemTypeId = ItemID.MILK,
                                            quantity = 2
                                        },
                                    }
								},
								new ItemStackGroup
								{
									id = 1,
									stacks = new List<ItemStack>
                                    {
										new ItemStack()
                                        {
                                            // Group 1 puts out 2 hide, the same quantity as milk.
                                            itemTypeId = ItemID.HIDE,
                                            quantity = 2
                                        },
                                    }
								},
                            },
							
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement()
								{
									// Production needs cows, named through animalTypeId rather
									// than a miscellaneous category as the cocoa farm uses.
									animalTypeId = AnimalID.COW
								}
							}
                        },
						
						new BuildingStructuresDataInfo
                        {
                            structureAllowances = new List<BuildingStructureAllowanceDataInfo>
                            {
                                new BuildingStructureAllowanceDataInfo
                                {
                                    // Up to 20 Cow_Field structures are allowed, with a minimum of
                                    // 11, anchored at baseCoord (0,2) and with
                                    // doesRequiresContinuous set. processTime 60 and
                                    // minProcessTime 15 differ by 45, which is nine steps of the 5
                                    // in reductionInProcessTime.
                                    structureTypeId = StructureID.Cow_Field,
                                    amount = 20,
									minAmount = 11,
									reductionInProcessTime = 5f,
									baseCoord = new FloorIntVector2(0, 2),
									doesRequiresContinuous = true,
                                }
                            },
                        },
                    }
                },
            },
			
			
			componentInfos = new List<EntityDataComponentInfo>()
            {
                new BuildingStorageConstructionIncomingDataInfo
                {
                    // The incoming construction slot is on (-1,0), the same tile as the milk
                    // outgoing slot.
                    storageOffsets = new List<StorageOffset>()
                    {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(-1, 0),
                            height = 3,
                        },
                    }
                },
				
				new BuildingStorageConstructionDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// Construction storage uses tile (1,0) with height 10, half the cocoa
							// farm's 20.
							coord= new FloorIntVector2(1, 0),
							height =10,
						},
					}
				},

                new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// Milk goes on (-1,0) and hide on (-1,1), each with height 2, both in
							// the non-passable left column. restrictedItemTypeId keeps each slot
							// to one item.
							coord= new FloorIntVector2(-1, 0),
                            height = 2,
							restrictedItemTypeId = ItemID.MILK,
						},
						new StorageOffset
						{
							coord= new FloorIntVector2(-1, 1),
                            height = 2,
							restrictedItemTypeId = ItemID.HIDE,
						},
					}
				},
				
				new BuildingStorageProductionDataInfo
				{
					storageOffsets = new List<StorageOffset>()
					{
						new StorageOffset
						{
							// The production slot is on (2,0) with height 4, shifted 0.2 along y
							// by centreOffset. The worker's work spot is at the centre of this
							// same tile.
							coord = new FloorIntVector2(2, 0),
							height =4,
							slotOffset=0f,
							centreOffset = new FloorVector2(0,0.2f),
						},
					}
				}
            },
			
            
            unitPositions = new List<UnitPositionInfo>
            {
                new UnitPositionInfo
                {
                    // The worker has both a home spot on (0,1), 0.25 toward negative y, and a work
                    // spot on (2,0). The only other unit is an initial UTILITY unit on (1,1).
                    unitTypeId = UnitID.DEFAULT_WORKER,
					
					homeLayerOffset = new FloorIntVector2SubLocation()
					{
						coord = new FloorIntVector2(0, 1), 
						subX = 0f,
                        subY = -0.25f,
					},
					workLayerOffset = new FloorIntVector2SubLocation()
					{
						coord = new FloorIntVector2(2, 0),
						subX = 0f,
                        subY = 0f,
					},
                },
                new UnitPositionInfo
                {
                    unitTypeId = UnitID.UTILITY,
                    isInitial = true,
                    homeLayerOffset = new FloorIntVector2SubLocation()
                    {
                        coord = new FloorIntVector2(1, 1),
                        subX = -0.25f,
                        subY = 0f
                    }
                },
            }
        });
    }

}
