/*
 * Builds the desert well's definition and adds it to the shared Buildings.buildings list when
 * Unity calls the static OnInit at load time. One BuildingInfo is filled in order: its 2-by-3 tile
 * footprint, then its level-one construction, production and spacing rules, then its storage
 * spots, unit positions and builder spots. It is appended only at the end, so the list holds this
 * entry only after OnInit has run.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class DesertWellInfo : BuildingInfo {
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit () {
		var buildings = Buildings.buildings;
		{
			// The object created and registered is a plain BuildingInfo, not a DesertWellInfo, so
			// the well's data lives only in BuildingInfo fields.
			var building = new BuildingInfo {
				typeId = BuildingID.Desert_Well,
				category = Building.Category.Food_Production1,
			};
			// The footprint covers x 0..1 by y 0..2. Each tile lists the outer edges that cannot
			// be crossed, and together they cover every outer edge except the south side of (0,0).
			// The four tiles with y 1 or 2 carry a terrain requirement and set isPassable false,
			// while the y 0 row sets neither.
			building.baseOffsets = new List<BuildingBaseOffset> {
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 0, y: 0),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST,
					},
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 1, y: 0),
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.EAST,
						FloorIntVector2.SOUTH,
					},
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 0, y: 1),
					requirements = new List <Requirement> {
						new Requirement {
							// The same requirement repeats on all four tiles with y 1 or 2: the
							// tile's terrain category must be in the id set {1}.
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int> {
								1,
							},
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST,
					},
					isPassable = false,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 1, y: 1),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int> {
								1,
							},
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.EAST,
					},
					isPassable = false,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 0, y: 2),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int> {
								1,
							},
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.NORTH,
						FloorIntVector2.WEST,
					},
					isPassable = false,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 1, y: 2),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.IsTerrainCategory,
							matchIdHash = new HashSet<int> {
								1,
							},
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.NORTH,
						FloorIntVector2.EAST,
					},
					isPassable = false,
				},
			};
			// Only Age.LEVEL_1 has components. Its proximity limit uses minDistance 16 against
			// target offsets (0,1), (0,2), (1,1) and (1,2), which are the same four tiles that
			// carry the terrain requirement.
			building.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {{
				Age.LEVEL_1, new List<EntityDataComponentInfo> {
					new BuildingConstructionDataInfo {
						// Construction takes time 15 and costs 2 LOGS plus 4 STONE.
						time = 15,
						costs = new List <Cost> {
							new Cost {
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.LOGS,
								quantity = 2,
							},
							new Cost {
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.STONE,
								quantity = 4,
							},
						},
					},
					new BuildingProductionDataInfo {
						processTime = 30,
						itemStackGroupsProduced = new List <ItemStackGroup> {
							new ItemStackGroup {
								// Each cycle of processTime 30 yields this one group, a single
								// stack of 3 WATER; displayProcessTime is set to the same 30.
								stacks = new List<ItemStack> {
									new ItemStack {
										itemTypeId = ItemID.WATER,
										quantity = 3,
									},
								},
							},
						},
						itemRequirements = new List <BuildingProductionRequirement> {
							new BuildingProductionRequirement {
								// A cycle also needs something in the DESERT_WATER_SOURCE
								// miscellaneous category.
								miscCatTypeId = Game.MiscellaneousCategory.DESERT_WATER_SOURCE,
							},
						},
						activeDirtyType = EntityDirtyType.ANIMATION,
						displayProcessTime = 30,
					},
					new BuildingProximityLimitsDataInfo {
						minDistance = 16,
						targetOffsets = new List <FloorIntVector2> {
							new FloorIntVector2(0, 1),
							new FloorIntVector2(0, 2),
							new FloorIntVector2(1, 1),
							new FloorIntVector2(1, 2),
						},
					},
				}
			}};
			// Incoming construction items and outgoing output share tile (1,0), while construction
			// and production storage share tile (0,1); every spot has height 3.
			building.componentInfos = new List<EntityDataComponentInfo> {
				new BuildingStorageConstructionIncomingDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: 1, y: 0),
							height = 3,
						},
					},
				},
				new BuildingStorageConstructionDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: 0, y: 1),
							height = 3,
							slotOffset = 0,
						},
					},
				},
				new BuildingStorageOutgoingDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: 1, y: 0),
							height = 3,
						},
					},
				},
				new BuildingStorageProductionDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: 0, y: 1),
							height = 3,
							slotOffset = 0,
							heightOffset = 0,
						},
					},
				},
			};
			// The DEFAULT_WORKER's home and work sub-locations are the same point on tile (0,0).
			// The UTILITY unit is isInitial and has only a home sub-location on that tile.
			building.unitPositions = new List<UnitPositionInfo> {
				new UnitPositionInfo {
					unitTypeId = UnitID.DEFAULT_WORKER,
					homeLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2(x: 0, y: 0),
						subX = 0.3f,
						subY = 0.4f,
					},
					workLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2(x: 0, y: 0),
						subX = 0.3f,
						subY = 0.4f,
					},
				},
				new UnitPositionInfo {
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2(x: 0, y: 0),
						subX = -0.2f,
						subY = -0.2f,
					},
				},
			};
			// The construction idle spot is on (0,1), and both builder spots are on (0,2) at
			// different sub-offsets, all inside the footprint.
			building.constructionSiteIdleLoc = new FloorIntVector2SubLocation {
				coord = new FloorIntVector2(x: 0, y: 1),
				subX = 0,
				subY = 0.3f,
			};
			building.constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
				new FloorIntVector2SubLocation {
					coord = new FloorIntVector2(x: 0, y: 2),
					subX = 0,
					subY = -0.2f,
				},
				new FloorIntVector2SubLocation {
					coord = new FloorIntVector2(x: 0, y: 2),
					subX = 0.3f,
					subY = -0.1f,
				},
			};
			// The entry is marked unavailable but is still added to the list.
			building.isAvailable = false;
			buildings.Add (building);
		}
	}
}
