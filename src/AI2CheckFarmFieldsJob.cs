/*
 * Keeps each AI player's sheep, orchard and wheat farms supplied with the field structures a
 * pathfinder picks for them. OnBuildingCreated registers a new farm with a very old tick, so it is
 * due at once. Process then picks at most one registered farm that has a flag and whose last check
 * is more than 5400 ticks old, runs the matching Do...Fields method and stamps the current tick.
 * Each Do method asks FloorTileLayerPathfinder for candidate layers and compares them with the
 * farm's existing structures. It records destroy and create commands only when the two differ. The
 * per-farm tick dictionary is the only state this job saves itself.
 */
using System.Collections.Generic;

public class AI2CheckFarmFieldsJob : AI2Job
{
	/// <summary>
	/// Returns a fixed type id of 22; the setter discards any value assigned.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return 22;
		}
		set
		{
		}
	}

	/// <summary>
	/// Maps a farm building's uid to the game tick of its last field check. Entries come only from
	/// OnBuildingCreated or from Deserialise, and Process skips any farm without one.
	/// </summary>
	private Dictionary<int, int> farmLastAutoDrawDict = new Dictionary<int, int>();
	private List<Building> checkBuildings = new List<Building>();

	/// <summary>
	/// Scratch collections shared by the Do...Fields methods and never saved. The field and result
	/// collections are cleared before each use, and only one farm is handled per Process call, so
	/// their contents need not survive between calls.
	/// </summary>
	private HashSet<FloorIntVector2> zzz_tempBuildingCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private HashSet<FloorIntVector2> zzz_tempPathCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private HashSet<FloorTileLayer> tempFieldLayerHash = new HashSet<FloorTileLayer>();
	private HashSet<TerrainCategory> tempTerrainCategoryHash = new HashSet<TerrainCategory>(TerrainCategoryComparer.instance);
	private HashSet<FloorTileLayer> tempExistingStructureLayerHash = new HashSet<FloorTileLayer>();
	private List<FloorTileLayer> tempLayerResults = new List<FloorTileLayer>();
	private List<FloorTileLayer> tempLayerMainResults = new List<FloorTileLayer>();
	private HashSet<FloorTileLayer> tempLayerMainResultsHash = new HashSet<FloorTileLayer>();
	/// <summary>
	/// Structures are gathered here first, so the destroy commands are recorded only after the scan
	/// of the farm's structure list has finished.
	/// </summary>
	private List<Structure> structuresToDestroy = new List<Structure>();


	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);
	}

	public override void OnBuildingCreated(Building building)
	{
		base.OnBuildingCreated(building);

		BuildingID typeId = building.typeId;
		// Only the four farm types are tracked. The sentinel tick below makes the first age check
		// pass at once; for example, at tick 100 the check gives 100 - (-9999999) = 10000099,
		// which is more than 5400. Priority is raised to High until Process sets it back to Low.
		if (typeId == BuildingID.Sheep_Farm
			|| typeId == BuildingID.Orchard
			|| typeId == BuildingID.Cow_Farm
			|| typeId == BuildingID.Wheat_Farm)
		{
			farmLastAutoDrawDict[building.uid] = -9999999;
			SetCurrentPriority(PriorityType.High);
		}
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		// The list is cleared on each call; all four farm types are collected into it and then
		// scanned from its end below.
		checkBuildings.Clear();
		player.GetBuildingsByType(BuildingID.Sheep_Farm, checkBuildings);
		player.GetBuildingsByType(BuildingID.Orchard, checkBuildings);
		player.GetBuildingsByType(BuildingID.Cow_Farm, checkBuildings);
		player.GetBuildingsByType(BuildingID.Wheat_Farm, checkBuildings);

		int i = checkBuildings.Count;
		// A farm is skipped when it has no flag, has no dictionary entry, or was checked 5400
		// ticks ago or less. For example, with a last check at tick 10000, gameTick 15400 gives
		// 5400 and the farm is not due, while 15401 makes it due.
		while (i-- > 0)
		{
			Building checkBuilding = checkBuildings[i];
			if (checkBuilding.flag == null)
			{
				continue;
			}

			int lastAutoDrawTick;
			if (!farmLastAutoDrawDict.TryGetValue(checkBuilding.uid, out lastAutoDrawTick) ||
				Game.instance.gameTick - lastAutoDrawTick <= 5400)
			{
				continue;
			}

			// A due Cow_Farm matches no branch, so it only gets its tick refreshed, and it still
			// ends the scan.
			if (checkBuilding.typeId == BuildingID.Sheep_Farm)
			{
				DoSheepFarmFields(checkBuilding);
			}
			else if (checkBuilding.typeId == BuildingID.Orchard)
			{
				DoOrchardFields(checkBuilding);
			}
			else if (checkBuilding.typeId == BuildingID.Wheat_Farm)
			{
				DoWheatFields(checkBuilding);
			}

			// Stamping the tick after the work restarts that farm's 5400-tick wait. The break then
			// leaves any other due farms for later calls.
			farmLastAutoDrawDict[checkBuilding.uid] = Game.instance.gameTick;
			break;
		}
		
		// Priority drops to Low after every pass, whether or not a farm was handled.
		SetCurrentPriority(PriorityType.Low);
		return true;
	}


	private void DoSheepFarmFields(Building checkBuilding)
	{
		AI2BuildingPlacementSpec.LimitedReason limitedReason = AI2BuildingPlacementSpec.LimitedReason._Unset;

		// The search starts on the land layer at offset (0, 3) from the farm's main base layer,
		// turned by the building's rotation so that it follows the farm's facing.
		FloorIntVector2 structureOffset = new FloorIntVector2(0, 3);
		structureOffset = FloorIntVector2.Rotate(structureOffset, checkBuilding.occupierData.rotation);

		FloorTileLayer firstLandLayer = Game.instance.floorData.GetLandLayer(checkBuilding.occupierData.mainBaseLayer.coord + structureOffset);
		tempFieldLayerHash.Clear();
		tempFieldLayerHash.Add(firstLandLayer);

		// The target number of fields is the amount of the first structure allowance in the farm's
		// level-1 info; it goes to the pathfinder together with the constant 28.
		int structureCount = checkBuilding.GetInfo().GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;


		_ = checkBuilding.GetInfo().GetAgeCompInfo<BuildingProductionDataInfo>(Age.LEVEL_1).itemRequirements[0].animalTypeId;

		// Allowed terrain categories come from the first IsTerrainCategory requirement on
		// Sheep_Field's first base offset. If there is no such requirement, the set is passed on
		// empty.
		tempTerrainCategoryHash.Clear();
		Requirement terrainCatReq = CustomEnumExt.ToInfo(StructureID.Sheep_Field).baseOffsets[0].requirements.Find((_req) => _req.type == Requirement.Type.IsTerrainCategory);
		if (terrainCatReq != null)
		{
			foreach (int terrainCatId in terrainCatReq.matchIdHash)
			{
				tempTerrainCategoryHash.Add((TerrainCategory)terrainCatId);
			}
		}


		// tempFieldLayerHash goes in seeded with the start layer. After the call, the comparison
		// below reads tempFieldLayerHash, while the creation step iterates tempLayerResults.
		tempLayerResults.Clear();
		FloorTileLayerPathfinder.CalculatePotentialSheepFieldLayers(
			player, player.ai2, firstLandLayer,
			tempTerrainCategoryHash,
			structureCount, 28,
			zzz_tempBuildingCoordsHash, zzz_tempPathCoordsHash,
			tempFieldLayerHash,
			tempLayerResults, checkBuilding.uid, ref limitedReason);


		// Changes are needed when the target set and the existing structures differ in count, or
		// when any existing structure's base layer lies outside the set. For example, fields on A
		// and B with a target set {A, C} match in count, but B is outside the set, so doSet
		// becomes true.
		bool doSet = tempFieldLayerHash.Count != checkBuilding.structuresData.structures.Count;
		if (!doSet)
		{
			foreach (Structure s in checkBuilding.structuresData.structures)
			{
				if (!tempFieldLayerHash.Contains(s.occupierData.mainBaseLayer))
				{
					doSet = true;
					break;
				}
			}
		}

		if (!doSet)
		{
			return;
		}


		int structuresDestroyed = 0;

		// Every existing base layer is recorded, including those about to be destroyed, so the
		// creation step skips any layer that already held a structure. In the example, B is
		// destroyed and A is kept.
		structuresToDestroy.Clear();
		tempExistingStructureLayerHash.Clear();
		int j = checkBuilding.structuresData.structures.Count;
		while (j-- > 0)
		{
			Structure structure = checkBuilding.structuresData.structures[j];
			tempExistingStructureLayerHash.Add(structure.occupierData.mainBaseLayer);

			if (!tempFieldLayerHash.Contains(structure.occupierData.mainBaseLayer))
			{
				structuresToDestroy.Add(structure);
				structuresDestroyed++;
			}
		}
		foreach (Structure destroyStructure in structuresToDestroy)
		{
			Game.instance.RecordUserCommand(new DestroyStructureUserCommand(destroyStructure), player);
		}
		structuresToDestroy.Clear();


		// Only layers without an existing structure become new fields, and they all go into one
		// create command. In the example, C is created and A is skipped. No command is recorded
		// when nothing is new.
		List<FloorTileLayerRef> coords = new List<FloorTileLayerRef>();
		foreach (FloorTileLayer layer in tempLayerResults)
		{
			if (tempExistingStructureLayerHash.Contains(layer))
			{
				continue;
			}

			coords.Add(layer.GetRef());
		}
		if (coords.Count > 0)
		{
			Game.instance.RecordUserCommand(new CreateStructureUserCommand(checkBuilding, StructureID.Sheep_Field, 0, coords), player);
		}
	}

	/// <summary>
	/// Uses the same reconcile steps as the sheep farm, but the search starts at the orchard's main
	/// entrance layer. The pathfinder's main results list and hash define the target, both for the
	/// comparison and for the layers to create.
	/// </summary>
	private void DoOrchardFields(Building checkBuilding)
	{
		AI2BuildingPlacementSpec.LimitedReason limitedReason = AI2BuildingPlacementSpec.LimitedReason._Unset;

		FloorTileLayer firstLandLayer = checkBuilding.occupierData.GetMainEntranceLayer();

		tempFieldLayerHash.Clear();
		tempLayerMainResults.Clear();
		tempLayerMainResultsHash.Clear();

		tempLayerResults.Clear();
		StructureInfo fieldStructureInfo = CustomEnumExt.ToInfo(StructureID.Orchard_Field);

		int structureCount = checkBuilding.GetInfo().GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;

		tempLayerResults.Clear();
		FloorTileLayerPathfinder.CalculatePotentialOrchardFieldLayers(
			player, player.ai2, fieldStructureInfo, firstLandLayer,
			structureCount, 28,
			zzz_tempBuildingCoordsHash, zzz_tempPathCoordsHash,
			tempFieldLayerHash,
			tempLayerMainResults, tempLayerMainResultsHash,
			tempLayerResults,
			checkBuilding.uid, ref limitedReason);

		// Here the comparison is against tempLayerMainResultsHash rather than tempFieldLayerHash.
		bool doSet = tempLayerMainResultsHash.Count != checkBuilding.structuresData.structures.Count;
		if (!doSet)
		{
			foreach (Structure s in checkBuilding.structuresData.structures)
			{
				if (!tempLayerMainResultsHash.Contains(s.occupierData.mainBaseLayer))
				{
					doSet = true;
					break;
				}
			}
		}

		if (!doSet)
		{
			return;
		}

		int structuresDestroyed = 0;

		structuresToDestroy.Clear();
		tempExistingStructureLayerHash.Clear();
		int j = checkBuilding.structuresData.structures.Count;
		while (j-- > 0)
		{
			Structure structure = checkBuilding.structuresData.structures[j];
			tempExistingStructureLayerHash.Add(structure.occupierData.mainBaseLayer);

			if (!tempLayerMainResultsHash.Contains(structure.occupierData.mainBaseLayer))
			{
				structuresToDestroy.Add(structure);
				structuresDestroyed++;
			}
		}
		foreach (Structure destroyStructure in structuresToDestroy)
		{
			Game.instance.RecordUserCommand(new DestroyStructureUserCommand(destroyStructure), player);
		}
		structuresToDestroy.Clear();


		List<FloorTileLayerRef> coords = new List<FloorTileLayerRef>();
		// New orchard fields come from tempLayerMainResults, skipping any layer in
		// tempExistingStructureLayerHash.
		foreach (FloorTileLayer layer in tempLayerMainResults)
		{
			if (tempExistingStructureLayerHash.Contains(layer))
			{
				continue;
			}

			coords.Add(layer.GetRef());
		}
		if (coords.Count > 0)
		{
			Game.instance.RecordUserCommand(new CreateStructureUserCommand(checkBuilding, StructureID.Orchard_Field, 0, coords), player);
		}
	}

	/// <summary>
	/// Follows the orchard flow, with Wheat_Field info and the value 18 in place of 28.
	/// </summary>
	private void DoWheatFields(Building checkBuilding)
	{
		AI2BuildingPlacementSpec.LimitedReason limitedReason = AI2BuildingPlacementSpec.LimitedReason._Unset;

		FloorTileLayer firstLandLayer = checkBuilding.occupierData.GetMainEntranceLayer();

		tempFieldLayerHash.Clear();
		tempLayerMainResults.Clear();
		tempLayerMainResultsHash.Clear();

		tempLayerResults.Clear();
		StructureInfo fieldStructureInfo = CustomEnumExt.ToInfo(StructureID.Wheat_Field);

		int structureCount = checkBuilding.GetInfo().GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;

		tempLayerResults.Clear();


		FloorTileLayerPathfinder.CalculatePotentialWheatFieldLayers(
			player, player.ai2, fieldStructureInfo, firstLandLayer,
			structureCount, 18,
			zzz_tempBuildingCoordsHash, zzz_tempPathCoordsHash,
			tempFieldLayerHash,
			tempLayerMainResults, tempLayerMainResultsHash,
			tempLayerResults,
			checkBuilding.uid, ref limitedReason);

		bool doSet = tempLayerMainResultsHash.Count != checkBuilding.structuresData.structures.Count;
		// The logged size is that of tempFieldLayerHash, not of the main results hash that the
		// decision uses.
		Log("FARM FIELDS", ReusableData.FormatString("- checkBuilding[{0}]--tempFieldLayerHash:{1}, current structures:{2}",
			checkBuilding.uid,
			tempFieldLayerHash.Count,
			checkBuilding.structuresData.structures.Count));

		if (!doSet)
		{
			foreach (Structure s in checkBuilding.structuresData.structures)
			{
				if (!tempLayerMainResultsHash.Contains(s.occupierData.mainBaseLayer))
				{
					doSet = true;
					break;
				}
			}
		}

		if (!doSet)
		{
			return;
		}

		int structuresDestroyed = 0;

		structuresToDestroy.Clear();
		tempExistingStructureLayerHash.Clear();
		int j = checkBuilding.structuresData.structures.Count;
		while (j-- > 0)
		{
			Structure structure = checkBuilding.structuresData.structures[j];
			tempExistingStructureLayerHash.Add(structure.occupierData.mainBaseLayer);

			if (!tempLayerMainResultsHash.Contains(structure.occupierData.mainBaseLayer))
			{
				structuresToDestroy.Add(structure);
				structuresDestroyed++;
			}
		}
		foreach (Structure destroyStructure in structuresToDestroy)
		{
			Game.instance.RecordUserCommand(new DestroyStructureUserCommand(destroyStructure), player);
		}
		structuresToDestroy.Clear();


		List<FloorTileLayerRef> coords = new List<FloorTileLayerRef>();
		foreach (FloorTileLayer layer in tempLayerMainResults)
		{
			if (tempExistingStructureLayerHash.Contains(layer))
			{
				continue;
			}

			coords.Add(layer.GetRef());
		}
		if (coords.Count > 0)
		{
			Game.instance.RecordUserCommand(new CreateStructureUserCommand(checkBuilding, StructureID.Wheat_Field, 0, coords), player);
		}
	}


	/// <summary>
	/// Writes only the per-farm tick dictionary, ahead of the base job's data; Deserialise has to
	/// read in the same order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeIntIntDict(farmLastAutoDrawDict, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Replaces the dictionary with the decoded one. Farms created after a load are added
		// through OnBuildingCreated.
		offset = DataEncoder.DecodeIntIntDict(out farmLastAutoDrawDict, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
