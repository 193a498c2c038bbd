/*
 * Registers the well building definition at load time. A Unity load hook builds a BuildingInfo
 * with a three-tile footprint, age-0 construction and water production, storage spots and unit
 * slots, and then appends it to Buildings.buildings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class WellInfo : BuildingInfo
{
	#region Static methods
	/// <summary>
	/// Unity runs this by itself at start-up, and the well entry is in the shared list only once it
	/// has run.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		List<BuildingInfo> buildings = Buildings.buildings;

		BuildingInfo info = new BuildingInfo
		{
			typeId = BuildingID.Well,
			category = Building.Category.Food_Production1,
			baseOffsets = new List<BuildingBaseOffset>
				{
				new BuildingBaseOffset  {
				    // The footprint is an L of three tiles: (0,0), (0,1) and (1,0). Of these, only
				    // (0,0) leaves isPassable unset, and it is closed only on its west side.
				    coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					},
					heightOccupation = 12
				},
				new BuildingBaseOffset {
				    coord = new FloorIntVector2(0, 1),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// The requirement sits on the tile, not on construction, so only tile
							// (0,1) must stand on terrain whose category id is in the set {0, 4}.
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int>{
								0,
								4
							}
						}
					},
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.NORTH, 
						FloorIntVector2.WEST, 
						FloorIntVector2.EAST
					},
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(1, 0),
					isPassable = false,
					heightOccupation = 12
				} },
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>{
			{ 0, new List<EntityDataComponentInfo>{
				new BuildingConstructionDataInfo
				{
					// Construction takes 5 time units and one log, sets energyCost to 0
					// explicitly, and lists no research requirements.
					time = 5,
					costs =new List<Cost> {
						new Cost {
							type = Cost.Type.ITEM,
							itemTypeId = ItemID.LOGS,
							quantity = 1
						}
					},
				    energyCost = 0
				},
				new BuildingProductionDataInfo
				{
					processTime = 6.5f,
					displayProcessTime = 7.5f,
				    itemStackGroupsProduced = new List<ItemStackGroup>
				    {
				        new ItemStackGroup
				        {
				            stacks = new List<ItemStack>
				            {
				                new ItemStack
				                {    
				                    // Each cycle gives 1 water, and its only input is the
				                    // WATER_SOURCE miscellaneous category, which names no item id
				                    // or amount.
				                    itemTypeId = ItemID.WATER,
				                    quantity = 1
				                }
				            }
				        }
				    },
				    itemRequirements = new List<BuildingProductionRequirement>
					{
						new BuildingProductionRequirement
						{
							// Unlike the weaponsmith's iron input, this requirement has no amount,
							// and the well has no fuel component.
							miscCatTypeId = Game.MiscellaneousCategory.WATER_SOURCE
						}
					},
					activeDirtyType = EntityDirtyType.ANIMATION
				}}}},
			componentInfos = new List<EntityDataComponentInfo>
			{
			    new BuildingStorageConstructionIncomingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            // Construction deliveries and the outgoing spot both use tile (1,0).
                            // There is no incoming-items storage, matching a recipe with no item
                            // input.
                            coord = new FloorIntVector2(1, 0),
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
                            height = 2,
                            slotOffset = 0
                        }
                    }
			    },
			    new BuildingStorageOutgoingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(1, 0),
                            height = 1,
                        }
                    }
			    },
			    new BuildingStorageProductionDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            // Of the four storage spots here, only the production spot on (0,1)
                            // sets heightOffset, with a value of 1.13.
                            coord = new FloorIntVector2(0, 1),
                            height = 1,
                            slotOffset = 0,
							heightOffset = 1.13f
                        }
                    }
			    }
			},
			unitPositions = new List<UnitPositionInfo>
			{
			    new UnitPositionInfo
			    {
			        // The worker's home and work sub-locations are identical, both (0.3, 0.4) on
			        // tile (0,0), and the one initial UTILITY unit shares that tile.
			        unitTypeId = UnitID.DEFAULT_WORKER,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 0),
			            subX = 0.3f,
			            subY = 0.4f
			        },
			        workLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 0),
			            subX = 0.3f,
			            subY = 0.4f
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
			            subY = -0.2f
			        }
			    }
			}
		};
		// Appends to the shared registry, and a repeated run would add a duplicate well entry.
		buildings.Add(info);
	}
	#endregion
}
