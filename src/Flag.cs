/*
 * Models a waypoint on a floor tile layer: it stores items, links roads to neighbouring flags,
 * holds incoming and outgoing transport connections and a set of owner buildings, and applies
 * per-item transport rules. OnCreation registers a new flag with its layer and owner. Deserialise
 * instead reads connection and building UIds into the pp arrays, and OnPostDeserialise must run
 * afterwards to turn them into objects. Storage add and remove events drive routing: an added item
 * is routed at once, and freed space wakes the best waiting carrier or building. Rule edits
 * rewrite four item sets, refresh two cached answer hashes, and then notify the owner and
 * listeners.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Flag : Entity
{
	/// <summary>
	/// Raised at the end of AddRoad. RemoveRoad and the transport connection methods do not raise
	/// it.
	/// </summary>
	public event Action<Flag> onTransportConnectionsUpdated;

	/// <summary>
	/// Raised by OnTransportRulesUpdated after every single or bulk rule change.
	/// </summary>
	public event Action<Flag> onTransportRulesUpdated;

	/// <summary>
	/// Exposes typeId to the base class as a byte. The value round-trips only while FlagID values
	/// fit in a byte.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return (byte)this.typeId;
		}
		set
		{
			this.typeId = (FlagID)value;
		}
	}

	/// <summary>
	/// The true passed to SetFlag and OnAddFlag marks a fresh placement. OnPostDeserialise passes
	/// false when it re-registers a flag that was loaded. The base OnCreation runs last, after the
	/// storage, occupier and layer link are all in place.
	/// </summary>
	public void OnCreation(Player owner, FloorTileLayer layer)
	{
		this.CreateDataComponent(new FlagLifetimeStatsData());
		this.SetOwner(owner);
		this.SetOccupier(FloorTileLayer.OccupierType.HARD, layer, layer.coord, FloorIntVector2.DEFAULT_ROTATION, null, null);
		this.CreateStorage();
		this.layer = layer;
		layer.SetFlag(this, true);
		owner.OnAddFlag(this, true);
		base.OnCreation();
	}

	/// <summary>
	/// Builds a preview flag for the local player. It gets no storage, occupier or layer link. Its
	/// uid counts down from UID_TEMP_END_FLAG, so offset 0 gives the constant and offset 2 gives
	/// the constant minus 2, and several temporary flags can exist with distinct uids.
	/// </summary>
	public void OnTempCreation(int uidOffset = 0)
	{
		this.uid = Flag.UID_TEMP_END_FLAG - uidOffset;
		this.state = Flag.State.TEMPORARY;
		this.CreateDataComponent(new EntityTemporaryOccupierData());
		this.SetOwner(Player.me);
	}

	/// <summary>
	/// storageData must already exist here, since both handlers are attached to it.
	/// </summary>
	protected override void OnCacheAndListeners()
	{
		base.OnCacheAndListeners();
		this.storageData.onAddItem += this.StorageData_onAddItem;
		this.storageData.onRemoveItem += this.StorageData_onRemoveItem;
	}

	/// <summary>
	/// Turns the UIds read by Deserialise into live objects, then re-registers the flag with its
	/// owner and layer without treating it as a new placement.
	/// </summary>
	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		this.ownerData.owner.OnAddFlag(this, false);
		this.occupierData.mainBaseLayer.SetFlag(this, false);
		// Only saves in the older format fill this list. Each connection is finished and handed to
		// the owner, which lets the UId lookups below find it.
		foreach (TransportConnection transportConnection in this.zzz_oldTransportConnections)
		{
			transportConnection.OnPostDeserialise(true);
			this.ownerData.owner.OnCreateTransportConnection(transportConnection);
		}
		// UIds with no matching connection in the owner are skipped, not kept as null entries.
		foreach (int transportConnectionId in this.ppOutgoingTransportConnectionUIds)
		{
			TransportConnection transportConnection2 = this.ownerData.owner.GetTransportConnection(transportConnectionId);
			if (transportConnection2 != null)
			{
				this.outgoingTransportConnections.Add(transportConnection2);
			}
		}
		foreach (int transportConnectionId2 in this.ppIncomingTransportConnectionUIds)
		{
			TransportConnection transportConnection3 = this.ownerData.owner.GetTransportConnection(transportConnectionId2);
			if (transportConnection3 != null)
			{
				this.incomingTransportConnections.Add(transportConnection3);
			}
		}
		// Saves older than the owner-building field leave this array null.
		if (this.ppOwnerBuildingUIds != null)
		{
			foreach (int uid in this.ppOwnerBuildingUIds)
			{
				Building byUId = Game.instance.GetEntityByUId<Building>(uid);
				// The hash Add returns false for a building already present, so the list and the
				// transport list get no duplicates.
				if (byUId != null && this.ownerBuildingsHash.Add(byUId))
				{
					this.ownerBuildings.Add(byUId);
					if (byUId.IsTransportBuilding())
					{
						this.ownerTransportBuildings.Add(byUId);
					}
				}
			}
		}
		// Strips the all-items marker from a loaded full whitelist. If nothing else was in the
		// set, the whitelist becomes null, which means there is no whitelist at all. The && chain
		// makes sure it is nulled only when the marker was present.
		if (this.allowedFullItemTypeIds != null && this.allowedFullItemTypeIds.Remove(ItemID._ALL_ITEMS) && this.allowedFullItemTypeIds.Count == 0)
		{
			this.allowedFullItemTypeIds = null;
		}
	}

	protected override void OnDestroy()
	{
		// Each road is taken off the list before DestroyLandRoute is called, so this loop ends
		// even if the destroy call leaves this list untouched.
		while (this.connectedRoads.Count > 0)
		{
			LandRoute doomedLandRoute = this.connectedRoads[0];
			this.connectedRoads.RemoveAt(0);
			Game.instance.DestroyLandRoute(doomedLandRoute, true, false);
		}
		this.connectedLandRouteDict.Clear();
		// This loop does not remove entries itself. It ends only because DestroyLandRoute takes
		// each road out of the layer's roads list.
		while (this.occupierData.mainBaseLayer.roads.Count > 0)
		{
			LandRoute doomedLandRoute2 = this.occupierData.mainBaseLayer.roads[0];
			Game.instance.DestroyLandRoute(doomedLandRoute2, true, false);
		}
		// Both loops walk from the end, so entries removed during destruction do not shift entries
		// not yet visited. The Clear calls afterwards empty whatever remains.
		int i = this.outgoingTransportConnections.Count;
		while (i-- > 0)
		{
			this.ownerData.owner.DestroyTransportConnection(this.outgoingTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
		}
		this.outgoingTransportConnections.Clear();
		i = this.incomingTransportConnections.Count;
		while (i-- > 0)
		{
			this.ownerData.owner.DestroyTransportConnection(this.incomingTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
		}
		this.incomingTransportConnections.Clear();
		// The layer is unset and refreshed only after every road and connection is gone. The owner
		// is told, and the base teardown runs, last of all.
		this.layer.UnsetFlag();
		this.layer.RefreshLandRoute(null, false);
		this.ownerData.owner.OnDestroyFlag(this);
		base.OnDestroy();
	}

	/// <summary>
	/// Only DEFAULT flags re-render their stored items. Temporary and placeholder flags render just
	/// themselves. Each item replays its add-to-storage event at its current slot so it shows in
	/// place.
	/// </summary>
	public override bool CreateRender()
	{
		if (base.CreateRender())
		{
			if (this.state == Flag.State.DEFAULT)
			{
				// tempItems is a shared buffer, so it is cleared before it is filled.
				ReusableData.tempItems.Clear();
				this.storageData.GetAllStoredItems(ReusableData.tempItems);
				int i = ReusableData.tempItems.Count;
				while (i-- > 0)
				{
					Item item = ReusableData.tempItems[i];
					item.CreateRender();
					item.AddItemAddedToStorageEvent(item.currentStorageLocation);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false with a reason code. Owners with free road post placement skip the headquarters
	/// and colony harbour checks, but the tile-ownership check applies to every owner.
	/// </summary>
	public override bool CanRemove(out ValidityResultType resultType)
	{
		resultType = ValidityResultType.None;
		if (!this.ownerData.owner.hasFreeRoadPostPlacement)
		{
			if (this.ownerBuildingsHash.Contains(ownerData.owner.headquarters))
			{
				resultType = ValidityResultType.CantDestroy_HQFlag;
				return false;
			}
			foreach (Building building in this.ownerBuildings)
			{
				// A harbour flag blocks removal when its tile is on a different land mass from the
				// headquarters tile, which marks a colony's only sea link.
				if (building.typeId.IsHarbour() && this.occupierData.mainBaseLayer.parentTile.landMassId != this.ownerData.owner.headquarters.occupierData.mainBaseLayer.parentTile.landMassId)
				{
					resultType = ValidityResultType.CantDestroy_ColonyHarbourFlag;
					return false;
				}
			}
		}
		if (this.occupierData.mainBaseLayer.parentTile.owner != this.ownerData.owner)
		{
			resultType = ValidityResultType.CantDestroy_NotOwned;
			return false;
		}
		return true;
	}

	/// <summary>
	/// The hash is the duplicate guard. ownerBuildings, ownerBuildingsHash and
	/// ownerTransportBuildings are kept in step by this method and RemoveOwnerBuilding.
	/// </summary>
	public void AddOwnerBuilding(Building building)
	{
		if (this.ownerBuildingsHash.Add(building))
		{
			this.ownerBuildings.Add(building);
			if (building.IsTransportBuilding())
			{
				this.ownerTransportBuildings.Add(building);
			}
		}
	}

	/// <summary>
	/// Does nothing unless the building was registered. After unlinking it, every unassigned stored
	/// item is routed again from this flag, and outgoing building-flag connections that end at the
	/// removed building are destroyed.
	/// </summary>
	public void RemoveOwnerBuilding(Building doomedBuilding)
	{
		if (this.ownerBuildingsHash.Remove(doomedBuilding))
		{
			this.ownerBuildings.Remove(doomedBuilding);
			if (doomedBuilding.IsTransportBuilding())
			{
				this.ownerTransportBuildings.Remove(doomedBuilding);
			}
			List<Item> itemList = ReusableData.GetItemList();
			this.storageData.GetUnassignedItems(itemList);
			int i = itemList.Count;
			while (i-- > 0)
			{
				itemList[i].RefreshRoute(this, null, null, this);
			}
			// The pooled list must be released after use. Both methods that borrow one here
			// release it before they return.
			ReusableData.Release(itemList);
			i = this.outgoingTransportConnections.Count;
			while (i-- > 0)
			{
				TransportConnection transportConnection = this.outgoingTransportConnections[i];
				if (transportConnection.type == TransportConnection.Type.BUILDING_FLAG && transportConnection.GetEndBuilding() == doomedBuilding)
				{
					this.ownerData.owner.DestroyTransportConnection(transportConnection, TransportConnectionRemovalSource.FLAG);
				}
			}
		}
	}

	public void OnDestroyBuilding(Building building)
	{
		this.RemoveOwnerBuilding(building);
		this.layer.RefreshLandRoute(null, false);
	}

	/// <summary>
	/// connectedLandRouteDict groups roads by the flag at their far end, so two parallel roads to
	/// the same neighbour share one list. If the far flag is null, the road is only logged: it
	/// stays in connectedRoads but gets no entry in the dictionary.
	/// </summary>
	public void AddRoad(LandRoute road, RoadConnection outgoingRoadConnection, RoadConnection incomingRoadConnection)
	{
		this.connectedRoads.Add(road);
		Flag oppositeFlag = road.GetOppositeFlag(this);
		if (oppositeFlag != null)
		{
			List<LandRoute> list;
			if (this.connectedLandRouteDict.TryGetValue(oppositeFlag, out list))
			{
				list.Add(road);
			}
			else
			{
				this.connectedLandRouteDict.Add(oppositeFlag, new List<LandRoute>
				{
					road
				});
			}
		}
		else
		{
			UnityEngine.Debug.Log("OH NO - oppFlag is null for road:" + road);
		}
		if (this.onTransportConnectionsUpdated != null)
		{
			this.onTransportConnectionsUpdated(this);
		}
	}

	/// <summary>
	/// Returns the live list, so any change a caller makes alters this flag's roads.
	/// </summary>
	public List<LandRoute> GetRoads()
	{
		return this.connectedRoads;
	}

	/// <summary>
	/// When the last listed road goes and CanRemove allows it, the flag destroys itself. The
	/// connection and item steps below run in every case, even when the road was not in
	/// connectedRoads or the flag has just been destroyed.
	/// </summary>
	public void RemoveRoad(LandRoute doomedRoad)
	{
		if (this.connectedRoads.Contains(doomedRoad))
		{
			this.connectedRoads.Remove(doomedRoad);
			Flag oppositeFlag = doomedRoad.GetOppositeFlag(this);
			if (oppositeFlag != null)
			{
				List<LandRoute> list;
				if (this.connectedLandRouteDict.TryGetValue(oppositeFlag, out list))
				{
					list.Remove(doomedRoad);
					if (list.Count == 0)
					{
						this.connectedLandRouteDict.Remove(oppositeFlag);
					}
				}
			}
			ValidityResultType validityResultType;
			if (this.connectedRoads.Count == 0 && this.CanRemove(out validityResultType))
			{
				Game.instance.DestroyFlag(this);
			}
		}
		// Destroys only the road connections that travel over the removed road. Connections of
		// other types are kept.
		int i = this.outgoingTransportConnections.Count;
		while (i-- > 0)
		{
			TransportConnection transportConnection = this.outgoingTransportConnections[i];
			if (transportConnection is RoadConnection && (transportConnection as RoadConnection).road == doomedRoad)
			{
				this.ownerData.owner.DestroyTransportConnection(this.outgoingTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
			}
		}
		i = this.incomingTransportConnections.Count;
		while (i-- > 0)
		{
			TransportConnection transportConnection2 = this.incomingTransportConnections[i];
			if (transportConnection2 is RoadConnection && (transportConnection2 as RoadConnection).road == doomedRoad)
			{
				this.ownerData.owner.DestroyTransportConnection(this.incomingTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
			}
		}
		List<Item> itemList = ReusableData.GetItemList();
		this.storageData.GetAllStoredItems(itemList);
		i = itemList.Count;
		while (i-- > 0)
		{
			Item item = itemList[i];
			// Re-routes every stored item whose next hop ends at the far flag of the removed road,
			// whether or not a unit is assigned to it.
			if (item.nextTransportConnection != null && item.nextTransportConnection.GetEndFlag() == doomedRoad.GetOppositeFlag(this))
			{
				item.RefreshRoute(this, null, null, this);
			}
		}
		ReusableData.Release(itemList);
	}

	/// <summary>
	/// Returns null when no road leads to otherFlag. With more than one road, it sorts the shared
	/// dictionary list in place by layer count. For example, roads of 5 and 3 layers return the
	/// 3-layer road and leave it first in the list.
	/// </summary>
	public LandRoute GetShortestRoadToOtherFlag(Flag otherFlag)
	{
		List<LandRoute> list;
		if (this.connectedLandRouteDict.TryGetValue(otherFlag, out list))
		{
			if (list.Count == 1)
			{
				return list[0];
			}
			if (list.Count > 1)
			{
				list.Sort((LandRoute p1, LandRoute p2) => p1.layers.Count.CompareTo(p2.layers.Count));
				return list[0];
			}
		}
		return null;
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException when no road leads to searchFlag, so
	/// callers must pass a flag that is directly connected.
	/// </summary>
	public List<LandRoute> GetRoadsByFlag(Flag searchFlag)
	{
		return this.connectedLandRouteDict[searchFlag];
	}

	/// <summary>
	/// Every item that enters storage is routed at once, with this flag as both origin and current
	/// position.
	/// </summary>
	private void StorageData_onAddItem(EntityStorageData storageData, Item item)
	{
		item.RefreshRoute(this, null, null, this);
	}

	/// <summary>
	/// Items already assigned to a unit keep their route. Only free items are routed again.
	/// </summary>
	public void RefreshAllItemRoutes()
	{
		List<Item> itemList = ReusableData.GetItemList();
		this.storageData.GetAllStoredItems(itemList);
		int i = itemList.Count;
		while (i-- > 0)
		{
			Item item = itemList[i];
			if (item.assignedUnit == null)
			{
				item.RefreshRoute(this, null, null, this);
			}
		}
		ReusableData.Release(itemList);
	}

	public void ForceAlert(Item item)
	{
		this.AlertCarrierToJob(item);
	}

	/// <summary>
	/// Requires the item to have a next connection that ends at a directly connected flag. If there
	/// is exactly one road and it has a unit, that unit is told even when it is busy. Otherwise a
	/// copy of the list is filtered to roads with an available carrier, so the shared dictionary
	/// list is not changed.
	/// </summary>
	public void AlertCarrierToJob(Item item)
	{
		List<LandRoute> roadsByFlag = this.GetRoadsByFlag(item.nextTransportConnection.GetEndFlag());
		if (roadsByFlag.Count == 1 && roadsByFlag[0].unit != null)
		{
			roadsByFlag[0].unit.OnNewCarrierJobItem(item, this);
			return;
		}
		roadsByFlag = new List<LandRoute>(roadsByFlag);
		int i = roadsByFlag.Count;
		while (i-- > 0)
		{
			if (roadsByFlag[i].unit == null || !roadsByFlag[i].unit.IsCarrierAvailableForItemJob(this))
			{
				roadsByFlag.RemoveAt(i);
			}
		}
		if (roadsByFlag.Count == 1)
		{
			roadsByFlag[0].unit.OnNewCarrierJobItem(item, this);
			return;
		}
		if (roadsByFlag.Count > 1)
		{
			// Picks the shortest road, then the lowest uid. For example, road A with 6 tiles and
			// uid 9 and road B with 6 tiles and uid 4 give B. If no carrier is available, nobody
			// is alerted.
			roadsByFlag.Sort((LandRoute p1, LandRoute p2) => (p1.layerTileCount != p2.layerTileCount) ? p1.layerTileCount.CompareTo(p2.layerTileCount) : p1.uid.CompareTo(p2.uid));
			roadsByFlag[0].unit.OnNewCarrierJobItem(item, this);
		}
	}

	/// <summary>
	/// Candidates are free items whose next hop ends at checkFlag and whose destination is not one
	/// of this flag's own buildings. Ordering: prioritised destination first, then the lower
	/// itemTransportPriorities value, then Construction demand, then the lower uid. For example,
	/// priorities 2 and 5 put the item with 2 first.
	/// </summary>
	public bool HasItemForFlag(Flag checkFlag, out Item matchItem)
	{
		ReusableData.tempItems.Clear();
		this.storageData.GetAllStoredItems(ReusableData.tempItems);
		List<Item> itemList = ReusableData.GetItemList();
		int count = ReusableData.tempItems.Count;
		for (int i = 0; i < count; i++)
		{
			Item item = ReusableData.tempItems[i];
			if (item.assignedUnit == null && item.nextTransportConnection != null && item.nextTransportConnection.GetEndFlag() == checkFlag && !this.ownerBuildingsHash.Contains(item.destinationBuilding))
			{
				itemList.Add(item);
			}
		}
		itemList.Sort((Item item1, Item item2) => {
			bool isItem1Prioritised = item1.destinationBuilding != null && item1.destinationBuilding.isPrioritised;
			bool isItem2Prioritised = item2.destinationBuilding != null && item2.destinationBuilding.isPrioritised;
			if (isItem1Prioritised != isItem2Prioritised)
			{
				if (isItem1Prioritised)
				{
					return -1;
				}
				if (isItem2Prioritised)
				{
					return 1;
				}
			}
			int item1Priority = this.ownerData.owner.itemTransportPriorities[item1.typeId];
			int item2Priority = this.ownerData.owner.itemTransportPriorities[item2.typeId];
			if (item1Priority > item2Priority)
			{
				return 1;
			}
			if (item1Priority < item2Priority)
			{
				return -1;
			}
			ItemDemandBase.SourceType sourceType = item1.demandSourceType;
			ItemDemandBase.SourceType sourceType2 = item2.demandSourceType;
			if (sourceType != sourceType2)
			{
				if (sourceType == ItemDemandBase.SourceType.Construction)
				{
					return -1;
				}
				if (sourceType2 == ItemDemandBase.SourceType.Construction)
				{
					return 1;
				}
			}
			return item1.uid.CompareTo(item2.uid);
		});
		if (itemList.Count > 0)
		{
			matchItem = itemList[0];
			ReusableData.Release(itemList);
			return true;
		}
		matchItem = null;
		ReusableData.Release(itemList);
		return false;
	}

	/// <summary>
	/// A whitelist counts as a rule whenever it is non-null, even if it is empty. This is why the
	/// code sets emptied whitelists to null.
	/// </summary>
	public bool HasAnyRule()
	{
		return this.bannedExceptStorageItemTypeIds.Count > 0 || this.bannedFullItemTypeIds.Count > 0 || this.allowedFullItemTypeIds != null || this.allowedOnlyStorageItemTypeIds != null;
	}

	/// <summary>
	/// The presence of any whitelist counts as a rule for every item type, whether or not that type
	/// is listed in it.
	/// </summary>
	public bool HasRuleFor(ItemID itemTypeId)
	{
		if (this.bannedExceptStorageItemTypeIds.Contains(itemTypeId) || this.bannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
		{
			return true;
		}
		if (this.bannedFullItemTypeIds.Contains(itemTypeId) || this.bannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
		{
			return true;
		}
		if (this.allowedFullItemTypeIds != null)
		{
			return true;
		}
		if (this.allowedOnlyStorageItemTypeIds != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans a snapshot of stored items. Free items with no next connection are destroyed along the
	/// way. An item matches when its next hop is a building or building-flag connection ending at
	/// checkBuilding.
	/// </summary>
	public bool HasItemForBuilding(Building checkBuilding, out Item foundItem)
	{
		ReusableData.tempItems.Clear();
		this.storageData.GetAllStoredItems(ReusableData.tempItems);
		int count = ReusableData.tempItems.Count;
		for (int i = 0; i < count; i++)
		{
			Item item = ReusableData.tempItems[i];
			if (item.assignedUnit == null)
			{
				if (item.nextTransportConnection == null)
				{
					Game.instance.DestroyItem(this.ownerData.owner, item, true);
				}
				else
				{
					Building building = null;
					if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING_FLAG)
					{
						building = item.nextTransportConnection.GetEndBuilding();
					}
					else if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING)
					{
						building = item.nextTransportConnection.GetEndBuilding();
					}
					if (building != null && building == checkBuilding)
					{
						// If the hop after that is sea or track, the item also needs space in the
						// building's outgoing transport storage. That space is allocated here.
						// When there is no room, the scan moves on to the next item.
						if (item.nextAfterTransportConnection != null)
						{
							if (item.nextAfterTransportConnection.type == TransportConnection.Type.SEA || item.nextAfterTransportConnection.type == TransportConnection.Type.TRACK)
							{
								BuildingStorageData transportOutgoingStorageData = building.transportOutgoingStorageData;
								if (!transportOutgoingStorageData.HasRoom())
								{
									continue;
								}
								foundItem = item;
								transportOutgoingStorageData.AllocateItem(foundItem, false, null, false);
								return true;
							}
						}
						foundItem = item;
						return true;
					}
				}
			}
		}
		foundItem = null;
		return false;
	}

	public bool HasBlockedUnit(Unit unit)
	{
		return this.blockedUnitUIdHash.Contains(unit.uid);
	}

	/// <summary>
	/// hasBlockedUnit caches whether the UId set is non-empty. Adding a unit twice, or removing one
	/// that is absent, leaves the set unchanged.
	/// </summary>
	public void UpdateBlockedUnit(Unit unit, bool isBlocked)
	{
		if (isBlocked)
		{
			this.blockedUnitUIdHash.Add(unit.uid);
		}
		if (!isBlocked)
		{
			this.blockedUnitUIdHash.Remove(unit.uid);
		}
		this.hasBlockedUnit = (this.blockedUnitUIdHash.Count > 0);
	}

	/// <summary>
	/// Runs only if storage has room after the removal. It gathers blocked carriers on this flag's
	/// roads that hold a different item, and due building exports to this flag. Only the single
	/// best action is triggered, and every pooled action is released afterwards.
	/// </summary>
	private void StorageData_onRemoveItem(EntityStorageData storageData, Item item, bool prevWasFull)
	{
		if (!storageData.HasRoom())
		{
			return;
		}
		int i = 0;
		List<FlagUnitAction> tempFlagUnitActions = ReusableData.tempFlagUnitActions;
		tempFlagUnitActions.Clear();
		if (this.hasBlockedUnit)
		{
			i = this.connectedRoads.Count;
			while (i-- > 0)
			{
				Unit unit = this.connectedRoads[i].unit;
				if (unit != null && this.blockedUnitUIdHash.Contains(unit.uid) && unit.carryingItem != null && unit.carryingItem != item)
				{
					FlagUnitAction flagUnitAction = ReusableData.GetFlagUnitAction();
					flagUnitAction.type = FlagUnitAction.Type.ROAD;
					flagUnitAction.unit = unit;
					flagUnitAction.item = unit.carryingItem;
					flagUnitAction.overridePriority = 0;
					tempFlagUnitActions.Add(flagUnitAction);
				}
			}
		}
		i = this.ownerBuildings.Count;
		while (i-- > 0)
		{
			Building building = this.ownerBuildings[i];
			foreach (FlagItemExport flagItemExport in building.dueForFlagExportItems)
			{
				// A building qualifies if it has an idle utility unit or is a transport building.
				// Transport buildings get override priority 10, so their export beats any carrier,
				// which has 0.
				if (flagItemExport.flag == this && (building.HasIdleUtilityUnit() || building.IsTransportBuilding()))
				{
					FlagUnitAction flagUnitAction2 = ReusableData.GetFlagUnitAction();
					flagUnitAction2.type = FlagUnitAction.Type.BUILDING;
					flagUnitAction2.building = building;
					flagUnitAction2.item = flagItemExport.item;
					flagUnitAction2.overridePriority = (building.IsTransportBuilding() ? 10 : 0);
					tempFlagUnitActions.Add(flagUnitAction2);
				}
			}
		}
		if (tempFlagUnitActions.Count > 0)
		{
			// Ordering: higher overridePriority, then prioritised destination, then the lower
			// transport priority value. On equal priority it goes by Construction demand, then the
			// longer blocked time (so a unit blocked 40 ticks beats one blocked 10), then the
			// lower item uid.
			tempFlagUnitActions.Sort(delegate(FlagUnitAction action1, FlagUnitAction action2)
			{
				if (action1.overridePriority > action2.overridePriority)
				{
					return -1;
				}
				if (action1.overridePriority < action2.overridePriority)
				{
					return 1;
				}
				bool isAction1Prioritised = action1.item.destinationBuilding != null && action1.item.destinationBuilding.isPrioritised;
				bool isAction2Prioritised = action2.item.destinationBuilding != null && action2.item.destinationBuilding.isPrioritised;
				if (isAction1Prioritised != isAction2Prioritised)
				{
					if (isAction1Prioritised)
					{
						return -1;
					}
					if (isAction2Prioritised)
					{
						return 1;
					}
				}
				int action1Priority = this.ownerData.owner.itemTransportPriorities[action1.item.typeId];
				int action2Priority = this.ownerData.owner.itemTransportPriorities[action2.item.typeId];
				if (action1Priority == action2Priority)
				{
					ItemDemandBase.SourceType sourceType = action1.item.demandSourceType;
					ItemDemandBase.SourceType sourceType2 = action2.item.demandSourceType;
					if (sourceType != sourceType2)
					{
						if (sourceType == ItemDemandBase.SourceType.Construction)
						{
							return -1;
						}
						if (sourceType2 == ItemDemandBase.SourceType.Construction)
						{
							return 1;
						}
					}
					int action1BlockedTicks = 0;
					if (action1.unit != null)
					{
						action1BlockedTicks = action1.unit.GetBlockedTicks();
					}
					int action2BlockedTicks = 0;
					if (action2.unit != null)
					{
						action2BlockedTicks = action2.unit.GetBlockedTicks();
					}
					if (action1BlockedTicks == action2BlockedTicks)
					{
						return action1.item.uid.CompareTo(action2.item.uid);
					}
					return action2BlockedTicks.CompareTo(action1BlockedTicks);
				}
				return action1Priority.CompareTo(action2Priority);
			});
			FlagUnitAction flagUnitAction3 = tempFlagUnitActions[0];
			switch (flagUnitAction3.type)
			{
			case FlagUnitAction.Type.ROAD:
				tempFlagUnitActions[0].unit.OnFlagSpaceOpened(this, flagUnitAction3.item);
				break;
			case FlagUnitAction.Type.BUILDING:
				tempFlagUnitActions[0].building.OnFlagSpaceCreated();
				break;
			}
			i = tempFlagUnitActions.Count;
			while (i-- > 0)
			{
				tempFlagUnitActions[i].Release();
			}
			tempFlagUnitActions.Clear();
		}
	}

	/// <summary>
	/// Removes every item that is not free or whose next hop does not end at otherFlag, and returns
	/// null if none are left. The rest are ordered as in HasItemForFlag, but items bound for this
	/// flag's own buildings are not excluded here.
	/// </summary>
	public Item CheckItemJobForUnit(Unit unit, Flag otherFlag)
	{
		List<Item> itemList = ReusableData.GetItemList();
		this.storageData.GetAllStoredItems(itemList);
		int i = itemList.Count;
		while (i-- > 0)
		{
			Item item = itemList[i];
			if (item.nextTransportConnection == null || item.nextTransportConnection.GetEndFlag() != otherFlag || item.assignedUnit != null)
			{
				itemList.RemoveAt(i);
			}
		}
		if (itemList.Count == 0)
		{
			return null;
		}
		itemList.Sort((Item item1, Item item2) => {
			bool isItem1Prioritised = item1.destinationBuilding != null && item1.destinationBuilding.isPrioritised;
			bool isItem2Prioritised = item2.destinationBuilding != null && item2.destinationBuilding.isPrioritised;
			if (isItem1Prioritised != isItem2Prioritised)
			{
				if (isItem1Prioritised)
				{
					return -1;
				}
				if (isItem2Prioritised)
				{
					return 1;
				}
			}
			int item1Priority = this.ownerData.owner.itemTransportPriorities[item1.typeId];
			int item2Priority = this.ownerData.owner.itemTransportPriorities[item2.typeId];
			if (item1Priority > item2Priority)
			{
				return 1;
			}
			if (item1Priority < item2Priority)
			{
				return -1;
			}
			ItemDemandBase.SourceType sourceType = item1.demandSourceType;
			ItemDemandBase.SourceType sourceType2 = item2.demandSourceType;
			if (sourceType != sourceType2)
			{
				if (sourceType == ItemDemandBase.SourceType.Construction)
				{
					return -1;
				}
				if (sourceType2 == ItemDemandBase.SourceType.Construction)
				{
					return 1;
				}
			}
			return item1.uid.CompareTo(item2.uid);
		});
		return itemList[0];
	}

	/// <summary>
	/// Keeps, for each item byte id, a list of distinct destination flags. A flag already in the
	/// list is not added again.
	/// </summary>
	public void AddConnectedItemTrackRoute(byte itemId, Flag destinationFlag)
	{
		List<Flag> list;
		if (!this.connectedStationItemTrackFlags.TryGetValue(itemId, out list))
		{
			this.connectedStationItemTrackFlags.Add(itemId, new List<Flag>
			{
				destinationFlag
			});
			return;
		}
		if (!list.Contains(destinationFlag))
		{
			list.Add(destinationFlag);
		}
	}

	/// <summary>
	/// Halves the Manhattan distance between the two layer coordinates, using integer division. For
	/// example, (4,2) and (1,3) give (3+1)/2 = 2, and (0,0) and (1,0) give 0.
	/// </summary>
	public static int Distance(Flag v1, Flag v2)
	{
		return (Mathf.Abs(v1.layer.coord.x - v2.layer.coord.x) + Mathf.Abs(v1.layer.coord.y - v2.layer.coord.y)) / 2;
	}

	/// <summary>
	/// If any road is missing either end flag, the flag is destroyed once and the scan stops.
	/// </summary>
	public void ValidateConnectedRoads()
	{
		int i = this.connectedRoads.Count;
		while (i-- > 0)
		{
			LandRoute landRoute = this.connectedRoads[i];
			if (landRoute.flag1 == null || landRoute.flag2 == null)
			{
				Game.instance.DestroyFlag(this);
				break;
			}
		}
	}

	/// <summary>
	/// Appends to the caller's list without clearing it. The far end is chosen by comparing uids,
	/// and parallel roads add the same neighbour more than once.
	/// </summary>
	public void GetConnectedFlags(List<Flag> neighbours)
	{
		int count = this.connectedRoads.Count;
		for (int i = 0; i < count; i++)
		{
			LandRoute landRoute = this.connectedRoads[i];
			Flag neighbourFlag = (landRoute.flag1.uid == this.uid) ? landRoute.flag2 : landRoute.flag1;
			neighbours.Add(neighbourFlag);
		}
	}

	public void AddIncomingTransportConnection(TransportConnection newConnection)
	{
		this.incomingTransportConnections.Add(newConnection);
	}

	public void AddOutgoingTransportConnection(TransportConnection newConnection)
	{
		this.outgoingTransportConnections.Add(newConnection);
		this.SortTransportConnections();
	}

	private void SortTransportConnections()
	{
	}

	/// <summary>
	/// Free items that were about to use the removed connection are routed again from this flag.
	/// </summary>
	public void RemoveOutgoingTransportConnection(TransportConnection transportConnection)
	{
		this.outgoingTransportConnections.Remove(transportConnection);
		List<Item> itemList = ReusableData.GetItemList();
		this.storageData.GetAllStoredItems(itemList);
		foreach (Item item in itemList)
		{
			if (item.assignedUnit == null && item.nextTransportConnection == transportConnection)
			{
				item.RefreshRoute(this, null, null, this);
			}
		}
		ReusableData.Release(itemList);
	}

	public void RemoveIncomingTransportConnection(TransportConnection transportConnection)
	{
		this.incomingTransportConnections.Remove(transportConnection);
	}

	/// <summary>
	/// Appends only outgoing connections to the caller's list.
	/// </summary>
	public void GetTransportConnections(List<TransportConnection> connections)
	{
		foreach (TransportConnection item in this.outgoingTransportConnections)
		{
			connections.Add(item);
		}
	}

	/// <summary>
	/// Returns the first outgoing connection ending at flag, in list order, or null if none does.
	/// </summary>
	public TransportConnection GetTransportConnection(Flag flag)
	{
		foreach (TransportConnection transportConnection in this.outgoingTransportConnections)
		{
			if (transportConnection.GetEndFlag() == flag)
			{
				return transportConnection;
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces all rules and notifies listeners once, because each add passes isStandalone false.
	/// Blacklists are applied before whitelists because adding a blacklist entry sets both
	/// whitelists to null. In the other order, the whitelists given here would be wiped.
	/// </summary>
	public void SetTransportRules(HashSet<ItemID> blacklistItemTypeIdHash, HashSet<ItemID> blacklistExcStorageItemTypeIdHash, HashSet<ItemID> whitelistItemTypeIdHash, HashSet<ItemID> whitelistStorageOnlyItemTypeIdHash)
	{
		this.bannedFullItemTypeIds.Clear();
		this.bannedExceptStorageItemTypeIds.Clear();
		this.allowedFullItemTypeIds = null;
		this.allowedOnlyStorageItemTypeIds = null;
		if (blacklistItemTypeIdHash != null)
		{
			foreach (ItemID transportRuleType in blacklistItemTypeIdHash)
			{
				this.AddTransportRule(transportRuleType, TransportRuleType.BLACKLIST_FULL, false);
			}
		}
		if (blacklistExcStorageItemTypeIdHash != null)
		{
			foreach (ItemID transportRuleType2 in blacklistExcStorageItemTypeIdHash)
			{
				this.AddTransportRule(transportRuleType2, TransportRuleType.BLACKLIST_EXCEPTSTORAGE, false);
			}
		}
		if (whitelistItemTypeIdHash != null)
		{
			foreach (ItemID transportRuleType3 in whitelistItemTypeIdHash)
			{
				this.AddTransportRule(transportRuleType3, TransportRuleType.WHITELIST_FULL, false);
			}
		}
		if (whitelistStorageOnlyItemTypeIdHash != null)
		{
			foreach (ItemID transportRuleType4 in whitelistStorageOnlyItemTypeIdHash)
			{
				this.AddTransportRule(transportRuleType4, TransportRuleType.WHITELIST_ONLY_STORAGE, false);
			}
		}
		this.OnTransportRulesUpdated();
	}

	/// <summary>
	/// Adding a blacklist entry removes both whitelists. Adding the all-items marker first clears
	/// its set, so that set then holds only the marker. Afterwards the cached answers are refreshed
	/// for this id and for the marker.
	/// </summary>
	public void AddTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType, bool isStandalone = true)
	{
		switch (transportRuleType)
		{
		case TransportRuleType.BLACKLIST_FULL:
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.bannedFullItemTypeIds.Clear();
			}
			this.bannedFullItemTypeIds.Add(itemTypeId);
			this.allowedFullItemTypeIds = null;
			this.allowedOnlyStorageItemTypeIds = null;
			break;
		case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.bannedExceptStorageItemTypeIds.Clear();
			}
			this.bannedExceptStorageItemTypeIds.Add(itemTypeId);
			this.allowedFullItemTypeIds = null;
			this.allowedOnlyStorageItemTypeIds = null;
			break;
		case TransportRuleType.WHITELIST_FULL:
			if (this.allowedFullItemTypeIds == null)
			{
				this.allowedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
			}
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.allowedFullItemTypeIds.Clear();
			}
			this.allowedFullItemTypeIds.Add(itemTypeId);
			break;
		case TransportRuleType.WHITELIST_ONLY_STORAGE:
			if (this.allowedOnlyStorageItemTypeIds == null)
			{
				this.allowedOnlyStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
			}
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.allowedOnlyStorageItemTypeIds.Clear();
			}
			this.allowedOnlyStorageItemTypeIds.Add(itemTypeId);
			break;
		}
		this.UpdateAcceptItemAtAll(itemTypeId);
		this.UpdateAcceptItemAtAll(ItemID._ALL_ITEMS);
		this.UpdateIsBannedExceptForStorage(itemTypeId);
		this.UpdateIsBannedExceptForStorage(ItemID._ALL_ITEMS);
		if (!isStandalone)
		{
			return;
		}
		this.OnTransportRulesUpdated();
	}

	/// <summary>
	/// For whitelist types, the set must be non-null. A whitelist left empty is set back to null so
	/// HasAnyRule and the accept checks treat it as absent.
	/// </summary>
	public void RemoveTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType)
	{
		switch (transportRuleType)
		{
		case TransportRuleType.BLACKLIST_FULL:
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.bannedFullItemTypeIds.Clear();
			}
			this.bannedFullItemTypeIds.Remove(itemTypeId);
			break;
		case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.bannedExceptStorageItemTypeIds.Clear();
			}
			this.bannedExceptStorageItemTypeIds.Remove(itemTypeId);
			break;
		case TransportRuleType.WHITELIST_FULL:
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.allowedFullItemTypeIds.Clear();
			}
			this.allowedFullItemTypeIds.Remove(itemTypeId);
			if (this.allowedFullItemTypeIds.Count == 0)
			{
				this.allowedFullItemTypeIds = null;
			}
			break;
		case TransportRuleType.WHITELIST_ONLY_STORAGE:
			if (itemTypeId == ItemID._ALL_ITEMS)
			{
				this.allowedOnlyStorageItemTypeIds.Clear();
			}
			this.allowedOnlyStorageItemTypeIds.Remove(itemTypeId);
			if (this.allowedOnlyStorageItemTypeIds.Count == 0)
			{
				this.allowedOnlyStorageItemTypeIds = null;
			}
			break;
		}
		this.UpdateAcceptItemAtAll(itemTypeId);
		this.UpdateAcceptItemAtAll(ItemID._ALL_ITEMS);
		this.UpdateIsBannedExceptForStorage(itemTypeId);
		this.UpdateIsBannedExceptForStorage(ItemID._ALL_ITEMS);
		this.OnTransportRulesUpdated();
	}

	/// <summary>
	/// Order: the owner rechecks item exports, the local player's UI event fires, the FlagHasRule
	/// entity event records 1 or 0, and then the C# event is raised.
	/// </summary>
	private void OnTransportRulesUpdated()
	{
		this.ownerData.owner.RecheckAllItemExports();
		if (this.ownerData.owner.IsMe())
		{
			GameEventAggregator.Emit<Flag>("meFlagRulesChanged", this);
		}
		this.AddEvent(EntityEvent.Type.FlagHasRule, this.HasAnyRule() ? 1 : 0);
		if (this.onTransportRulesUpdated != null)
		{
			this.onTransportRulesUpdated(this);
		}
	}

	/// <summary>
	/// Computes the answer from the rule sets each time. It does not read
	/// doesntAcceptItemAtAllHash.
	/// </summary>
	public bool DoesAcceptItemAtAll(ItemID itemTypeId)
	{
		return this._DoesAcceptItemAtAll(itemTypeId);
	}

	/// <summary>
	/// Keeps doesntAcceptItemAtAllHash in step with the live answer for one item id.
	/// </summary>
	private void UpdateAcceptItemAtAll(ItemID itemTypeId)
	{
		if (!this._DoesAcceptItemAtAll(itemTypeId))
		{
			this.doesntAcceptItemAtAllHash.Add(itemTypeId);
			return;
		}
		this.doesntAcceptItemAtAllHash.Remove(itemTypeId);
	}

	/// <summary>
	/// A full blacklist entry, or the all-items marker in it, rejects the item. Otherwise either
	/// whitelist admits it. For example, with full whitelist {A} and storage whitelist {B}, A and B
	/// are accepted and C is rejected. With only a storage whitelist, an item is accepted if it or
	/// the marker is listed.
	/// </summary>
	private bool _DoesAcceptItemAtAll(ItemID itemTypeId)
	{
		if (this.bannedFullItemTypeIds.Contains(itemTypeId))
		{
			return false;
		}
		if (this.bannedFullItemTypeIds.Contains(ItemID._ALL_ITEMS))
		{
			return false;
		}
		if (this.allowedFullItemTypeIds != null)
		{
			if (!this.allowedFullItemTypeIds.Contains(itemTypeId) && (this.allowedOnlyStorageItemTypeIds == null || (!this.allowedOnlyStorageItemTypeIds.Contains(itemTypeId) && !this.allowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))))
			{
				return false;
			}
		}
		else if (this.allowedOnlyStorageItemTypeIds != null && !this.allowedOnlyStorageItemTypeIds.Contains(itemTypeId) && !this.allowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS) && (this.allowedFullItemTypeIds == null || !this.allowedFullItemTypeIds.Contains(itemTypeId)))
		{
			return false;
		}
		return true;
	}

	public bool IsBannedExceptForStorage(ItemID itemTypeId)
	{
		return this._IsBannedExceptForStorage(itemTypeId);
	}

	/// <summary>
	/// Keeps isBannedExceptForStorageHash in step with the live answer for one item id.
	/// </summary>
	private void UpdateIsBannedExceptForStorage(ItemID itemTypeId)
	{
		if (this._IsBannedExceptForStorage(itemTypeId))
		{
			this.isBannedExceptForStorageHash.Add(itemTypeId);
			return;
		}
		this.isBannedExceptForStorageHash.Remove(itemTypeId);
	}

	/// <summary>
	/// True when the item may go only to storage. That applies if it is on the except-storage
	/// blacklist (by id or by marker), or a full whitelist exists without it, or the storage
	/// whitelist covers it and the full whitelist does not. For example, with full {A} and storage
	/// {B}, A gives false and B gives true.
	/// </summary>
	private bool _IsBannedExceptForStorage(ItemID itemTypeId)
	{
		if (this.bannedExceptStorageItemTypeIds.Contains(itemTypeId) || this.bannedExceptStorageItemTypeIds.Contains(ItemID._ALL_ITEMS))
		{
			return true;
		}
		if (this.allowedFullItemTypeIds != null && !this.allowedFullItemTypeIds.Contains(itemTypeId))
		{
			return true;
		}
		if (this.allowedOnlyStorageItemTypeIds != null && (this.allowedOnlyStorageItemTypeIds.Contains(itemTypeId) || this.allowedOnlyStorageItemTypeIds.Contains(ItemID._ALL_ITEMS)) && (this.allowedFullItemTypeIds == null || !this.allowedFullItemTypeIds.Contains(itemTypeId)))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps typed references to the two component types that Flag uses directly. Other types are
	/// handled only by the base class.
	/// </summary>
	protected override void AssignDataComponent(EntityDataComponent dataComp)
	{
		base.AssignDataComponent(dataComp);
		EntityDataComponent.TypeID typeId = dataComp.typeId;
		if (typeId == EntityDataComponent.TypeID.Temp_Occupier)
		{
			this.tempOccupierData = (EntityTemporaryOccupierData)dataComp;
			return;
		}
		if (typeId == EntityDataComponent.TypeID.Flag_Lifetime_Stats)
		{
			this.lifetimeStatsData = (FlagLifetimeStatsData)dataComp;
		}
	}

	public override string ToString()
	{
		return ReusableData.FormatString(
			"[Flag({0}){1}: Bldgs={2}, connectedRoads={3}, transportConnections:{4}]",
			this.uid, 
			(this.layer != null) ? this.layer.coord.ToString() : "-", 
			(this.ownerBuildings.Count > 0) ? this.ownerBuildings.PrintInlineUIdList<Building>().ToString() : "-", 
			this.connectedRoads.Count, 
			this.outgoingTransportConnections.Count
		);
	}

	/// <summary>
	/// The write order here must match Deserialise field for field. The base entity data comes
	/// after the flag's own fields. Connections and owner buildings are written as references,
	/// which Deserialise reads back as UIds.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.state, buffer, offset);
		offset = this.layer.GetRef().Serialise(buffer, offset);
		offset = DataEncoder.Encode(this.bannedFullItemTypeIds, buffer, offset);
		offset = DataEncoder.Encode(this.bannedExceptStorageItemTypeIds, buffer, offset);
		offset = DataEncoder.EncodeNullable(this.allowedFullItemTypeIds, buffer, offset);
		offset = DataEncoder.EncodeNullable(this.allowedOnlyStorageItemTypeIds, buffer, offset);
		offset = DataEncoder.Encode(this.doesntAcceptItemAtAllHash, buffer, offset);
		offset = DataEncoder.Encode(this.isBannedExceptForStorageHash, buffer, offset);
		offset = DataEncoder.Encode(this.blockedUnitUIdHash, buffer, offset);
		offset = DataEncoder.Encode(this.hasBlockedUnit, buffer, offset);
		// The DevTools flag is set only while outgoing connections are encoded, and cleared before
		// incoming ones.
		DevTools.isSerialiseCheckingTransportConnection = true;
		offset = DataEncoder.EncodeTransportConnections<TransportConnection>(this.outgoingTransportConnections, buffer, offset);
		DevTools.isSerialiseCheckingTransportConnection = false;
		offset = DataEncoder.EncodeTransportConnections<TransportConnection>(this.incomingTransportConnections, buffer, offset);
		offset = DataEncoder.EncodeEntities<Building>(this.ownerBuildings, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.state, buffer, offset);
		FloorTileLayerRef floorTileLayerRef = new FloorTileLayerRef();
		offset = floorTileLayerRef.Deserialise(buffer, offset);
		// The layer is resolved at once through floorData. Connections and buildings wait for
		// OnPostDeserialise.
		this.layer = Game.instance.floorData.GetFloorTileLayerByRef(floorTileLayerRef);
		offset = DataEncoder.Decode(out this.bannedFullItemTypeIds, buffer, offset);
		offset = DataEncoder.Decode(out this.bannedExceptStorageItemTypeIds, buffer, offset);
		offset = DataEncoder.DecodeNullable(out this.allowedFullItemTypeIds, buffer, offset);
		offset = DataEncoder.DecodeNullable(out this.allowedOnlyStorageItemTypeIds, buffer, offset);
		offset = DataEncoder.Decode(out this.doesntAcceptItemAtAllHash, buffer, offset);
		// Saves below this bundle version lack this hash, so the field keeps its empty initial
		// set.
		if (Game.instance.currentBundleVersion >= 436)
		{
			offset = DataEncoder.Decode(out this.isBannedExceptForStorageHash, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.blockedUnitUIdHash, buffer, offset);
		offset = DataEncoder.Decode(out this.hasBlockedUnit, buffer, offset);
		// Newer saves store connection UIds, which OnPostDeserialise resolves through the owner.
		// Older saves store the full connections in zzz_oldTransportConnections.
		if (Game.instance.currentBundleVersion >= 537)
		{
			offset = DataEncoder.DecodeTransportConnections(out this.ppOutgoingTransportConnectionUIds, buffer, offset);
			offset = DataEncoder.DecodeTransportConnections(out this.ppIncomingTransportConnectionUIds, buffer, offset);
		}
		else
		{
			offset = DataEncoder.DecodeExtList<TransportConnection>(out this.zzz_oldTransportConnections, buffer, offset);
		}
		// Only saves at or above this version carry owner building UIds. Otherwise
		// ppOwnerBuildingUIds stays null.
		if (Game.instance.currentBundleVersion >= 1146)
		{
			offset = DataEncoder.DecodeEntities(out this.ppOwnerBuildingUIds, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}

	/// <summary>
	/// DEFAULT for placed flags, TEMPORARY for previews from OnTempCreation. Only DEFAULT
	/// re-renders stored items.
	/// </summary>
	public Flag.State state;

	public FloorTileLayer layer;

	private FloorTileLayerRef ppLayerFloorPosition;

	/// <summary>
	/// ownerBuildings, ownerTransportBuildings and ownerBuildingsHash hold the same buildings. The
	/// hash guards membership, and the transport list is the subset where IsTransportBuilding is
	/// true.
	/// </summary>
	public List<Building> ownerBuildings = new List<Building>();

	public List<Building> ownerTransportBuildings = new List<Building>();

	public HashSet<Building> ownerBuildingsHash = new HashSet<Building>();

	public List<Building> tempOwnerBuildings = new List<Building>();

	private int[] ppOwnerBuildingUIds;

	public FlagLifetimeStatsData lifetimeStatsData;

	public EntityTemporaryOccupierData tempOccupierData;

	/// <summary>
	/// Every road touching this flag, in the order they were added. OnDestroy and RemoveRoad keep
	/// it in step with connectedLandRouteDict.
	/// </summary>
	private List<LandRoute> connectedRoads = new List<LandRoute>();

	private Dictionary<Flag, List<LandRoute>> connectedLandRouteDict = new Dictionary<Flag, List<LandRoute>>();

	public List<TransportConnection> zzz_oldTransportConnections = new List<TransportConnection>();

	public List<TransportConnection> outgoingTransportConnections = new List<TransportConnection>();

	/// <summary>
	/// These UId arrays start empty, so OnPostDeserialise loops over nothing when an older save did
	/// not fill them.
	/// </summary>
	private int[] ppOutgoingTransportConnectionUIds = new int[0];

	public List<TransportConnection> incomingTransportConnections = new List<TransportConnection>();

	private int[] ppIncomingTransportConnectionUIds = new int[0];

	private Dictionary<byte, List<Flag>> connectedStationItemTrackFlags = new Dictionary<byte, List<Flag>>();

	/// <summary>
	/// The two blacklists are never null. Each whitelist is null when absent, and that
	/// null-versus-set difference is what HasAnyRule, HasRuleFor and the accept checks test.
	/// </summary>
	public HashSet<ItemID> bannedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);

	public HashSet<ItemID> bannedExceptStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);

	public HashSet<ItemID> allowedFullItemTypeIds;

	public HashSet<ItemID> allowedOnlyStorageItemTypeIds;

	/// <summary>
	/// Cached answers for DoesAcceptItemAtAll and IsBannedExceptForStorage. They are refreshed only
	/// for the ids touched by each rule change plus the all-items marker, and are written to the
	/// save.
	/// </summary>
	public HashSet<ItemID> doesntAcceptItemAtAllHash = new HashSet<ItemID>(ItemIDComparer.instance);

	public HashSet<ItemID> isBannedExceptForStorageHash = new HashSet<ItemID>(ItemIDComparer.instance);

	public float aiTempDist;

	/// <summary>
	/// UIds of units waiting on this flag for free space. StorageData_onRemoveItem reads it to pick
	/// which carrier to wake.
	/// </summary>
	private HashSet<int> blockedUnitUIdHash = new HashSet<int>();

	private bool hasBlockedUnit;

	public FlagID typeId;

	public enum State
	{
		DEFAULT,
		PLACEHOLDER,
		TEMPORARY
	}

	public enum ItemAction
	{
		ADD,
		REMOVE,
		UPDATE
	}
}
