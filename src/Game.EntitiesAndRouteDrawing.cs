/*
 * The Game class registers entities under sequential uids in entityDict, keeps utilities in their
 * own list, and builds sync-check arrays and a comparison string from each player's newest units
 * and items. Land-route drawing starts at StartLandRouteDraw, which records an end tile and a
 * waypoint list. UpdatePathEnd and UpdateRoadEnd move the end and call
 * RefreshLandRoutePathfinding, which pathfinds from the last waypoint tile and redraws through
 * CreateTemporaryLandRoute into the shared tempDrawingLandRoute. SetPathWaypoint freezes the
 * current drawing as the new prefix. The TryComplete methods copy the drawn tiles into a recorded
 * user command and then clear the drawing. AutoAdjustLayersForLandRoute gathers corner-height
 * changes between consecutive route tiles and applies them only if every shared corner finds a
 * height.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using Newtonsoft.Json;
using System.Linq;


// Class for representing the game instance. This is also used when directly
// playing and simulating any offline game instances.
public partial class Game
{
	/// <summary>
	/// Checks every base tile of the utility after rotation and returns false at the first one that
	/// fails. validityResult is only written through Requirement.CheckRequirements. A utility with
	/// no base offsets passes.
	/// </summary>
	public bool IsValidUtilityPosition(UtilityID utilityTypeId, FloorTileLayer mainFloorTileLayer, FloorIntVector2 rotation, ref ValidityResult validityResult)
	{
		UtilityInfo utilityInfo = utilityTypeId.ToInfo();
		
		for (int i = 0, iLen = utilityInfo.baseOffsets.Count; i < iLen; i++)
		{
			BuildingBaseOffset baseOffset = utilityInfo.baseOffsets[i];
			// The offset is rotated before it is added to the main tile's coord, so a (1,0) offset
			// may land on a different neighbour for other rotations.
			FloorIntVector2 buildingBaseCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());
			
			FloorTileLayer baseFloorTileLayer = null;
			List<Requirement> combinedRequirements = new List<Requirement>();
			// Non-terrain requirements go in first and terrain ones last, so each base tile's list
			// ends with at least one Terrain_Type requirement.
			List<Requirement> terrainRequirements = baseOffset.requirements.FindAll(_req => _req.type == Requirement.Type.Terrain_Type);
			combinedRequirements.AddRange(baseOffset.requirements.FindAll(_req => _req.type != Requirement.Type.Terrain_Type));
			// The search is run from the main tile, and a null result fails the whole placement at
			// the check below.
			baseFloorTileLayer = FloorTileLayerPathfinder.FindConnectedFloorTileLayerByCoord(mainFloorTileLayer, mainFloorTileLayer.coord + buildingBaseCoord, 200);
			if (terrainRequirements.Count == 0)
			{
				// A base offset with no terrain rule of its own still gets one, with targetId 0,
				// so terrain is always checked.
				combinedRequirements.Add(new Requirement {type = Requirement.Type.Terrain_Type, targetId = 0});
			}
			else
			{
				combinedRequirements.AddRange(terrainRequirements);
			}
			if (baseFloorTileLayer == null)
				return false;
			
			// Another utility may share the tile, but any other occupier type blocks placement.
			if (baseFloorTileLayer.occupier != null && baseFloorTileLayer.occupier.type != EntityInfo.Type.UTILITY)
			{
				return false;
			}
			// Any land route on the tile blocks placement, whatever its type.
			if (baseFloorTileLayer.landRouteTypeId != LandRouteID._None)
			{
				return false;
			}
			if (!Requirement.CheckRequirements(null, baseFloorTileLayer, combinedRequirements, ref validityResult))
			{
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// The byte cast of utilityId is the entity type id, so CreateEntity gives the utility a uid
	/// and registers it before OnCreation runs. It is then also added to the utilities list, which
	/// DestroyUtility undoes.
	/// </summary>
	public Utility CreateUtility(UtilityID utilityId, FloorTileLayer layer, FloorIntVector2 rotation)
	{
		Utility utility = CreateEntity<Utility>((byte)utilityId);
		utility.OnCreation(layer, rotation);

		utilities.Add(utility);
		
		return utility;
	}

	public List<Utility> GetUtilities()
	{
		// Returns the field itself, so callers see later additions and removals.
		return utilities;
	}
	
	public void DestroyUtility(Utility utility)
	{
		// Removes the utility from the list, then OnEntityDestroyed destroys it and drops its uid
		// from entityDict.
		utilities.Remove(utility);
		OnEntityDestroyed(utility);
	}

	/// <summary>
	/// Each player owns a block of unitCount slots and a block of itemCount slots, at index n *
	/// count + c, so every array must hold at least players.Count times its count. Lists are read
	/// newest-first from the end. Example: unitCount 3, player 1 with two units fills index 3 with
	/// units[1], 4 with units[0] and 5 with -1. Position and tick entries of -1 slots are left as
	/// they were.
	/// </summary>
	public void GetSyncCheckDataV2(int unitCount, int itemCount, ref int[] unitUIds, ref int[] unitPosXs, ref int[] unitPosYs, 
        ref int[] itemUIds, ref int[] itemLastCurrentStorageAddedTicks)
	{
		for (int n = 0; n < playerManager.players.Count; n++)
		{
			Player player = playerManager.players[n];
			
			int i = player.units.Count - 1;
			int c = 0;
			while (c < unitCount)
			{
				//We want zero'ed out entries when above unit count - no real meaning
				//If we don't zero out, we'll get spurious diverge reports, getting false updates we can avoid here
				if (i < 0) 
				{
					unitUIds[n * unitCount + c] = -1;
					++c;
					continue;
				}
			
				Unit unit = player.units[i];
                // A slot with no locomotor data is reported as -1, since there is no position to
                // floor.
                if (unit.locomotorData == null)
                {
                    unitUIds[n * unitCount + c] = -1;
                    ++c;
                    continue;
                }
				unitUIds[n * unitCount + c] = unit.uid;
				// Positions are floored to whole units, so 3.7 and 3.2 both report 3.
				unitPosXs[n * unitCount + c] = Mathf.FloorToInt(unit.locomotorData.pos2.x);
				unitPosYs[n * unitCount + c] = Mathf.FloorToInt(unit.locomotorData.pos2.y);
				++c;
				--i;
			}
			
			// Items use the same newest-first, padded-with--1 layout as units, with itemCount
			// slots per player.
			i = player.items.Count - 1;
			c = 0;
			while (c < itemCount)
			{
				if (i < 0) 
				{
					itemUIds[n * itemCount + c] = -1;
					++c;
					continue;
				}
				Item item = player.items[i];
				itemUIds[n * itemCount + c] = item.uid;
				itemLastCurrentStorageAddedTicks[n * itemCount + c] = item.lastCurrentStorageSetTick;
				++c;
				--i;
			}
		}
	}
	
	/// <summary>
	/// Builds a readable comparison string, not a digest. Example for tick 5 and one player with
	/// item uids 7,8 and one unit uid 3 on tile (2,4):
	/// "&lt;5&gt;8,7,***[1]3:2,4(pos2)|***demand,generated,potential***". At most 10 items and 10
	/// units are listed per player, newest first, but the full unit count is always included.
	/// </summary>
	public string GetHash()
	{
		StringBuilder hash = new StringBuilder();

		hash.AppendFormat("<{0}>", gameTick);

		for (int n = 0; n < playerManager.players.Count; ++n)
		{
			Player player = playerManager.players[n];
			
			int p = player.items.Count;
			int iSavedCheckCheckCount = 0;
			// The post-decrement makes the first index read Count-1, and the loop stops at index 0
			// or after ten entries.
			while (p-- > 0 && iSavedCheckCheckCount < 10)
			{
				Item item = player.items[p];
				hash.AppendFormat("{0},", item.uid);
				++iSavedCheckCheckCount;
			}
			
			hash.AppendFormat("***[{0}]", player.units.Count);
			
			p = player.units.Count;
			iSavedCheckCheckCount = 0;
			while (p-- > 0 && iSavedCheckCheckCount < 10)
			{
				Unit unit = player.units[p];

				StringBuilder tileCoordString = new StringBuilder();
				// A unit without locomotor data or a current layer still appears, as "uid:|".
				if (unit.locomotorData?.currentLayer != null)
				{
					tileCoordString.AppendFormat("{0},{1}({2})", unit.locomotorData.currentLayer.coord.x, unit.locomotorData.currentLayer.coord.y, unit.locomotorData.pos2);
				}
				hash.AppendFormat("{0}:{1}|", unit.uid, tileCoordString);
				++iSavedCheckCheckCount;
			}
			
			hash.Append("***");
			// Energy values are floored, so only their integer parts take part.
			hash.AppendFormat("{0},{1},{2}", Mathf.FloorToInt(player.energyDemand), Mathf.FloorToInt(player.energyGenerated), Mathf.FloorToInt(player.energyPotential));
			hash.Append("***");
		}

		return hash.ToString();
	}

	/// <summary>
	/// Sends the entity to the destroy method for its type. Types not listed here, UTILITY among
	/// them, are ignored silently.
	/// </summary>
	public void DestroyEntity(Entity entity)
	{
		switch (entity.type)
		{
			case EntityInfo.Type.FLAG             : DestroyFlag(entity as Flag); break;
			case EntityInfo.Type.LAND_ROUTE       : DestroyLandRoute(entity as LandRoute, true, false); break;
			case EntityInfo.Type.NATURAL_RESOURCE : DestroyNaturalResource(entity as NaturalResource); break;
			case EntityInfo.Type.BUILDING         : DestroyBuilding(entity as Building); break;
			case EntityInfo.Type.STRUCTURE        : DestroyStructure(entity as Structure); break;
			case EntityInfo.Type.WATER_CONTENT    : DestroyWaterContent(entity as WaterContent); break;
			case EntityInfo.Type.FLORA            : DestroyFlora(entity as Flora); break;
			case EntityInfo.Type.ICE              : DestroyIce(entity as Ice); break;
		}
	}

	/// <summary>
	/// Uids come from a counter that is post-incremented. With currentEntityUId at 10 the entity
	/// gets 10 and the counter becomes 11. Dictionary.Add throws if the uid is already present.
	/// </summary>
	public T CreateEntity<T>(byte typeId) where T : Entity
	{
		T entity = Entity.GenerateObject<T>(typeId);

		entity.uid = currentEntityUId++;

		entityDict.Add(entity.uid, entity);
		
		return entity;
	}

	/// <summary>
	/// Built from an EntityInfo instead of a type id, so the byte type id is stored on the entity
	/// separately.
	/// </summary>
	public T CreateEntity<T>(EntityInfo entityinfo, byte typeId) where T : Entity
	{
		T entity = Entity.GenerateObject<T>(entityinfo);
		
		entity.uid = currentEntityUId++;

        entity.byteTypeId = typeId;
		
		entityDict.Add(entity.uid, entity);
		
		return entity;
	}

	/// <summary>
	/// The entity is destroyed before its uid leaves entityDict, so a lookup during Destroy still
	/// finds it. The counter is not decremented, so its uid is not handed out again.
	/// </summary>
	private void OnEntityDestroyed(Entity entity)
	{
		entity.Destroy();
		entityDict.Remove(entity.uid);
	}

	/// <summary>
	/// The dummy gets no uid and is not added to entityDict, so HasEntity and GetEntityByUId cannot
	/// find it.
	/// </summary>
	public T CreateDummyEntity<T>(byte typeId) where T : Entity
	{
		return Entity.GenerateObject<T>(typeId);
	}
	
	public bool HasEntity(int uid)
	{
		return entityDict.ContainsKey(uid);
	}
	
	/// <summary>
	/// Returns null both when the uid is unknown and when the stored entity is not a T.
	/// </summary>
	public T GetEntityByUId<T>(int uid) where T : Entity
	{
		Entity entity;
		
		if (entityDict.TryGetValue(uid, out entity))
		{
			return entity as T;
		}
		return default(T);
	}

#region Custom debug Logs
	/// <summary>
	/// Adds a new DebugEx.Entry that will be sent with the next UploadCustomLogCommand UserCommand to be received by all players.
	/// Add a log with this and it will be shown via the DebugEx.Warning, .Error, etc methods!
	/// </summary>
	public void AddCustomLog(DebugGameCustomLogCommand.Entry entry)
	{
		customLogFrameEntries.Add(entry);
	}

	public void SetReplayCustomLogs(List<DebugGameCustomLogCommand.Entry> entries)
	{
		// Keeps the caller's list itself, not a copy.
		replayCustomLogFrameEntries = entries;
	}

	/// <summary>
	/// Lookup is by tick first, then by exact message string.
	/// </summary>
	public bool HasCustomLog(int gameTick, string message)
	{
		HashSet<string> messages;
		if (customLogs.TryGetValue(gameTick, out messages))
		{
			return messages.Contains(message);
		}

		return false;
	}
	
#endregion
	
	/// <summary>
	/// Two tracking sets are kept in step with flag changes. Turning the POSITION bit on or off
	/// adds the entity to dirtyEntities or removes it, except while loading. Going from NONE to any
	/// flag, or back, adds or removes the uid in GameRender whether or not loading. Example:
	/// POSITION to SOME_OTHER_FLAG leaves dirtyEntities but stays in the render set.
	/// </summary>
	public void UpdateDirtyEntity(Entity entity, EntityDirtyType previousDirtyTypes, EntityDirtyType newDirtyTypes, bool isLoad = false)
	{
		if (!isLoad)
		{
			if ((previousDirtyTypes & EntityDirtyType.POSITION) != EntityDirtyType.POSITION && (newDirtyTypes & EntityDirtyType.POSITION) == EntityDirtyType.POSITION)
			{
				dirtyEntities.AddLast(entity);
			}
			else if ((previousDirtyTypes & EntityDirtyType.POSITION) == EntityDirtyType.POSITION && (newDirtyTypes & EntityDirtyType.POSITION) != EntityDirtyType.POSITION)
			{
				// LinkedList.Remove scans the list and removes only the first match.
				dirtyEntities.Remove(entity);
			}
		}
		
		if (previousDirtyTypes == EntityDirtyType.NONE && newDirtyTypes != EntityDirtyType.NONE)
		{
			GameRender.instance.AddDirtyEntity(entity.uid);
		}
		else if (previousDirtyTypes != EntityDirtyType.NONE && newDirtyTypes == EntityDirtyType.NONE)
		{
			GameRender.instance.RemoveDirtyEntity(entity.uid);
		}
	}

	public void CustomAddDirtyEntity(Entity entity)
	{
		// No duplicate check, so adding an entity twice makes it appear twice in dirtyEntities.
		dirtyEntities.AddLast(entity);
	}

	public void CustomRemoveDirtyEntity(Entity entity)
	{
		dirtyEntities.Remove(entity);
	}

	// tempDrawingLandRoute : temporary floortilelayer array of drawing tiles
	// track pathfindEndingPosition - change drawing when pathfindEndingPosition differs
	public void StartLandRouteDraw(LandRouteID pathTypeId, FloorTileLayer floorTileLayer)
	{
		// The end starts at the start tile, and the waypoint list holds only the start, so the
		// first drawing is a one-tile route.
		pathfindEndTileLayer = floorTileLayer;
		
		waypointedPathDrawingFloorTileLayers.Clear();
		waypointedPathDrawingFloorTileLayers.Add(floorTileLayer);

		CreateTemporaryLandRoute(pathTypeId, waypointedPathDrawingFloorTileLayers);
	}

	/// <summary>
	/// Waypoint marks are cleared first, because ClearTemporaryPath resets tempDrawingLandRoute,
	/// whose layers and type ClearWaypointedPath reads.
	/// </summary>
	public void CancelPathDraw()
	{
		ClearWaypointedPath();
		ClearTemporaryPath();
	}

	private void ClearWaypointedPath()
	{
		// A _None type means nothing is being drawn, so there are no marks to clear.
		if (tempDrawingLandRoute.typeId == LandRouteID._None)
			return;

		int count = tempDrawingLandRoute.layers.Count;
		for (int i = 0; i < count; ++i)
		{
			tempDrawingLandRoute.layers[i].waypointedLandRouteTypeId = LandRouteID._None;
		}		
	}

	/// <summary>
	/// Freezes the whole current drawing as the waypoint prefix. Later pathfinding starts from its
	/// last tile, because RefreshLandRoutePathfinding reads the end of
	/// waypointedPathDrawingFloorTileLayers.
	/// </summary>
	public void SetPathWaypoint(FloorTileLayer waypointFloorTileLayer)
	{
		if (!floorData.IsValidPathWaypoint(waypointFloorTileLayer))
			return;

		if (tempDrawingLandRoute.layers.Count == 0)
			return;

		waypointedPathDrawingFloorTileLayers.Clear();

		int count = tempDrawingLandRoute.layers.Count;
		for (int i = 0; i < count; ++i)
		{
			FloorTileLayer floorTileLayer = tempDrawingLandRoute.layers[i];
			floorTileLayer.waypointedLandRouteTypeId = tempDrawingLandRoute.typeId;
			waypointedPathDrawingFloorTileLayers.Add(floorTileLayer);
		}
		
		CreateTemporaryLandRoute(tempDrawingLandRoute.typeId, waypointedPathDrawingFloorTileLayers);
	}
	
	/// <summary>
	/// Clears the old drawing first, so no tile keeps connections from the previous route. Each
	/// tile gets a drawing connection toward its previous and its next tile, as a coord offset.
	/// Example: tiles (2,2), (3,2), (3,3) give the middle tile (-1,0) and (0,1), and the end tiles
	/// one each.
	/// </summary>
	private void CreateTemporaryLandRoute(LandRouteID landRouteTypeId, List<FloorTileLayer> layerList)
	{
		ClearTemporaryPath();
		
		
		tempDrawingLandRoute.typeId = landRouteTypeId;
		// This fixed uid is the one GetFloorTileLayerLandRoute passes to the pathfinders.
		tempDrawingLandRoute.uid = int.MaxValue - 4000;

		tempDrawingLandRoute.layers.Clear();
		
		int count = layerList.Count;
		for (int i = 0; i < count; ++i)
		{
			FloorTileLayer floorTileLayer = layerList[i];
			
			if (i > 0)
			{
				floorTileLayer.AddDrawingLandRoute(landRouteTypeId, layerList[i - 1].coord - floorTileLayer.coord);
			}
			if (i < count - 1)
			{
				floorTileLayer.AddDrawingLandRoute(landRouteTypeId, layerList[i + 1].coord - floorTileLayer.coord);
			}
			
			tempDrawingLandRoute.layers.Add(floorTileLayer);
		}

		// Refreshing is a second pass, so every connection is in place before any tile redraws.
		for (int i = 0; i < count; ++i)
		{
			layerList[i].RefreshLandRoute(null, true);
			layerList[i].SetEnvironmentOccupierVisibility(false);
		}
	}
	
	/// <summary>
	/// Removes the drawing connections, redraws the tiles, shows their environment occupiers again
	/// and resets tempDrawingLandRoute.
	/// </summary>
	public void ClearTemporaryPath()
	{
		if (tempDrawingLandRoute != null)
		{
			int count = tempDrawingLandRoute.layers.Count;
		
			for (int i = 0; i < count; ++i)
			{
				tempDrawingLandRoute.layers[i].RemoveDrawingLandRoute();
			}

			for (int i = 0; i < count; ++i)
			{
				tempDrawingLandRoute.layers[i].RefreshLandRoute(null, true);
				tempDrawingLandRoute.layers[i].SetEnvironmentOccupierVisibility(true);
			}

			tempDrawingLandRoute.Reset();
		}
	}

	/// <summary>
	/// Repathfinds only when the hovered tile changed and is a valid player-owned endpoint.
	/// Otherwise it falls back to lastWayPoint if one is given. It returns the last drawn tile, so
	/// the drawing must hold at least one tile. Any placement error is written into the shared
	/// ReusableData field.
	/// </summary>
	public FloorTileLayer UpdatePathEnd(Player player, FloorTileLayer floorTileLayer, FloorTileLayer lastWayPoint)
	{
		if (floorTileLayer != pathfindEndTileLayer && floorData.IsValidPathStartEndLayer(player, floorTileLayer, TerritoryOwnershipRequirementType.PlayerOwned, ref ReusableData.tempFloorTileLayerLandRoutePlacementError))
		{
			pathfindEndTileLayer = floorTileLayer;

			RefreshLandRoutePathfinding();
		}
		else if (lastWayPoint != null)
		{
			pathfindEndTileLayer = lastWayPoint;

			RefreshLandRoutePathfinding();
		}
		
		return tempDrawingLandRoute.layers[tempDrawingLandRoute.layers.Count - 1];
	}

	/// <summary>
	/// Unlike UpdatePathEnd, this does not skip an unchanged tile, so a valid tile repathfinds on
	/// every call.
	/// </summary>
	public FloorTileLayer UpdateRoadEnd(Player player, FloorTileLayer floorTileLayer, FloorTileLayer lastWayPoint)
	{
		if (floorData.IsValidRoadEndLayer(player, floorTileLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError))
		{
			pathfindEndTileLayer = floorTileLayer;

			RefreshLandRoutePathfinding();
		}
		else if (lastWayPoint != null)
		{
			pathfindEndTileLayer = lastWayPoint;

			RefreshLandRoutePathfinding();
		}
		
		return tempDrawingLandRoute.layers[tempDrawingLandRoute.layers.Count - 1];
	}
	
	/// <summary>
	/// Checks run in this order: a valid endpoint, a valid flag spot, then a non-empty drawing.
	/// </summary>
	public bool TryCompletePathDraw(LandRouteID routeTypeId, Player player, FloorTileLayer endFloorTileLayer, ref ValidityResult validityResult)
	{
		if (!floorData.ValidatePathEndPoint(endFloorTileLayer))
		{
			validityResult.type = ValidityResultType.Invalid_Path_End;
			return false;
		}
		
		if (!IsValidFlagPosition(player, endFloorTileLayer, ref validityResult))
		{
			return false;
		}
		
		// New lists are built here, so the recorded command does not share
		// tempDrawingLandRoute.layers, which ClearTemporaryPath resets.
		List<FloorTileLayer> floorTileLayerList = new List<FloorTileLayer>();
		List<FloorTileLayerRef> floorTileLayerRefList = new List<FloorTileLayerRef>();
		int count = tempDrawingLandRoute.layers.Count;
		for (int i = 0; i < count; ++i)
		{
			FloorTileLayer layer = tempDrawingLandRoute.layers[i];
			
			floorTileLayerList.Add(layer);
			floorTileLayerRefList.Add(layer.GetRef());
		}
		
		if (floorTileLayerList.Count == 0)
		{
			validityResult.type = ValidityResultType.No_Route;
			return false;
		}
		
		// The command is recorded before the drawing is cleared, since its lists come from the
		// drawn tiles.
		RecordUserCommand(new CreatePathUserCommand(routeTypeId, floorTileLayerList, floorTileLayerRefList), player);

		ClearWaypointedPath();
		ClearTemporaryPath();
		
		return true;
	}
	
	/// <summary>
	/// Unlike path completion, no endpoint or flag check is made, and the end tile reported is
	/// simply the last drawn tile.
	/// </summary>
	public bool TryCompleteRoadDraw(LandRouteID routeTypeId, Player player, out FloorTileLayer endFloorTileLayer, ref ValidityResult validityResult)
	{
		validityResult.Reset();
		endFloorTileLayer = tempDrawingLandRoute.layers[tempDrawingLandRoute.layers.Count - 1];
		
		List<FloorTileLayer> floorTileLayerList = new List<FloorTileLayer>();
		List<FloorTileLayerRef> floorTileLayerRefList = new List<FloorTileLayerRef>();
		int count = tempDrawingLandRoute.layers.Count;
		for (int i = 0; i < count; ++i)
		{
			FloorTileLayer layer = tempDrawingLandRoute.layers[i];
			
			floorTileLayerList.Add(layer);
			floorTileLayerRefList.Add(layer.GetRef());
		}
		
		if (floorTileLayerList.Count == 0)
		{
			validityResult.type = ValidityResultType.No_Route;
			return false;
		}
		
		RecordUserCommand(new CreateRoadUserCommand(routeTypeId, floorTileLayerList, floorTileLayerRefList), player);

		ClearWaypointedPath();
		ClearTemporaryPath();
		
		return true;
	}
	
	/// <summary>
	/// Pathfinds from the last waypoint tile to pathfindEndTileLayer and appends the result to the
	/// waypoint prefix. The merged list then replaces the drawing.
	/// </summary>
	public void RefreshLandRoutePathfinding()
	{
		List<FloorTileLayer> newPath = ReusableData.GetLayerList();
		GetFloorTileLayerLandRoute(newPath, Player.me, waypointedPathDrawingFloorTileLayers[waypointedPathDrawingFloorTileLayers.Count - 1], pathfindEndTileLayer);
		
		bool isDifferentSegment = true;

		// When the result is exactly two tiles that share a road uid, isDifferentSegment turns
		// false and the drawing is left unchanged. Both loops stop once a match is found.
		if (newPath.Count == 2)
		{
			List<LandRoute> roadList1 = newPath[0].roads;
			int count1 = roadList1.Count;
			while (count1-- > 0 & isDifferentSegment)
			{
				List<LandRoute> roadList2 = newPath[1].roads;
				int count2 = roadList2.Count;
				while (count2-- > 0 & isDifferentSegment)
				{
					if (roadList1[count1].uid == roadList2[count2].uid)
					{
						isDifferentSegment = false;
					}
				}
			}
			
		}
	
		if (isDifferentSegment && newPath.Count > 0)
		{
			// Drops the first entry. In the equal-coordinate case it is the start tile, which is
			// already the last waypoint tile.
			newPath.RemoveAt(0);
			
			List<FloorTileLayer> merged = ReusableData.GetLayerList();

			foreach (FloorTileLayer floorTileLayer in waypointedPathDrawingFloorTileLayers)
			{
				merged.Add(floorTileLayer);
			}
			
			foreach (FloorTileLayer floorTileLayer in newPath)
			{
				merged.Add(floorTileLayer);
			}
			
			// Example for a road with maxFixedRoadLength 5: a 9-tile merged route whose last tile
			// has no flag loses 4 tiles from its end, leaving 5. A route at or under the maximum
			// gives toRemove of zero or less, so nothing is removed.
			if (tempDrawingLandRoute.typeId.IsRoad() && minFixedRoadLength > -1)
			{
				//Trim excess - 1
				// - 2 to allow small allowances so we don't violently chop? Imagine movement speed, sub 50ms? I think 1 is fine... but then current behaviour
				// will have the streamer think the road is still lengthening... not sure about that, so leave as 2
				if (merged[merged.Count - 1].flag == null || merged.Count > minFixedRoadLength + 2)
				{
					int toRemove = merged.Count - maxFixedRoadLength;
					while(toRemove-- > 0)
					{
						merged.RemoveAt(merged.Count - 1);
					}
				}
			}

			CreateTemporaryLandRoute(tempDrawingLandRoute.typeId, merged);
			
			// CreateTemporaryLandRoute has already copied the entries into
			// tempDrawingLandRoute.layers, so the pooled list can be returned.
			ReusableData.Release(merged);
		}
		
		ReusableData.Release(newPath);
	}
	
	/// <summary>
	/// The road or path pathfinder is chosen by the type being drawn. A start and end on the same
	/// coord yield just the start tile.
	/// </summary>
	private void GetFloorTileLayerLandRoute(List<FloorTileLayer> resultList, Player player, FloorTileLayer startFloorTileLayer, FloorTileLayer endFloorTileLayer)
	{
		if (startFloorTileLayer.coord != endFloorTileLayer.coord)
		{
			if (tempDrawingLandRoute.typeId.IsRoad())
				FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForRoads(resultList, player, player.ai2, startFloorTileLayer, endFloorTileLayer, tempDrawingLandRoute.uid);
			else
				FloorTileLayerPathfinder.CalculateFloorTileLayerRouteForPaths(resultList, player, player.ai2, startFloorTileLayer, endFloorTileLayer, tempDrawingLandRoute.uid, null);
		}
		else
		{
			resultList.Add(startFloorTileLayer);
		}
	}
	
	/// <summary>
	/// In the first phase, a map is built from each world corner coord to the corners of every LAND
	/// tile that touch it, and each corner is marked locked or not. In the second phase, for each
	/// consecutive pair not already neighbours, the two corners on their shared edge are compared.
	/// Where they differ, one height is chosen for all tiles at that corner. Changes are collected
	/// first and applied only if every corner succeeded.
	/// </summary>
	private bool AutoAdjustLayersForLandRoute(Player player, List<FloorTileLayer> floorTileLayers)
	{
		// layerList is already in right order
		
		int count = floorTileLayers.Count;

		autoAdjustLandRouteCornerDict.Clear();
		foreach (FloorTileLayer layer in floorTileLayers)
		{
			if (layer.type != FloorTileLayer.Type.LAND)
				continue;
			
			// Corner index to offset: 0 is (0,1), 1 is (1,1), 2 is (0,0) and 3 is (1,0). Example:
			// corner 1 of tile (4,7) is (5,8), the same key as corner 0 of tile (5,7).
			for (int n = 0; n < 4; ++n)
			{
				AutoAdjustLandRouteFloorTileLayerCorner corner = ReusableData.GetAutoAdjustLandRouteFloorTileLayerCorner();
				corner.layer = layer;
				corner.height = layer.upperHeightData[n];
				switch (n)
				{
					case 0 : { corner.cornerCoord = corner.layer.coord + new FloorIntVector2(+0, +1); break; }
					case 1 : { corner.cornerCoord = corner.layer.coord + new FloorIntVector2(+1, +1); break; }
					case 2 : { corner.cornerCoord = corner.layer.coord + new FloorIntVector2(+0, +0); break; }
					case 3 : { corner.cornerCoord = corner.layer.coord + new FloorIntVector2(+1, +0); break; }
				}
				
				List<AutoAdjustLandRouteFloorTileLayerCorner> tempCornerList;
				if (!autoAdjustLandRouteCornerDict.TryGetValue(corner.cornerCoord.uid, out tempCornerList))
				{
					tempCornerList = new List<AutoAdjustLandRouteFloorTileLayerCorner>();
					autoAdjustLandRouteCornerDict[corner.cornerCoord.uid] = tempCornerList;
				}
				tempCornerList.Add(corner);
				
				corner.cornerIndex = n;
				
				foreach (FloorIntVector2 neighbourDirection in FloorIntVector2.GetNeighbourDirectionFromCorner(n))
				{
					FloorTileLayer neighbourFloorTileLayer = layer.GetNeighbour(neighbourDirection);
					if (neighbourFloorTileLayer != null)
					{
						if (neighbourFloorTileLayer.occupier != null && neighbourFloorTileLayer.occupier.type == EntityInfo.Type.BUILDING)
						{
							if (neighbourFloorTileLayer.occupier.occupierData.IsEntranceLayer(layer))
							{
								corner.isLocked = true;
							}
						}
						else if (neighbourFloorTileLayer.HasPathNeighbour(FloorIntVector2.Reverse(neighbourDirection)) && !floorTileLayers.Contains(neighbourFloorTileLayer))
						{
							// "not floorTileLayers.Contains(neighbourFloorTileLayer)" this was also introduced to fix a specific bug.
							corner.isLocked = true;
						}
						else if (neighbourFloorTileLayer.type == FloorTileLayer.Type.ROAD_BRIDGE || neighbourFloorTileLayer.type == FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION)
						{
							// This was added to fix a very niche issue where this found matching corners on the bridge layers themselves (because they
							// also connect to the road layers). could maybe be for all layer ("is there a landRoute type of route"), which might not be
							// a correct assumption. Not adding more here yet, because it's for the specific road bridge case and the rest are working fine.
							corner.isLocked = true;
						}
					}
				}
			}
		}
		
		bool success = true;

		// Adjustments kept from the last successful call are returned to the pool here.
		foreach(FloorTileLayerAdjustment adjustment in autoAdjustLandRouteConfirmedLayerAdjustments)
			adjustment.Release();
		autoAdjustLandRouteConfirmedLayerAdjustments.Clear();

		autoAdjustLandRouteProcessedCornerCoordHash.Clear();
		for (int n = 0; n < count - 1; ++n)
		{
			FloorTileLayer fromLayer = floorTileLayers[n];
			FloorTileLayer toLayer = floorTileLayers[n + 1];
			
			if (fromLayer.HasNeighbour(toLayer))
				continue;
			
			autoAdjustLandRouteToCorners.Clear();
			// The from corners and reversed to corners are read in matching order, so index i
			// names the same physical corner seen from each tile.
			FloorIntVector2 direction = fromLayer.coord - toLayer.coord;
			direction.GetCornersFromDirectionOrderedReversed(autoAdjustLandRouteToCorners);
			
			autoAdjustLandRouteFromCorners.Clear();
			(toLayer.coord - fromLayer.coord).GetCornersFromDirectionOrdered(autoAdjustLandRouteFromCorners);
			
			for (int i = 0; i < 2; ++i)
			{
				if (fromLayer.upperHeightData[autoAdjustLandRouteFromCorners[i]] != toLayer.upperHeightData[autoAdjustLandRouteToCorners[i]])
				{
					FloorIntVector2 commonCorner = FloorIntVector2.ZERO;
					switch (autoAdjustLandRouteFromCorners[i])
					{
						case 0 : { commonCorner = fromLayer.coord + new FloorIntVector2(+0, +1); break; }
						case 1 : { commonCorner = fromLayer.coord + new FloorIntVector2(+1, +1); break; }
						case 2 : { commonCorner = fromLayer.coord + new FloorIntVector2(+0, +0); break; }
						case 3 : { commonCorner = fromLayer.coord + new FloorIntVector2(+1, +0); break; }
					}
					
					// HashSet.Add returns false for a corner already handled, so each world corner
					// is decided at most once per call.
					if (autoAdjustLandRouteProcessedCornerCoordHash.Add(commonCorner.uid))
					{
						List<AutoAdjustLandRouteFloorTileLayerCorner> cornerList;
						if (autoAdjustLandRouteCornerDict.TryGetValue(commonCorner.uid, out cornerList))
						{
							autoAdjustLandRouteHeightPreferences.Clear();
							foreach (AutoAdjustLandRouteFloorTileLayerCorner corner in cornerList)
							{
								autoAdjustLandRouteHeightPreferences.Add(corner.height);
							}
							
							int origHeight = cornerList[0].layer.origHeightData[cornerList[0].cornerIndex];
							// Subtracting the same origHeight from both sides leaves plain
							// ascending order. Heights 5,2,3 with origHeight 3 sort as 2,3,5, so
							// the lowest candidate is tried first.
							autoAdjustLandRouteHeightPreferences.Sort((i1, i2) => (i1 - origHeight).CompareTo(i2 - origHeight));
							
							Debug.LogFormat("--- origHeight: {0}, heightPreferences: {1}", origHeight, autoAdjustLandRouteHeightPreferences.PrintInlineList());
							
							// A candidate is valid if every corner already has it, or if each
							// corner that differs is unlocked and changing it would not alter that
							// tile's other corners.
							int toUseHeight = -1;
							foreach (int chosenHeight in autoAdjustLandRouteHeightPreferences)
							{
								bool isValid = true;
								foreach (AutoAdjustLandRouteFloorTileLayerCorner corner in cornerList)
								{
									if (chosenHeight != corner.layer.upperHeightData[corner.cornerIndex])
									{
										if (corner.isLocked)
										{
											isValid = false;
											break;
										}
										else if (corner.layer.WouldCornerHeightChangeOtherCorners(corner.cornerIndex, chosenHeight))
										{
											isValid = false;
											break;
										}
									}
								}
								
								if (isValid)
								{
									toUseHeight = chosenHeight;
									break;
								}
							}
					
							if (toUseHeight > -1)
							{
								// Don't actually do the construction. We might still fail further on.
								foreach (AutoAdjustLandRouteFloorTileLayerCorner corner in cornerList)
								{
									FloorTileLayerAdjustment layerAdjustment = ReusableData.GetLayerAdjustment();
									layerAdjustment.player = player;
									layerAdjustment.layer = corner.layer;
									layerAdjustment.cornerIndex = corner.cornerIndex;
									layerAdjustment.height = toUseHeight;
									autoAdjustLandRouteConfirmedLayerAdjustments.Add(layerAdjustment);
								}
							}
							else
							{
								// Failure stops the outer loop once this pair is done, and no
								// height is changed.
								success = false;
							}
						}
						else
						{
							Debug.LogErrorFormat("   Shouldn't happen, no corners found: {0}, fromLayer: {1}, toLayer: {2}", commonCorner, fromLayer, toLayer);
						}
					}
				}
			}
			
			if (!success)
				break;
		}
		
		// The corner objects go back to the pool, and the map is cleared for the next call.
		foreach (KeyValuePair<int, List<AutoAdjustLandRouteFloorTileLayerCorner>> kvp in autoAdjustLandRouteCornerDict)
		{
			foreach (AutoAdjustLandRouteFloorTileLayerCorner corner in kvp.Value)
			{
				corner.Release();
			}
		}
		autoAdjustLandRouteCornerDict.Clear();
		
		if (success)
		{
			// Each change sets one corner height and confirms the tile's upper heights. The
			// adjustment list is kept until the next call releases it.
			foreach (FloorTileLayerAdjustment layerAdjustment in autoAdjustLandRouteConfirmedLayerAdjustments)
			{
				layerAdjustment.layer.SetCornerHeight(player, layerAdjustment.cornerIndex, layerAdjustment.height, false, false, false);
				layerAdjustment.layer.ConfirmUpperHeights(true);
			}
		}
		else
		{
			// On failure the pending adjustments are released unused, so the terrain is left as it
			// was.
			foreach (FloorTileLayerAdjustment layerAdjustment in autoAdjustLandRouteConfirmedLayerAdjustments)
			{
				layerAdjustment.Release();
			}
			autoAdjustLandRouteConfirmedLayerAdjustments.Clear();
		}
		
		return success;
	}
}
