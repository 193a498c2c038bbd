/*
 * Defines one building type and registers it in the shared building list when the game loads,
 * using only object and collection initializers. Its footprint is a 3-wide, 5-deep grid of tile
 * offsets (x from -1 to 1, y from 0 to 4), each with its own terrain requirement and flags. On top
 * of that it adds the level-1 construction cost and military stats, storage points, port and pier
 * settings, and the positions of units and construction workers. Nothing is computed: the result
 * is a BuildingInfo appended to Buildings.buildings, marked unavailable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All of the class's behaviour is in the static OnInit; the class itself adds no members to
/// BasePortInfo.
/// </summary>
public class HarbourBeachLandingInfo : BasePortInfo
{
	/// <summary>
	/// Unity calls this static method on its own during startup because of the attribute, so no
	/// other code needs to call it.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// The local is a reference to the shared list, so the Add at the end of the method changes
		// Buildings.buildings itself.
		List<BuildingInfo> buildings = Buildings.buildings;
		BuildingInfo buildingInfo = new BuildingInfo()
		{
			typeId = BuildingID.Harbour_Beach_Landing,
			category = Building.Category.None,
		};
		// The fifteen offsets make five rows of three (x = -1, 0, 1) with y growing from 0 to 4.
		// Within a row, the cells share their terrain requirement and most flags. The outer cells
		// of a row differ only in inaccessibleDirections and isPassable.
		buildingInfo.baseOffsets = new List<BuildingBaseOffset>
		{
			new BuildingBaseOffset()
			{
				// Row y=0 is the only row whose requirements set amount = 1 and the only row that
				// does not set isBypassVerify. It is also the only row with targetId 0.
				coord = new FloorIntVector2(0, 0),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					// Any requirement here other than amount must be copied by hand to all three
					// cells of the row, because each cell builds its own Requirement list.
					type = Requirement.Type.Terrain_Type,
					targetId = 0,
					amount = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(1, 0),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.EAST,FloorIntVector2.SOUTH},
				requirements = new List< Requirement> {new Requirement
				{
					// The x=1 edge cell in rows 0 to 2 lists EAST as inaccessible and sets
					// isPassable false. Its centre neighbour (0,y) in the same row keeps an empty
					// direction list.
					type = Requirement.Type.Terrain_Type,
					targetId = 0,
					amount = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isPassable = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(-1, 0),
				inaccessibleDirections = new List<FloorIntVector2>() {FloorIntVector2.WEST,FloorIntVector2.SOUTH,FloorIntVector2.NORTH},
				requirements = new List< Requirement> {new Requirement
				{
					// This cell blocks NORTH as well as WEST and SOUTH, and it leaves isPassable
					// at its default. Its row partners (1,0) and (0,0) block fewer directions.
					type = Requirement.Type.Terrain_Type,
					targetId = 0,
					amount = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(0, 1),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					// Rows y=1 and y=2 share targetId 2 and isBypassVerify = true. The side cells
					// of these rows are marked impassable, so only the centre column x=0 keeps the
					// default passability.
					type = Requirement.Type.Terrain_Type,
					targetId = 2,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(1, 1),
				inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.EAST},
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 2,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isPassable = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(-1, 1),
				inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.WEST},
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 2,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isPassable = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(0, 2),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 2,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(1, 2),
				inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.EAST,FloorIntVector2.NORTH},
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 2,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isPassable = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(-1, 2),
				inaccessibleDirections = new List<FloorIntVector2>(){FloorIntVector2.WEST,FloorIntVector2.NORTH},
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 2,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isPassable = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(0, 3),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					// Row y=3 switches to targetId 1 and sets isOccupy = false, while still
					// building PIER layers with a height occupation of 12.
					type = Requirement.Type.Terrain_Type,
					targetId = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isOccupy = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(1, 3),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isOccupy = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(-1, 3),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
				layerTypeToCreate = FloorTileLayer.Type.PIER,
				isBypassVerify = true,
				isOwnedTerritoryRequired = false,
				heightOccupation = 12,
				isOccupy = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(0, 4),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					// Row y=4 is the only row with autoAdjustType NONE and no layerTypeToCreate or
					// heightOccupation. It sets isOccupy = true explicitly. Its three cells are
					// the same ones the pier docking data below points at.
					type = Requirement.Type.Terrain_Type,
					targetId = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isBypassVerify = true,
				isOccupy = true,
				isOwnedTerritoryRequired = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(1, 4),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isBypassVerify = true,
				isOccupy = true,
				isOwnedTerritoryRequired = false,
			},
			new BuildingBaseOffset()
			{
				coord = new FloorIntVector2(-1, 4),
				inaccessibleDirections = new List<FloorIntVector2>(),
				requirements = new List< Requirement> {new Requirement
				{
					type = Requirement.Type.Terrain_Type,
					targetId = 1,
				} },
				autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
				isBypassVerify = true,
				isOccupy = true,
				isOwnedTerritoryRequired = false,
			},
		};
		// Only Age.LEVEL_1 has an entry here, while the soldier position dictionaries further down
		// have entries for LEVEL_1 to LEVEL_3.
		buildingInfo.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>>
		{
			{ Age.LEVEL_1, new List<EntityDataComponentInfo>
				{
					new BuildingConstructionDataInfo
					{
						// Building at level 1 takes a time of 10 and 12 PLANKS, and is gated on a
						// Tech_Researched requirement.
						time = 10f,
						costs = new List<Cost>
						{
							new Cost
							{
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.PLANKS,
								quantity = 12,
							}
						},
						requirements = new List<Requirement>
						{
							new Requirement
							{
								// Unlike the footprint requirements, this one sets no amount.
								type = Requirement.Type.Tech_Researched,
								targetId = 50,
							}
						},
					},
					new BuildingStructuresDataInfo
					{
						structureAllowances = new List<BuildingStructureAllowanceDataInfo>
						{
							new BuildingStructureAllowanceDataInfo
							{
								// Allows up to 10 structures of type Pier for this building.
								structureTypeId = StructureID.Pier,
								amount = 10
							}
						}
					},
					new BuildingMilitaryDataInfo
					{
						ownershipPower = 40,
						ownershipRange = 4,
						hitPoints = 250,
						canAttack = true,
						attackRange = 16,
						zzz_attackItemTypeId = ItemID.ARROWS,
						attackRequirements = new List<Requirement>
						{
							new Requirement
							{
								// Attacking has its own Tech_Researched requirement, separate from
								// the construction requirement, and it also needs 1 ARROWS per the
								// attackItemRequirement below.
								type = Requirement.Type.Tech_Researched,
								targetId = 20
							}
						},
						attackItemRequirement = new BuildingMilitaryAttackRequirement
						{
							itemTypeId = ItemID.ARROWS,
							amount = 1
						},
						preparingFireTime = 0.5f,
						fireTime = 0.15f,
						fireAmount = 6,
						reloadTime= 15f,
						armourDamageReductionMultiplier = 1.0f,
						hitPointsPerRepair = 20,
						repairItemRequirements = new List<BuildingMilitaryRepairRequirement>
						{
							new BuildingMilitaryRepairRequirement
							{
								// Each repair takes 1 STONE and 1 PLANKS and restores
								// hitPointsPerRepair = 20. Going from 0 to the full 250 hit points
								// therefore takes 13 repairs (12 × 20 = 240 is short by 10), which
								// costs 13 STONE and 13 PLANKS.
								itemTypeId = ItemID.STONE,
								amount = 1
							},
							new BuildingMilitaryRepairRequirement
							{
								itemTypeId = ItemID.PLANKS,
								amount = 1
							}
						},
						repairTime = 25.0f,
						fireLocations = new List<BuildingMilitaryFireLocationOffset>
						{
							new BuildingMilitaryFireLocationOffset(){coord = new FloorIntVector2(0, 1),height = 12}
						},
						targetLocations = new List<BuildingMilitaryFireLocationOffset>
						{
							new BuildingMilitaryFireLocationOffset(){coord = new FloorIntVector2(0, 1),height = 20}
						},
					}
				}
			}
		};
		// These components have no Age key, unlike ageComponentsDict above.
		buildingInfo.componentInfos = new List<EntityDataComponentInfo>
		{
			new BuildingStorageConstructionIncomingDataInfo
			{
				// Each storage component lists tile offsets in the same footprint coordinates,
				// with a height per offset. Several components share a tile and differ only in
				// height.
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						// (-1,1) also hosts the first transport-outgoing slot at height 3, so this
						// construction-incoming slot sits above it at height 10.
						coord = new FloorIntVector2(-1, 1),
						height = 10,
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
						height = 10,
					}
				}
			},
			new BuildingStorageTransportOutgoingDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						coord = new FloorIntVector2(-1, 1),
						height = 3,
					},
					new StorageOffset
					{
						coord = new FloorIntVector2(-1, 2),
						height = 3,
					}
				}
			},
			new BuildingStorageTransportIncomingDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 2),
						height = 3,
					}
				}
			},
			new BuildingStorageHarbourExpeditionDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						// The expedition, transport-buffer and incoming storages all use (1,1), at
						// heights 3, 3 and 4.
						coord = new FloorIntVector2(1, 1),
						height = 3,
					}
				}
			},
			new BuildingStorageTransportBufferDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 1),
						height = 3,
					}
				}
			},
			new BuildingStorageIncomingDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						coord = new FloorIntVector2(1, 1),
						height = 4,
					}
				}
			},
			new BuildingStorageProductionIncomingDataInfo
			{
				storageOffsets = new List<StorageOffset>
				{
					new StorageOffset
					{
						// Production-incoming is the only storage that sets slotOffset, here 0.
						coord = new FloorIntVector2(0, 1),
						height = 2,
						slotOffset = 0f,
					}
				}
			},
			new BuildingPortDataInfo
			{
				queueBuoyStartOffset = new FloorIntVector2(0, 6),
				queueBuoyCustomSearchOffset = new FloorIntVector2(0, 4),
				maxSupportedBoats = 6,
				supportedBoatTypeHash = new HashSet<BoatID>{ BoatID.Clipper}
			},
			new BuildingPierDataInfo
			{
				isCustomisable = false,
				zzz_mainDockingOffset = new FloorIntVector2(0, 4),
				zzz_mainDockingRotation = new FloorIntVector2(1, 0),
				dockingOffsets = new List<FloorIntVector2>{new FloorIntVector2(0, 4)},
				dockingRotations = new List<FloorIntVector2>{new FloorIntVector2(1, 0)},
				visualDockingOffset = new FloorIntVector2(0, 4),
				visualPierLoadingOffset = new FloorIntVector2(0, 3),
				dockingLocations = new List<BuildingPierDataInfoDockingLocation>
				{
					new BuildingPierDataInfoDockingLocation{
						// The docking location starts at (1,4) and faces WEST with length 3. The
						// row y=4 holds exactly three cells, (1,4), (0,4) and (-1,4). The docking
						// offset (0,4) and visual docking offset (0,4) are the middle of that row.
						// The queue buoy start (0,6) lies two rows past the footprint's last row.
						coord = new FloorIntVector2(1, 4),
						direction = FloorIntVector2.WEST,
						length = 3,
					}
				},
			},
			new BuildingBotCreationDataInfo
			{
				creationDuration = 2.0f,
				floorCoord = new FloorIntVector2(1, 0),
				floorRotation = FloorIntVector2.EAST,
			}
		};
		// Four UTILITY units start with the building (isInitial). The repairer and soldier do not
		// set isInitial.
		buildingInfo.unitPositions = new List<UnitPositionInfo> 
		{
			new UnitPositionInfo
			{
				// All four UTILITY homes share tile (-1,0) and differ only in sub-position, one
				// per ±0.25 quadrant, so they stand apart on the same tile.
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(-1, 0),
					subX = -0.25f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(-1, 0),
					subX = 0.25f,
					subY = -0.25f,
				},
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(-1, 0),
					subX = 0.25f,
					subY = 0.25f,
				},
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.UTILITY,
				isInitial = true,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(-1, 0),
					subX = -0.25f,
					subY = -0.25f,
				},
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.MILITARY_REPAIRER,
				homeLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(0, 0),
						subX = -0.3f,
						subY = 0.3f,
				},
				workLayerOffset = new FloorIntVector2SubLocation
				{
					coord = new FloorIntVector2(0, 0),
					subX = -0.0f,
					subY = 0.4f,
				},
			},
			new UnitPositionInfo
			{
				unitTypeId = UnitID.SOLDIER,
				homeLayerOffsetDict = new Dictionary<Age, FloorIntVector2SubLocation>
				{
					{
						Age.LEVEL_1, new FloorIntVector2SubLocation()
						{
							coord = new FloorIntVector2(0, 1),
							subX = -0.05f,
							subY = -0.06f,
						}
					},
					{
						Age.LEVEL_2, new FloorIntVector2SubLocation()
						{
							coord = new FloorIntVector2(0, 1),
							subX = 0.0f,
							subY = 0.09f,
						}
					},
					{
						Age.LEVEL_3, new FloorIntVector2SubLocation()
						{
							coord = new FloorIntVector2(0, 1),
							subX = 0.15f,
							subY = -0.175f,
						}
					}
				},
				workLayerOffsetDict = new Dictionary<Age, FloorIntVector2SubLocation>
				{
					{
						Age.LEVEL_1, new FloorIntVector2SubLocation()
						{
							coord = new FloorIntVector2(0, 1),
							subX = -0.05f,
							subY = -0.06f,
						}
					},
					{
						Age.LEVEL_2, new FloorIntVector2SubLocation()
						{
							coord = new FloorIntVector2(0, 1),
							subX = 0.0f,
							subY = 0.09f,
						}
					},
					{
						Age.LEVEL_3, new FloorIntVector2SubLocation()
						{
							coord = new FloorIntVector2(0, 1),
							subX = 0.15f,
							subY = -0.175f,
						}
					}
				},
				homeLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 1),
					subX = -0.0f,
					subY = -0.0f,
				},
				workLayerOffset = new FloorIntVector2SubLocation()
				{
					coord = new FloorIntVector2(0, 1),
					subX = -0.0f,
					subY = -0.0f,
				},
			},
		};
		// The idle spot and both worker spots use tile (0,1) and are separated only by
		// sub-offsets.
		buildingInfo.constructionSiteIdleLoc = new FloorIntVector2SubLocation
		{
			coord = new FloorIntVector2(0, 1),
			subX = 0.0f,
			subY = -0.25f,
		};
		// Two entries give two worker sub-locations. Each has a different negative subX, so the
		// workers do not overlap.
		buildingInfo.constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation>
		{
			new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(0, 1),
				subX = -0.2f,
				subY = -0.1f,
			},
			new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(0, 1),
				subX = -0.3f,
				subY = 0.1f,
			},
		};
		// The definition is registered with isAvailable false, so it is added to the list but
		// flagged unavailable.
		buildingInfo.isAvailable = false;
		// Registration happens only here, after every field is set, so code reading the list never
		// sees a half-filled entry from this method.
		buildings.Add(buildingInfo);
	}
}
