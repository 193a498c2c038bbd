/*
 * Registers the building definition for BuildingID.Harbour_Large by adding it to the shared
 * Buildings.buildings list when Unity loads the runtime, so no instance of the class is created
 * for this to happen. The definition is a single object graph. It holds a grid footprint of 55
 * cell offsets, each with terrain requirements and flags, and a LEVEL_1 component set with
 * construction cost, a structure allowance and military data. It also holds components that do not
 * depend on age (storage, port, pier, bot creation and expeditions) and the home positions of
 * eight initial units. Every offset is relative to the building's origin cell (0,0), and the
 * footprint spans x from -2 to 2 and y from 0 to 10. Anything that reads Buildings.buildings
 * before OnInit has run will not find this entry.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Derives from BasePortInfo, but the only work shown here is the static registration below; no
/// instance fields or instance methods are declared.
/// </summary>
public class HarbourLargeInfo : BasePortInfo
{
	/// <summary>
	/// Unity calls this private static method by itself at load, using the attribute's default
	/// timing (after the first scene has loaded), so no game code needs to reference it. Each call
	/// appends a new BuildingInfo, and nothing here checks whether an entry for Harbour_Large is
	/// already in the list, so running it twice would leave two entries with the same type id.
	/// </summary>
	[UnityEngine.RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// The whole definition is built in one object initializer and passed to Add in a single
		// call, so the entry enters the list fully populated. The nested lists are created right
		// here and handed over as they are, so later changes made through the registered entry
		// change this definition.
		Buildings.buildings.Add(
			new BuildingInfo
			{
				typeId = BuildingID.Harbour_Large,
				category = Building.Category.Transport,
				baseOffsets = new List<BuildingBaseOffset>
				{
					new BuildingBaseOffset
					{
						// Row y=0 holds five cells, x from -2 to 2, and is the only row whose
						// terrain requirement uses targetId 0 with amount 1. The three middle
						// cells close SOUTH, while the two end cells leave SOUTH open and close
						// their outer side and NORTH instead. The origin (0,0) is the only cell in
						// the whole footprint that lists a side in sidesToAdjust.
						coord = new FloorIntVector2(0, 0),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.SOUTH
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// The origin's requirement; the four other front-row cells repeat
								// the same type, targetId and amount, so changing what the front
								// row needs means editing all five entries.
								type = Requirement.Type.Terrain_Type,
								targetId = 0,
								amount = 1
							}
						},
						sidesToAdjust = new List<FloorIntVector2>
						{
							FloorIntVector2.SOUTH
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 0),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.SOUTH
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (1,0) closes SOUTH like the origin, but it sets no
								// sidesToAdjust, so on the front row only (0,0) names a side to
								// adjust.
								type = Requirement.Type.Terrain_Type,
								targetId = 0,
								amount = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 0),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.EAST,
							FloorIntVector2.NORTH
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (2,0) is the east end of the front row: it leaves SOUTH open and
								// closes EAST and NORTH, mirroring (-2,0) at the west end.
								type = Requirement.Type.Terrain_Type,
								targetId = 0,
								amount = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 0),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.SOUTH
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (-1,0) matches (1,0) field for field, so the front row is
								// symmetric around the origin apart from the origin's
								// sidesToAdjust.
								type = Requirement.Type.Terrain_Type,
								targetId = 0,
								amount = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 0),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.WEST,
							FloorIntVector2.NORTH
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (-2,0) closes WEST and NORTH; with (2,0), it is one of the two
								// front cells that one of the custom entrances at y=-1 points
								// into.
								type = Requirement.Type.Terrain_Type,
								targetId = 0,
								amount = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 1),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// Rows y=1 to 4 form a 5 by 4 block. Every cell in it requires
								// targetId 2 with no amount, creates a PIER layer at height 12 and
								// sets isBypassVerify. Columns x=-2, 0 and 2 are marked
								// isPassable=false, while columns x=-1 and x=1 leave isPassable
								// unset and keep the type's default. The block is therefore three
								// closed columns with two lanes between them.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 1),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (1,1) is a lane cell: it lists no inaccessible directions and
								// sets no isPassable, and every x=1 and x=-1 cell in rows 1 to 4
								// has the same shape.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 1),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.EAST,
							FloorIntVector2.SOUTH
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (2,1) closes EAST and SOUTH; it is also the floorCoord of
								// BuildingBotCreationDataInfo further down, which uses
								// floorRotation EAST there.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 1),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (-1,1) is where BuildingStorageConstructionIncomingDataInfo
								// places its storage, beside the construction storage at (0,1).
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 1),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.WEST
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// In rows 1 to 4, column x=-2 closes WEST on every cell and also
								// NORTH at (-2,4). These four cells are exactly where
								// BuildingStorageTransportOutgoingDataInfo places its storage.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 2),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.NORTH,
							FloorIntVector2.SOUTH
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (0,2) closes both NORTH and SOUTH. It is the only middle-column
								// cell in rows 1 to 4 that lists any inaccessible direction. It is
								// also the military target location and the home cell of four of
								// the eight initial units.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 2),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 2),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.EAST,
							FloorIntVector2.NORTH
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (2,2) closes EAST and NORTH, while (2,3) and (2,4) close only
								// EAST; these three cells are where
								// BuildingStorageTransportIncomingDataInfo places its storage.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 2),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (-1,2) is a passable lane cell like (1,2); both lanes run
								// unbroken from y=1 through y=4 and go on as PIER cells up to y=9.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 2),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.WEST
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 3),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (0,3) and (0,4) hold the expedition storage, and (0,4) is also
								// listed as the transport buffer storage, so two storage
								// components name the same cell.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 3),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (1,3) keeps the lane pattern: targetId 2 and PIER at height 12,
								// with no blocked directions.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 3),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.EAST
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 3),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 3),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.WEST
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 4),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 4),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 4),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.EAST
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (2,4) is the last of the east column's closed cells; from row 5
								// onward, x=2 no longer sets isPassable.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 4),
						inaccessibleDirections = new List<FloorIntVector2>
						{
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 4),
						inaccessibleDirections = new List<FloorIntVector2>
						{
							FloorIntVector2.WEST,
							FloorIntVector2.NORTH
						},
						isPassable = false,
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (-2,4) closes WEST and NORTH and is the last west-column cell
								// that uses a targetId 2 requirement.
								type = Requirement.Type.Terrain_Type,
								targetId = 2
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 5),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// Row y=5 switches the requirement to targetId 1. It is the first
								// row that sets isOccupy=false and isOwnedTerritoryRequired=false
								// while still creating a PIER layer at height 12. The row is also
								// the one named by visualPierLoadingOffset (0,5).
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 5),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (1,5) starts the x=1 strip that keeps these row-5 flags and the
								// PIER layer up to (1,9); x=-1 has the same strip.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 5),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 5),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 5),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 6),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// From y=6 to y=9 the footprint keeps PIER cells only at x=-1 and
								// x=1, with the same flags as row 5. These two strips run
								// alongside the three docking columns at x=-2, 0 and 2.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 7),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 8),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 9),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 6),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 7),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 8),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 9),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
						layerTypeToCreate = FloorTileLayer.Type.PIER,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
						isBypassVerify = true,
						heightOccupation = 12
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 6),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// Columns x=-2, 0 and 2 in rows 6 to 9 are the opposite case. They
								// use autoAdjustType NONE, set no layerTypeToCreate, have
								// heightOccupation 0 and set isOccupy=true, so the building claims
								// them without a pier layer. Each column has four such cells, the
								// same as the length 4 of the docking location at its y=9 end, and
								// its y=8 cell is one of the dockingOffsets.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 7),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 8),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 9),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 6),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (0,6) is the visualDockingOffset, and (0,8) in this column is
								// the first entry in dockingOffsets.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 7),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 8),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 9),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (0,9) is named three more times below: as zzz_mainDockingOffset,
								// as queueBuoyCustomSearchOffset and as the coord of the first
								// docking location.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 6),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 7),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 8),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 9),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = true,
						isOwnedTerritoryRequired = false,
						heightOccupation = 0
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-2, 10),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// Row y=10 ends the footprint with five cells that set
								// isOccupy=false and autoAdjustType NONE. They set no
								// heightOccupation, so they keep that field's default.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(-1, 10),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(0, 10),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (0,10) lies between the main docking cell (0,9) and the queue
								// buoy start (0,11), which is one row past the footprint.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(1, 10),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
					},
					new BuildingBaseOffset
					{
						coord = new FloorIntVector2(2, 10),
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// (2,10) is the last offset; the list holds 55 cells in all: 5 in
								// row 0, 20 in rows 1 to 4, 5 in row 5, 20 in rows 6 to 9 and 5 in
								// row 10.
								type = Requirement.Type.Terrain_Type,
								targetId = 1
							}
						},
						autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
						isBypassVerify = true,
						isOccupy = false,
						isOwnedTerritoryRequired = false,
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
								// Only Age.LEVEL_1 has a component list here, so the construction
								// data, the structure allowance and the military data below all
								// belong to that age. Construction time is 60f, and the cost
								// totals 24 items.
								time = 60f,
								costs = new List<Cost>
								{
									new Cost
									{
										// These three ITEM costs (4 stone, 8 planks, 12 bricks)
										// are repeated as colonyShipProvisionItems in
										// BuildingPortDataInfo; the two lists stay equal only if
										// both are edited together.
										type = Cost.Type.ITEM,
										itemTypeId = ItemID.STONE,
										quantity = 4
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
										quantity = 12
									}
								},
								requirements = new List<Requirement>
								{
									new Requirement
									{
										// Besides the item costs, this stage is gated by a
										// Tech_Researched requirement.
										type = Requirement.Type.Tech_Researched,
										targetId = 51
									}
								}
							},
							new BuildingStructuresDataInfo
							{
								structureAllowances = new List<BuildingStructureAllowanceDataInfo>
								{
									new BuildingStructureAllowanceDataInfo
									{
										// Allows up to 10 structures of StructureID.Pier.
										// maxSupportedBoats and ownershipRange are also 10, but
										// each is a separate field and none is derived from
										// another.
										structureTypeId = StructureID.Pier,
										amount = 10
									}
								}
							},
							new BuildingMilitaryDataInfo
							{
								hitPoints = -1,
								canBeAttacked = false,
								canRepair = false,
								canAttack = false,
								ownershipRange = 10,
								ownershipPower = 4,
								targetLocations = new List<BuildingMilitaryFireLocationOffset>
								{
									new BuildingMilitaryFireLocationOffset
									{
										// The single military target location is (0,2) at height
										// 20, above the heightOccupation of 12 used by the pier
										// cells. canBeAttacked, canRepair and canAttack are all
										// false, and hitPoints is -1.
										coord = new FloorIntVector2(0, 2),
										height = 20,
									}
								}
							}
						}
					}
				},
				componentInfos = new List<EntityDataComponentInfo>
				{
					new BuildingStorageConstructionIncomingDataInfo
					{
						storageOffsets = new List<StorageOffset>
						{
							new StorageOffset
							{
								// Storage heights differ by component: the two construction
								// storages at (-1,1) and (0,1) use height 10, and every transport,
								// expedition and buffer storage uses height 3.
								coord = new FloorIntVector2(-1, 1),
								height = 10
							}
						}
					},
					new BuildingStorageConstructionDataInfo
					{
						storageOffsets = new List<StorageOffset>
						{
							new StorageOffset
							{
								// (0,1) also holds four of the unit homes, the construction site
								// idle location and both construction worker locations.
								coord = new FloorIntVector2(0, 1),
								height = 10
							}
						}
					},
					new BuildingStorageTransportOutgoingDataInfo
					{
						storageOffsets = new List<StorageOffset>
						{
							new StorageOffset
							{
								// Outgoing transport storage fills the whole west column of rows 1
								// to 4 (four cells). Incoming storage on the east side has three
								// cells, starting at y=2, and (2,1) is used by bot creation
								// instead.
								coord = new FloorIntVector2(-2, 1),
								height = 3
							},
							new StorageOffset
							{
								coord = new FloorIntVector2(-2, 2),
								height = 3
							},
							new StorageOffset
							{
								coord = new FloorIntVector2(-2, 3),
								height = 3
							},
							new StorageOffset
							{
								coord = new FloorIntVector2(-2, 4),
								height = 3
							}
						}
					},
					new BuildingStorageTransportIncomingDataInfo
					{
						storageOffsets = new List<StorageOffset>
						{
							new StorageOffset
							{
								// The incoming cells (2,2), (2,3) and (2,4) all lie in the closed
								// x=2 column of the pier block.
								coord = new FloorIntVector2(2, 2),
								height = 3
							},
							new StorageOffset
							{
								coord = new FloorIntVector2(2, 3),
								height = 3
							},
							new StorageOffset
							{
								coord = new FloorIntVector2(2, 4),
								height = 3
							}
						}
					},
					new BuildingStorageHarbourExpeditionDataInfo
					{
						storageOffsets = new List<StorageOffset>
						{
							new StorageOffset
							{
								// The expedition storage takes two middle-column cells;
								// BuildingPortExpeditionDataInfo below lists the three expedition
								// ids this building supports.
								coord = new FloorIntVector2(0, 3),
								height = 3
							},
							new StorageOffset
							{
								coord = new FloorIntVector2(0, 4),
								height = 3
							}
						}
					},
					new BuildingStorageTransportBufferDataInfo
					{
						storageOffsets = new List<StorageOffset>
						{
							new StorageOffset
							{
								// The buffer storage reuses (0,4), which is already the second
								// expedition storage cell above.
								coord = new FloorIntVector2(0, 4),
								height = 3
							},
						}
					},
					new BuildingPortDataInfo
					{
						colonyShipProvisionItems = new List<ItemStack>
						{
							new ItemStack
							{
								// Same item ids and quantities as the LEVEL_1 construction costs:
								// 4 stone, 8 planks, 12 bricks.
								itemTypeId = ItemID.STONE,
								quantity = 4
							},
							new ItemStack
							{
								itemTypeId = ItemID.PLANKS,
								quantity = 8
							},
							new ItemStack
							{
								itemTypeId = ItemID.BRICKS,
								quantity = 12
							}
						},
						queueBuoyStartOffset = new FloorIntVector2(0, 11),
						queueBuoyCustomSearchOffset = new FloorIntVector2(0, 9),
						maxSupportedBoats = 10,
						supportedBoatTypeHash = new HashSet<BoatID>
						{
							BoatID.Clipper,
							BoatID.Lugger
						}
					},
					new BuildingPierDataInfo
					{
						isCustomisable = false,
						zzz_mainDockingOffset = new FloorIntVector2(0, 9),
						zzz_mainDockingRotation = new FloorIntVector2(0, 1),
						dockingOffsets = new List<FloorIntVector2>
						{
							new FloorIntVector2(0, 8),
							new FloorIntVector2(-2, 8),
							new FloorIntVector2(2, 8)
						},
						dockingRotations = new List<FloorIntVector2>
						{
							new FloorIntVector2(0, 1),
							new FloorIntVector2(0, 1),
							new FloorIntVector2(0, 1)
						},
						visualDockingOffset = new FloorIntVector2(0, 6),
						visualPierLoadingOffset = new FloorIntVector2(0, 5),
						dockingLocations = new List<BuildingPierDataInfoDockingLocation>
						{
							new BuildingPierDataInfoDockingLocation
							{
								// Three docking locations start at y=9 in columns 0, -2 and 2 and
								// run SOUTH with length 4, in the same column order as the three
								// dockingOffsets at y=8. dockingOffsets and dockingRotations hold
								// three entries each, and every rotation is (0,1). The first
								// location matches zzz_mainDockingOffset (0,9).
								coord = new FloorIntVector2(0, 9),
								direction = FloorIntVector2.SOUTH,
								length = 4
							},
							new BuildingPierDataInfoDockingLocation
							{
								coord = new FloorIntVector2(-2, 9),
								direction = FloorIntVector2.SOUTH,
								length = 4
							},
							new BuildingPierDataInfoDockingLocation
							{
								coord = new FloorIntVector2(2, 9),
								direction = FloorIntVector2.SOUTH,
								length = 4
							}
						}
					},
					new BuildingBotCreationDataInfo
					{
						creationDuration = 2f,
						floorCoord = new FloorIntVector2(2, 1),
						floorRotation = FloorIntVector2.EAST
					},
					new BuildingPortExpeditionDataInfo
					{
						supportedExpeditionIds = new List<PortExpeditionId>
						{
							PortExpeditionId.ColonyShipHarbour,
							PortExpeditionId.ColonyShipLargeHarbour,
							PortExpeditionId.FloatingWatchtower
						},
					}
				},
				unitPositions = new List<UnitPositionInfo>
				{
					new UnitPositionInfo
					{
						// Eight initial UTILITY units are placed here: four at (0,1) and four at
						// (0,2). Within each cell, the four units sit at the four points (±0.25,
						// ±0.25), so no two units share a sub-location.
						unitTypeId = UnitID.UTILITY,
						isInitial = true,
						homeLayerOffset = new FloorIntVector2SubLocation
						{
							coord = new FloorIntVector2(0, 1),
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
							coord = new FloorIntVector2(0, 1),
							subX = 0.25f,
							subY = -0.25f
						}
					},
					new UnitPositionInfo
					{
						unitTypeId = UnitID.UTILITY,
						isInitial = true,
						homeLayerOffset = new FloorIntVector2SubLocation
						{
							coord = new FloorIntVector2(0, 1),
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
							coord = new FloorIntVector2(0, 1),
							subX = -0.25f,
							subY = -0.25f
						}
					},
					new UnitPositionInfo
					{
						unitTypeId = UnitID.UTILITY,
						isInitial = true,
						homeLayerOffset = new FloorIntVector2SubLocation
						{
							coord = new FloorIntVector2(0, 2),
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
							coord = new FloorIntVector2(0, 2),
							subX = 0.25f,
							subY = -0.25f
						}
					},
					new UnitPositionInfo
					{
						unitTypeId = UnitID.UTILITY,
						isInitial = true,
						homeLayerOffset = new FloorIntVector2SubLocation
						{
							coord = new FloorIntVector2(0, 2),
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
							coord = new FloorIntVector2(0, 2),
							subX = -0.25f,
							subY = -0.25f
						}
					}
				},
				constructionSiteIdleLoc = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(0, 1),
					subX = 0f,
					subY = -0.25f
				},
				constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
				{
					new FloorIntVector2SubLocation
					{
						// The two construction workers stand at (-0.2,-0.1) and (-0.3,0.1) inside
						// (0,1), both on the negative x side, while the idle location above is at
						// (0,-0.25) in the same cell.
						coord = new FloorIntVector2(0, 1),
						subX = -0.2f,
						subY = -0.1f
					},
					new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(0, 1),
						subX = -0.3f,
						subY = 0.1f
					}
				},
				customEntranceDirections = new List<FloorIntVector2Direction>
				{
					new FloorIntVector2Direction
					{
						// Two custom entrances sit one row in front of the footprint, at y=-1
						// below the corner cells (-2,0) and (2,0). Both point (0,1) toward those
						// corners, which leave SOUTH open, unlike the three middle front-row
						// cells.
						coord = new FloorIntVector2(-2, -1),
						dir = new FloorIntVector2(0, 1)
					},
					new FloorIntVector2Direction
					{
						coord = new FloorIntVector2(2, -1),
						dir = new FloorIntVector2(0, 1)
					}
				},
				isAvailable = true
			});
	}
}
