/*
 * Places, validates and removes buildings on the tile grid, along with the structures tied to
 * them. CreateBuilding gathers track and matching-building context, applies terrain height
 * adjustments and lays entrance paths and flags. It then creates the entity, hands it the layers
 * from CreateAdditionalBuildingOccupierLayers and adds piers through
 * CreateAdditionalBuildingStructures. IsValidBuildingPosition runs placement checks in a fixed
 * order, using IsValidBuildingEntranceLayer for entrances, and writes the reason for a failure
 * into a ValidityResult. Base and entrance offsets are flipped first when the building is flipped,
 * then rotated. The checks share scratch fields of Game (tempBuildingInfo, tempLayers,
 * tempCoordHash and the temp requirement lists) and pooled collections from ReusableData.
 */
using System.Collections.Generic;

public partial class Game
{
	/// <summary>
	/// Creates a building placed on mainFloorTileLayer. The layer passed on as the building's base
	/// is reached from it by Reverse of the rotation, unless the info lists an INVALID entrance.
	/// Height adjustment, entrance paths and flags are handled before the entity exists. Null is
	/// returned when that base tile is off the map, and any paths are already laid by then. An
	/// initialState of AUTO_UPGRADED skips the height adjustment and flag creation.
	/// </summary>
	public Building CreateBuilding(BuildingID buildingTypeId, Age age, FloorTileLayer mainFloorTileLayer, FloorIntVector2 buildingRotation, bool isFlipped, int manualHeightChange, Player player, Building.State initialState, bool isCreateFlag, bool isConstructionPaused)
	{
		if (player.IsMe())
		{
			GameEventAggregator.Emit("meBuildingCreationStarted");
		}

		BuildingInfo info = buildingTypeId.ToInfo();

		// Stays null unless the building has a train-station component. When filled, it holds one
		// entry per platform offset: the land layer beside the platform and the track rotations
		// counted as aligned with it. The list is passed to CanAdjustHeightForBuilding.
		var trackLayerDirs = (List<FloorTileLayerDirections>)null;
		var trainStationDataInfo = info.GetCompInfo<BuildingTrainStationDataInfo>(EntityDataComponent.TypeID.Building_Train_Station);
		if (trainStationDataInfo != null)
		{
			trackLayerDirs = new List<FloorTileLayerDirections>();
			foreach (var platformGroupSpec in trainStationDataInfo.platformGroupSpecs)
			{
				foreach (var coord in platformGroupSpec.offsets)
				{
					// A flipped building mirrors the offset before it is rotated; the same
					// flip-then-rotate order is used wherever base and entrance offsets are placed
					// below.
					var _coord = coord;
					if (isFlipped)
					{
						_coord.Flip();
					}
					var rotatedCoord = FloorIntVector2.Rotate(_coord, buildingRotation);
					var rotatedPlatformDir = FloorIntVector2.Rotate(platformGroupSpec.platformDir, buildingRotation);
					// The platform's land layer is one rotated platformDir step beyond the rotated
					// offset, measured from mainFloorTileLayer minus the rotation; GetLandLayer
					// may give null here and the entry is still added.
					var landLayerCoord = mainFloorTileLayer.coord - buildingRotation + rotatedCoord + rotatedPlatformDir;
					var landLayer = instance.floorData.GetLandLayer(landLayerCoord);
					// dirHash holds the platform direction rotated by the building's rotation step
					// plus one and plus three, two steps apart; IsValidBuildingPosition accepts an
					// existing STANDARD track only when its rotation is in one of these sets.
					trackLayerDirs.Add(new FloorTileLayerDirections()
					{
						layer = landLayer,
						dirHash = new HashSet<FloorIntVector2>() { FloorIntVector2.Rotate(platformGroupSpec.platformDir, buildingRotation.ToRotationInt()+1), FloorIntVector2.Rotate(platformGroupSpec.platformDir, buildingRotation.ToRotationInt()+3) }
					});
				}
			}
		}

		// Finds the same-type building under the isMatchBuilding offsets. The first one found is
		// kept, and a second, different building of this type clears it to null and ends the
		// search. Offsets that are off the map, empty or hold another type are skipped. Example:
		// offsets over A, empty, A give A; offsets over A then B give null.
		Building oldBuilding = null;
		foreach (var baseOffset in info.baseOffsets)
		{
			if (baseOffset.isMatchBuilding)
			{
				var _coord = baseOffset.coord;
				if (isFlipped)
				{
					_coord.Flip();
				}
				var rotatedCoord = FloorIntVector2.Rotate(_coord, buildingRotation);
				var landLayerCoord = mainFloorTileLayer.coord - buildingRotation + rotatedCoord;
				var landLayer = instance.floorData.GetLandLayer(landLayerCoord);
				if (landLayer != null)
				{
					if (landLayer.HasOccupier<Building>(out Building occupyingBuilding))
					{
						if (occupyingBuilding.typeId == buildingTypeId)
						{
							if (oldBuilding == null)
							{
								oldBuilding = occupyingBuilding;
							}
							else if (oldBuilding != occupyingBuilding)
							{
								oldBuilding = null;
								break;
							}
						}
					}
				}
			}
		}

		// The adjustments come from the shared tempValidityResult, which is reset first so nothing
		// from an earlier check is applied. The colony ship is checked with a null player.
		if (initialState != Building.State.AUTO_UPGRADED)
		{
			ReusableData.tempValidityResult.Reset();
			floorData.CanAdjustHeightForBuilding(buildingTypeId == BuildingID.Colony_Ship ? null : player, info, mainFloorTileLayer, buildingRotation, isFlipped, manualHeightChange, trackLayerDirs, oldBuilding, ref ReusableData.tempValidityResult);
			var l = ReusableData.tempValidityResult.layerAdjustments.Count;
			// Adjustments are applied from the last to the first; for the colony ship each
			// adjusted layer's current heights are also stored as its original heights.
			while (l-- > 0)
			{
				ReusableData.tempValidityResult.layerAdjustments[l].ApplyAdjustment(false);
				if (buildingTypeId == BuildingID.Colony_Ship)
				{
					ReusableData.tempValidityResult.layerAdjustments[l].layer.SetOriginalHeights();
				}
			}
		}

		FloorIntVector2 entranceCoord = mainFloorTileLayer.coord;
		bool isInfoGotEntrance = true;
		// If any listed entrance has an INVALID coord, the base stays on mainFloorTileLayer;
		// otherwise it moves by Reverse of the rotation.
		if (info.customEntranceDirections != null)
		{
			if (info.customEntranceDirections.Exists(vector2Direction => vector2Direction.coord == FloorIntVector2.INVALID))
			{
				isInfoGotEntrance = false;
			}
		}
		if (isInfoGotEntrance)
		{
			entranceCoord += FloorIntVector2.Reverse(buildingRotation);
		}
		FloorTileLayer entranceFloorTileLayer = floorData.GetLandLayer(entranceCoord);

		// Colony ships and both harbour sizes may lay their entrance paths on unowned tiles; every
		// other type needs the player's own territory.
		TerritoryOwnershipRequirementType territoryOwnershipRequirementType = (buildingTypeId == BuildingID.Colony_Ship || buildingTypeId == BuildingID.Harbour || buildingTypeId == BuildingID.Harbour_Large)
			? TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned
			: TerritoryOwnershipRequirementType.PlayerOwned;

		// Paths are laid before the early null return below; without an entrance tile none are
		// laid.
		List<FloorTileLayer> usedEntranceFloorTileLayers = ProcessEntranceLayersAndPaths(player, territoryOwnershipRequirementType, entranceFloorTileLayer, info, buildingRotation, isFlipped);

		// Stays null for auto-upgraded buildings or when isCreateFlag is false; otherwise it holds
		// the flags on the entrance tiles and is passed to the building.
		List<Flag> reusedFlags = null;
		if (initialState != Building.State.AUTO_UPGRADED && isCreateFlag)
		{
			reusedFlags = new List<Flag>();
			foreach (FloorTileLayer floorTileLayer in usedEntranceFloorTileLayers)
			{
				// Tiles that are already roads keep their road. Every other used entrance tile
				// gets a flag, reusing one that is already there, plus a single-tile dirt road.
				if (floorTileLayer.landRouteTypeId.IsRoad() == false)
				{
					reusedFlags.Add(floorTileLayer.flag ?? CreateFlag(floorTileLayer, player));
					CreateRoad(LandRouteID.DIRT_ROAD, new List<FloorTileLayer> { floorTileLayer }, player, false);
				}
			}
		}

		// The returned null means no building was created; without an entrance tile no paths or
		// flags were made.
		if (entranceFloorTileLayer == null)
		{
			return null;
		}

		// A building with no construction costs for this age activates at once, replacing the
		// requested state, AUTO_UPGRADED included; the later AUTO_UPGRADED check sees this new
		// state.
		if (info.GetAgeCompInfo<BuildingConstructionDataInfo>(age).costs.Count == 0)
		{
			initialState = Building.State.AUTO_ACTIVATE;
		}
		// Set after the cost rule, so the local player's colony ship always starts in
		// HEADQUARTERS_INTRO.
		if (buildingTypeId == BuildingID.Colony_Ship && player.IsMe())
		{
			initialState = Building.State.HEADQUARTERS_INTRO;
		}

		// The entity exists before its occupier layers are built because
		// CreateAdditionalBuildingOccupierLayers reads the building's info. Those layers are
		// computed around the base coord while this call's arguments are evaluated.
		Building building = CreateEntity<Building>((byte)buildingTypeId);
		building.OnCustomCreation(
			player,
			age,
			initialState,
			buildingRotation,
			entranceFloorTileLayer,
			entranceFloorTileLayer.coord,
			CreateAdditionalBuildingOccupierLayers(player, entranceFloorTileLayer.coord, building, buildingRotation, isFlipped),
			usedEntranceFloorTileLayers,
			isFlipped,
			reusedFlags,
			isConstructionPaused
		);
		// Reads isFlipped, rotation, main base layer and owner from the building itself rather
		// than from arguments, so it is called after OnCustomCreation has received those values.
		CreateAdditionalBuildingStructures(building);
		building.OnPostCreation();
		player.OnAddBuilding(building, true, false);

		// Refreshes land routes on mainFloorTileLayer after paths and flags are laid, unless the
		// final state is AUTO_UPGRADED.
		if (initialState != Building.State.AUTO_UPGRADED)
		{
			mainFloorTileLayer.RefreshLandRoute();
		}

		if ((initialState == Building.State.UNDER_FREE_CONSTRUCTION) || (initialState == Building.State.AUTO_ACTIVATE))
		{
			if (player.IsMe())
			{
				player.CheckAdviceAndAlerts(building);
			}
		}

		// Each extra base layer the building occupies is handed to the owner for priority
		// clearance; CreateStructure does the same for structures.
		foreach (var layer in building.occupierData.additionalBaseLayers)
		{
			player.CheckPriorityLayerClearance(layer);
		}

		AddCustomLog(new DebugGameCustomLogCommand.Entry { type = DebugGameCustomLogCommand.EntryType.CreateBuilding, uid = building.uid });

		return building;
	}

