/*
 * Registers the boat yard building definition when the game loads. A static method that Unity runs
 * through RuntimeInitializeOnLoadMethod builds one BuildingInfo and appends it to the shared
 * Buildings.buildings list. The definition is put together in a fixed order: 21 footprint tiles
 * with terrain requirements and heights, then construction cost and tech prerequisites stored per
 * age, then storage, pier and dock components, then worker positions. Each part is attached to the
 * BuildingInfo before the final Add. Coordinates are FloorIntVector2 offsets with x from -1 to 3
 * and y from 0 to 4.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatYardInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this static method itself, with no call from game code; with the attribute's
	/// default load type it runs after the first scene has loaded.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// Keeps a reference to the shared registry list; the new definition is appended to it only
		// at the very end of the method.
		List<BuildingInfo> buildings = Buildings.buildings;
		// The registered object is a plain BuildingInfo, not a BoatYardInfo instance; all data
		// lives in its fields.
		BuildingInfo buildingInfo = new BuildingInfo();
		buildingInfo.typeId = BuildingID.Boat_Yard;
		buildingInfo.category = Building.Category.Transport;
		// The footprint is 5 columns (x = -1 to 3) by 4 rows (y = 0 to 3) plus one extra tile at
		// (2,4), added row by row with x ascending, 21 offsets in all. Tiles differ in terrain
		// requirement, height occupation, PIER layer creation and blocked directions.
		List<BuildingBaseOffset> offsets = new List<BuildingBaseOffset>();
		BuildingBaseOffset tileXMinus1Y0 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		// Row y = 0 is the only row whose tiles require terrain type 0 and set amount = 1. Rows 1
		// to 3 require type 2 and leave amount at its default, and (2,4) requires type 1.
		List<Requirement> tileXMinus1Y0Requirements = new List<Requirement>();
		tileXMinus1Y0Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		tileXMinus1Y0.requirements = tileXMinus1Y0Requirements;
		// Every one of the 21 tiles uses heightOffset -8 and isBypassVerify true. The -8 also
		// appears in the customLayerHeights of (1,1), so a change here affects more than this one
		// tile's value.
		tileXMinus1Y0.heightOffset = -8;
		tileXMinus1Y0.isBypassVerify = true;
		// In this row only (-1,0), (0,0) and (1,0) create a PIER layer; (2,0) and (3,0) set none.
		tileXMinus1Y0.layerTypeToCreate = FloorTileLayer.Type.PIER;
		tileXMinus1Y0.heightOccupation = 12;
		offsets.Add(tileXMinus1Y0);
		BuildingBaseOffset tileX0Y0 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX0Y0Requirements = new List<Requirement>();
		tileX0Y0Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		tileX0Y0.requirements = tileX0Y0Requirements;
		tileX0Y0.heightOffset = -8;
		tileX0Y0.isBypassVerify = true;
		tileX0Y0.layerTypeToCreate = FloorTileLayer.Type.PIER;
		tileX0Y0.heightOccupation = 12;
		offsets.Add(tileX0Y0);
		BuildingBaseOffset tileX1Y0 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 0)
		};
		// (1,0) and (1,1) are the only offsets that list inaccessible directions, both blocking
		// NORTH and SOUTH. (1,2) and (1,3) in the same column get empty lists.
		List<FloorIntVector2> tileX1Y0InaccessibleDirections = new List<FloorIntVector2>();
		tileX1Y0InaccessibleDirections.Add(FloorIntVector2.NORTH);
		tileX1Y0InaccessibleDirections.Add(FloorIntVector2.SOUTH);
		tileX1Y0.inaccessibleDirections = tileX1Y0InaccessibleDirections;
		List<Requirement> tileX1Y0Requirements = new List<Requirement>();
		tileX1Y0Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		tileX1Y0.requirements = tileX1Y0Requirements;
		tileX1Y0.heightOffset = -8;
		tileX1Y0.isBypassVerify = true;
		tileX1Y0.layerTypeToCreate = FloorTileLayer.Type.PIER;
		tileX1Y0.heightOccupation = 12;
		offsets.Add(tileX1Y0);
		BuildingBaseOffset tileX2Y0 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX2Y0Requirements = new List<Requirement>();
		tileX2Y0Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		tileX2Y0.requirements = tileX2Y0Requirements;
		tileX2Y0.heightOffset = -8;
		tileX2Y0.isBypassVerify = true;
		// Column x = 2 uses heightOccupation 0 on every row, including (2,4). Other tiles use 12,
		// or 16 at (-1,3) and (0,3). This is the same column the dock data below lists as its dock
		// tiles.
		tileX2Y0.heightOccupation = 0;
		offsets.Add(tileX2Y0);
		BuildingBaseOffset tileX3Y0 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX3Y0Requirements = new List<Requirement>();
		tileX3Y0Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		tileX3Y0.requirements = tileX3Y0Requirements;
		tileX3Y0.heightOffset = -8;
		tileX3Y0.isBypassVerify = true;
		tileX3Y0.heightOccupation = 12;
		offsets.Add(tileX3Y0);
		// From row 1 on, PIER creation is set for x = -1, 0, 1 and 3. Most tiles set it in the
		// initializer; (1,1) and (3,y) set it afterwards. Column x = 2 never creates a PIER layer.
		BuildingBaseOffset tileXMinus1Y1 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 1),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileXMinus1Y1Requirements = new List<Requirement>();
		tileXMinus1Y1Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileXMinus1Y1.requirements = tileXMinus1Y1Requirements;
		tileXMinus1Y1.heightOffset = -8;
		tileXMinus1Y1.isBypassVerify = true;
		tileXMinus1Y1.heightOccupation = 12;
		offsets.Add(tileXMinus1Y1);
		BuildingBaseOffset tileX0Y1 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 1),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileX0Y1Requirements = new List<Requirement>();
		tileX0Y1Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX0Y1.requirements = tileX0Y1Requirements;
		tileX0Y1.heightOffset = -8;
		tileX0Y1.isBypassVerify = true;
		tileX0Y1.heightOccupation = 12;
		offsets.Add(tileX0Y1);
		BuildingBaseOffset tileX1Y1 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 1)
		};
		List<FloorIntVector2> tileX1Y1InaccessibleDirections = new List<FloorIntVector2>();
		tileX1Y1InaccessibleDirections.Add(FloorIntVector2.NORTH);
		tileX1Y1InaccessibleDirections.Add(FloorIntVector2.SOUTH);
		tileX1Y1.inaccessibleDirections = tileX1Y1InaccessibleDirections;
		List<Requirement> tileX1Y1Requirements = new List<Requirement>();
		tileX1Y1Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX1Y1.requirements = tileX1Y1Requirements;
		tileX1Y1.heightOffset = -8;
		tileX1Y1.isBypassVerify = true;
		tileX1Y1.layerTypeToCreate = FloorTileLayer.Type.PIER;
		// (1,1) is the only tile with customLayerHeights: four values alternating 0 and -8, the -8
		// matching the heightOffset given to every tile.
		tileX1Y1.customLayerHeights = new int[4] { 0, -8, 0, -8 };
		tileX1Y1.heightOccupation = 12;
		offsets.Add(tileX1Y1);
		BuildingBaseOffset tileX2Y1 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 1),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX2Y1Requirements = new List<Requirement>();
		tileX2Y1Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX2Y1.requirements = tileX2Y1Requirements;
		tileX2Y1.heightOffset = -8;
		tileX2Y1.isBypassVerify = true;
		tileX2Y1.heightOccupation = 0;
		offsets.Add(tileX2Y1);
		BuildingBaseOffset tileX3Y1 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 1),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX3Y1Requirements = new List<Requirement>();
		tileX3Y1Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX3Y1.requirements = tileX3Y1Requirements;
		tileX3Y1.heightOffset = -8;
		tileX3Y1.isBypassVerify = true;
		tileX3Y1.layerTypeToCreate = FloorTileLayer.Type.PIER;
		tileX3Y1.heightOccupation = 12;
		offsets.Add(tileX3Y1);
		BuildingBaseOffset tileXMinus1Y2 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 2),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileXMinus1Y2Requirements = new List<Requirement>();
		tileXMinus1Y2Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileXMinus1Y2.requirements = tileXMinus1Y2Requirements;
		tileXMinus1Y2.heightOffset = -8;
		tileXMinus1Y2.isBypassVerify = true;
		tileXMinus1Y2.heightOccupation = 12;
		offsets.Add(tileXMinus1Y2);
		BuildingBaseOffset tileX0Y2 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 2),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileX0Y2Requirements = new List<Requirement>();
		tileX0Y2Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX0Y2.requirements = tileX0Y2Requirements;
		tileX0Y2.heightOffset = -8;
		tileX0Y2.isBypassVerify = true;
		tileX0Y2.heightOccupation = 12;
		offsets.Add(tileX0Y2);
		BuildingBaseOffset tileX1Y2 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 2),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileX1Y2Requirements = new List<Requirement>();
		tileX1Y2Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX1Y2.requirements = tileX1Y2Requirements;
		tileX1Y2.heightOffset = -8;
		tileX1Y2.isBypassVerify = true;
		tileX1Y2.heightOccupation = 12;
		offsets.Add(tileX1Y2);
		BuildingBaseOffset tileX2Y2 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 2),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX2Y2Requirements = new List<Requirement>();
		tileX2Y2Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX2Y2.requirements = tileX2Y2Requirements;
		tileX2Y2.heightOffset = -8;
		tileX2Y2.isBypassVerify = true;
		tileX2Y2.heightOccupation = 0;
		offsets.Add(tileX2Y2);
		BuildingBaseOffset tileX3Y2 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 2),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX3Y2Requirements = new List<Requirement>();
		tileX3Y2Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX3Y2.requirements = tileX3Y2Requirements;
		tileX3Y2.heightOffset = -8;
		tileX3Y2.isBypassVerify = true;
		tileX3Y2.layerTypeToCreate = FloorTileLayer.Type.PIER;
		tileX3Y2.heightOccupation = 12;
		offsets.Add(tileX3Y2);
		BuildingBaseOffset tileXMinus1Y3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 3),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileXMinus1Y3Requirements = new List<Requirement>();
		tileXMinus1Y3Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileXMinus1Y3.requirements = tileXMinus1Y3Requirements;
		tileXMinus1Y3.heightOffset = -8;
		tileXMinus1Y3.isBypassVerify = true;
		// Only (-1,3) and (0,3) occupy height 16 instead of 12.
		tileXMinus1Y3.heightOccupation = 16;
		offsets.Add(tileXMinus1Y3);
		BuildingBaseOffset tileX0Y3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 3),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileX0Y3Requirements = new List<Requirement>();
		tileX0Y3Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX0Y3.requirements = tileX0Y3Requirements;
		tileX0Y3.heightOffset = -8;
		tileX0Y3.isBypassVerify = true;
		tileX0Y3.heightOccupation = 16;
		offsets.Add(tileX0Y3);
		BuildingBaseOffset tileX1Y3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 3),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> tileX1Y3Requirements = new List<Requirement>();
		tileX1Y3Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX1Y3.requirements = tileX1Y3Requirements;
		tileX1Y3.heightOffset = -8;
		tileX1Y3.isBypassVerify = true;
		tileX1Y3.heightOccupation = 12;
		offsets.Add(tileX1Y3);
		BuildingBaseOffset tileX2Y3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 3),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX2Y3Requirements = new List<Requirement>();
		tileX2Y3Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX2Y3.requirements = tileX2Y3Requirements;
		tileX2Y3.heightOffset = -8;
		tileX2Y3.isBypassVerify = true;
		tileX2Y3.heightOccupation = 0;
		offsets.Add(tileX2Y3);
		BuildingBaseOffset tileX3Y3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 3),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> tileX3Y3Requirements = new List<Requirement>();
		tileX3Y3Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		tileX3Y3.requirements = tileX3Y3Requirements;
		tileX3Y3.heightOffset = -8;
		tileX3Y3.isBypassVerify = true;
		tileX3Y3.layerTypeToCreate = FloorTileLayer.Type.PIER;
		tileX3Y3.heightOccupation = 12;
		offsets.Add(tileX3Y3);
		// This single tile in row 4 lies in the x = 2 dock column, outside the 5 by 4 block. It
		// requires terrain type 1, creates no PIER layer, and is the only offset that never
		// assigns inaccessibleDirections.
		BuildingBaseOffset tileX2Y4 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 4)
		};
		List<Requirement> tileX2Y4Requirements = new List<Requirement>();
		tileX2Y4Requirements.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 1
		});
		tileX2Y4.requirements = tileX2Y4Requirements;
		tileX2Y4.heightOffset = -8;
		tileX2Y4.isBypassVerify = true;
		// (2,4) is the only offset with sidesToAdjust, listing WEST then EAST.
		List<FloorIntVector2> tileX2Y4SidesToAdjust = new List<FloorIntVector2>();
		tileX2Y4SidesToAdjust.Add(FloorIntVector2.WEST);
		tileX2Y4SidesToAdjust.Add(FloorIntVector2.EAST);
		tileX2Y4.sidesToAdjust = tileX2Y4SidesToAdjust;
		tileX2Y4.heightOccupation = 0;
		offsets.Add(tileX2Y4);
		// The list is assigned whole, so baseOffsets keeps the order the tiles were added in: rows
		// 0 to 3 with x ascending, then (2,4).
		buildingInfo.baseOffsets = offsets;
		// Construction data goes in this per-age dictionary, separate from componentInfos assigned
		// further down.
		Dictionary<Age, List<EntityDataComponentInfo>> ageComponents = new Dictionary<Age, List<EntityDataComponentInfo>>();
		// Construction data is stored only under Age.LEVEL_1; no other age gets an
		// entry in this dictionary.
		List<EntityDataComponentInfo> constructionComponents = new List<EntityDataComponentInfo>();
		// Construction takes time 60 and costs 6 planks plus 12 stone.
		BuildingConstructionDataInfo constructionData = new BuildingConstructionDataInfo
		{
			time = 60f
		};
		List<Cost> constructionCosts = new List<Cost>();
		constructionCosts.Add(new Cost
		{
			type = Cost.Type.ITEM,
			itemTypeId = ItemID.PLANKS,
			quantity = 6
		});
		constructionCosts.Add(new Cost
		{
			type = Cost.Type.ITEM,
			itemTypeId = ItemID.STONE,
			quantity = 12
		});
		constructionData.costs = constructionCosts;
		// Both tech requirements, ids 50 and 65, belong to the construction data, not to any
		// footprint tile; they are held in one list.
		List<Requirement> techRequirements = new List<Requirement>();
		techRequirements.Add(new Requirement
		{
			type = Requirement.Type.Tech_Researched,
			targetId = 50
		});
		techRequirements.Add(new Requirement
		{
			type = Requirement.Type.Tech_Researched,
			targetId = 65
		});
		constructionData.requirements = techRequirements;
		constructionComponents.Add(constructionData);
		ageComponents.Add(Age.LEVEL_1, constructionComponents);
		buildingInfo.ageComponentsDict = ageComponents;
		// Components not keyed by age, in insertion order: four storage components, then pier
		// data, then boat yard dock data.
		List<EntityDataComponentInfo> components = new List<EntityDataComponentInfo>();
		BuildingStorageConstructionIncomingDataInfo buildingStorageConstructionIncomingDataInfo = new BuildingStorageConstructionIncomingDataInfo();
		// Three storage components share tile (-1,0) and differ only in height: 3 for construction
		// incoming, 20 for construction storage and 2 for general incoming.
		List<StorageOffset> constructionIncomingOffsets = new List<StorageOffset>();
		constructionIncomingOffsets.Add(new StorageOffset
		{
			coord = new FloorIntVector2(-1, 0),
			height = 3
		});
		buildingStorageConstructionIncomingDataInfo.storageOffsets = constructionIncomingOffsets;
		components.Add(buildingStorageConstructionIncomingDataInfo);
		BuildingStorageConstructionDataInfo buildingStorageConstructionDataInfo = new BuildingStorageConstructionDataInfo();
		List<StorageOffset> constructionStorageOffsets = new List<StorageOffset>();
		constructionStorageOffsets.Add(new StorageOffset
		{
			coord = new FloorIntVector2(-1, 0),
			height = 20
		});
		buildingStorageConstructionDataInfo.storageOffsets = constructionStorageOffsets;
		components.Add(buildingStorageConstructionDataInfo);
		BuildingStorageIncomingDataInfo buildingStorageIncomingDataInfo = new BuildingStorageIncomingDataInfo();
		List<StorageOffset> incomingOffsets = new List<StorageOffset>();
		incomingOffsets.Add(new StorageOffset
		{
			coord = new FloorIntVector2(-1, 0),
			height = 2
		});
		buildingStorageIncomingDataInfo.storageOffsets = incomingOffsets;
		components.Add(buildingStorageIncomingDataInfo);
		BuildingStorageProductionIncomingDataInfo buildingStorageProductionIncomingDataInfo = new BuildingStorageProductionIncomingDataInfo();
		List<StorageOffset> productionIncomingOffsets = new List<StorageOffset>();
		// Production incoming storage sits on (2,1), the same tile used as the main docking offset
		// and as one of the dock tiles. It is the only storage offset that sets slotOffset and
		// heightOffset.
		productionIncomingOffsets.Add(new StorageOffset
		{
			coord = new FloorIntVector2(2, 1),
			height = 1,
			slotOffset = 0f,
			heightOffset = -3f
		});
		buildingStorageProductionIncomingDataInfo.storageOffsets = productionIncomingOffsets;
		components.Add(buildingStorageProductionIncomingDataInfo);
		// The pier is not customisable, and its main docking point is (2,1) with rotation (0,1).
		// The dockingOffsets and dockingRotations lists below each hold a single entry equal to
		// these two values.
		BuildingPierDataInfo buildingPierDataInfo = new BuildingPierDataInfo
		{
			isCustomisable = false,
			zzz_mainDockingOffset = new FloorIntVector2(2, 1),
			zzz_mainDockingRotation = new FloorIntVector2(0, 1)
		};
		List<FloorIntVector2> dockingOffsets = new List<FloorIntVector2>();
		dockingOffsets.Add(new FloorIntVector2(2, 1));
		buildingPierDataInfo.dockingOffsets = dockingOffsets;
		List<FloorIntVector2> dockingRotations = new List<FloorIntVector2>();
		dockingRotations.Add(new FloorIntVector2(0, 1));
		buildingPierDataInfo.dockingRotations = dockingRotations;
		List<BuildingPierDataInfoDockingLocation> dockingLocations = new List<BuildingPierDataInfoDockingLocation>();
		// One docking location starts at (2,0) facing NORTH with length 4, the same count as the
		// four dock tiles (2,0) to (2,3) listed in the dock data.
		dockingLocations.Add(new BuildingPierDataInfoDockingLocation
		{
			coord = new FloorIntVector2(2, 0),
			direction = FloorIntVector2.NORTH,
			length = 4
		});
		buildingPierDataInfo.dockingLocations = dockingLocations;
		components.Add(buildingPierDataInfo);
		BuildingBoatyardDocksDataInfo buildingBoatyardDocksDataInfo = new BuildingBoatyardDocksDataInfo();
		List<BoatYardDockDataInfo> dockInfos = new List<BoatYardDockDataInfo>();
		// The single dock lists access tiles down column x = 1 and dock tiles down column x = 2,
		// one of each for every row from y = 0 to 3. Its rotation is 3. (1,0) and (1,1) among the
		// access tiles are the ones that block NORTH and SOUTH in the footprint.
		BoatYardDockDataInfo boatYardDockDataInfo = new BoatYardDockDataInfo();
		List<FloorIntVector2> pierAccessOffsets = new List<FloorIntVector2>();
		pierAccessOffsets.Add(new FloorIntVector2(1, 0));
		pierAccessOffsets.Add(new FloorIntVector2(1, 1));
		pierAccessOffsets.Add(new FloorIntVector2(1, 2));
		pierAccessOffsets.Add(new FloorIntVector2(1, 3));
		boatYardDockDataInfo.pierAccessOffsets = pierAccessOffsets;
		List<FloorIntVector2> dockOffsets = new List<FloorIntVector2>();
		dockOffsets.Add(new FloorIntVector2(2, 0));
		dockOffsets.Add(new FloorIntVector2(2, 1));
		dockOffsets.Add(new FloorIntVector2(2, 2));
		dockOffsets.Add(new FloorIntVector2(2, 3));
		boatYardDockDataInfo.dockOffsets = dockOffsets;
		boatYardDockDataInfo.rotation = 3;
		dockInfos.Add(boatYardDockDataInfo);
		buildingBoatyardDocksDataInfo.dockInfos = dockInfos;
		// Only the Clipper and Lugger boat types are listed as supported by this dock data.
		List<BoatID> supportedBoatTypes = new List<BoatID>();
		supportedBoatTypes.Add(BoatID.Clipper);
		supportedBoatTypes.Add(BoatID.Lugger);
		buildingBoatyardDocksDataInfo.supportedBoatTypes = supportedBoatTypes;
		components.Add(buildingBoatyardDocksDataInfo);
		// componentInfos receives the six components in the order they were added.
		buildingInfo.componentInfos = components;
		// Two unit slots. A BOAT_BUILDER lives at (0,2), shifted -0.2 in subY, and works at (1,1),
		// shifted 0.3 in subX. A UTILITY unit is marked isInitial, lives at (0,0) with no sub-tile
		// shift, and sets no work offset.
		List<UnitPositionInfo> unitPositionInfos = new List<UnitPositionInfo>();
		unitPositionInfos.Add(new UnitPositionInfo
		{
			unitTypeId = UnitID.BOAT_BUILDER,
			homeLayerOffset = new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(0, 2),
				subX = 0f,
				subY = -0.2f
			},
			workLayerOffset = new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(1, 1),
				subX = 0.3f,
				subY = 0f
			}
		});
		unitPositionInfos.Add(new UnitPositionInfo
		{
			unitTypeId = UnitID.UTILITY,
			isInitial = true,
			homeLayerOffset = new FloorIntVector2SubLocation
			{
				coord = new FloorIntVector2(0, 0),
				subX = 0f,
				subY = 0f
			}
		});
		buildingInfo.unitPositions = unitPositionInfos;
		// Added last, after every field is assigned, so the entry enters the shared list already
		// filled in. Nothing here checks for an existing Boat_Yard entry; each run of this method
		// appends another.
		buildings.Add(buildingInfo);
	}
}
