/*
 * Adds a single residence building definition to the shared Buildings.buildings list when Unity
 * loads, with no scene object involved. The definition covers a 2x2 footprint, a construction cost
 * and production recipe for each of three ages, storage slot positions, unit home and work spots,
 * and where units stand during construction. After the Add, the code reads the last list entry
 * back to set the two construction-site fields. It therefore relies on that entry still being the
 * one just added.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResidenceInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this static method once at startup because of the attribute, so no instance of
	/// ResidenceInfo is needed or created here.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// A plain BuildingInfo is added, not a ResidenceInfo. Its place at the end of the list is
		// what the Count - 1 lookups below depend on.
		Buildings.buildings.Add(new BuildingInfo
		{
			typeId = BuildingID.Residence,
			category = Building.Category.Residential,
			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// The four offsets cover x in {-1, 0} and y in {0, 1}, a 2x2 block. Each tile
					// lists the sides that cannot be entered, and every tile has the same
					// heightOccupation of 12.
					coord = new FloorIntVector2(0, 0), // The bottom left
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST },
					heightOccupation = 12
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1), // The top left
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.EAST },
					heightOccupation = 12
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0), // The bottom right
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.SOUTH, FloorIntVector2.WEST },
					heightOccupation = 12
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1), // The top right
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.NORTH, FloorIntVector2.WEST },
					heightOccupation = 12
				}
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
					Age.LEVEL_1, new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// Level 1 costs only 2 logs and has no requirements list, unlike
							// levels 2 and 3, which each need a researched tech.
							time = 15f,
							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 2 }
							}
						},
						new BuildingProductionDataInfo
						{
							processTime = 30f,
							additionalTime = 0,
							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									// Each 30-unit cycle yields one ENERGY_L1. It needs one WATER
									// by exact item id plus one item of any kind from the
									// FOOD_SIMPLE category, so the requirements mix item ids with
									// categories.
									stacks = new List<ItemStack>
									{
										new ItemStack { itemTypeId = ItemID.ENERGY_L1, quantity = 1 }
									}
								}
							},
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement { itemTypeId = ItemID.WATER, amount = 1 },
								new BuildingProductionRequirement { itemCategory = Item.Category.FOOD_SIMPLE, amount = 1 }
							},
							activeDirtyType = EntityDirtyType.ANIMATION // Change model upon completing production
						}
					}
				},
				{
				Age.LEVEL_2, new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// Level 2 quadruples the build time from 15 to 60. It costs 4 planks
							// and 4 stone, and it is gated on the tech with targetId 50.
							time = 60f,
							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 4 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 4 }
							},
							requirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 50 }
							}
						},
						new BuildingProductionDataInfo
						{
							processTime = 30f,
							additionalTime = 0,
							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									// processTime stays at 30 in every age, while the inputs grow
									// by one category per age: level 2 adds ALCOHOL and level 3
									// adds FOOD_LUXURY.
									stacks = new List<ItemStack>
									{
										new ItemStack { itemTypeId = ItemID.ENERGY_L2, quantity = 1 }
									}
								}
							},
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement { itemTypeId = ItemID.WATER, amount = 1 },
								new BuildingProductionRequirement { itemCategory = Item.Category.FOOD_SIMPLE, amount = 1 },
								new BuildingProductionRequirement { itemCategory = Item.Category.ALCOHOL, amount = 1 }
							},
							activeDirtyType = EntityDirtyType.ANIMATION // Change model upon completing production
						}
					}
				},
				{
				Age.LEVEL_3, new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// Level 3 doubles level 2's time (60 to 120) and its plank and stone
							// counts (4 to 8), adds 8 bricks, and needs the tech with targetId 51.
							time = 120f,
							costs = new List<Cost>
							{
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 8 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 8 },
								new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 8 }
							},
							requirements = new List<Requirement>
							{
								new Requirement { type = Requirement.Type.Tech_Researched, targetId = 51 }
							}
						},
						new BuildingProductionDataInfo
						{
							processTime = 30f,
							additionalTime = 0,
							itemStackGroupsProduced = new List<ItemStackGroup>
							{
								new ItemStackGroup
								{
									// The output item steps up with the age, ENERGY_L1 to
									// ENERGY_L3, while the quantity per cycle stays at 1.
									stacks = new List<ItemStack>
									{
										new ItemStack { itemTypeId = ItemID.ENERGY_L3, quantity = 1 }
									}
								}
							},
							itemRequirements = new List<BuildingProductionRequirement>
							{
								new BuildingProductionRequirement { itemTypeId = ItemID.WATER, amount = 1 },
								new BuildingProductionRequirement { itemCategory = Item.Category.FOOD_SIMPLE, amount = 1 },
								new BuildingProductionRequirement { itemCategory = Item.Category.ALCOHOL, amount = 1 },
								new BuildingProductionRequirement { itemCategory = Item.Category.FOOD_LUXURY, amount = 1 }
							},
							activeDirtyType = EntityDirtyType.ANIMATION // Change model upon completing production
						}
					}
				}
			},

			componentInfos = new List<EntityDataComponentInfo>
			{
				new BuildingStorageConstructionDataInfo
				{
					// Storage coords are footprint tiles from the list above. Construction storage
					// sits on (-1,1) at height 12. Both incoming stores share (0,1) at height 3.
					// The outgoing shelf and production-incoming store share (-1,0) and are kept
					// apart by their heights and centreOffsets.
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset { coord = new FloorIntVector2(-1, 1), height = 12, slotOffset = 0 },
					}
				},
				new BuildingStorageConstructionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset { coord = new FloorIntVector2(0, 1), height = 3 },
					}
				},
				new BuildingStorageIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset { coord = new FloorIntVector2(0, 1), height = 3 },
					}
				},
				new BuildingStorageOutgoingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 1, shelfItemSlotCount = 1,
							slotOffset = 0, centreOffset = new FloorVector2(0.13f, -0.26f) },
					}
				},
				new BuildingStorageProductionIncomingDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset { coord = new FloorIntVector2(-1, 0), height = 3, slotOffset = 0, centreOffset = new FloorVector2(0, 0.4f) }
					}
				}
			},

			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// The resident's home is tile (0,0). Its work spot is (-1,0) at subY 0.4, the
					// same tile and y offset as the production-incoming store's centreOffset.
					// isInitial is false here and true for the utility unit below.
					unitTypeId = UnitID.RESIDENT,
					isInitial = false,
					// This is relative to structure id 0
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 0),
						subX = -0f,
						subY = 0.4f
					},
					// Need to assume that building has faced north for these coords to be right basically...
					// And that building's structure id is 0
					workLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(-1, 0),
						subX = 0,
						subY = 0.4f
					},
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation // This is relative to structure id 0
					{
						coord = new FloorIntVector2(0, 0),
						subX = .2f,
						subY = 0
					}
				}
			}
		});
		// Count - 1 reaches the BuildingInfo added just above. The same lookup is repeated for the
		// worker sub-locations.
		Buildings.buildings[Buildings.buildings.Count - 1].constructionSiteIdleLoc = new FloorIntVector2SubLocation
		{
			coord = new FloorIntVector2(-1, 0), // The bottom middle, resourcer stands here and you see them constructing it
			subX = 0,
			subY = 0
		};
		Buildings.buildings[Buildings.buildings.Count - 1].constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
		{
			new FloorIntVector2SubLocation
			{
				// Two worker spots, on (-1,1) and (-1,0), with opposite x sub-offsets of +0.2 and
				// -0.2. The second is also shifted down by 0.4.
				coord = new FloorIntVector2(-1, 1),
				subX = .2f,
				subY = 0
			},
			new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(-1, 0),
				subX = -.2f,
				subY = -.4f
			}
		};
	}
}
