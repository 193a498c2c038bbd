/*
 * Defines a storage yard building and appends its definition to the shared Buildings.buildings
 * list once, when Unity runs the static RuntimeInitializeOnLoadMethod hook at startup. OnInit
 * builds one BuildingInfo in stages: a twelve-cell footprint, one age entry of construction data,
 * storage and shared-storage components, and starting unit slots. It then marks the definition
 * unavailable and adds it to the list as the very last step, so the list only ever receives the
 * finished object. The class itself holds no state.
 */
using System.Collections.Generic;
using UnityEngine;

public class SharedStorageYard : BuildingInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// Takes a reference to the global list; the final Add to it is the only effect this method
		// has outside itself.
		List<BuildingInfo> buildings = Buildings.buildings;
		BuildingInfo sharedStorageYardInfo = new BuildingInfo
		{
			typeId = BuildingID.Shared_Storage_Yard,
			category = Building.Category.Storage
		};
		// Footprint cells are relative to the anchor at (0,0): x runs -1..1 and y runs 0..3, a 3
		// by 4 block of twelve cells. Rows 0 and 1 keep the default occupation, while rows 2 and 3
		// set isOccupy false.
		List<BuildingBaseOffset> baseOffsetList = new List<BuildingBaseOffset>();
		// The anchor keeps every default, so unlike the other eleven cells it carries no ownership
		// requirement and leaves isMatchBuilding unset.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 0)
		});
		// Each non-anchor cell turns off the owned-territory and unoccupied checks and carries an
		// ownership requirement instead. In row 0 the two side cells also block their outer side
		// and the south side.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 0),
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.SOUTH,
				FloorIntVector2.WEST
			},
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		// (1,0) is impassable and is shared by the incoming construction storage and one of the
		// temporary stacks defined below.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 0),
			isPassable = false,
			inaccessibleDirections = new List<FloorIntVector2>
			{
				FloorIntVector2.SOUTH,
				FloorIntVector2.EAST
			},
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 1),
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		// Both side cells of row 1 are impassable, while the middle cell (0,1) stays passable and
		// holds the construction storage.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 1),
			isPassable = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 1),
			isPassable = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		// From row 2 on, cells set isOccupy false but still carry their ownership requirement.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 2),
			isOccupy = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		// (-1,2) is the only requirement-bearing cell that leaves isMatchBuilding at its default.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 2),
			isOccupy = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			}
		});
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 2),
			isOccupy = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		// (0,3) is the one cell whose requirement is OtherOwner rather than MeOrOtherOwner, and it
		// is the same coordinate given to the shared-storage component below.
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 3),
			isOccupy = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.OtherOwner
				}
			},
			isMatchBuilding = true
		});
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 3),
			isOccupy = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		baseOffsetList.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 3),
			isOccupy = false,
			isOwnedTerritoryRequired = false,
			doesNeedUnoccupied = false,
			requirements = new List<Requirement>
			{
				new Requirement
				{
					type = Requirement.Type.MeOrOtherOwner
				}
			},
			isMatchBuilding = true
		});
		sharedStorageYardInfo.baseOffsets = baseOffsetList;
		// There is only one age entry, and its key 0 converts implicitly to the Age enum's zero
		// value. Construction takes time 30 and costs 2 LOGS plus 4 STONE.
		sharedStorageYardInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
		{
			{
				0,
				new List<EntityDataComponentInfo>
				{
					new BuildingConstructionDataInfo
					{
						time = 30f,
						costs = new List<Cost>
						{
							new Cost
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.LOGS,
								quantity = 2
							},
							new Cost
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.STONE,
								quantity = 4
							}
						}
					}
				}
			}
		};
		// Every storage coordinate here lies inside the footprint defined above, and some cells
		// carry more than one store.
		sharedStorageYardInfo.componentInfos = new List<EntityDataComponentInfo>
		{
			new BuildingStorageConstructionIncomingDataInfo
			{
				// Incoming construction items stack at (1,0) with height 3, and the construction
				// store at (0,1) has height 20.
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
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
						height = 20
					}
				}
			},
			new BuildingStorageTemporaryDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						// The four temporary stacks mirror each other. centreOffset x is +0.15 in
						// the west column and -0.15 in the east column, shifting each stack toward
						// the middle column, and y is 0.15 in row 0 and 0 in row 1. The store
						// starts in default mode NOTHING, with rules allowed.
						coord = new FloorIntVector2(-1, 0),
						height = 3,
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0.15f)
					},
					new StorageOffset
					{
						coord = new FloorIntVector2(-1, 1),
						height = 3,
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(0.15f, 0f)
					},
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 0),
						height = 3,
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0.15f)
					},
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 1),
						height = 3,
						slotOffset = 0.2f,
						centreOffset = new FloorVector2(-0.15f, 0f)
					}
				},
				isStorehouse = true,
				isAllowedRules = true,
				defaultMode = BuildingStorageData.DefaultMode.NOTHING
			},
			new BuildingSharedStorageDataInfo
			{
				offsetCoord = new FloorIntVector2(0, 3)
			}
		};
		// Three UTILITY units, all marked initial, share home cell (0,0) and differ only in
		// sub-cell position, for example (0.3, -0.1) versus (0.3, 0.2).
		sharedStorageYardInfo.unitPositions = new List<UnitPositionInfo>
		{
			new UnitPositionInfo
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(0, 0),
					subX = 0.3f,
					subY = -0.1f
				}
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(0, 0),
					subX = -0.25f,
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
					subX = 0.3f,
					subY = 0.2f
				}
			}
		};
		// This is set before the Add, so the entry is unavailable from the moment it enters the
		// list.
		sharedStorageYardInfo.isAvailable = false;
		buildings.Add(sharedStorageYardInfo);
	}
}
