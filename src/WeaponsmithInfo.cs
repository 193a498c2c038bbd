/*
 * Registers the weaponsmith building definition when the game loads. A Unity load hook builds one
 * BuildingInfo that holds the footprint, the age-0 construction, production and fuel components,
 * the storage spots and the unit slots, and then appends it to the shared Buildings.buildings
 * list. The instance is a plain BuildingInfo rather than a WeaponsmithInfo, so the class itself
 * only carries the hook.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class WeaponsmithInfo : BuildingInfo
{
	#region Static methods
	/// <summary>
	/// Unity calls this static method by itself at start-up, and the weaponsmith is in
	/// Buildings.buildings only after it has run, so an earlier lookup will not find it.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// This is a reference to the shared list, so the Add at the end changes the global
		// registry and not a copy.
		List<BuildingInfo> buildings = Buildings.buildings;

		BuildingInfo info = new BuildingInfo
		{
			typeId = BuildingID.Weaponsmith,
			category = Building.Category.Military,
			baseOffsets = new List<BuildingBaseOffset> {
			new BuildingBaseOffset {
				// The footprint is a 3 by 2 block of offsets from (0,0), with x from -1 to 1 and y
				// from 0 to 1. The tiles with isPassable = false are (-1,0), (1,0) and (1,1), and
				// the taller 16-high tiles form the west column.
				coord = new FloorIntVector2(0, 0),
				heightOccupation = 12,
			},
			new BuildingBaseOffset
			{
				coord = new FloorIntVector2(-1, 0),
				inaccessibleDirections = new List<FloorIntVector2>
                {
                    FloorIntVector2.WEST,
                    FloorIntVector2.SOUTH
                },
				heightOccupation = 16,
				isPassable = false
			},
			new BuildingBaseOffset
			{
				coord = new FloorIntVector2(1, 0),
				inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST, FloorIntVector2.SOUTH },
				heightOccupation = 12,
				isPassable = false
			},
			new BuildingBaseOffset
			{
				coord = new FloorIntVector2(0, 1),
				inaccessibleDirections = new List<FloorIntVector2>{ FloorIntVector2.NORTH },
				heightOccupation = 12,
			},
			new BuildingBaseOffset
			{
				coord = new FloorIntVector2(-1, 1),
				inaccessibleDirections = new List<FloorIntVector2>
                {
                    FloorIntVector2.WEST,
                    FloorIntVector2.NORTH
                },
				heightOccupation  = 16
			},
			new BuildingBaseOffset
			{
				coord = new FloorIntVector2(1, 1),
				inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST, FloorIntVector2.NORTH },
				heightOccupation  = 12,
				isPassable = false
			},
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>{
			{ 0, new List<EntityDataComponentInfo>{ new BuildingConstructionDataInfo
			{
				// The dictionary has only the age 0 key, so these construction, production and
				// fuel settings are all of the weaponsmith's per-age data. Construction takes 45
				// time units and costs 6 bricks, 6 planks and 4 iron.
				time = 45,
				costs = new List<Cost> {
					new Cost {
						type = Cost.Type.ITEM,
						itemTypeId = ItemID.BRICKS,
						quantity = 6
					},
					new Cost {
						type = Cost.Type.ITEM,
						itemTypeId = ItemID.PLANKS,
						quantity = 6
					},
					new Cost {
						type = Cost.Type.ITEM,
						itemTypeId = ItemID.IRON,
						quantity = 4
					}
				},
				requirements = new List<Requirement> {
					new Requirement
					{
						type = Requirement.Type.Tech_Researched,
						targetId = 51
					},
					new Requirement
					{
						type = Requirement.Type.Tech_Researched,
						targetId = 25
					}
				}
			}, new BuildingProductionDataInfo
			{
				processTime = 13.5f,
				displayProcessTime = 15,
			    itemStackGroupsProduced = new List<ItemStackGroup>
			    {
			        new ItemStackGroup
			        {
			            stacks = new List<ItemStack>
			            {
			                new ItemStack
			                {
			                    // Each cycle yields one stack of 1 cannonball, and the requirement
			                    // below draws 2 iron for it. displayProcessTime 15 is a separate
			                    // value and is not computed from processTime 13.5.
			                    itemTypeId = ItemID.CANNONBALLS,
			                    quantity = 1
			                }
			            }
			        }
			    },
			    itemRequirements = new List<BuildingProductionRequirement>
				{
					new BuildingProductionRequirement
					{
						// At 2 iron per cannonball, ten cannonballs take 20 iron, on top of the 4
						// iron spent once on construction.
						itemTypeId = ItemID.IRON,
						amount = 2
					}
				}
			}, new BuildingFuelConsumptionDataInfo
			{
				fuelRequirements = new List<BuildingFuelConsumptionRequirement>
				{
			    	new BuildingFuelConsumptionRequirement
			    	{
			    		// Fuel is given by item category instead of an item id, with a usage rate
			    		// of 1 per day.
			    		itemCategory = Item.Category.FUEL,
			    		usageRatePerDay = 1
			    	}
				}
			}} } },
			componentInfos = new List<EntityDataComponentInfo>
			{
			    new BuildingStorageConstructionIncomingDataInfo
			    {
			        // Every storage coordinate below is one of the six footprint tiles.
			        // Construction deliveries go to (-1,0), and the construction stockpile on
			        // (0,1) has height 20.
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(-1, 0),
                            height = 3
                        }
                    }
			    },
                new BuildingStorageConstructionDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(0, 1),
                            height = 20
                        }
                    }
			    },
			    new BuildingStorageIncomingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(1, 0),
                            height = 3
                        }
                    }
			    },
			    new BuildingStorageOutgoingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(1, 1),
                            height = 2
                        }
                    }
			    },
			    new BuildingStorageProductionIncomingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            // The production incoming spot and the production spot share tile
                            // (-1,1) and slotOffset 0, so changing one without the other separates
                            // the two.
                            coord = new FloorIntVector2(-1, 1),
                            height = 2,
                            slotOffset = 0
                        }
                    }
			    },
			    new BuildingStorageProductionDataInfo
			    {
                    storageOffsets = new List<StorageOffset>
                    {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(-1, 1),
                            height = 2,
                            slotOffset = 0
                        }
                    }
                }
			},
			unitPositions =new List<UnitPositionInfo>
			{
			    new UnitPositionInfo
			    {
			        // The worker's home and work sub-locations are both on tile (0,1), 0.4 apart
			        // on x (0.2 and -0.2). The two UTILITY entries set isInitial, have only a home
			        // offset, and sit on tile (0,0).
			        unitTypeId = UnitID.DEFAULT_WORKER,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 1),
			            subX = 0.2f,
			            subY = 0.1f
			        },
                    workLayerOffset = new FloorIntVector2SubLocation
                    {
                        coord = new FloorIntVector2(0, 1),
                        subX = -0.2f,
                        subY = 0f
                    }
			    },
			    new UnitPositionInfo
			    {
			        unitTypeId = UnitID.UTILITY,
			        isInitial = true,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 0),
			            subX = -0.2f,
			            subY = 0f
			        }
			    },
			    new UnitPositionInfo
			    {
			        unitTypeId = UnitID.UTILITY,
			        isInitial = true,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 0),
			            subX = 0,
			            subY = 0.3f
			        }
			    }
			}
		};
		// Nothing here checks for duplicates, so running the hook twice would add a second
		// weaponsmith entry.
		buildings.Add(info);
	}
	#endregion
}
