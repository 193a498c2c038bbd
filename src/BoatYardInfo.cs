using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers the boat yard's building definition in the shared Buildings.buildings list at load
/// time; the class adds no members of its own, so all of its effect lies in the entry built here.
/// </summary>
public class BoatYardInfo : BuildingInfo
{
	/// <summary>
	/// Unity calls this once at load with no caller in the scene, so the entry only exists if this
	/// method runs before anything looks up Boat_Yard in Buildings.buildings.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// The entry is appended to this list only as the last step, after every field is set, so
		// nothing reading the list sees a half-built boat yard.
		List<BuildingInfo> buildings = Buildings.buildings;
		BuildingInfo buildingInfo = new BuildingInfo();
		buildingInfo.typeId = BuildingID.Boat_Yard;
		buildingInfo.category = Building.Category.Transport;
		// The numbered locals below are aliases of the same few objects: each pair like
		// buildingInfo and buildingInfo2 names one instance, so a field set through either lands
		// on the same entry.
		BuildingInfo buildingInfo2 = buildingInfo;
		// The footprint is five columns, x from -1 to 3, across rows y from 0 to 3, plus one tile
		// at (2, 4); that makes 21 tiles in all.
		List<BuildingBaseOffset> list = new List<BuildingBaseOffset>();
		List<BuildingBaseOffset> list2 = list;
		// Row y = 0 requires terrain type 0 with amount 1, while rows 1 to 3 require terrain type
		// 2 and (2, 4) requires type 1, so the site has to match that terrain pattern row by row.
		BuildingBaseOffset buildingBaseOffset = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		BuildingBaseOffset buildingBaseOffset2 = buildingBaseOffset;
		List<Requirement> list3 = new List<Requirement>();
		list3.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		buildingBaseOffset2.requirements = list3;
		// Every tile shares heightOffset -8 and isBypassVerify true, so the whole footprint sits
		// at one offset; changing it on a single tile would break that even level.
		buildingBaseOffset.heightOffset = -8;
		buildingBaseOffset.isBypassVerify = true;
		buildingBaseOffset.layerTypeToCreate = FloorTileLayer.Type.PIER;
		// heightOccupation varies by tile: 12 on most, 0 along column x = 2, and 16 at (-1, 3) and
		// (0, 3).
		buildingBaseOffset.heightOccupation = 12;
		list2.Add(buildingBaseOffset);
		List<BuildingBaseOffset> list4 = list;
		BuildingBaseOffset buildingBaseOffset3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		BuildingBaseOffset buildingBaseOffset4 = buildingBaseOffset3;
		List<Requirement> list5 = new List<Requirement>();
		list5.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		buildingBaseOffset4.requirements = list5;
		buildingBaseOffset3.heightOffset = -8;
		buildingBaseOffset3.isBypassVerify = true;
		buildingBaseOffset3.layerTypeToCreate = FloorTileLayer.Type.PIER;
		buildingBaseOffset3.heightOccupation = 12;
		list4.Add(buildingBaseOffset3);
		List<BuildingBaseOffset> list6 = list;
		// The tile at (1, 0) blocks NORTH and SOUTH, as (1, 1) does below; these are the first two
		// of the four tiles at x = 1 that the dock lists as pierAccessOffsets.
		BuildingBaseOffset buildingBaseOffset5 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 0)
		};
		BuildingBaseOffset buildingBaseOffset6 = buildingBaseOffset5;
		List<FloorIntVector2> list7 = new List<FloorIntVector2>();
		list7.Add(FloorIntVector2.NORTH);
		list7.Add(FloorIntVector2.SOUTH);
		buildingBaseOffset6.inaccessibleDirections = list7;
		BuildingBaseOffset buildingBaseOffset7 = buildingBaseOffset5;
		List<Requirement> list8 = new List<Requirement>();
		list8.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		buildingBaseOffset7.requirements = list8;
		buildingBaseOffset5.heightOffset = -8;
		buildingBaseOffset5.isBypassVerify = true;
		buildingBaseOffset5.layerTypeToCreate = FloorTileLayer.Type.PIER;
		buildingBaseOffset5.heightOccupation = 12;
		list6.Add(buildingBaseOffset5);
		List<BuildingBaseOffset> list9 = list;
		BuildingBaseOffset buildingBaseOffset8 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		BuildingBaseOffset buildingBaseOffset9 = buildingBaseOffset8;
		List<Requirement> list10 = new List<Requirement>();
		list10.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		buildingBaseOffset9.requirements = list10;
		buildingBaseOffset8.heightOffset = -8;
		buildingBaseOffset8.isBypassVerify = true;
		// Column x = 2 sets heightOccupation 0 on every row and creates no PIER layer; it matches
		// the dockOffsets list further down, and the production storage slot and main docking
		// offset both sit at (2, 1) in this column.
		buildingBaseOffset8.heightOccupation = 0;
		list9.Add(buildingBaseOffset8);
		List<BuildingBaseOffset> list11 = list;
		BuildingBaseOffset buildingBaseOffset10 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 0),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		BuildingBaseOffset buildingBaseOffset11 = buildingBaseOffset10;
		List<Requirement> list12 = new List<Requirement>();
		list12.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 0,
			amount = 1
		});
		buildingBaseOffset11.requirements = list12;
		buildingBaseOffset10.heightOffset = -8;
		buildingBaseOffset10.isBypassVerify = true;
		buildingBaseOffset10.heightOccupation = 12;
		list11.Add(buildingBaseOffset10);
		List<BuildingBaseOffset> list13 = list;
		BuildingBaseOffset buildingBaseOffset12 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 1),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		BuildingBaseOffset buildingBaseOffset13 = buildingBaseOffset12;
		List<Requirement> list14 = new List<Requirement>();
		// This requirement leaves amount unset, unlike the row y = 0 ones that set amount = 1, so
		// it takes whatever default Requirement gives that field.
		list14.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		buildingBaseOffset13.requirements = list14;
		buildingBaseOffset12.heightOffset = -8;
		buildingBaseOffset12.isBypassVerify = true;
		buildingBaseOffset12.heightOccupation = 12;
		list13.Add(buildingBaseOffset12);
		List<BuildingBaseOffset> list15 = list;
		BuildingBaseOffset buildingBaseOffset14 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 1),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		BuildingBaseOffset buildingBaseOffset15 = buildingBaseOffset14;
		List<Requirement> list16 = new List<Requirement>();
		list16.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		buildingBaseOffset15.requirements = list16;
		buildingBaseOffset14.heightOffset = -8;
		buildingBaseOffset14.isBypassVerify = true;
		buildingBaseOffset14.heightOccupation = 12;
		list15.Add(buildingBaseOffset14);
		List<BuildingBaseOffset> list17 = list;
		BuildingBaseOffset item = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 1)
		};
		List<FloorIntVector2> list19 = new List<FloorIntVector2>();
		list19.Add(FloorIntVector2.NORTH);
		list19.Add(FloorIntVector2.SOUTH);
		item.inaccessibleDirections = list19;
		List<Requirement> list20 = new List<Requirement>();
		list20.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item.requirements = list20;
		item.heightOffset = -8;
		item.isBypassVerify = true;
		item.layerTypeToCreate = FloorTileLayer.Type.PIER;
		// Only this tile gives per-corner layer heights; the four values alternate 0 and -8, so
		// two corners sit level with the tile and two drop by 8.
		item.customLayerHeights = new int[4] { 0, -8, 0, -8 };
		item.heightOccupation = 12;
		list17.Add(item);
		List<BuildingBaseOffset> list22 = list;
		BuildingBaseOffset item2 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 1),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> list23 = new List<Requirement>();
		list23.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item2.requirements = list23;
		item2.heightOffset = -8;
		item2.isBypassVerify = true;
		item2.heightOccupation = 0;
		list22.Add(item2);
		List<BuildingBaseOffset> list25 = list;
		BuildingBaseOffset item3 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 1),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> list26 = new List<Requirement>();
		list26.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item3.requirements = list26;
		item3.heightOffset = -8;
		item3.isBypassVerify = true;
		item3.layerTypeToCreate = FloorTileLayer.Type.PIER;
		item3.heightOccupation = 12;
		list25.Add(item3);
		List<BuildingBaseOffset> list28 = list;
		BuildingBaseOffset item4 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 2),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> list29 = new List<Requirement>();
		list29.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item4.requirements = list29;
		item4.heightOffset = -8;
		item4.isBypassVerify = true;
		item4.heightOccupation = 12;
		list28.Add(item4);
		List<BuildingBaseOffset> list31 = list;
		BuildingBaseOffset item5 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 2),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> list32 = new List<Requirement>();
		list32.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item5.requirements = list32;
		item5.heightOffset = -8;
		item5.isBypassVerify = true;
		item5.heightOccupation = 12;
		list31.Add(item5);
		List<BuildingBaseOffset> list34 = list;
		BuildingBaseOffset item6 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 2),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> list35 = new List<Requirement>();
		list35.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item6.requirements = list35;
		item6.heightOffset = -8;
		item6.isBypassVerify = true;
		item6.heightOccupation = 12;
		list34.Add(item6);
		List<BuildingBaseOffset> list37 = list;
		BuildingBaseOffset item7 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 2),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> list38 = new List<Requirement>();
		list38.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item7.requirements = list38;
		item7.heightOffset = -8;
		item7.isBypassVerify = true;
		item7.heightOccupation = 0;
		list37.Add(item7);
		List<BuildingBaseOffset> list40 = list;
		BuildingBaseOffset item8 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 2),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> list41 = new List<Requirement>();
		list41.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item8.requirements = list41;
		item8.heightOffset = -8;
		item8.isBypassVerify = true;
		item8.layerTypeToCreate = FloorTileLayer.Type.PIER;
		item8.heightOccupation = 12;
		list40.Add(item8);
		List<BuildingBaseOffset> list43 = list;
		BuildingBaseOffset item9 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 3),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> list44 = new List<Requirement>();
		list44.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item9.requirements = list44;
		item9.heightOffset = -8;
		item9.isBypassVerify = true;
		// These two tiles, (-1, 3) and (0, 3), are the only ones with heightOccupation 16 instead
		// of 12.
		item9.heightOccupation = 16;
		list43.Add(item9);
		List<BuildingBaseOffset> list46 = list;
		BuildingBaseOffset item10 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(0, 3),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> list47 = new List<Requirement>();
		list47.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item10.requirements = list47;
		item10.heightOffset = -8;
		item10.isBypassVerify = true;
		item10.heightOccupation = 16;
		list46.Add(item10);
		List<BuildingBaseOffset> list49 = list;
		BuildingBaseOffset item11 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 3),
			inaccessibleDirections = new List<FloorIntVector2>(),
			layerTypeToCreate = FloorTileLayer.Type.PIER
		};
		List<Requirement> list50 = new List<Requirement>();
		list50.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item11.requirements = list50;
		item11.heightOffset = -8;
		item11.isBypassVerify = true;
		item11.heightOccupation = 12;
		list49.Add(item11);
		List<BuildingBaseOffset> list52 = list;
		BuildingBaseOffset item12 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 3),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> list53 = new List<Requirement>();
		list53.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item12.requirements = list53;
		item12.heightOffset = -8;
		item12.isBypassVerify = true;
		item12.heightOccupation = 0;
		list52.Add(item12);
		List<BuildingBaseOffset> list55 = list;
		BuildingBaseOffset item13 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(3, 3),
			inaccessibleDirections = new List<FloorIntVector2>()
		};
		List<Requirement> list56 = new List<Requirement>();
		list56.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 2
		});
		item13.requirements = list56;
		item13.heightOffset = -8;
		item13.isBypassVerify = true;
		item13.layerTypeToCreate = FloorTileLayer.Type.PIER;
		item13.heightOccupation = 12;
		list55.Add(item13);
		List<BuildingBaseOffset> list58 = list;
		// The single tile past the main grid, at (2, 4), continues the x = 2 column, requires
		// terrain type 1 and is the only one that sets sidesToAdjust (WEST and EAST).
		BuildingBaseOffset item14 = new BuildingBaseOffset
		{
			coord = new FloorIntVector2(2, 4)
		};
		List<Requirement> list59 = new List<Requirement>();
		list59.Add(new Requirement
		{
			type = Requirement.Type.Terrain_Type,
			targetId = 1
		});
		item14.requirements = list59;
		item14.heightOffset = -8;
		item14.isBypassVerify = true;
		List<FloorIntVector2> list57 = new List<FloorIntVector2>();
		list57.Add(FloorIntVector2.WEST);
		list57.Add(FloorIntVector2.EAST);
		item14.sidesToAdjust = list57;
		item14.heightOccupation = 0;
		list58.Add(item14);
		buildingInfo2.baseOffsets = list;
		BuildingInfo buildingInfo3 = buildingInfo;
		Dictionary<Age, List<EntityDataComponentInfo>> dictionary = new Dictionary<Age, List<EntityDataComponentInfo>>();
		Dictionary<Age, List<EntityDataComponentInfo>> dictionary2 = dictionary;
		// Construction data is stored only under the age cast from key 0; no other age gets an
		// entry in this dictionary.
		int key = 0;
		List<EntityDataComponentInfo> list60 = new List<EntityDataComponentInfo>();
		List<EntityDataComponentInfo> list61 = list60;
		// Building takes 60 time units and costs 6 planks plus 12 stone.
		BuildingConstructionDataInfo item15 = new BuildingConstructionDataInfo
		{
			time = 60f
		};
		BuildingConstructionDataInfo buildingConstructionDataInfo = item15;
		List<Cost> list62 = new List<Cost>();
		list62.Add(new Cost
		{
			type = Cost.Type.ITEM,
			itemTypeId = ItemID.PLANKS,
			quantity = 6
		});
		list62.Add(new Cost
		{
			type = Cost.Type.ITEM,
			itemTypeId = ItemID.STONE,
			quantity = 12
		});
		buildingConstructionDataInfo.costs = list62;
		BuildingConstructionDataInfo buildingConstructionDataInfo2 = item15;
		// Both techs, 50 and 65, go in one requirements list before construction is allowed.
		List<Requirement> list63 = new List<Requirement>();
		list63.Add(new Requirement
		{
			type = Requirement.Type.Tech_Researched,
			targetId = 50
		});
		list63.Add(new Requirement
		{
			type = Requirement.Type.Tech_Researched,
			targetId = 65
		});
		buildingConstructionDataInfo2.requirements = list63;
		list61.Add(item15);
		dictionary2.Add((Age)key, list60);
		buildingInfo3.ageComponentsDict = dictionary;
		BuildingInfo buildingInfo4 = buildingInfo;
		List<EntityDataComponentInfo> list64 = new List<EntityDataComponentInfo>();
		List<EntityDataComponentInfo> list65 = list64;
		// The three construction and incoming storage components all use tile (-1, 0) and differ
		// only by height: 3, 20 and 2.
		BuildingStorageConstructionIncomingDataInfo buildingStorageConstructionIncomingDataInfo = new BuildingStorageConstructionIncomingDataInfo();
		BuildingStorageConstructionIncomingDataInfo buildingStorageConstructionIncomingDataInfo2 = buildingStorageConstructionIncomingDataInfo;
		List<StorageOffset> list66 = new List<StorageOffset>();
		list66.Add(new StorageOffset
		{
			coord = new FloorIntVector2(-1, 0),
			height = 3
		});
		buildingStorageConstructionIncomingDataInfo2.storageOffsets = list66;
		list65.Add(buildingStorageConstructionIncomingDataInfo);
		List<EntityDataComponentInfo> list67 = list64;
		BuildingStorageConstructionDataInfo buildingStorageConstructionDataInfo = new BuildingStorageConstructionDataInfo();
		BuildingStorageConstructionDataInfo buildingStorageConstructionDataInfo2 = buildingStorageConstructionDataInfo;
		List<StorageOffset> list68 = new List<StorageOffset>();
		list68.Add(new StorageOffset
		{
			coord = new FloorIntVector2(-1, 0),
			height = 20
		});
		buildingStorageConstructionDataInfo2.storageOffsets = list68;
		list67.Add(buildingStorageConstructionDataInfo);
		List<EntityDataComponentInfo> list69 = list64;
		BuildingStorageIncomingDataInfo buildingStorageIncomingDataInfo = new BuildingStorageIncomingDataInfo();
		BuildingStorageIncomingDataInfo buildingStorageIncomingDataInfo2 = buildingStorageIncomingDataInfo;
		List<StorageOffset> list70 = new List<StorageOffset>();
		list70.Add(new StorageOffset
		{
			coord = new FloorIntVector2(-1, 0),
			height = 2
		});
		buildingStorageIncomingDataInfo2.storageOffsets = list70;
		list69.Add(buildingStorageIncomingDataInfo);
		List<EntityDataComponentInfo> list71 = list64;
		BuildingStorageProductionIncomingDataInfo buildingStorageProductionIncomingDataInfo = new BuildingStorageProductionIncomingDataInfo();
		BuildingStorageProductionIncomingDataInfo buildingStorageProductionIncomingDataInfo2 = buildingStorageProductionIncomingDataInfo;
		List<StorageOffset> list72 = new List<StorageOffset>();
		// The production input slot sits on dock tile (2, 1) with heightOffset -3, which keeps it
		// in line with the pier's main docking offset.
		list72.Add(new StorageOffset
		{
			coord = new FloorIntVector2(2, 1),
			height = 1,
			slotOffset = 0f,
			heightOffset = -3f
		});
		buildingStorageProductionIncomingDataInfo2.storageOffsets = list72;
		list71.Add(buildingStorageProductionIncomingDataInfo);
		List<EntityDataComponentInfo> list73 = list64;
		// zzz_mainDockingOffset and zzz_mainDockingRotation hold the same values as the single
		// entries of dockingOffsets and dockingRotations, (2, 1) and (0, 1); keep the two sets in
		// step when editing.
		BuildingPierDataInfo buildingPierDataInfo = new BuildingPierDataInfo
		{
			isCustomisable = false,
			zzz_mainDockingOffset = new FloorIntVector2(2, 1),
			zzz_mainDockingRotation = new FloorIntVector2(0, 1)
		};
		BuildingPierDataInfo buildingPierDataInfo2 = buildingPierDataInfo;
		List<FloorIntVector2> list74 = new List<FloorIntVector2>();
		list74.Add(new FloorIntVector2(2, 1));
		buildingPierDataInfo2.dockingOffsets = list74;
		BuildingPierDataInfo buildingPierDataInfo3 = buildingPierDataInfo;
		List<FloorIntVector2> list75 = new List<FloorIntVector2>();
		list75.Add(new FloorIntVector2(0, 1));
		buildingPierDataInfo3.dockingRotations = list75;
		BuildingPierDataInfo buildingPierDataInfo4 = buildingPierDataInfo;
		List<BuildingPierDataInfoDockingLocation> list76 = new List<BuildingPierDataInfoDockingLocation>();
		// The docking line starts at (2, 0), runs NORTH for length 4 and so covers (2, 0) through
		// (2, 3), the same four tiles as dockOffsets below.
		list76.Add(new BuildingPierDataInfoDockingLocation
		{
			coord = new FloorIntVector2(2, 0),
			direction = FloorIntVector2.NORTH,
			length = 4
		});
		buildingPierDataInfo4.dockingLocations = list76;
		list73.Add(buildingPierDataInfo);
		List<EntityDataComponentInfo> list77 = list64;
		BuildingBoatyardDocksDataInfo buildingBoatyardDocksDataInfo = new BuildingBoatyardDocksDataInfo();
		BuildingBoatyardDocksDataInfo buildingBoatyardDocksDataInfo2 = buildingBoatyardDocksDataInfo;
		List<BoatYardDockDataInfo> list78 = new List<BoatYardDockDataInfo>();
		List<BoatYardDockDataInfo> list79 = list78;
		BoatYardDockDataInfo boatYardDockDataInfo = new BoatYardDockDataInfo();
		BoatYardDockDataInfo boatYardDockDataInfo2 = boatYardDockDataInfo;
		List<FloorIntVector2> list80 = new List<FloorIntVector2>();
		// Each access tile at x = 1 lies directly beside the dock tile at x = 2 with the same y,
		// so the two lists pair up by index and must keep equal length and order.
		list80.Add(new FloorIntVector2(1, 0));
		list80.Add(new FloorIntVector2(1, 1));
		list80.Add(new FloorIntVector2(1, 2));
		list80.Add(new FloorIntVector2(1, 3));
		boatYardDockDataInfo2.pierAccessOffsets = list80;
		BoatYardDockDataInfo boatYardDockDataInfo3 = boatYardDockDataInfo;
		List<FloorIntVector2> list81 = new List<FloorIntVector2>();
		list81.Add(new FloorIntVector2(2, 0));
		list81.Add(new FloorIntVector2(2, 1));
		list81.Add(new FloorIntVector2(2, 2));
		list81.Add(new FloorIntVector2(2, 3));
		boatYardDockDataInfo3.dockOffsets = list81;
		// The rotation is stored as a bare integer; its meaning lies in the code that reads
		// BoatYardDockDataInfo.
		boatYardDockDataInfo.rotation = 3;
		list79.Add(boatYardDockDataInfo);
		buildingBoatyardDocksDataInfo2.dockInfos = list78;
		BuildingBoatyardDocksDataInfo buildingBoatyardDocksDataInfo3 = buildingBoatyardDocksDataInfo;
		List<BoatID> list82 = new List<BoatID>();
		// Only Clipper and Lugger are listed, so other boat types are not among this yard's
		// supportedBoatTypes.
		list82.Add(BoatID.Clipper);
		list82.Add(BoatID.Lugger);
		buildingBoatyardDocksDataInfo3.supportedBoatTypes = list82;
		list77.Add(buildingBoatyardDocksDataInfo);
		buildingInfo4.componentInfos = list64;
		BuildingInfo buildingInfo5 = buildingInfo;
		List<UnitPositionInfo> list83 = new List<UnitPositionInfo>();
		// The boat builder's home is on pier tile (0, 2) and its work spot is on dock-access tile
		// (1, 1), shifted 0.3 along x within that tile.
		list83.Add(new UnitPositionInfo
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
		// The utility unit is marked isInitial and gets only a home position, at (0, 0), with no
		// work offset set.
		list83.Add(new UnitPositionInfo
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
		buildingInfo5.unitPositions = list83;
		buildings.Add(buildingInfo);
	}
}
