/*
 * Builds the fishing hut's definition and adds it to Buildings.buildings when Unity calls OnInit
 * at load time. One plain BuildingInfo is filled with a seven-tile footprint that ends at a tile
 * requiring fish. Level-one construction and fish production rules, storage spots, units and
 * builder spots are then added, and the object is appended last. The production's
 * fishingTileOffset and fisherWorkingTileOffset point at the last two footprint tiles, so changing
 * the footprint means updating those offsets to match.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class FishingHutInfo : BuildingInfo {
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit () {
		var buildings = Buildings.buildings;
		{
			var building = new BuildingInfo {
				typeId = BuildingID.Fishing_Hut,
				category = Building.Category.Food_Production1,
			};
			// Tiles (0,0) and (-1,0) need terrain type 0 with amount 1. Tile (0,1) and column x =
			// -1 from y 1 to 3 need terrain type 2, and the column ends at (-1,4) on terrain type
			// 1 with fish. Every tile occupies height 12, and every tile except (-1,4) creates a
			// PIER layer.
			building.baseOffsets = new List<BuildingBaseOffset> {
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 0, y: 0),
					requirements = new List <Requirement> {
						new Requirement {
							// Only the two y 0 tiles set amount on their terrain requirement; the
							// later terrain requirements leave it unset.
							type = Requirement.Type.Terrain_Type,
							targetId = 0,
							amount = 1,
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.EAST,
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.DEFAULT,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					heightOccupation = 12,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: -1, y: 0),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.Terrain_Type,
							targetId = 0,
							amount = 1,
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST,
						FloorIntVector2.SOUTH,
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					heightOccupation = 12,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: 0, y: 1),
					requirements = new List <Requirement> {
						new Requirement {
							// The tiles with y 1 to 3 set isBypassVerify and use ONLY_DOWN
							// adjustment, as does (-1,0); only (0,0) uses DEFAULT. This tile,
							// (0,1), is the only one marked impassable.
							type = Requirement.Type.Terrain_Type,
							targetId = 2,
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.EAST,
						FloorIntVector2.NORTH,
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12,
					isPassable = false,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: -1, y: 1),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.Terrain_Type,
							targetId = 2,
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST,
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: -1, y: 2),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.Terrain_Type,
							targetId = 2,
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST,
						FloorIntVector2.EAST,
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: -1, y: 3),
					requirements = new List <Requirement> {
						new Requirement {
							type = Requirement.Type.Terrain_Type,
							targetId = 2,
						},
					},
					inaccessibleDirections = new List<FloorIntVector2> {
						FloorIntVector2.WEST,
						FloorIntVector2.EAST,
						FloorIntVector2.NORTH,
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.ONLY_DOWN,
					layerTypeToCreate = FloorTileLayer.Type.PIER,
					isBypassVerify = true,
					heightOccupation = 12,
				},
				new BuildingBaseOffset {
					coord = new FloorIntVector2(x: -1, y: 4),
					requirements = new List <Requirement> {
						new Requirement {
							// The end tile (-1,4) needs terrain type 1 and a Fish requirement. It
							// uses AutoAdjustType.NONE, creates no layer and lists no blocked
							// edges; fishingTileOffset below names this same tile.
							type = Requirement.Type.Terrain_Type,
							targetId = 1,
						},
						new Requirement {
							type = Requirement.Type.Fish,
						},
					},
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.NONE,
					isBypassVerify = true,
					heightOccupation = 12,
				},
			};
			building.ageComponentsDict = new Dictionary<Age, List<EntityDataComponentInfo>> {{
				Age.LEVEL_1, new List<EntityDataComponentInfo> {
					new BuildingConstructionDataInfo {
						// Level-one construction takes time 15 and costs 3 LOGS with energyCost 0.
						time = 15,
						costs = new List <Cost> {
							new Cost {
								type = Cost.Type.ITEM,
								itemTypeId = ItemID.LOGS,
								quantity = 3,
							},
						},
						energyCost = 0,
					},
					new BuildingProductionFishingHutDataInfo {
						processTime = 12,
						additionalTime = 7.25f,
						intoProcessTime = 1.75f,
						outOfProcessTime = 6,
						itemStackGroupsProduced = new List <ItemStackGroup> {
							new ItemStackGroup {
								// Each cycle yields a single FISH. processTime is 12, with
								// additionalTime 7.25, intoProcessTime 1.75 and outOfProcessTime 6
								// set alongside it.
								stacks = new List<ItemStack> {
									new ItemStack {
										itemTypeId = ItemID.FISH,
										quantity = 1,
									},
								},
							},
						},
						itemRequirements = new List <BuildingProductionRequirement> {
							new BuildingProductionRequirement {
								// Production needs the FISH miscellaneous category. The fisher
								// works from a sub-location on (-1,3), the footprint tile next to
								// the fishing tile (-1,4).
								miscCatTypeId = Game.MiscellaneousCategory.FISH,
							},
						},
						fishingTileOffset = new FloorIntVector2(x: -1, y: 4),
						fisherWorkingTileOffset = new FloorIntVector2SubLocation {
							coord = new FloorIntVector2(x: -1, y: 3),
							subX = 0,
							subY = 0.45f,
						},
					},
				}
			}};
			// Incoming construction items (height 3) and outgoing output (height 2) share tile
			// (0,1). Construction storage (height 10) and production storage (height 2) share tile
			// (-1,0).
			building.componentInfos = new List<EntityDataComponentInfo> {
				new BuildingStorageConstructionIncomingDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: 0, y: 1),
							height = 3,
						},
					},
				},
				new BuildingStorageConstructionDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: -1, y: 0),
							height = 10,
							slotOffset = 0,
						},
					},
				},
				new BuildingStorageProductionDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: -1, y: 0),
							height = 2,
						},
					},
				},
				new BuildingStorageOutgoingDataInfo {
					storageOffsets = new List <StorageOffset> {
						new StorageOffset {
							coord = new FloorIntVector2(x: 0, y: 1),
							height = 2,
						},
					},
				},
			};
			// The FISHER's home is on (-1,1) and it has no separate work offset. The UTILITY unit
			// is isInitial, with its home on (0,0).
			building.unitPositions = new List<UnitPositionInfo> {
				new UnitPositionInfo {
					unitTypeId = UnitID.FISHER,
					homeLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2(x: -1, y: 1),
						subX = 0,
						subY = 0,
					},
				},
				new UnitPositionInfo {
					unitTypeId = UnitID.UTILITY,
					isInitial = true,
					homeLayerOffset = new FloorIntVector2SubLocation {
						coord = new FloorIntVector2(x: 0, y: 0),
						subX = 0,
						subY = 0,
					},
				},
			};
			// The construction idle point is on (0,0), and both builder spots are on (-1,0) at
			// different sub-offsets.
			building.constructionSiteIdleLoc = new FloorIntVector2SubLocation {
				coord = new FloorIntVector2(x: 0, y: 0),
				subX = 0.25f,
				subY = 0,
			};
			building.constructionSiteWorkerSubLocs = new List<FloorIntVector2SubLocation> {
				new FloorIntVector2SubLocation {
					coord = new FloorIntVector2(x: -1, y: 0),
					subX = -0.25f,
					subY = -0.1f,
				},
				new FloorIntVector2SubLocation {
					coord = new FloorIntVector2(x: -1, y: 0),
					subX = -0.3f,
					subY = 0.4f,
				},
			};
			// Because this runs last, the list gains the entry only if every initializer above ran
			// without throwing.
			buildings.Add (building);
		}
	}
}
