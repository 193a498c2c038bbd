/*
 * Registers the wheat farm building definition at load time. The hook builds a BuildingInfo whose
 * age-0 components combine construction, a plantable-farm production step that depends on wheat
 * fields, and an allowance of field structures. It adds storage spots and unit slots and then
 * appends the result to Buildings.buildings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class WheatFarmInfo : BuildingInfo
{
	#region Static methods
	/// <summary>
	/// Unity invokes this by itself at start-up, and until then the wheat farm is absent from the
	/// shared list.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		List<BuildingInfo> buildings = Buildings.buildings;

		BuildingInfo info = new BuildingInfo
		{
			typeId = BuildingID.Wheat_Farm,
			category = Building.Category.Food_Production2,
			baseOffsets = new List<BuildingBaseOffset> {
			new BuildingBaseOffset {
					// The footprint is two columns (x -1 and 0) by three rows (y 0 to 2). Tile
					// (-1,2) is closed on all four sides and is the tallest at 21, and only (-1,0)
					// and (-1,2) set isPassable to false.
					coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2>{FloorIntVector2.EAST},
				heightOccupation = 12,
				},
			new BuildingBaseOffset {
					coord = new FloorIntVector2(-1, 0),
				heightOccupation = 12,
				isPassable = false
				},
			new BuildingBaseOffset {
					coord = new FloorIntVector2(0, 1),
				heightOccupation = 12,
				},
			new BuildingBaseOffset {
					coord = new FloorIntVector2(-1, 1),
					inaccessibleDirections = new List<FloorIntVector2>{FloorIntVector2.NORTH},
				heightOccupation = 12,
				},
			new BuildingBaseOffset {
					coord = new FloorIntVector2(0, 2),
					inaccessibleDirections = new List<FloorIntVector2>{FloorIntVector2.NORTH, FloorIntVector2.EAST},
				heightOccupation = 14,
				},
			new BuildingBaseOffset {
					coord = new FloorIntVector2(-1, 2),
					inaccessibleDirections = new List<FloorIntVector2>{FloorIntVector2.NORTH, FloorIntVector2.WEST, FloorIntVector2.EAST, FloorIntVector2.SOUTH},
				heightOccupation = 21,
				isPassable = false
				} },
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>{
			{ 0, new List<EntityDataComponentInfo>{ new BuildingConstructionDataInfo
			{
				// Construction takes 90 time units, twice the weaponsmith's 45, and costs 6 planks
				// and 10 stone with no bricks or iron.
				time = 90,
				costs = new List<Cost> {
					new Cost {
						type = Cost.Type.ITEM,
						itemTypeId = ItemID.PLANKS,
						quantity = 6
					},
					new Cost {
						type = Cost.Type.ITEM,
						itemTypeId = ItemID.STONE,
						quantity = 10
					}
				},
				requirements = new List<Requirement> {
					new Requirement
					{
						type = Requirement.Type.Tech_Researched,
						targetId = 50
					},
					new Requirement
					{
						type = Requirement.Type.Tech_Researched,
						targetId = 110
					}
				}
			}, new BuildingProductionPlantableFarmDataInfo
			{
				processTime = 15,
			    displayProcessTime = 45,
			    itemStackGroupsProduced = new List<ItemStackGroup>
			    {
			        new ItemStackGroup
			        {
			            stacks = new List<ItemStack>
			            {
			                new ItemStack
			                {
			                    // One cycle gives a stack of 6 wheat. displayProcessTime is set on
			                    // its own to 45, three times processTime 15, so the two values
			                    // must be changed separately.
			                    itemTypeId = ItemID.WHEAT,
			                    quantity = 6
			                }
			            }
			        }

			    },
			    itemRequirements = new List<BuildingProductionRequirement>
				{
					new BuildingProductionRequirement
					{
						// The input is the WHEAT_FIELD miscellaneous category rather than an item
						// with an amount.
						miscCatTypeId = Game.MiscellaneousCategory.WHEAT_FIELD
					}
				}
			}, new BuildingStructuresDataInfo
			{
				structureAllowances = new List<BuildingStructureAllowanceDataInfo>
				{
					new BuildingStructureAllowanceDataInfo
					{
						// The structure allowance permits 3 Wheat_Field structures for this
						// building at age 0.
						structureTypeId = StructureID.Wheat_Field,
						amount = 3
					}
				}
			}} } },
			componentInfos = new List<EntityDataComponentInfo>
			{
			    new BuildingStorageConstructionIncomingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            // Construction deliveries and the outgoing spot share tile (-1,0),
                            // each with height 3. There is no incoming-items storage, matching a
                            // recipe with no item input.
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
                            coord = new FloorIntVector2(0, 2),
                            height = 20
                        }
                    }
			    },
			    new BuildingStorageOutgoingDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            coord = new FloorIntVector2(-1, 0),
                            height = 3
                        }
                    }
			    },
			    new BuildingStorageProductionDataInfo
			    {
			        storageOffsets = new List<StorageOffset>
			        {
                        new StorageOffset
                        {
                            // The construction stockpile (height 20) and the production spot
                            // (height 4) both sit on tile (0,2).
                            coord = new FloorIntVector2(0, 2),
                            height = 4,
                            slotOffset = 0
                        }
                    }
			    }
			},
			unitPositions = new List<UnitPositionInfo>
			{
			    new UnitPositionInfo
			    {
			        // The WHEAT_FARMER has only a home offset, on tile (0,1), and no work offset,
			        // unlike the well and weaponsmith workers. The two initial UTILITY units sit
			        // on tile (0,0) at subY +0.25 and -0.25.
			        unitTypeId = UnitID.WHEAT_FARMER,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 1),
			            subX = 0,
			            subY = 0
			        }
			    },
			    new UnitPositionInfo
			    {
			        unitTypeId = UnitID.UTILITY,
			        isInitial = true,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 0),
			            subX = 0.25f,
			            subY = 0.25f
			        }
			    },
			    new UnitPositionInfo
			    {
			        unitTypeId = UnitID.UTILITY,
			        isInitial = true,
			        homeLayerOffset = new FloorIntVector2SubLocation
			        {
			            coord = new FloorIntVector2(0, 0),
			            subX = 0.25f,
			            subY = -0.25f
			        }
			    }
			}
		};
		// Appends to the shared list, and this hook makes no duplicate check.
		buildings.Add(info);
	}
	#endregion
}
