/*
 * Defines the sheep farm building and appends it to Buildings.buildings when Unity runs the static
 * load hook. OnInit assembles a 3 by 3 footprint plus a field cell at (0,3). It then adds one
 * LEVEL_1 age entry holding construction, meat production and field allowance data, four storage
 * components and two unit slots, and adds the finished BuildingInfo last. The coordinate (0,3)
 * links three settings: the footprint cell that creates a Sheep_Field, the allowance's baseCoord,
 * and the NORTH side adjusted on the neighbouring cell (0,2).
 */
using System.Collections.Generic;
using UnityEngine;

public class SheepFarmInfo : BuildingInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		List<BuildingInfo> buildings = Buildings.buildings;
		BuildingInfo buildingInfo = new BuildingInfo
		{
			typeId = BuildingID.Sheep_Farm,
			category = Building.Category.Food_Production1
		};
		// Nine cells with x -1..1 and y 0..2 all set heightOccupation 12, and the outer columns
		// block their outward side plus some end sides.
		List<BuildingBaseOffset> offsets = new List<BuildingBaseOffset>();
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 0),
			heightOccupation = 12
		});
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 1),
			heightOccupation = 12
		});
		// (0,2) is the one footprint cell with a side to adjust, NORTH, which faces the field cell
		// at (0,3).
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 2),
			heightOccupation = 12,
			sidesToAdjust = new List<FloorIntVector2>{ FloorIntVector2.NORTH }
		});
		// East column cells block EAST. (1,0) and (1,1) also block NORTH and SOUTH, while (1,2)
		// blocks only NORTH.
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 0),
			heightOccupation = 12,
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.EAST,
				FloorIntVector2.SOUTH,
				FloorIntVector2.NORTH
			}
		});
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 1),
			heightOccupation = 12,
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.EAST,
				FloorIntVector2.NORTH,
				FloorIntVector2.SOUTH
			}
		});
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 2),
			heightOccupation = 12,
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.EAST,
				FloorIntVector2.NORTH
			}
		});
		// The west corners (-1,0) and (-1,2) are impassable and block WEST plus their end side,
		// while the middle cell (-1,1) blocks only WEST and stays passable.
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 0),
			heightOccupation = 12,
			isPassable = false,
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.WEST,
				FloorIntVector2.SOUTH
			}
		});
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 1),
			heightOccupation = 12,
			inaccessibleDirections = new List<FloorIntVector2>{ FloorIntVector2.WEST }
		});
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 2),
			heightOccupation = 12,
			isPassable = false,
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.WEST,
				FloorIntVector2.NORTH
			}
		});
		// The field cell is not occupied, skips verification, uses no auto-adjust and creates a
		// Sheep_Field. Its only requirement is a terrain category whose id is in the set {0, 4}.
		offsets.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 3),
			isOccupy = false,
			isBypassVerify = true,
			structureToCreate = StructureID.Sheep_Field,
			autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.IsTerrainCategory,
					matchIdHash = new HashSet<int> { 0, 4 }
				}
			}
		});
		buildingInfo.baseOffsets = offsets;
		// Everything in this age is keyed to Age.LEVEL_1, and construction takes time 15 and costs
		// 2 LOGS.
		buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
		{
			{
				Age.LEVEL_1,
				new List<EntityDataComponentInfo>
				{
					new BuildingConstructionDataInfo
					{
						time = 15f,
						costs = new List<Cost>
						{
							new Cost
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.LOGS,
								quantity = 2
							}
						}
					},
					new BuildingProductionDataInfo
					{
						processTime = 37.5f,
						minProcessTime = 7.5f,
						itemStackGroupsProduced = new List<ItemStackGroup>
						{
							new ItemStackGroup
							{
								// There is one output group, id 0, producing 1 MEAT, with
								// processTime 37.5 and minProcessTime 7.5; production requires a
								// SHEEP animal.
								id = 0,
								stacks = new List<ItemStack>
								{
									new ItemStack
									{
										itemTypeId = ItemID.MEAT,
										quantity = 1
									}
								}
							}
						},
						defaultProductionBalance = 0,
						itemRequirements = new List<BuildingProductionRequirement>
						{
							new BuildingProductionRequirement
							{
								animalTypeId = AnimalID.SHEEP
							}
						}
					},
					new BuildingStructuresDataInfo
					{
						structureAllowances = new List<BuildingStructureAllowanceDataInfo>
						{
							new BuildingStructureAllowanceDataInfo
							{
								// Allows 50 Sheep_Field structures with a minimum of 20, anchored
								// at baseCoord (0,3) to match the field cell, with
								// doesRequiresContinuous set.
								structureTypeId = StructureID.Sheep_Field,
								amount = 50,
								minAmount = 20,
								reductionInProcessTime = 1f,
								baseCoord = new FloorIntVector2(0, 3),
								doesRequiresContinuous = true
							}
						}
					}
				}
			}
		};
		// Stores share footprint cells. (-1,0) holds both incoming construction items and the WOOL
		// outgoing slot, and (1,0) holds both the construction store (height 20) and the
		// production store (height 1).
		buildingInfo.componentInfos = new List<EntityDataComponentInfo>
		{
			new BuildingStorageConstructionIncomingDataInfo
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
			new BuildingStorageConstructionDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 0),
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
						// Each outgoing slot has height 2 and accepts a single item type: MEAT at
						// (-1,2) and WOOL at (-1,0).
						coord = new FloorIntVector2(-1, 2),
						height = 2,
						restrictedItemTypeId = ItemID.MEAT
					},
					new StorageOffset
					{
						coord = new FloorIntVector2(-1, 0),
						height = 2,
						restrictedItemTypeId = ItemID.WOOL
					}
				}
			},
			new BuildingStorageProductionDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 0),
						height = 1
					}
				}
			}
		};
		// The worker's home is (1,1) and its work cell is (1,0), where the production store sits,
		// and it does not set isInitial. The UTILITY unit is marked initial and sits at (-1,1).
		buildingInfo.unitPositions = new List<UnitPositionInfo>
		{
			new UnitPositionInfo
			{
				unitTypeId = UnitID.DEFAULT_WORKER,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(1, 1),
					subX = -0.2f,
					subY = 0f
				},
				workLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(1, 0),
					subX = -0.4f,
					subY = 0.4f
				}
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(-1, 1),
					subX = 0f,
					subY = 0f
				}
			}
		};
		buildings.Add(buildingInfo);
	}
}
