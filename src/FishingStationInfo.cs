/*
 * Adds one BuildingInfo for the fishing station to the shared Buildings.buildings list when the
 * Unity runtime initialises. The definition is all data. It has a 3-by-5 tile footprint with x
 * from 0 to 2 and y from 0 to 4. It has a single LEVEL_1 entry holding the construction and
 * boat-production settings. It also places storage, pier docking and starting units. Every
 * storage, docking and unit coordinate below falls on one of the footprint's own tiles. The class
 * holds no state of its own and only derives from BasePortInfo.
 */
using System.Collections.Generic;

/// <summary>
/// Its only member is the static registration hook below; everything else comes from BasePortInfo.
/// </summary>
public class FishingStationInfo : BasePortInfo
{
	/// <summary>
	/// Unity calls this static method once at startup, after the first scene loads by default.
	/// Unity gives no fixed order among such hooks, so this registration must not depend on another
	/// building having been added first.
	/// </summary>
	[UnityEngine.RuntimeInitializeOnLoadMethod]
	static void OnInit ()
	{
		// The list is appended to, not keyed by typeId, so running OnInit a second time would add
		// a second Fishing_Station entry.
		Buildings.buildings.Add (new BuildingInfo {
			typeId = BuildingID.Fishing_Station,
			category = Building.Category.Food_Production1,
			baseOffsets = new List<BuildingBaseOffset> {
				new BuildingBaseOffset {
					// Row y=0 lays a PIER layer that may only be adjusted downward, with
					// heightOccupation 12. Its outer sides are closed by inaccessibleDirections:
					// WEST on x=0, SOUTH on x=1, and EAST plus NORTH on x=2.
					coord = new FloorIntVector2 (0, 0),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST
					},
					requirements = new List<Requirement> {
						new Requirement {
							// Only the three y=0 tiles ask for terrain targetId 0 with an explicit
							// amount of 1; every later row leaves amount unset.
							type = Requirement.Type.Terrain_Type,
							targetId = 0,
							amount = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (1, 0),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.SOUTH
					},
					requirements = new List<Requirement> {
						new Requirement {
							// (1,0) is the only tile that blocks SOUTH, and it is also where the
							// incoming construction storage is placed below.
							type = Requirement.Type.Terrain_Type,
							targetId = 0,
							amount = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (2, 0),
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.EAST,
						FloorIntVector2.NORTH
					},
					requirements = new List<Requirement> {
						new Requirement {
							// Column x=2 is marked impassable for y=0 to y=2. Each of those three
							// tiles carries a storage offset below: outgoing at y=0 and y=1,
							// production at y=2.
							type = Requirement.Type.Terrain_Type,
							targetId = 0,
							amount = 1
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (0, 1),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST
					},
					requirements = new List<Requirement> {
						new Requirement {
							// From y=1 through y=3 the terrain requirement switches to targetId 2
							// and isBypassVerify is set. These nine tiles differ from row y=0 in
							// both respects.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (1, 1),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.NORTH
					},
					requirements = new List<Requirement> {
						new Requirement {
							// (1,1) blocks only NORTH, while its row neighbours keep WEST on x=0
							// and NORTH plus EAST on x=2.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (2, 1),
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST
					},
					requirements = new List<Requirement> {
						new Requirement {
							// heightOccupation is 12 on every tile of rows y=0 and y=1. On y=2 it
							// is 16, 16 and 32, and on y=3 it is 12, 32 and 32. On y=4 it drops to
							// 0.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (0, 2),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST
					},
					requirements = new List<Requirement> {
						new Requirement {
							// (0,2) is the last x=0 tile to block WEST; rows y=3 and y=4 list no
							// inaccessible directions at all.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 16
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (1, 2),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.NORTH,
						FloorIntVector2.SOUTH
					},
					requirements = new List<Requirement> {
						new Requirement {
							// (1,2) blocks both NORTH and SOUTH, the only interior tile with two
							// blocked sides.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 16
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (2, 2),
					isPassable = false,
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.EAST,
						FloorIntVector2.NORTH,
						FloorIntVector2.SOUTH
					},
					requirements = new List<Requirement> {
						new Requirement {
							// (2,2) blocks three sides and is the production storage tile, with
							// height 8 and 100 shelf slots.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 32
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (0, 3),
					requirements = new List<Requirement> {
						new Requirement {
							// Row y=3 sets isOccupy and isOwnedTerritoryRequired to false on all
							// three tiles. It still creates PIER and still requires terrain
							// targetId 2. (0,3) is also the visual pier loading offset.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					isOccupy = false,
					isOwnedTerritoryRequired = false,
					heightOccupation = 12
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (1, 3),
					requirements = new List<Requirement> {
						new Requirement {
							// (1,3) and (2,3) use heightOccupation 32, while (0,3) in the same row
							// uses 12.
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					isOccupy = false,
					isOwnedTerritoryRequired = false,
					heightOccupation = 32
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (2, 3),
					requirements = new List<Requirement> {
						new Requirement {
							type = Requirement.Type.Terrain_Type,
							targetId = 2
						}
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					isOccupy = false,
					isOwnedTerritoryRequired = false,
					heightOccupation = 32
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (0, 4),
					requirements = new List<Requirement> {
						new Requirement {
							// Row y=4 requires terrain targetId 1 and uses AutoAdjustType.NONE. It
							// sets no layerTypeToCreate and has heightOccupation 0. It sets
							// isOccupy true but, like y=3, does not need owned territory. The pier
							// data below docks on this row.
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
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (1, 4),
					requirements = new List<Requirement> {
						new Requirement {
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
				new BuildingBaseOffset {
					coord = new FloorIntVector2 (2, 4),
					requirements = new List<Requirement> {
						new Requirement {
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
			},
			ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {
				{
					Age.LEVEL_1, new List<EntityDataComponentInfo> {
						new BuildingConstructionDataInfo {
							// LEVEL_1 is the only age entry. Construction takes time 60f and costs
							// 12 STONE and 6 PLANKS.
							time = 60f,
							costs = new List<Cost> {
								new Cost {
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.STONE,
									quantity = 12
								},
								new Cost {
									type = Cost.Type.ITEM,
									itemTypeId = ItemID.PLANKS,
									quantity = 6
								}
							},
							requirements = new List<Requirement> {
								new Requirement {
									// Two Tech_Researched requirements are listed, with target ids
									// 50 and 65.
									type = Requirement.Type.Tech_Researched,
									targetId = 50
								},
								new Requirement {
									type = Requirement.Type.Tech_Researched,
									targetId = 65
								}
							}
						},
						new BuildingProductionFishingBoatDataInfo {
							boatTypeId = BoatID.Fishing_Boat,
							itemStackGroupsProduced = new List<ItemStackGroup> {
								new ItemStackGroup {
									// Two produced groups are listed: group id 0 yields 4 FISH and
									// group id 1 yields 4 LOBSTER. isRatioControlAvailable is
									// false for this building.
									id = 0,
									stacks = new List<ItemStack> {
										new ItemStack {
											itemTypeId = ItemID.FISH,
											quantity = 4
										}
									}
								},
								new ItemStackGroup {
									id = 1,
									stacks = new List<ItemStack> {
										new ItemStack {
											itemTypeId = ItemID.LOBSTER,
											quantity = 4
										}
									}
								}
							},
							isRatioControlAvailable = false,
							itemRequirements = new List<BuildingProductionRequirement> {
								new BuildingProductionRequirement {
									// This production requirement names a miscellaneous category,
									// DEEP_SEA_FISH, rather than a specific item id.
									miscCatTypeId = Game.MiscellaneousCategory.DEEP_SEA_FISH
								}
							}
						}
					}
				}
			},
			componentInfos = new List<EntityDataComponentInfo> {
				new BuildingPriorityEntitiesDataInfo {},
				new BuildingStorageConstructionIncomingDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset {
							// Incoming construction storage sits on (1,0) and construction storage
							// on (0,1), both at height 10. (0,1) is also the tile used by the
							// construction-site idle and worker positions.
							coord = new FloorIntVector2 (1, 0),
							height = 10
						}
					}
				},
				new BuildingStorageConstructionDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2 (0, 1),
							height = 10
						}
					}
				},
				new BuildingStorageProductionDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2 (2, 2),
							height = 8,
							slotOffset = 0f,
							shelfItemSlotCount = 100
						}
					}
				},
				new BuildingStorageOutgoingDataInfo {
					storageOffsets = new List<StorageOffset> {
						new StorageOffset {
							// Outgoing storage is split over two impassable tiles, (2,0) and
							// (2,1), each at height 3.
							coord = new FloorIntVector2 (2, 0),
							height = 3
						},
						new StorageOffset {
							coord = new FloorIntVector2 (2, 1),
							height = 3
						}
					}
				},
				new BuildingPierDataInfo {
					isCustomisable = false,
					dockingOffsets = new List<FloorIntVector2> {
						new FloorIntVector2 (0, 4)
					},
					dockingRotations = new List<FloorIntVector2> {
						new FloorIntVector2 (1, 0)
					},
					visualDockingOffset = new FloorIntVector2 (0, 4),
					visualPierLoadingOffset = new FloorIntVector2 (0, 3),
					dockingLocations = new List<BuildingPierDataInfoDockingLocation> {
						new BuildingPierDataInfoDockingLocation {
							// The docking location starts at (2,4), the east end of row y=4, and
							// points WEST. Its length of 3 equals the footprint width.
							// dockingOffsets and visualDockingOffset both name (0,4), the west end
							// of that row, with docking rotation (1,0). The loading offset (0,3)
							// lies in the adjacent row.
							coord = new FloorIntVector2 (2, 4),
							direction = FloorIntVector2.WEST,
							length = 3
						}
					}
				}
			},
			unitPositions = new List<UnitPositionInfo> {
				new UnitPositionInfo {
					// Two initial UTILITY units share tile (0,0) and subX -0.25. Their subY
					// values, +0.25 and -0.25, mirror each other, so the two home positions do not
					// coincide.
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2 (0, 0),
						subX = -0.25f,
						subY = 0.25f
					}
				},
				new UnitPositionInfo {
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2 (0, 0),
						subX = -0.25f,
						subY = -0.25f
					}
				}
			},
			constructionSiteIdleLoc = new FloorIntVector2SubLocation {
				coord = new FloorIntVector2 (0, 1),
				subX = 0f,
				subY = -0.25f
			},
			constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
				new FloorIntVector2SubLocation {
					// The two worker sub-locations on (0,1), (-0.2,-0.1) and (-0.3,0.1), differ
					// from each other and from the idle spot (0,-0.25) on the same tile. The
					// definition then closes with isAvailable set to false.
					coord = new FloorIntVector2 (0, 1),
					subX = -0.2f,
					subY = -0.1f
				},
				new FloorIntVector2SubLocation {
					coord = new FloorIntVector2 (0, 1),
					subX = -0.3f,
					subY = 0.1f
				}
			},
			isAvailable = false
		});
	}
}
