/*
 * Registers one building definition in the shared Buildings.buildings list as soon as the game
 * starts running. A single static hook builds the whole definition as one object initializer. It
 * covers a footprint of 6 by 10 tiles with blocked sides per tile, a level-1 construction step,
 * several storage roles pinned to footprint tiles, trade-ship timing, four entrance approaches and
 * eight starting utility units. Nothing is computed: every value is literal data that other
 * systems read back through the registered object, and they can see it only after the hook has run
 * and appended it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serves only as the holder of the load-time hook; the registered object is created as a plain
/// BuildingInfo, so no instance of this subclass is produced here.
/// </summary>
public class LargeTradeTerminalInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this attribute-marked static method itself when the runtime loads, so no game
	/// code has to call it; it takes no arguments and returns nothing.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// Keeps a reference to the shared registry list, so the Add at the end changes the list
		// that every other reader of Buildings.buildings sees.
		List<BuildingInfo> buildings = Buildings.buildings;
		// The object initializer sets every field of the definition in one expression, including
		// typeId, category, maxAmount 1 and isAvailable false. In the trade terminal data further
		// down, landing 7 plus minimum dock 45 plus departure 7 gives 59, one less than
		// shipInterval 60. That data also caps sales at 72 per visit and puts floorCoord at (0,4),
		// three rows south of the shared trade storage tile (0,7).
		BuildingInfo item = new BuildingInfo
		{
			typeId = BuildingID.Space_Port_Large,
			category = Building.Category.Transport,
			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// The 60 base offsets cover x from -2 to 3 and y from 0 to 9, one entry per
					// tile, listed row by row from y 0 upward and west to east within each row.
					// Tiles on x -2 block WEST, tiles on x 3 block EAST, row 0 blocks SOUTH and
					// row 9 blocks NORTH, and the corner tiles list both of their sides. The gaps
					// in that edge are (-1,0) and (2,0) on the south row and (-2,2) and (3,2) on
					// the side columns, whose lists are empty. Entries that omit isPassable keep
					// the field's default.
					coord = new FloorIntVector2(-2, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.SOUTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.SOUTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 0),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 0),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST,
						FloorIntVector2.SOUTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 1),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 1),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 2),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 2),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 2),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 2),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 2),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 2),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 3),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 3),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 3),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 3),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 3),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 3),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 4),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					}
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 4),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 4),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 4),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 4),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 4),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					}
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 5),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					}
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 5),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 5),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 5),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 5),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 5),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					}
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 6),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 6),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 6),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 6),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 6),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 6),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 7),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 7),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 7),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 7),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 7),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 7),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 8),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 8),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 8),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 8),
					inaccessibleDirections = new List<FloorIntVector2>()
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 8),
					inaccessibleDirections = new List<FloorIntVector2>(),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 8),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-2, 9),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.NORTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 9),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 9),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 9),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(2, 9),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.NORTH
					},
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(3, 9),
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST,
						FloorIntVector2.NORTH
					},
					isPassable = false
				}
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
					Age.LEVEL_1,
					new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// LEVEL_1 is the only age entry, with a construction time of 60 and an
							// empty costs list, so no cost entries apply when it is built.
							time = 60f,
							costs = new List<Cost>()
						}
					}
				}
			},
			componentInfos = new List<EntityDataComponentInfo>
			{
				new BuildingStorageConstructionIncomingDataInfo
				{
					// Each storage component places its stacks by footprint offset and height. The
					// construction incoming stack sits on (-1,0), the south-row tile that the
					// first entrance leads onto, and has height 3.
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// The tile (-1,0) is one of the south-row gaps, so it has no blocked
							// side; its entry does not set isPassable.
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
							// Construction storage shares tile (0,2) with the first incoming
							// offset below, with height 20 instead of 3.
							coord = new FloorIntVector2(0, 2),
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
							// There are six incoming stacks of height 3 each, 18 in total. Three
							// are in column 0 at y 2, 1 and 0, and three are on the west column at
							// y 3, 1 and 0. Every one of these tiles is marked isPassable false in
							// the footprint above.
							coord = new FloorIntVector2(0, 2),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 1),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 0),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(-2, 3),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(-2, 1),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(-2, 0),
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
							// Outgoing storage mirrors incoming one column to the east: column 1
							// at y 2, 1 and 0, and the east column x 3 at y 3, 1 and 0, listed in
							// interleaved order. These tiles are also all marked not passable.
							// Among the storage components here, only this one sets defaultMode
							// (NOTHING) and isAllowedRules (false).
							coord = new FloorIntVector2(1, 2),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(3, 3),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(1, 1),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(3, 1),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(1, 0),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(3, 0),
							height = 3
						}
					},
					defaultMode = BuildingStorageData.DefaultMode.NOTHING,
					isAllowedRules = false
				},
				new BuildingStorageTradeShipSaleDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Sale storage sits on (0,7), between the non-passable tiles (-1,7)
							// and (2,7), with height 999 and slotOffset 0.
							coord = new FloorIntVector2(0, 7),
							height = 999,
							slotOffset = 0f
						}
					}
				},
				new BuildingStorageTradeShipPurchaseDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// Uses the same offset, height and slotOffset as the sale storage
							// above, so the sale and purchase roles resolve to the same tile.
							coord = new FloorIntVector2(0, 7),
							height = 999,
							slotOffset = 0f
						}
					}
				},
				new BuildingTradeTerminalDataInfo
				{
					shipInterval = 60f,
					minShipDockDuration = 45f,
					shipLandingDuration = 7f,
					shipDepartDuration = 7f,
					maxSalesPerVisit = 72,
					floorCoord = new FloorIntVector2(0, 4)
				}
			},
			customEntranceDirections = new List<FloorIntVector2Direction>
			{
				new FloorIntVector2Direction
				{
					// Each entrance coord is one tile outside the footprint, and its dir points
					// one step in. For example, (-1,-1) plus (0,1) lands on (-1,0), (2,-1) lands
					// on (2,0), (-3,2) plus (1,0) lands on (-2,2), and (4,2) plus (-1,0) lands on
					// (3,2). Those are exactly the four edge tiles whose blocked-side lists are
					// empty.
					coord = new FloorIntVector2(-1, -1),
					dir = new FloorIntVector2(0, 1)
				},
				new FloorIntVector2Direction
				{
					coord = new FloorIntVector2(2, -1),
					dir = new FloorIntVector2(0, 1)
				},
				new FloorIntVector2Direction
				{
					coord = new FloorIntVector2(-3, 2),
					dir = new FloorIntVector2(1, 0)
				},
				new FloorIntVector2Direction
				{
					coord = new FloorIntVector2(4, 2),
					dir = new FloorIntVector2(-1, 0)
				}
			},
			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// Eight initial UTILITY units are homed here, four on tile (-1,4) and four on
					// (2,4). Within each tile, subX and subY take the four combinations of plus
					// and minus 0.25, so no two of the eight share a home location.
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 4), subX = -0.25f, subY = -0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 4), subX = 0.25f, subY = -0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 4), subX = 0.25f, subY = 0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(-1, 4), subX = -0.25f, subY = 0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(2, 4), subX = -0.25f, subY = -0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(2, 4), subX = 0.25f, subY = -0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(2, 4), subX = 0.25f, subY = 0.25f }
				},
				new UnitPositionInfo
				{
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation { coord = new FloorIntVector2(2, 4), subX = -0.25f, subY = 0.25f }
				}
			},
			maxAmount = 1,
			isAvailable = false
		};
		// Appends rather than replaces, so the registry gains one entry each time the hook runs.
		// Readers looking for Space_Port_Large find it only after this line has executed.
		buildings.Add(item);
	}
}