	/// <summary>
	/// Returns the land layers used as entrances and lays a DIRT_PATH from each; a null
	/// mainBaseLayer gives an empty list and lays nothing. Without custom entrances, the single
	/// entrance is the tile at mainBaseLayer plus the rotation, joined to mainBaseLayer itself.
	/// With custom entrances, each entry is flipped and rotated relative to mainBaseLayer. It is
	/// joined to the neighbour in its rotated dir, and INVALID or off-map entries are skipped.
	/// </summary>
	public List<FloorTileLayer> ProcessEntranceLayersAndPaths(Player player, TerritoryOwnershipRequirementType territoryOwnershipRequirementType, FloorTileLayer mainBaseLayer, BuildingInfo buildingInfo, FloorIntVector2 rotation, bool isFlipped)
	{
		List<FloorTileLayer> entranceLayers = new List<FloorTileLayer>();
		if (mainBaseLayer == null)
		{
			return entranceLayers;
		}

		if (buildingInfo.customEntranceDirections.Count == 0)
		{
			FloorTile landTile = floorData.GetFloorTile(mainBaseLayer.coord + rotation);
			if (landTile != null)
			{
				FloorTileLayer landLayer = landTile.GetLandLayer();
				entranceLayers.Add(landLayer);
				// This path is laid without testing the start layer, while the custom branch below
				// lays one only when IsValidPathStartLayer passes and the two layers are
				// neighbours.
				CreatePath(LandRouteID.DIRT_PATH, new List<FloorTileLayer> { landLayer, mainBaseLayer }, player, territoryOwnershipRequirementType);
			}
		}
		else
		{
			foreach (var vector2Direction in buildingInfo.customEntranceDirections)
			{
				if (vector2Direction.coord == FloorIntVector2.INVALID)
				{
					continue;
				}

				var entranceCoord = vector2Direction.coord;
				if (isFlipped)
				{
					entranceCoord.Flip();
				}
				entranceCoord.Rotate(rotation.ToRotationInt());
				FloorTile landTile = floorData.GetFloorTile(mainBaseLayer.coord + entranceCoord);
				if (landTile == null)
				{
					continue;
				}

				FloorIntVector2 entranceDirCoord = vector2Direction.dir;
				entranceDirCoord.Rotate(rotation.ToRotationInt());
				FloorTileLayer landLayer = landTile.GetLandLayer();
				// The tile is listed even when no path is laid for it, so CreateBuilding can still
				// put a flag and road on it.
				entranceLayers.Add(landLayer);
				FloorTileLayer entranceLayer = floorData.GetLandLayer(landLayer.coord + entranceDirCoord);
				if (floorData.IsValidPathStartLayer(player, landLayer, territoryOwnershipRequirementType, ref ReusableData.tempFloorTileLayerLandRoutePlacementError) && landLayer.HasNeighbour(entranceLayer))
				{
					CreatePath(LandRouteID.DIRT_PATH, new List<FloorTileLayer> { landLayer, entranceLayer }, player, territoryOwnershipRequirementType);
				}
			}
		}

		return entranceLayers;
	}

