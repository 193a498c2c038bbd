/*
 * Tracks how a pier or harbour building docks boats: which water layers boats may dock on, which
 * boats are expected or already docked, and which pier layers sit beside each docked boat's
 * storage blocks. OnCreation and OnBuildingAdded turn offsets from the building info into world
 * layers by flipping and rotating them with the building. ExpectBoat reserves tiles through
 * FindDockingLayersForBoat and hands them to the boat. DockBoat moves the boat from expected to
 * docked and maps its storage blocks to nearby pier layers, while UndockBoat and UnexpectBoat
 * release those tiles. Deserialise reads uids and refs into pp fields, and OnPostDeserialise turns
 * them back into objects once entities and floor data exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingPierData : EntityDataComponent
{
	public BuildingPierData()
	{
		// Tags this component with its type id.
		this.typeId = EntityDataComponent.TypeID.Building_Pier;
	}

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		this.building = (entity as Building);
		// Each offset is mirrored first when the building is flipped, then rotated by the
		// building's rotation, then added to the main base layer coord. Every offset in this class
		// goes through that same flip-then-rotate order. Swapping the two steps would pick a
		// different tile for a building that is both flipped and rotated.
		foreach (FloorIntVector2 floorIntVector in this.GetInfo<BuildingPierDataInfo>().dockingOffsets)
		{
			FloorIntVector2 offset = floorIntVector;
			if (this.building.isFlipped)
			{
				offset = FloorIntVector2.Flip(offset);
			}
			offset = FloorIntVector2.Rotate(offset, this.building.occupierData.rotation);
			this.mainDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(this.building.occupierData.mainBaseLayer.coord + offset));
		}
		// Each docking location has both its start coord and its direction transformed, so its row
		// of tiles follows the building's orientation; length is copied unchanged.
		foreach (BuildingPierDataInfoDockingLocation buildingPierDataInfoDockingLocation in this.GetInfo<BuildingPierDataInfo>().dockingLocations)
		{
			FloorIntVector2 offset = buildingPierDataInfoDockingLocation.coord;
			if (this.building.isFlipped)
			{
				offset = FloorIntVector2.Flip(offset);
			}
			offset = FloorIntVector2.Rotate(offset, this.building.occupierData.rotation);
			FloorTileLayer topWaterLayer = Game.instance.floorData.GetTopWaterLayer(this.building.occupierData.mainBaseLayer.coord + offset);
			FloorIntVector2 direction = buildingPierDataInfoDockingLocation.direction;
			if (this.building.isFlipped)
			{
				direction = FloorIntVector2.Flip(direction);
			}
			direction = FloorIntVector2.Rotate(direction, this.building.occupierData.rotation);
			this.dockingLocations.Add(new BuildingPierDataDockingLocation
			{
				layer = topWaterLayer,
				direction = direction,
				length = buildingPierDataInfoDockingLocation.length
			});
		}
	}

	/// <summary>
	/// The visual docking layer is the top water layer at its offset, but the loading layer must be
	/// a PIER layer at its offset and can be null when none is there.
	/// </summary>
	public void OnBuildingAdded()
	{
		FloorIntVector2 visualDockingOffset = this.GetInfo<BuildingPierDataInfo>().visualDockingOffset;
		if (this.building.isFlipped)
		{
			visualDockingOffset = FloorIntVector2.Flip(visualDockingOffset);
		}
		visualDockingOffset = FloorIntVector2.Rotate(visualDockingOffset, this.building.occupierData.rotation);
		this.visualDockingLayer = Game.instance.floorData.GetTopWaterLayer(this.building.occupierData.mainBaseLayer.coord + visualDockingOffset);
		visualDockingOffset = this.GetInfo<BuildingPierDataInfo>().visualPierLoadingOffset;
		if (this.building.isFlipped)
		{
			visualDockingOffset = FloorIntVector2.Flip(visualDockingOffset);
		}
		visualDockingOffset = FloorIntVector2.Rotate(visualDockingOffset, this.building.occupierData.rotation);
		this.visualPierLoadingLayer = Game.instance.floorData.GetFloorTileLayerByType(this.building.occupierData.mainBaseLayer.coord + visualDockingOffset, FloorTileLayer.Type.PIER);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		this.building = (entity as Building);
		// Each docking location resolves its own layer and assigned boat before the pier's own
		// collections are rebuilt.
		foreach (BuildingPierDataDockingLocation buildingPierDataDockingLocation in this.dockingLocations)
		{
			buildingPierDataDockingLocation.OnPostDeserialise();
		}
		this.dockedBoats.Clear();
		// Boats that no longer exist are dropped. Walking the uid array backwards adds boats in
		// reverse of their saved order.
		int i = this.ppDockedBoatUIds.Length;
		while (i-- > 0)
		{
			Boat entityByUId = Game.instance.GetEntityByUId<Boat>(this.ppDockedBoatUIds[i]);
			if (entityByUId != null)
			{
				this.dockedBoats.Add(entityByUId);
			}
		}
		this.expectedBoats.Clear();
		i = this.ppExpectedBoatUIds.Length;
		while (i-- > 0)
		{
			Boat entityByUId2 = Game.instance.GetEntityByUId<Boat>(this.ppExpectedBoatUIds[i]);
			if (entityByUId2 != null)
			{
				this.expectedBoats.Add(entityByUId2);
				// Event handlers are not saved, so each expected boat is subscribed again here.
				// Docked boats get no subscription.
				entityByUId2.onDestroyed += new Action<Entity>(this.Boat_onDestroyed);
			}
		}
		foreach (KeyValuePair<StorageBlockRef, List<FloorTileLayerRef>> keyValuePair in this.ppDockedStorageBlockPierLayersRefsDict)
		{
			StorageBlock key = Game.instance.GetEntityByUId<Boat>(keyValuePair.Key.entityUId).FindStorageBlockByRef(keyValuePair.Key);
			this.dockedStorageBlockPierLayersDict[key] = new List<FloorTileLayer>();
			for (int j = 0; j < keyValuePair.Value.Count; j++)
			{
				this.dockedStorageBlockPierLayersDict[key].Add(Game.instance.floorData.GetFloorTileLayerByRef(keyValuePair.Value[j]));
			}
		}
		// Rebuilds the live set and dictionaries from the decoded refs; occupier entries whose
		// boat no longer exists are skipped.
		foreach (FloorTileLayerRef floorTileLayerRef in this.ppPierDockingLayerRefsHash)
		{
			this.pierDockingLayersHash.Add(floorTileLayerRef.GetLayer());
		}
		foreach (KeyValuePair<FloorTileLayerRef, int> keyValuePair2 in this.ppPierDockingLayerOccupierUIdsDict)
		{
			Boat entityByUId3 = Game.instance.GetEntityByUId<Boat>(keyValuePair2.Value);
			if (entityByUId3 != null)
			{
				this.pierDockingLayerOccupierDict.Add(keyValuePair2.Key.GetLayer(), entityByUId3);
			}
		}
		// A single main docking layer read from a bundle in the older range is folded into the
		// list form used now.
		if (this.zzz_ppMainDockingLayerRef != null)
		{
			this.ppMainDockingLayerRefs.Add(this.zzz_ppMainDockingLayerRef);
		}
		foreach (FloorTileLayerRef floorTileLayerRef2 in this.ppMainDockingLayerRefs)
		{
			this.mainDockingLayers.Add(floorTileLayerRef2.GetLayer());
		}
		// A save without a visual ref recomputes the layer from the info offset, the same way
		// OnBuildingAdded does.
		if (this.ppVisualDockingLayerRef != null)
		{
			this.visualDockingLayer = this.ppVisualDockingLayerRef.GetLayer();
		}
		else
		{
			FloorIntVector2 visualDockingOffset = this.GetInfo<BuildingPierDataInfo>().visualDockingOffset;
			if (this.building.isFlipped)
			{
				visualDockingOffset = FloorIntVector2.Flip(visualDockingOffset);
			}
			visualDockingOffset = FloorIntVector2.Rotate(visualDockingOffset, this.building.occupierData.rotation);
			this.visualDockingLayer = Game.instance.floorData.GetTopWaterLayer(this.building.occupierData.mainBaseLayer.coord + visualDockingOffset);
		}
		if (this.ppVisualPierLoadingLayerRef != null)
		{
			this.visualPierLoadingLayer = this.ppVisualPierLoadingLayerRef.GetLayer();
			return;
		}
		FloorIntVector2 visualPierLoadingOffset = this.GetInfo<BuildingPierDataInfo>().visualPierLoadingOffset;
		if (this.building.isFlipped)
		{
			visualPierLoadingOffset = FloorIntVector2.Flip(visualPierLoadingOffset);
		}
		visualPierLoadingOffset = FloorIntVector2.Rotate(visualPierLoadingOffset, this.building.occupierData.rotation);
		this.visualPierLoadingLayer = Game.instance.floorData.GetFloorTileLayerByType(this.building.occupierData.mainBaseLayer.coord + visualPierLoadingOffset, FloorTileLayer.Type.PIER);
	}

	/// <summary>
	/// Destroying runs the same clearing as losing the building.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		this.OnLose();
	}

	/// <summary>
	/// This override clears only occupancy, block-to-pier mappings and the dockable set. It leaves
	/// dockedBoats, expectedBoats, assigned docking locations and boat event subscriptions in
	/// place.
	/// </summary>
	public override void OnLose()
	{
		base.OnLose();
		this.dockedStorageBlockPierLayersDict.Clear();
		this.pierDockingLayerOccupierDict.Clear();
		this.pierDockingLayersHash.Clear();
	}

	/// <summary>
	/// Rebuilds the dockable water layers from scratch, starting from the tiles around each
	/// structure of the building. A neighbour counts if it has water, has no pier layer, and its
	/// top solid layer is below water with no occupier or this building as occupier. A tile next to
	/// two structures is kept once, because the set ignores duplicates.
	/// </summary>
	public void RecalculateDockingLayers()
	{
		this.pierDockingLayersHash.Clear();
		int structureIndex = this.building.structuresData.structures.Count;
		while (structureIndex-- > 0)
		{
			Structure structure = this.building.structuresData.structures[structureIndex];
			List<FloorTile> neighbouringFloorTiles = Game.instance.floorData.GetNeighbouringFloorTiles(structure.occupierData.mainBaseLayer.parentTile);
			int tileIndex = neighbouringFloorTiles.Count;
			while (tileIndex-- > 0)
			{
				FloorTile floorTile = neighbouringFloorTiles[tileIndex];
				FloorTileLayer tileLayer;
				if (floorTile.TryGetLayer(FloorTileLayer.Type.WATER, out tileLayer) && !floorTile.HasLayer(FloorTileLayer.Type.PIER))
				{
					FloorTileLayer topSolidLayer = floorTile.GetTopSolidLayer();
					if (topSolidLayer.IsBelowWater() && (topSolidLayer.occupier == null || topSolidLayer.occupier == this.building))
					{
						this.pierDockingLayersHash.Add(tileLayer);
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces the set with the given layers as they are, without the tile checks
	/// RecalculateDockingLayers applies.
	/// </summary>
	public void PrepopulateDockingLayers(List<FloorTileLayer> prePopLayers)
	{
		this.pierDockingLayersHash.Clear();
		int i = prePopLayers.Count;
		while (i-- > 0)
		{
			this.pierDockingLayersHash.Add(prePopLayers[i]);
		}
	}

	public FloorTileLayer GetVisualDockingLayer()
	{
		return this.visualDockingLayer;
	}

	public FloorTileLayer GetVisualPierLoadingLayer()
	{
		return this.visualPierLoadingLayer;
	}

	/// <summary>
	/// Picks a free spot and appends the tiles the boat will cover to the caller's list, which is
	/// not cleared first. Without docking locations it takes the first main docking layer that has
	/// no occupier. With them it takes the first location with no assigned boat. When nothing is
	/// free it returns false and the list is left untouched.
	/// </summary>
	public bool FindDockingLayersForBoat(out FloorTileLayer resultMainDockingLayer, out FloorIntVector2 resultMainDockingRotation, out BuildingPierDataDockingLocation resultDockingLocation, List<FloorTileLayer> resultAllDockingLayers)
	{
		resultMainDockingLayer = null;
		resultMainDockingRotation = FloorIntVector2.ZERO;
		resultDockingLocation = null;
		if (this.dockingLocations == null || this.dockingLocations.Count == 0)
		{
			foreach (FloorTileLayer floorTileLayer in this.mainDockingLayers)
			{
				if (!this.pierDockingLayerOccupierDict.ContainsKey(floorTileLayer))
				{
					resultMainDockingLayer = floorTileLayer;
					break;
				}
			}
		}
		else
		{
			foreach (BuildingPierDataDockingLocation buildingPierDataDockingLocation in this.dockingLocations)
			{
				if (buildingPierDataDockingLocation.assignedBoat == null)
				{
					resultMainDockingLayer = buildingPierDataDockingLocation.layer;
					resultDockingLocation = buildingPierDataDockingLocation;
					break;
				}
			}
		}
		if (resultMainDockingLayer == null)
		{
			return false;
		}
		// Harbour takes the chosen layer and its rotated west and east neighbours, and the
		// rotation points from the first tile to the west neighbour. Harbour_Large takes the
		// chosen layer and three tiles stepping along rotated south, and the rotation points
		// opposite that step. Any other building type adds nothing here, yet still returns true
		// with the list as it was.
		if (this.dockingLocations == null || this.dockingLocations.Count == 0)
		{
			if (this.building.typeId == BuildingID.Harbour)
			{
				resultAllDockingLayers.Add(resultMainDockingLayer);
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultMainDockingLayer.coord + FloorIntVector2.Rotate(FloorIntVector2.WEST, this.building.occupierData.rotation)));
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultMainDockingLayer.coord + FloorIntVector2.Rotate(FloorIntVector2.EAST, this.building.occupierData.rotation)));
				resultMainDockingRotation = resultAllDockingLayers[1].coord - resultAllDockingLayers[0].coord;
			}
			else if (this.building.typeId == BuildingID.Harbour_Large)
			{
				resultAllDockingLayers.Add(resultMainDockingLayer);
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultMainDockingLayer.coord + FloorIntVector2.Rotate(FloorIntVector2.SOUTH, this.building.occupierData.rotation)));
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultMainDockingLayer.coord + FloorIntVector2.Rotate(FloorIntVector2.SOUTH, this.building.occupierData.rotation) * 2));
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultMainDockingLayer.coord + FloorIntVector2.Rotate(FloorIntVector2.SOUTH, this.building.occupierData.rotation) * 3));
				resultMainDockingRotation = resultAllDockingLayers[0].coord - resultAllDockingLayers[1].coord;
			}
		}
		else if (this.building.typeId == BuildingID.Harbour)
		{
			for (int i = 0; i < resultDockingLocation.length; i++)
			{
				Game.instance.floorData.GetTopWaterLayer(resultDockingLocation.layer.coord + resultDockingLocation.direction * i);
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultDockingLocation.layer.coord + resultDockingLocation.direction * i));
			}
			resultMainDockingLayer = resultAllDockingLayers[1];
			resultMainDockingRotation = resultDockingLocation.direction;
		}
		else if (this.building.typeId == BuildingID.Harbour_Large)
		{
			for (int j = 0; j < resultDockingLocation.length; j++)
			{
				Game.instance.floorData.GetTopWaterLayer(resultDockingLocation.layer.coord + resultDockingLocation.direction * j);
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultDockingLocation.layer.coord + resultDockingLocation.direction * j));
			}
			resultMainDockingLayer = resultAllDockingLayers[1];
			resultMainDockingRotation = resultDockingLocation.direction;
		}
		else
		{
			for (int k = 0; k < resultDockingLocation.length; k++)
			{
				Game.instance.floorData.GetTopWaterLayer(resultDockingLocation.layer.coord + resultDockingLocation.direction * k);
				resultAllDockingLayers.Add(Game.instance.floorData.GetTopWaterLayer(resultDockingLocation.layer.coord + resultDockingLocation.direction * k));
			}
			resultMainDockingLayer = resultAllDockingLayers[1];
			resultMainDockingRotation = resultDockingLocation.direction;
		}
		// The sort runs after the main layer was chosen, so callers get the tiles ordered by coord
		// uid, highest first, not in walking order. The main layer need not sit at index 1
		// afterwards.
		resultAllDockingLayers.Sort(delegate(FloorTileLayer layer1, FloorTileLayer layer2)
		{
			return layer2.coord.uid.CompareTo(layer1.coord.uid);
		});
		return true;
	}

	/// <summary>
	/// Borrows a pooled layer list for the call and releases it back to the pool afterwards.
	/// </summary>
	public bool ExpectBoat(Boat boat)
	{
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();
		bool result = this.ExpectBoat(boat, layerList);
		ReusableData.Release(layerList);
		return result;
	}

	/// <summary>
	/// On success every returned tile is marked as reserved by the boat, the chosen location is
	/// assigned, and the boat is given its main layer, rotation and tiles. The destroy handler is
	/// added only when the boat is new to expectedBoats, so a second call does not subscribe twice.
	/// A second call does reserve a second spot, because the first one is now taken.
	/// </summary>
	public bool ExpectBoat(Boat boat, List<FloorTileLayer> targetPierDockingLayers)
	{
		FloorTileLayer resultMainDockingLayer;
		FloorIntVector2 targetMainDockingRotation;
		BuildingPierDataDockingLocation buildingPierDataDockingLocation;
		if (this.FindDockingLayersForBoat(out resultMainDockingLayer, out targetMainDockingRotation, out buildingPierDataDockingLocation, targetPierDockingLayers))
		{
			int i = targetPierDockingLayers.Count;
			while (i-- > 0)
			{
				this.pierDockingLayerOccupierDict[targetPierDockingLayers[i]] = boat;
			}
			if (buildingPierDataDockingLocation != null)
			{
				buildingPierDataDockingLocation.assignedBoat = boat;
			}
			boat.SetTargetPierDockingLayers(resultMainDockingLayer, targetMainDockingRotation, targetPierDockingLayers);
			if (!this.expectedBoats.Contains(boat))
			{
				this.expectedBoats.Add(boat);
				boat.onDestroyed += new Action<Entity>(this.Boat_onDestroyed);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// When an expected boat is destroyed, its reservations are released.
	/// </summary>
	private void Boat_onDestroyed(Entity entity)
	{
		this.UnexpectBoat(entity as Boat);
	}

	/// <summary>
	/// Frees every tile and docking location the boat reserved and drops it from expectedBoats, but
	/// not from dockedBoats. Keys are gathered into a separate list first because a Dictionary
	/// cannot be changed while it is being enumerated.
	/// </summary>
	public void UnexpectBoat(Boat boat)
	{
		this.expectedBoats.Remove(boat);
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();
		foreach (KeyValuePair<FloorTileLayer, Boat> keyValuePair in this.pierDockingLayerOccupierDict)
		{
			if (keyValuePair.Value == boat)
			{
				layerList.Add(keyValuePair.Key);
			}
		}
		foreach (FloorTileLayer key in layerList)
		{
			this.pierDockingLayerOccupierDict.Remove(key);
		}
		ReusableData.Release(layerList);
		foreach (BuildingPierDataDockingLocation buildingPierDataDockingLocation in this.dockingLocations)
		{
			if (buildingPierDataDockingLocation.assignedBoat == boat)
			{
				buildingPierDataDockingLocation.assignedBoat = null;
			}
		}
		// Removing a handler that was never added leaves a C# event unchanged.
		boat.onDestroyed -= new Action<Entity>(this.Boat_onDestroyed);
	}

	/// <summary>
	/// Moves the boat from expected to docked. Its tile reservations and destroy subscription stay
	/// in place until UndockBoat or UnexpectBoat run. A boat docked twice appears twice in
	/// dockedBoats.
	/// </summary>
	public void DockBoat(Boat boat, bool isAssignStorage = true)
	{
		this.expectedBoats.Remove(boat);
		if (isAssignStorage)
		{
			// For each storage block, looks for the target tile whose offset from the boat's
			// current layer, rotated into the boat's frame, equals the block's coord. It then
			// records the PIER layers around that tile.
			int blockIndex = boat.storageData.storageBlocks.Count;
			while (blockIndex-- > 0)
			{
				StorageBlock storageBlock = boat.storageData.storageBlocks[blockIndex];
				FloorIntVector2 coord = storageBlock.coord;
				FloorIntVector2 dockingCoord = FloorIntVector2.ZERO;
				int index = boat.targetPierDockingLayers.Count;
				while (index-- > 0)
				{
					// times is the number of Rotate steps chosen from the boat's heading: EAST
					// gives 3, SOUTH 2, WEST 1 and any other heading 0. This puts tile offsets in
					// the same frame as the block's coord.
					int times = 0;
					if (boat.boatLocomotorData.direction == FloorIntVector2.EAST)
					{
						times = 3;
					}
					else if (boat.boatLocomotorData.direction == FloorIntVector2.SOUTH)
					{
						times = 2;
					}
					else if (boat.boatLocomotorData.direction == FloorIntVector2.WEST)
					{
						times = 1;
					}
					FloorIntVector2 relativeCoord = FloorIntVector2.Rotate(boat.targetPierDockingLayers[index].coord - boat.boatLocomotorData.currentLayer.coord, times);
					// If no tile matches, dockingCoord stays ZERO and the neighbour search below
					// runs around that zero coord.
					if (relativeCoord == coord)
					{
						dockingCoord = boat.targetPierDockingLayers[index].coord;
						break;
					}
				}
				// Docking again reuses the block's existing list after clearing it.
				if (this.dockedStorageBlockPierLayersDict.ContainsKey(storageBlock))
				{
					this.dockedStorageBlockPierLayersDict[storageBlock].Clear();
				}
				else
				{
					this.dockedStorageBlockPierLayersDict[storageBlock] = new List<FloorTileLayer>();
				}
				// Only neighbours that actually have a PIER layer are kept, so a block's list can
				// end up empty.
				List<FloorIntVector2> directions = FloorIntVector2.GetDirections();
				index = directions.Count;
				while (index-- > 0)
				{
					FloorTileLayer floorTileLayerByType = Game.instance.floorData.GetFloorTileLayerByType(dockingCoord + directions[index], FloorTileLayer.Type.PIER);
					if (floorTileLayerByType != null)
					{
						this.dockedStorageBlockPierLayersDict[storageBlock].Add(floorTileLayerByType);
					}
				}
			}
		}
		this.dockedBoats.Add(boat);
	}

	/// <summary>
	/// Removes the boat's block-to-pier mappings, frees the tiles and locations it reserved, and
	/// removes every copy of it from dockedBoats. It does not touch expectedBoats or the destroy
	/// subscription.
	/// </summary>
	public void UndockBoat(Boat boat)
	{
		if (boat.storageData != null)
		{
			int blockIndex = boat.storageData.storageBlocks.Count;
			while (blockIndex-- > 0)
			{
				this.dockedStorageBlockPierLayersDict.Remove(boat.storageData.storageBlocks[blockIndex]);
			}
		}
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();
		foreach (KeyValuePair<FloorTileLayer, Boat> keyValuePair in this.pierDockingLayerOccupierDict)
		{
			if (keyValuePair.Value == boat)
			{
				layerList.Add(keyValuePair.Key);
			}
		}
		int i = layerList.Count;
		while (i-- > 0)
		{
			this.pierDockingLayerOccupierDict.Remove(layerList[i]);
		}
		ReusableData.Release(layerList);
		foreach (BuildingPierDataDockingLocation buildingPierDataDockingLocation in this.dockingLocations)
		{
			if (buildingPierDataDockingLocation.assignedBoat == boat)
			{
				buildingPierDataDockingLocation.assignedBoat = null;
			}
		}
		i = this.dockedBoats.Count;
		while (i-- > 0)
		{
			if (this.dockedBoats[i] == boat)
			{
				this.dockedBoats.RemoveAt(i);
			}
		}
	}

	public List<FloorTileLayer> GetAdjacentPierLayers(StorageBlock storageBlock)
	{
		// The Dictionary indexer throws KeyNotFoundException for a block that was never docked
		// with storage assignment or has since been undocked.
		return this.dockedStorageBlockPierLayersDict[storageBlock];
	}

	/// <summary>
	/// The write order here must match the read order in Deserialise, and base data comes last. The
	/// single legacy main layer and rotation are never written; they are only read from older
	/// bundles.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeEntities<Boat>(this.dockedBoats, buffer, offset);
		offset = DataEncoder.EncodeEntities<Boat>(this.expectedBoats, buffer, offset);
		offset = DataEncoder.Encode(this.pierDockingLayersHash, buffer, offset);
		offset = DataEncoder.EncodeEntityDict<Boat>(this.pierDockingLayerOccupierDict, buffer, offset);
		offset = DataEncoder.Encode(this.dockedStorageBlockPierLayersDict, buffer, offset);
		offset = DataEncoder.EncodeObj((this.visualDockingLayer != null) ? this.visualDockingLayer.GetRef() : null, buffer, offset);
		offset = DataEncoder.EncodeObj((this.visualPierLoadingLayer != null) ? this.visualPierLoadingLayer.GetRef() : null, buffer, offset);
		offset = DataEncoder.Encode(this.mainDockingLayers, buffer, offset);
		offset = DataEncoder.EncodeList<FloorIntVector2>(this.mainDockingRotations, buffer, offset);
		offset = DataEncoder.EncodeList<BuildingPierDataDockingLocation>(this.dockingLocations, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads uids and refs into pp fields because the boats and layers they name may not exist
		// yet; OnPostDeserialise resolves them later.
		offset = DataEncoder.DecodeEntities(out this.ppDockedBoatUIds, buffer, offset);
		offset = DataEncoder.DecodeEntities(out this.ppExpectedBoatUIds, buffer, offset);
		offset = DataEncoder.Decode(out this.ppPierDockingLayerRefsHash, buffer, offset);
		offset = DataEncoder.DecodeEntityDict(out this.ppPierDockingLayerOccupierUIdsDict, buffer, offset);
		offset = DataEncoder.Decode(out this.ppDockedStorageBlockPierLayersRefsDict, buffer, offset);
		// Bundles in this range stored one main docking layer and rotation. They are read into the
		// zzz fields and merged into the list in OnPostDeserialise.
		if (Game.instance.currentBundleVersion >= 0x10B && Game.instance.currentBundleVersion < 0x21A)
		{
			offset = DataEncoder.DecodeFloorTileLayer(out this.zzz_ppMainDockingLayerRef, buffer, offset);
			offset = DataEncoder.Decode(out this.zzz_mainDockingRotation, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 0x21A)
		{
			offset = DataEncoder.DecodeObj<FloorTileLayerRef>(out this.ppVisualDockingLayerRef, buffer, offset);
			if (Game.instance.currentBundleVersion >= 0x277)
			{
				offset = DataEncoder.DecodeObj<FloorTileLayerRef>(out this.ppVisualPierLoadingLayerRef, buffer, offset);
			}
			offset = DataEncoder.Decode(out this.ppMainDockingLayerRefs, buffer, offset);
			offset = DataEncoder.DecodeList<FloorIntVector2>(out this.mainDockingRotations, buffer, offset);
		}
		// For older bundles dockingLocations keeps the list it was created with, so those saves
		// use the mainDockingLayers path in FindDockingLayersForBoat.
		if (Game.instance.currentBundleVersion >= 0x406)
		{
			offset = DataEncoder.DecodeList<BuildingPierDataDockingLocation>(out this.dockingLocations, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}

	/// <summary>
	/// Has no initialiser, so Deserialise must fill it before OnPostDeserialise reads its Length.
	/// </summary>
	private int[] ppDockedBoatUIds;

	public List<Boat> dockedBoats = new List<Boat>();

	public List<Boat> expectedBoats = new List<Boat>();

	private int[] ppExpectedBoatUIds = new int[0];

	/// <summary>
	/// Water layers next to the pier's structures where boats may dock; filled by
	/// RecalculateDockingLayers or PrepopulateDockingLayers.
	/// </summary>
	private HashSet<FloorTileLayer> pierDockingLayersHash = new HashSet<FloorTileLayer>();

	private HashSet<FloorTileLayerRef> ppPierDockingLayerRefsHash = new HashSet<FloorTileLayerRef>();

	/// <summary>
	/// Maps each reserved tile to its boat. ExpectBoat fills it, and UnexpectBoat and UndockBoat
	/// clear one boat's entries at a time.
	/// </summary>
	private Dictionary<FloorTileLayer, Boat> pierDockingLayerOccupierDict = new Dictionary<FloorTileLayer, Boat>();

	private Dictionary<FloorTileLayerRef, int> ppPierDockingLayerOccupierUIdsDict = new Dictionary<FloorTileLayerRef, int>();

	/// <summary>
	/// For each docked storage block, the PIER layers around its docking tile;
	/// GetAdjacentPierLayers reads from it.
	/// </summary>
	private Dictionary<StorageBlock, List<FloorTileLayer>> dockedStorageBlockPierLayersDict = new Dictionary<StorageBlock, List<FloorTileLayer>>();

	private Dictionary<StorageBlockRef, List<FloorTileLayerRef>> ppDockedStorageBlockPierLayersRefsDict = new Dictionary<StorageBlockRef, List<FloorTileLayerRef>>();

	/// <summary>
	/// Only filled from bundles in the older version range.
	/// </summary>
	private FloorTileLayerRef zzz_ppMainDockingLayerRef;

	private FloorIntVector2 zzz_mainDockingRotation;

	/// <summary>
	/// Candidate tiles used when there are no docking locations. OnCreation and OnPostDeserialise
	/// both append to this list and neither clears it.
	/// </summary>
	private List<FloorTileLayer> mainDockingLayers = new List<FloorTileLayer>();

	private FloorTileLayer visualDockingLayer;

	private FloorTileLayer visualPierLoadingLayer;

	private FloorTileLayerRef ppVisualDockingLayerRef;

	private FloorTileLayerRef ppVisualPierLoadingLayerRef;

	private List<FloorTileLayerRef> ppMainDockingLayerRefs = new List<FloorTileLayerRef>();

	private List<FloorIntVector2> mainDockingRotations = new List<FloorIntVector2>();

	public List<BuildingPierDataDockingLocation> dockingLocations = new List<BuildingPierDataDockingLocation>();

	/// <summary>
	/// Owning building, set in OnCreation and OnPostDeserialise; the flip and rotation come from
	/// it.
	/// </summary>
	private Building building;
}
