/*
 * Registers the harbour's building definition in the shared Buildings.buildings list at Unity
 * startup. One static initializer assembles a single BuildingInfo object graph from literals. That
 * graph holds a 3-wide, 5-deep footprint of tile offsets, the components keyed by the default Age
 * (construction, structure allowance, military), the storage, port, pier, bot-creation and
 * expedition components, the starting unit slots and the construction-site spots. Nothing is
 * computed, so code that reads the list sees the harbour only once the final Add has run.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Holds no instance state; the class exists to host the static registration method below.
/// </summary>
public class HarbourInfo : BasePortInfo
{
	/// <summary>
	/// Without arguments this attribute makes Unity call the method once after the first scene
	/// loads, with no caller in game code.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// Keeps a reference to the shared static list, so the Add at the end changes
		// Buildings.buildings itself.
		List<BuildingInfo> buildings = Buildings.buildings;
		// The footprint spans x = -1..1 and y = 0..4, which is 15 offsets in five rows of three.
		// Rows differ in terrain target, verification, occupation and height, so y is the axis
		// that carries meaning.
		BuildingInfo item = new BuildingInfo
		{
			typeId = BuildingID.Harbour,
			category = Building.Category.Transport,
			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// Row y = 0: each tile needs terrain target 0 with amount 1, is only adjusted
					// downward, and gets a PIER layer 12 units high. The centre tile blocks no
					// direction.
					coord = new FloorIntVector2(0, 0),
					inaccessibleDirections = new List<FloorIntVector2>(),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Rows y = 0 share this requirement shape; rows 1 to 4 drop the amount
							// field and switch the target id.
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
					coord = new FloorIntVector2(1, 0),
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST,
						FloorIntVector2.SOUTH
					},
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// The right-hand tile of row 0 is impassable and blocks EAST and
							// SOUTH, closing the outer corner of the footprint.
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
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH,
						FloorIntVector2.NORTH
					},
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// The left-hand tile of row 0 blocks WEST, SOUTH and NORTH but leaves
							// isPassable at its default, unlike (1,0).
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
					inaccessibleDirections = new List<FloorIntVector2>(),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Rows y = 1 and y = 2 require terrain target 2 and set
							// isBypassVerify. They still occupy tiles, build PIER layers and take
							// height 12.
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
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.EAST },
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Right-hand tiles of rows 1 and 2 are impassable and block EAST, so
							// the x = 1 column forms a wall along that side.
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
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2> { FloorIntVector2.WEST },
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Left-hand tiles of rows 1 and 2 mirror the right side: impassable,
							// with WEST blocked.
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
					inaccessibleDirections = new List<FloorIntVector2>(),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// The centre column at x = 0 stays passable with no blocked directions
							// through rows 0 to 2.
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
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.EAST,
						FloorIntVector2.NORTH
					},
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// The corner at (1,2) blocks EAST and NORTH, closing the right side
							// where row 3 begins.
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
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2>
					{
						FloorIntVector2.WEST,
						FloorIntVector2.NORTH
					},
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// The corner at (-1,2) blocks WEST and NORTH, the mirror of (1,2).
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
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Row y = 3 requires terrain target 1, sets isOccupy = false and needs
							// no owned territory. It still builds a 12-high PIER layer, so the
							// pier extends over tiles the building does not claim.
							type = Requirement.Type.Terrain_Type,
							targetId = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					isOccupy = false,
					isOwnedTerritoryRequired = false,
					heightOccupation = 12
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 3),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Same row-3 settings as (0,3); the three tiles of this row are
							// identical apart from coord.
							type = Requirement.Type.Terrain_Type,
							targetId = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					isOccupy = false,
					isOwnedTerritoryRequired = false,
					heightOccupation = 12
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 3),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Last tile of row 3, matching the other two.
							type = Requirement.Type.Terrain_Type,
							targetId = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					isOccupy = false,
					isOwnedTerritoryRequired = false,
					heightOccupation = 12
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 4),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Row y = 4 switches to AutoAdjustType.NONE and omits
							// layerTypeToCreate, with height 0. It keeps terrain target 1 and no
							// territory requirement, but sets isOccupy = true, unlike row 3.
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
					coord = new FloorIntVector2(1, 4),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Same row-4 settings as (0,4).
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
					coord = new FloorIntVector2(-1, 4),
					requirements = new List<Requirement>
					{
						new Requirement
						{
							// Last footprint offset, which closes row 4. The pier docking location
							// further down lines up with this row.
							type = Requirement.Type.Terrain_Type,
							targetId = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
					isBypassVerify = true,
					isOccupy = true,
					isOwnedTerritoryRequired = false,
					heightOccupation = 0
				}
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
			{
				{
					default(Age),
					new List<EntityDataComponentInfo>
					{
						new BuildingConstructionDataInfo
						{
							// These components sit under default(Age), the only key in the
							// dictionary. Construction takes 60 (a float time value) plus the two
							// item costs below.
							time = 60f,
							costs = new List<Cost>
							{
								new Cost
								{
									// The costs (8 STONE, 4 PLANKS) equal the
									// colonyShipProvisionItems on the port component below.
									// Changing one does not change the other.
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.STONE,
									quantity = 8
								},
								new Cost
								{
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.PLANKS,
									quantity = 4
								}
							},
							requirements = new List<Requirement>
							{
								new Requirement
								{
									// Construction is gated on the tech whose id is 50.
									type = Requirement.Type.Tech_Researched,
									targetId = 50
								}
							}
						},
						new BuildingStructuresDataInfo
						{
							structureAllowances = new List<BuildingStructureAllowanceDataInfo>
							{
								new BuildingStructureAllowanceDataInfo
								{
									// Allows up to 10 Pier structures to be attached to this
									// building.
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
							ownershipRange = 7,
							ownershipPower = 4,
							targetLocations = new List<BuildingMilitaryFireLocationOffset>
							{
								new BuildingMilitaryFireLocationOffset
								{
									// The harbour has -1 hit points, cannot be attacked, repaired
									// or attack. It claims territory with range 7 and power 4, and
									// its single target location sits on the centre tile of row 2
									// at height 20.
									coord = new FloorIntVector2(0, 2),
									height = 20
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
					// Storage anchors are footprint offsets plus a height. All of them fall in
					// rows 1 and 2, the bypass-verified PIER rows.
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							// The incoming construction store at (-1,1) shares its tile with the
							// outgoing transport store below, at height 10 against 3.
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
							// Construction storage sits on the centre tile of row 1, the same tile
							// as the construction-site idle and worker spots.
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
							// Outgoing transport goods have two anchors, stacked down the left
							// column at rows 1 and 2.
							coord = new FloorIntVector2(-1, 1),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(-1, 2),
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
							// Incoming transport goods use the right-hand tile of row 2.
							coord = new FloorIntVector2(1, 2),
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
							// The expedition store and the transport buffer below both anchor at
							// (1,1) with height 3.
							coord = new FloorIntVector2(1, 1),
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
							// Shares (1,1) and height 3 with the expedition store above.
							coord = new FloorIntVector2(1, 1),
							height = 3
						}
					}
				},
				new BuildingPortDataInfo
				{
					colonyShipProvisionItems = new List<ItemStack>
					{
						new ItemStack
						{
							// A colony ship takes 8 STONE and 4 PLANKS. Boats queue from a buoy at
							// (0,6), two rows past the footprint's last row, with a custom search
							// offset at (0,4). Up to 6 boats are supported, and only the Clipper
							// type.
							itemTypeId = ItemID.STONE,
							quantity = 8
						},
						new ItemStack
						{
							itemTypeId = ItemID.PLANKS,
							quantity = 4
						}
					},
					queueBuoyStartOffset = new FloorIntVector2(0, 6),
					queueBuoyCustomSearchOffset = new FloorIntVector2(0, 4),
					maxSupportedBoats = 6,
					supportedBoatTypeHash = new HashSet<BoatID> { BoatID.Clipper }
				},
				new BuildingPierDataInfo
				{
					isCustomisable = false,
					zzz_mainDockingOffset = new FloorIntVector2(0, 4),
					zzz_mainDockingRotation = new FloorIntVector2(1, 0),
					dockingOffsets = new List<FloorIntVector2>
					{
						new FloorIntVector2(0, 4)
					},
					dockingRotations = new List<FloorIntVector2>
					{
						new FloorIntVector2(1, 0)
					},
					visualDockingOffset = new FloorIntVector2(0, 4),
					visualPierLoadingOffset = new FloorIntVector2(0, 3),
					dockingLocations = new List<BuildingPierDataInfoDockingLocation>
					{
						new BuildingPierDataInfoDockingLocation
						{
							// The pier is not customisable. Its single docking offset (0,4) and
							// rotation (1,0) appear both in the zzz_ fields and in the lists. The
							// docking location runs WEST from (1,4) with length 3, matching the
							// three columns x = 1, 0, -1 of row 4.
							coord = new FloorIntVector2(1, 4),
							direction = FloorIntVector2.WEST,
							length = 3
						}
					}
				},
				new BuildingBotCreationDataInfo
				{
					creationDuration = 2f,
					floorCoord = new FloorIntVector2(1, 0),
					floorRotation = FloorIntVector2.EAST,
					heightOffset = 0.1f
				},
				new BuildingPortExpeditionDataInfo
				{
					supportedExpeditionIds = new List<PortExpeditionId>
					{
						PortExpeditionId.ColonyShipHarbour,
						PortExpeditionId.FloatingWatchtower
					}
				}
			},
			unitPositions = new List<UnitPositionInfo>
			{
				new UnitPositionInfo
				{
					// Four initial UTILITY units share home tile (-1,0). Each takes one of the
					// four ±0.25 sub-positions, so none overlap.
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation
					{
						coord = new FloorIntVector2(-1, 0),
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
						coord = new FloorIntVector2(-1, 0),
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
						coord = new FloorIntVector2(-1, 0),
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
						coord = new FloorIntVector2(-1, 0),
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
					// The construction-site idle spot and both worker spots are on tile (0,1).
					// They are separated only by sub-tile offsets: idle at (0, -0.25), workers at
					// (-0.2, -0.1) and (-0.3, 0.1).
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
			}
		};
		// The definition joins the shared list only here, after every nested field has been set.
		buildings.Add(item);
	}
}