	/// <summary>
	/// Builds the list of layers the building occupies from its base offsets, placed by flip then
	/// rotation around mainBaseCoord. Offsets marked isOccupy add their land layer with the
	/// offset's passability set on it. PIER offsets on tiles at or below sea level also add a new
	/// pier layer one above sea level, so one offset can add two layers. Off-map offsets add
	/// nothing.
	/// </summary>
	public List<FloorTileLayer> CreateAdditionalBuildingOccupierLayers(Player owner, FloorIntVector2 mainBaseCoord, Building building, FloorIntVector2 rotation, bool isFlipped)
	{
		List<FloorTileLayer> layers = new List<FloorTileLayer>();
		BuildingInfo info = building.GetInfo<BuildingInfo>();

		int count = info.baseOffsets.Count;
		for (int i = 0; i < count; i++)
		{
			BuildingBaseOffset baseOffset = info.baseOffsets[i];
			FloorIntVector2 coord = baseOffset.coord;
			if (isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(rotation.ToRotationInt());
			FloorTile tile = floorData.GetFloorTile(mainBaseCoord + coord);
			if (tile != null)
			{
				FloorTileLayer layer = tile.GetLandLayer();
				if (baseOffset.isOccupy)
				{
					layer.SetIsPassable(baseOffset.isPassable);
					layers.Add(layer);
				}

				if (baseOffset.layerTypeToCreate != FloorTileLayer.Type._NONE)
				{
					if (baseOffset.layerTypeToCreate == FloorTileLayer.Type.PIER && layer.IsBelowOrEqualSeaLevel())
					{
						// Custom corner heights are flipped before being rotated, the same order
						// as the offset itself; without them null is passed to AddPierLayer.
						int[] customLayerHeights = null;
						if (baseOffset.customLayerHeights != null)
						{
							if (isFlipped)
							{
								customLayerHeights = FloorIntVector2.FlipCorners(baseOffset.customLayerHeights);
								customLayerHeights = FloorIntVector2.RotateCorners(customLayerHeights, rotation);
							}
							else
							{
								customLayerHeights = FloorIntVector2.RotateCorners(baseOffset.customLayerHeights, rotation);
							}
						}

						FloorTileLayer pierLayer = tile.AddPierLayer(FloorData.seaLevel + 1, customLayerHeights);
						pierLayer.SetIsPassable(baseOffset.isPassable);

						// A heightOccupation of -1 or below is not applied to the pier layer.
						if (baseOffset.heightOccupation > -1)
						{
							pierLayer.SetHeightOccupation(baseOffset.heightOccupation);
						}

						// Each inaccessible direction is flipped and rotated like the offset, then
						// banned as a neighbour direction of the new pier layer.
						var l = baseOffset.inaccessibleDirections.Count;
						while (l-- > 0)
						{
							var inaccessibleDirection = baseOffset.inaccessibleDirections[l];
							if (isFlipped)
							{
								inaccessibleDirection.Flip();
							}

							pierLayer.AddBannedNeighbourDirection(FloorIntVector2.Rotate(inaccessibleDirection, rotation));
						}

						layers.Add(pierLayer);
					}
				}
			}
		}

		return layers;
	}

	/// <summary>
	/// For each base offset whose structureToCreate is Pier and whose tile exists, creates a Pier
	/// on that tile's land layer. The pier has default rotation, is owned by the building's owner
	/// and is parented to the building.
	/// </summary>
	public void CreateAdditionalBuildingStructures(Building building)
	{
		BuildingInfo info = building.GetInfo<BuildingInfo>();

		int count = info.baseOffsets.Count;
		for (int i = 0; i < count; i++)
		{
			BuildingBaseOffset baseOffset = info.baseOffsets[i];
			FloorIntVector2 coord = baseOffset.coord;
			if (building.isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(building.occupierData.rotation.ToRotationInt());
			FloorTile tile = floorData.GetFloorTile(building.occupierData.mainBaseLayer.coord + coord);
			if (tile != null)
			{
				FloorTileLayer layer = tile.GetLandLayer();
				if (baseOffset.structureToCreate != StructureID.None && baseOffset.structureToCreate == StructureID.Pier)
				{
					CreateStructure(StructureID.Pier, layer, FloorIntVector2.DEFAULT_ROTATION, building.ownerData.owner, building);
				}
			}
		}
	}

	/// <summary>
	/// Tests one candidate entrance layer through a chain of checks. The first failing check writes
	/// its reason and coord into validityResult. A layer with a flag or a UTILITY occupier is not
	/// treated as occupied. Below-water, WATER and MARSH layers fail before the land-type test, so
	/// they report Entrance_Below_Water rather than Incorrect_Land_Type.
	/// </summary>
	public bool IsValidBuildingEntranceLayer(Player player, FloorTileLayer floorTileLayer, TerritoryOwnershipRequirementType territoryOwnershipRequirementType, bool isImpermanentOccupyTest, ValidityResult validityResult)
	{
		if (floorTileLayer.IsOccupied() && floorTileLayer.occupier.type != EntityInfo.Type.UTILITY && floorTileLayer.flag == null)
		{
			validityResult.type = ValidityResultType.Entrance_Occupied;
			validityResult.coord = floorTileLayer.coord;

			// During an impermanent-occupancy test, an occupier that is a natural resource or a
			// Tree does not make this branch return false.
			if (isImpermanentOccupyTest)
			{
				if (floorTileLayer.occupier.type != EntityInfo.Type.NATURAL_RESOURCE && (floorTileLayer.occupier as Tree) == null)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		else if (floorTileLayer.IsBelowWater() || floorTileLayer.type == FloorTileLayer.Type.WATER || floorTileLayer.type == FloorTileLayer.Type.MARSH)
		{
			validityResult.type = ValidityResultType.Entrance_Below_Water;
			validityResult.coord = floorTileLayer.coord;
			return false;
		}
		else if (floorTileLayer.type != FloorTileLayer.Type.LAND)
		{
			validityResult.type = ValidityResultType.Incorrect_Land_Type;
			validityResult.coord = floorTileLayer.coord;
			return false;
		}
		else if (territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned && floorTileLayer.parentTile.owner != player)
		{
			validityResult.type = ValidityResultType.Entrance_Outside_Territory;
			validityResult.coord = floorTileLayer.coord;
			return false;
		}
		else if (territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned && floorTileLayer.parentTile.owner != player && floorTileLayer.parentTile.owner != null)
		{
			validityResult.type = ValidityResultType.Entrance_Outside_Territory;
			validityResult.coord = floorTileLayer.coord;
			return false;
		}
		else if (territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned && floorData.IsValidPathStartLayer(player, floorTileLayer, territoryOwnershipRequirementType, ref ReusableData.tempFloorTileLayerLandRoutePlacementError) == false)
		{
			validityResult.type = ValidityResultType.Entrance_Outside_Territory;
			validityResult.coord = floorTileLayer.coord;
			return false;
		}
		else if (floorTileLayer.IsPreparedOccupied())
		{
			validityResult.type = ValidityResultType.Entrance_Occupied;
			validityResult.coord = floorTileLayer.coord;
			return false;
		}


		return true;
	}

	/// <summary>
	/// Decides whether the building can be placed on useFloorTileLayer, returning false at a
	/// failing check with its reason in validityResult. Base offsets are placed at
	/// useFloorTileLayer minus the rotation plus the flipped and rotated offset. Fog, limits,
	/// reservations, entrances, requirements, proximity, military range and per-tile rules come
	/// first; the height adjustment and the AI path search run last. It overwrites the shared temp
	/// fields and leaves them holding what this call put in.
	/// </summary>
	public bool IsValidBuildingPosition(Player player, FloorTileLayer useFloorTileLayer, BuildingID buildingTypeId, Age age, FloorIntVector2 buildingRotation, bool isFlipped, int userHeightOffset, TerritoryOwnershipRequirementType territoryOwnershipRequirementType, bool shouldCheckPath, ref ValidityResult validityResult, HashSet<FloorIntVector2> bannedCoordsHash = null, HashSet<FloorIntVector2> resultCoordsHash = null, bool isImpermanentOccupyTest = false, List<FloorTileLayerDirections> matchTrackLayerDirs = null, Building matchBuilding = null)
	{
		validityResult.Reset();
		if (resultCoordsHash != null)
		{
			resultCoordsHash.Clear();
		}

		tempBuildingInfo = buildingTypeId.ToInfo();

		// A floating watchtower may sit on unowned tiles whatever ownership rule the caller
		// passed.
		if (buildingTypeId == BuildingID.Floating_Watchtower)
		{
			territoryOwnershipRequirementType = TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned;
		}

		// A hidden placement tile fails for every player except the map editor; the colony ship
		// skips this check.
		if (buildingTypeId != BuildingID.Colony_Ship && useFloorTileLayer.parentTile.GetFogOfWar(player) == FloorTile.FogOfWar.HIDDEN && player !=  Player.mapEditor)
		{
			validityResult.type = ValidityResultType.Outside_Fog_Of_War;
			return false;
		}

		// Only types with an entry in buildingCountLimitDict are limited, and reaching the limit
		// already fails: a limit of 2 with 2 built is rejected.
		if (player.buildingCountLimitDict.TryGetValue(buildingTypeId, out int limit))
		{
			if (player.buildingCountDict[buildingTypeId] >= limit)
			{
				validityResult.type = ValidityResultType.Amount_Limit_Reached;
				return false;
			}
		}

		if (player.ai2 != null && player.ai2.IsCoordReservationBlockingRoadPath(useFloorTileLayer.coord))
		{
			validityResult.type = ValidityResultType.Banned;
			validityResult.coord = useFloorTileLayer.coord;
			return false;
		}

		//data prep and entrance layer validation
		int firstFloorTileLayerHeight = -1;
		// firstFloorTileLayerHeight takes the top height of the first entrance found plus
		// userHeightOffset. It stays -1 if none is on the map, and the bridge check below measures
		// clearance from it. entranceLayers comes from the pool and is released on both exits
		// below.
		List<FloorTileLayer> entranceLayers = ReusableData.GetLayerList();
		bool isInfoGotEntrance = false;
		if (tempBuildingInfo.customEntranceDirections.Count > 0)
		{
			foreach (var vector2Direction in tempBuildingInfo.customEntranceDirections)
			{
				// Entries whose x is int.MinValue are skipped; if every entry is skipped,
				// isInfoGotEntrance stays false and no entrance is required.
				if (vector2Direction.coord.x != int.MinValue)
				{
					isInfoGotEntrance = true;
					FloorIntVector2 entranceCoord = vector2Direction.coord;
					if (isFlipped)
					{
						entranceCoord.Flip();
					}
					entranceCoord.Rotate(buildingRotation.ToRotationInt());
					// Entrance offsets are measured from useFloorTileLayer minus the rotation, the
					// same origin used for base offsets.
					entranceCoord -= buildingRotation;
					FloorTileLayer entranceLayer = floorData.GetLandLayer(useFloorTileLayer.coord + entranceCoord);
					if (entranceLayer != null)
					{
						if (firstFloorTileLayerHeight < 0)
						{
							firstFloorTileLayerHeight = entranceLayer.topHeight + userHeightOffset;
						}
						entranceLayers.Add(entranceLayer);
					}
				}
			}
		}
		else
		{
			// Without custom entrances, the placement tile itself is the only entrance checked.
			isInfoGotEntrance = true;
			firstFloorTileLayerHeight = useFloorTileLayer.topHeight + userHeightOffset;
			entranceLayers.Add(useFloorTileLayer);
		}

		int entranceIndex = entranceLayers.Count;
		// Walks backwards so RemoveAt does not shift entries still to be visited. Each failed
		// check overwrites validityResult, so when all fail the reason comes from
		// entranceLayers[0], the last one tested.
		while (entranceIndex-- > 0)
		{
			if (IsValidBuildingEntranceLayer(player, entranceLayers[entranceIndex], territoryOwnershipRequirementType, isImpermanentOccupyTest, validityResult) == false)
			{
				entranceLayers.RemoveAt(entranceIndex);
			}
		}

		if (isInfoGotEntrance && entranceLayers.Count == 0)
		{
			ReusableData.Release(entranceLayers);
			return false;
		}

		ReusableData.Release(entranceLayers);

		//global requirements check
		if (!Requirement.CheckRequirements(player, tempBuildingInfo.requirements, ref validityResult))
		{
			return false;
		}

		//proximity buildings check
		BuildingProximityLimitsDataInfo proximityLimitsDataInfo = tempBuildingInfo.GetAgeCompInfo<BuildingProximityLimitsDataInfo>(age, EntityDataComponent.TypeID.Building_Proximity_Limits);
		if (proximityLimitsDataInfo != null)
		{
			int minDistance = proximityLimitsDataInfo.minDistance;
			HashSet<FloorIntVector2> blockedCoords = ReusableData.GetCoordHash();
			if (player.buildingsDict.TryGetValue(buildingTypeId, out List<Building> targetBuildings))
			{
				foreach (Building targetBuilding in targetBuildings)
				{
					foreach (var targetCoord in proximityLimitsDataInfo.targetOffsets)
					{
						FloorIntVector2 _targetCoord = targetCoord;
						if (targetBuilding.isFlipped)
						{
							_targetCoord.Flip();
						}
						_targetCoord = FloorIntVector2.Rotate(_targetCoord, targetBuilding.occupierData.rotation);

						FloorIntVector2 buildingTargetCoord = targetBuilding.occupierData.mainBaseLayer.coord + _targetCoord;

						for (int x = -minDistance; x <= minDistance; x++)
						{
							for (int y = -minDistance; y <= minDistance; y++)
							{
								FloorIntVector2 blockedCoord = new FloorIntVector2(buildingTargetCoord.x + x, buildingTargetCoord.y + y);
								if (FloorIntVector2.Distance(buildingTargetCoord, blockedCoord) < minDistance)
								{
									blockedCoords.Add(blockedCoord);
								}
							}
						}
					}
				}
			}

			foreach (var targetCoord in proximityLimitsDataInfo.targetOffsets)
			{
				FloorIntVector2 _targetCoord = targetCoord;
				if (isFlipped)
				{
					_targetCoord.Flip();
				}
				_targetCoord = FloorIntVector2.Rotate(_targetCoord, buildingRotation);

				// The candidate's target offsets are measured from useFloorTileLayer minus the
				// rotation, while existing buildings use their main base layer coord.
				FloorIntVector2 potentialBuildingTargetCoord = useFloorTileLayer.coord - buildingRotation + _targetCoord;

				if (blockedCoords.Contains(potentialBuildingTargetCoord))
				{
					validityResult.type = ValidityResultType.Proximity_Limits_Too_Close;
					validityResult.pluralBuildingId = buildingTypeId;
					ReusableData.Release(blockedCoords);
					return false;
				}
			}
			ReusableData.Release(blockedCoords);
		}

		//military buildings singular check
		if (buildingTypeId.IsAttackingMilitaryBuilding() && buildingTypeId != BuildingID.Harbour_Beach_Landing)
		{
			BuildingMilitaryDataInfo buildingMilitaryDataInfo = tempBuildingInfo.GetAgeCompInfo<BuildingMilitaryDataInfo>(age, EntityDataComponent.TypeID.Building_Military);
			FloorIntVector2 buildingTerritoryCoord = useFloorTileLayer.coord + FloorIntVector2.Reverse(buildingRotation) + FloorIntVector2.Rotate(buildingMilitaryDataInfo.targetLocations[0].coord, buildingRotation);
			if (player.availableMilitaryCoordHash.Count > 0)
			{
				if (player.availableMilitaryCoordHash.Contains(buildingTerritoryCoord) == false)
				{
					validityResult.type = ValidityResultType.Military_Distance;
					return false;
				}
			}
			else if (player.bannedMilitaryCoordBuildingUIdDict.ContainsKey(buildingTerritoryCoord))
			{
				validityResult.type = ValidityResultType.Military_Distance;
				return false;
			}
		}

		// tempLayers and tempCoordHash collect the footprint tiles that have no terrain
		// requirement; the AI exit search reads tempLayers and tempCoordHash is passed to the
		// pathfinder.
		int count = tempBuildingInfo.baseOffsets.Count;
		tempLayers.Clear();
		tempCoordHash.Clear();
		for (int i = 0; i < count; i++)
		{
			BuildingBaseOffset baseOffset = tempBuildingInfo.baseOffsets[i];

			FloorIntVector2 coord = baseOffset.coord;
			if (isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(buildingRotation.ToRotationInt());
			coord -= buildingRotation;
			FloorTileLayer floorTileLayer = null;
			tempTerrainRequirements.Clear();
			tempRequirements.Clear();
			// Requirements are split into terrain-type ones and the rest. A Mountain_Mine_Occupier
			// requirement lifts the need for an empty tile, and its targetId is set to the age
			// unless it is 255.
			var needUnoccupied = baseOffset.doesNeedUnoccupied;
			foreach (var requirement in baseOffset.requirements)
			{
				if (requirement.type == Requirement.Type.Terrain_Type)
				{
					tempTerrainRequirements.Add(requirement);
				}
				else
				{
					tempRequirements.Add(requirement);
				}

				if (requirement.type == Requirement.Type.Mountain_Mine_Occupier)
				{
					if (requirement.targetId != 255)
					{
						requirement.targetId = (int)age;
					}
					needUnoccupied = false;
				}
			}
			FloorIntVector2 checkedBaseCoord = useFloorTileLayer.coord + coord;
			// AI reservations are checked per footprint tile with the building type, after the
			// whole-placement check on useFloorTileLayer above.
			if (player.ai2 != null && player.ai2.IsCoordReservationBlocking(checkedBaseCoord, buildingTypeId))
			{
				validityResult.type = ValidityResultType.Banned;
				validityResult.coord = checkedBaseCoord;
				return false;
			}
			floorTileLayer = floorData.GetLandLayer(checkedBaseCoord);
			if (floorTileLayer == null)
			{
				validityResult.type = ValidityResultType.Off_Map;
				return false;
			}

			// Offsets without terrain requirements must be land that is not mud, through the two
			// default requirements. A positive upperHeightLeeway on the tile caps
			// heightOccupation: leeway 3 with occupation 4 fails, while leeway 0 skips the cap.
			if (tempTerrainRequirements.Count == 0)
			{
				tempLayers.Add(floorTileLayer);
				tempCoordHash.Add(floorTileLayer.coord);
				tempRequirements.Add(defaultBuildingLandReq);
				tempRequirements.Add(defaultBuildingIsNotMudReq);

				if (baseOffset.heightOccupation > -1 && baseOffset.heightOccupation > floorTileLayer.upperHeightLeeway && floorTileLayer.upperHeightLeeway > 0)
				{
					validityResult.type = ValidityResultType.Building_Blocked_Above;
					validityResult.coord = floorTileLayer.coord;
					return false;
				}
			}
			else
			{
				//don't allow to build on bog
				if (tempTerrainRequirements.Exists(_req => _req.type == Requirement.Type.Terrain_Type && _req.targetId == (int)FloorTileLayer.Type.LAND))
				{
					tempRequirements.Add(defaultBuildingIsNotMudReq);
				}

					FloorTileLayer topLayer = floorData.GetTopWaterLayer(checkedBaseCoord);
				if (needUnoccupied && topLayer.IsOccupiedIncSoft())
				{
					if (topLayer.occupier != null)
					{
						validityResult.type = ValidityResultType.Tile_Occupied;
						validityResult.coord = topLayer.coord;
						validityResult.entityUId = topLayer.occupier.uid;
						return false;
					}
					else if (topLayer.softOccupiers.Count > 0)
					{
						validityResult.type = ValidityResultType.Tile_Occupied;
						validityResult.coord = topLayer.coord;
						validityResult.entityUId = topLayer.softOccupiers[0].uid;
						return false;
					}
				}

				tempRequirements.AddRange(baseOffset.requirements);
			}
			// Owned territory is enforced only once the player has at least one building, so a
			// first building can stand outside it.
			if (baseOffset.isOwnedTerritoryRequired && territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned && player.buildings.Count > 0 && floorTileLayer != null && floorTileLayer.parentTile.owner != player)
			{
				validityResult.type = ValidityResultType.Outside_Territory;
				return false;
			}

			// Under PlayerOwnerOrUnowned, a tile owned by another player fails whether or not the
			// offset sets isOwnedTerritoryRequired.
			if (territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned && floorTileLayer.parentTile.owner != player && floorTileLayer.parentTile.owner != null)
			{
				validityResult.type = ValidityResultType.Outside_Territory;
				return false;
			}

			if (floorTileLayer == null)
			{
				validityResult.type = ValidityResultType.Off_Map;
				return false;
			}

			// Prepared occupation counts as occupied. Under an impermanent test only a natural
			// resource or Tree occupant is tolerated. A tile that is only prepared-occupied has no
			// occupier, so it still fails.
			if (needUnoccupied)
			{
				bool isOccupierFound = floorTileLayer.IsOccupied();
				if (isOccupierFound == false && floorTileLayer.IsPreparedOccupied())
				{
					isOccupierFound = true;
				}

				if ((isOccupierFound && isImpermanentOccupyTest && floorTileLayer.occupier?.type != EntityInfo.Type.NATURAL_RESOURCE && floorTileLayer.occupier as Tree == null) || (isOccupierFound && !isImpermanentOccupyTest))
				{
					bool isTrackLayerMachingFound = false;
					// A platform-track offset may sit on an existing STANDARD track whose rotation
					// is in any entry's dirHash. The first such entry sets resultHeight to its
					// layer's avgUpperHeight plus 2, and the tile is accepted.
					if (baseOffset.isPlatformTrack && matchTrackLayerDirs != null)
					{
						foreach (var floorTileLayerDir in matchTrackLayerDirs)
						{
							if (floorTileLayer.HasOccupier<Track>(out Track track))
							{
								if (track.typeId == TrackID.STANDARD && floorTileLayerDir.dirHash.Contains(track.occupierData.rotation))
								{
									isTrackLayerMachingFound = true;
									validityResult.resultHeight = floorTileLayerDir.layer.avgUpperHeight + 2;
									break;
								}
							}
						}
					}

					if (isTrackLayerMachingFound == false)
					{
						validityResult.type = ValidityResultType.Tile_Occupied;
						validityResult.coord = floorTileLayer.coord;
						validityResult.entityUId = floorTileLayer.occupier != null ? floorTileLayer.occupier.uid : -1;
						return false;
					}
				}
			}

			// When matching an existing building, resultHeight is taken from that building's main
			// base layer, overwriting any value a track match set.
			if (baseOffset.isMatchBuilding && matchBuilding != null)
			{
				validityResult.resultHeight = matchBuilding.occupierData.mainBaseLayer.avgUpperHeight;
				UnityEngine.Debug.LogFormat("MATCH! - validityResult.resultHeight: {0}", validityResult.resultHeight);
			}

			// Any land route on a footprint tile blocks placement, and its route type is reported.
			if (floorTileLayer.HasAnyLandRoutes())
			{
				validityResult.type = ValidityResultType.Tile_Occupied;
				validityResult.coord = floorTileLayer.coord;
				validityResult.landRouteTypeId = floorTileLayer.landRouteTypeId;
				return false;
			}

			if (floorTileLayer.maxSlope > FloorData.maxPathSlope && tempRequirements.Count == 0)
			{
				validityResult.type = ValidityResultType.Too_Steep;
				return false;
			}

			// A supported bridge above the tile blocks it outright. For an unsupported bridge, the
			// gap from firstFloorTileLayerHeight up to the bridge's avgUpperHeight must be at
			// least heightOccupation. Example: bridge at 10 and first height 6 give a gap of 4, so
			// occupation 5 fails and 4 passes.
			if (floorTileLayer.layerAbove != null && floorTileLayer.layerAbove.HasBridge(out Bridge bridge))
			{
				if (bridge.isSupported)
				{
					validityResult.type = ValidityResultType.Tile_Occupied;
					return false;
				}

				int diff = floorTileLayer.layerAbove.avgUpperHeight - firstFloorTileLayerHeight;
				if (baseOffset.heightOccupation > diff)
				{
					validityResult.type = ValidityResultType.Tile_Not_Enough_Height_Leeway;
					return false;
				}
			}

			// The collected tile requirements run last for each offset, so their reason appears
			// only after every rule above has passed.
			if (Requirement.CheckRequirements(player, floorTileLayer, tempRequirements, ref validityResult) == false)
			{
				return false;
			}
		}

		// For AI players only: a placement tile with no occupier and no road needs a neighbour
		// that is one of the footprint tiles in tempLayers. That neighbour must be unoccupied,
		// owned by the player and without roads, and the search stops at the first match.
		if (player.ai2 != null && territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned && buildingTypeId != BuildingID.Colony_Ship && useFloorTileLayer.occupier == null && useFloorTileLayer.GetRoadCount() == 0)
		{
			List<FloorTileLayer> neighbours = useFloorTileLayer.GetNeighbours();
			int neighboursLength = neighbours.Count;
			bool isNeighbourExitFound = false;
			while (neighboursLength-- > 0 && isNeighbourExitFound == false)
			{
				FloorTileLayer neighbourLayer = neighbours[neighboursLength];
				bool isExit = false;
				foreach (var tempLayer in tempLayers)
				{
					if (tempLayer.coord == neighbourLayer.coord)
					{
						isExit = true;
						break;
					}
				}
				if (isExit && neighbourLayer.occupier == null && neighbourLayer.parentTile.owner == player && neighbourLayer.GetRoadCount() <= 0)
				{
					isNeighbourExitFound = true;
				}
			}

			if (isNeighbourExitFound == false)
			{
				validityResult.type = ValidityResultType.No_Path_Can_Be_Made;
				return false;
			}
		}

		// Terrain adjustment is tested after all tile checks; when it fails without setting a
		// reason, Cannot_Adjust_Tiles is reported.
		if (floorData.CanAdjustHeightForBuilding(player, tempBuildingInfo, useFloorTileLayer, buildingRotation, isFlipped, userHeightOffset, matchTrackLayerDirs, matchBuilding, ref validityResult) == false)
		{
			if (validityResult.type == ValidityResultType.None)
			{
				validityResult.type = ValidityResultType.Cannot_Adjust_Tiles;
			}
			return false;
		}

		// The AI path search runs only when shouldCheckPath is set, under the same placement-tile
		// conditions as the exit search; an empty path means no route can be made.
		if (player.ai2 != null && shouldCheckPath && buildingTypeId != BuildingID.Colony_Ship &&  useFloorTileLayer.occupier == null && useFloorTileLayer.GetRoadCount() == 0)
		{
			var path = FloorTileLayerPathfinder.CalculateNearestAvailablePath(player, player.ai2, useFloorTileLayer, 12, tempCoordHash);
			if (path.Count == 0)
			{
				validityResult.type = ValidityResultType.No_Path_Can_Be_Made;
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns true only if, from the flag tile and from every base offset tile, the tile two steps
	/// away in each direction from GetDirections exists and belongs to the player. Any missing or
	/// foreign tile returns false at once. Base offsets are placed from the flag tile minus the
	/// rotation. It overwrites tempBuildingInfo and empties tempLayers and tempCoordHash without
	/// refilling them.
	/// </summary>
	public bool IsValidBuildingPositionInRelationToBorder(Player player, FloorTileLayer flagFloorTileLayer, BuildingID buildingTypeId, Age age, FloorIntVector2 buildingRotation, bool isFlipped)
	{
		tempBuildingInfo = buildingTypeId.ToInfo();
		foreach (var direction in FloorIntVector2.GetDirections())
		{
			FloorIntVector2 crossExtendedBorderCoord = flagFloorTileLayer.coord + direction * 2;
			FloorTileLayer crossExtendendBorderLayer = floorData.GetLandLayer(crossExtendedBorderCoord);
			if (crossExtendendBorderLayer == null)
			{
				return false;
			}

			if (crossExtendendBorderLayer.parentTile.owner != player)
			{
				return false;
			}
		}
		int count = tempBuildingInfo.baseOffsets.Count;
		tempLayers.Clear();
		tempCoordHash.Clear();
		for (int i = 0; i < count; i++)
		{
			FloorIntVector2 coord = tempBuildingInfo.baseOffsets[i].coord;
			if (isFlipped)
			{
				coord.Flip();
			}
			coord.Rotate(buildingRotation.ToRotationInt());
			coord -= buildingRotation;
			FloorIntVector2 tempGridCoord = flagFloorTileLayer.coord + coord;

			foreach (var direction in FloorIntVector2.GetDirections())
			{
				FloorIntVector2 crossExtendedBorderCoord = tempGridCoord + direction * 2;
				FloorTileLayer crossExtendendBorderLayer = floorData.GetLandLayer(crossExtendedBorderCoord);
				if (crossExtendendBorderLayer == null)
				{
					return false;
				}

				if (crossExtendendBorderLayer.parentTile.owner != player)
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Runs OnEntityDestroyed, removes the building from its owner, and drops it from
	/// unownedBuildings when the owner is Player.noone; the result is true in every case.
	/// </summary>
	public bool DestroyBuilding(Building building)
	{
		OnEntityDestroyed(building);
		building.ownerData.owner.OnRemoveBuilding(building);
		if (building.ownerData.owner == Player.noone)
		{
			unownedBuildings.Remove(building);
		}
		return true;
	}

	/// <summary>
	/// DestroyBuilding removes buildings from this list again when their owner is Player.noone.
	/// </summary>
	public void AddUnownedBuilding(Building building)
	{
		unownedBuildings.Add(building);
	}

	public void AddUnownedStructure(Structure structure)
	{
		unownedStructures.Add(structure);
	}

	/// <summary>
	/// Creates and initialises a structure on the given layer and flattens the terrain under its
	/// base offsets when its info requires flat ground. It then adds the structure to structures
	/// and hands any extra occupied layers to the owner for priority clearance. The pooled
	/// modified-layer list is released right after the terrain adjustment.
	/// </summary>
	public Structure CreateStructure(StructureID typeId, FloorTileLayer floorTileLayer, FloorIntVector2 rotation, Player owner, Building parentBuilding)
	{
		var info = typeId.ToInfo();
		Structure structure = CreateEntity<Structure>(info, (byte)typeId);
		structure.OnCreation(owner, parentBuilding, floorTileLayer, rotation);
		if (info.isRequiresFlat)
		{
			List<FloorTileLayer> modifiedLayers = ReusableData.GetLayerList();
			floorData.AdjustTerrainForDeployingStructures(owner, info.baseOffsets, false, rotation, floorTileLayer, false, false, 0, out int _, ref modifiedLayers);
			ReusableData.Release(modifiedLayers);
		}

		structures.Add(structure);

		// A structure without occupierData has no extra layers to check.
		if (structure.occupierData != null)
		{
			foreach (var layer in structure.occupierData.additionalBaseLayers)
			{
				owner.CheckPriorityLayerClearance(layer);
			}
		}

		return structure;
	}

	/// <summary>
	/// Removes the structure from structures before OnEntityDestroyed runs; the result is true in
	/// every case.
	/// </summary>
	public bool DestroyStructure(Structure structure)
	{
		structures.Remove(structure);
		OnEntityDestroyed(structure);
		return true;
	}
}
