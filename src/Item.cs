/*
 * A transported game item that is routed between buildings and flags toward a building demanding
 * it. CalculateDestination picks a target from RoutePathfinder results, and SetDestinationBuilding
 * stores the route and reserves incoming storage there. RefreshRoute and OnDestinationInvalidated
 * recompute or replace that route when it breaks, and destroy the item when no route exists.
 * OnFlagArrival and OnBuildingArrival append walked floor layers to journeySoFarLayerRefs, which
 * RefreshRouteOverlay draws next to the remaining route. Serialise and Deserialise must stay
 * field-for-field in the same order; the pp* UIDs read there become object references only in
 * OnPostDeserialise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Item : Entity
{
	public enum Category
	{
		_NONE,
		WATER,
		FOOD_SIMPLE,
		FOOD_LUXURY,
		ALCOHOL,
		DRINK_2,
		GOODS,
		FUEL,
		RESOURCE,
		CLOTHING,
		CLOTHING_WARM,
		CLOTHING_COLD,
		MILITARY,
		CONSTRUCTION,
		ENERGY,
		TERRITORY_CRYSTAL,
		AGRICULTURE,
		INDUSTRY,
		_ALL = 254,
		NON_GAME = 255
	}

	/// <summary>
	/// Set to Drop or Nudge while an in-storage animation runs, and back to _None when its
	/// timestamp action completes in ProcessAction.
	/// </summary>
	public enum PositionChangeMode
	{
		Nudge,
		Drop,
		_None = 255
	}

	public byte benchmarkId;

	/// <summary>
	/// Game tick at which SetDestinationBuilding last switched to a different destination building.
	/// </summary>
	public int destinationDeliveryStartTick;

	/// <summary>
	/// Game tick of the last arrival at the destination building, written in OnBuildingArrival.
	/// </summary>
	public int destinationArrivalTick;

	/// <summary>
	/// True when the chosen demand is not a Storage demand; NeedsDestination treats a final item as
	/// routed even after destinationBuilding is cleared.
	/// </summary>
	public bool isFinalDestination;

	private ItemDemandBase.SourceType zzz_destinationSourceType;

	public Entity zzz_carryingEntity;

	public ItemStorageLocation destinationStorageLocation;

	/// <summary>
	/// Storage slot now holding the item; CalculateDestination returns false while this is null,
	/// and OnDestroy removes the item from its block.
	/// </summary>
	public ItemStorageLocation currentStorageLocation;

	public int lastCurrentStorageSetTick;

	/// <summary>
	/// Slot the item is headed to next; FinaliseDestinationDelivery points it at
	/// destinationStorageLocation, and several methods clear it when it shares the destination's
	/// storage block.
	/// </summary>
	public ItemStorageLocation nextStorageLocation;

	/// <summary>
	/// Connection UIDs read by Deserialise when the bundle version is at least 1653; non-null means
	/// OnPostDeserialise must resolve them through the owner.
	/// </summary>
	private List<int> ppDestinationTransportConnectionUIds;

	/// <summary>
	/// Route cost reported by the pathfinder for the current route, copied in by
	/// SetDestinationBuilding.
	/// </summary>
	public int estimatedTicksToDestination;

	public float zzz_estimatedTickToDestination;

	public Unit assignedUnit;

	public TransportConnection previousTransportConnection;

	/// <summary>
	/// First hop of the current route, taken from the connection list given to
	/// SetDestinationBuilding; RefreshRoute dispatches on its type.
	/// </summary>
	public TransportConnection nextTransportConnection;

	/// <summary>
	/// Second hop of the route, set only when the route has two or more connections.
	/// </summary>
	public TransportConnection nextAfterTransportConnection;

	public ItemDemandBase.Type demandType;

	/// <summary>
	/// Game tick when the current demand was recorded; UnsetDestinationBuilding re-demands only
	/// while this is above zero.
	/// </summary>
	public int demandTimeMark;

	/// <summary>
	/// With completionAnimatingTick, bounds the current drop or nudge animation used by
	/// GetProgress.
	/// </summary>
	private int startedAnimatingTick;

	private int completionAnimatingTick;

	/// <summary>
	/// Flag at the other end of the road the item last came along; handed to the pathfinders as the
	/// previous flag and cleared on each flag arrival.
	/// </summary>
	private Flag lastFlag;

	private FloorTile.FogOfWar prevFogOfWar;

	public ItemID typeId;

	public Category category;

	public Building sourceBuilding { get; private set; }

	public Unit creatorUnit { get; private set; }

	public Building destinationBuilding { get; private set; }

	/// <summary>
	/// Casting keeps the lowest 8 bits of typeId, so the save format and any entity lookup by byte
	/// can only tell apart item IDs from 0 to 255.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (ItemID)value;
		}
	}

	/// <summary>
	/// Must run before base.OnCreation: the owner is registered and the source building and creator
	/// unit are stored first.
	/// </summary>
	public void OnCreation(Player owner, Building sourceBuilding, Unit creatorUnit)
	{
		SetOwner(owner);
		owner.OnAddItem(this);
		this.sourceBuilding = sourceBuilding;
		this.creatorUnit = creatorUnit;
		base.OnCreation();
	}

	/// <summary>
	/// Reads the category from ResourceInfo; with no info, the error is logged and category stays
	/// at its previous value, _NONE for a new item.
	/// </summary>
	protected override void OnCacheAndListeners()
	{
		base.OnCacheAndListeners();
		ResourceInfo info = GetInfo<ResourceInfo>();
		if (info == null)
		{
			Debug.LogErrorFormat("NULL INFO - id: {0}", uid);
		}
		else
		{
			category = info.category;
		}
	}

	/// <summary>
	/// Converts the UIDs stored by Deserialise into object references, once every entity exists. A
	/// value of -1 means none, and a destination UID of -2 stands for a future colony ship port
	/// that is created here instead of looked up.
	/// </summary>
	public override void OnPostDeserialise()
	{
		base.OnPostDeserialise();
		if (ownerData.owner != null)
		{
			ownerData.owner.OnAddItem(this);
		}
		if (ppSourceBuildingUId > -1)
		{
			sourceBuilding = Game.instance.GetEntityByUId<Building>(ppSourceBuildingUId);
		}
		if (ppCreatorUnitUId > -1)
		{
			creatorUnit = Game.instance.GetEntityByUId<Unit>(ppCreatorUnitUId);
		}
		if (ppCarryingEntityUId > -1)
		{
			zzz_carryingEntity = Game.instance.GetEntityByUId<Entity>(ppCarryingEntityUId);
		}
		if (ppAssignedUnitUId >= -1)
		{
			assignedUnit = Game.instance.GetEntityByUId<Unit>(ppAssignedUnitUId);
		}
		if (ppDestinationBuildingUId == -2)
		{
			destinationBuilding = Building.CreateFutureColonyShipPort();
		}
		else if (ppDestinationBuildingUId > -1)
		{
			destinationBuilding = Game.instance.GetEntityByUId<Building>(ppDestinationBuildingUId);
		}
		// A UID list means the connections were saved as IDs and are fetched from the owner; with
		// no owner, null entries are added. Without the list, the connections were decoded inline
		// and each one finishes its own post-deserialise.
		if (ppDestinationTransportConnectionUIds != null)
		{
			foreach (int ppDestinationTransportConnectionUId in ppDestinationTransportConnectionUIds)
			{
				TransportConnection transportConnection = ownerData.owner?.GetTransportConnection(ppDestinationTransportConnectionUId);
				destinationTransportConnections.Add(transportConnection);
			}
		}
		else
		{
			foreach (TransportConnection destinationTransportConnection in destinationTransportConnections)
			{
				destinationTransportConnection.OnPostDeserialise(shouldReport: false);
			}
		}
		// The inline-decoded connection objects finish here first; a UID that was read then
		// replaces them with the owner's live connection.
		if (nextTransportConnection != null)
		{
			nextTransportConnection.OnPostDeserialise(shouldReport: false);
		}
		if (nextAfterTransportConnection != null)
		{
			nextAfterTransportConnection.OnPostDeserialise(shouldReport: false);
		}
		if (previousTransportConnection != null)
		{
			previousTransportConnection.OnPostDeserialise(shouldReport: false);
		}
		if (ppNextTransportConnectionUId > -1)
		{
			nextTransportConnection = ownerData.owner?.GetTransportConnection(ppNextTransportConnectionUId);
		}
		if (ppNextAfterTransportConnectionUId > -1)
		{
			nextAfterTransportConnection = ownerData.owner?.GetTransportConnection(ppNextAfterTransportConnectionUId);
		}
		if (ppPreviousTransportConnectionUId > -1)
		{
			previousTransportConnection = ownerData.owner?.GetTransportConnection(ppPreviousTransportConnectionUId);
		}
		// Each storage location gets this item so it can rebuild its own links.
		if (currentStorageLocation != null)
		{
			currentStorageLocation.OnPostDeserialise(this);
		}
		if (nextStorageLocation != null)
		{
			nextStorageLocation.OnPostDeserialise(this);
		}
		if (destinationStorageLocation != null)
		{
			destinationStorageLocation.OnPostDeserialise(this);
		}
		if (ppLastFlagUId > -1)
		{
			lastFlag = Game.instance.GetEntityByUId<Flag>(ppLastFlagUId);
		}
	}

	/// <summary>
	/// The next slot is un-expected only when it is not in the destination's storage block, because
	/// UnsetDestinationBuilding un-expects the destination slot itself and doing both would release
	/// that block's expectation twice.
	/// </summary>
	protected override void OnDestroy()
	{
		if (currentStorageLocation != null)
		{
			currentStorageLocation.storageBlock.entityStorage.RemoveItem(this);
		}
		if (nextStorageLocation != null && (destinationStorageLocation == null || nextStorageLocation.storageBlock != destinationStorageLocation.storageBlock))
		{
			nextStorageLocation.storageBlock.UnExpectItem(this, nextStorageLocation);
		}
		UnsetDestinationBuilding();
		journeySoFarLayerRefs.Clear();
		base.OnDestroy();
	}

	/// <summary>
	/// Sets whether the UnsetDestinationBuilding run inside OnDestroy issues the demand again, so
	/// it has to be called before the item is destroyed.
	/// </summary>
	public void OnPreDestroy(bool shouldRedemand)
	{
		this.shouldRedemand = shouldRedemand;
	}

	public void ChangeOwner(Player newOwner)
	{
		Player player = ownerData.owner;
		if (ownerData != null)
		{
			ownerData.owner = newOwner;
		}
		else
		{
			SetOwner(newOwner);
		}
		// The previous owner drops the item from its records before the new owner adds it; a null
		// on either side is skipped.
		player?.OnDestroyItem(this);
		newOwner?.OnAddItem(this);
	}

	public void AssignUnit(Unit unit)
	{
		assignedUnit = unit;
	}

	/// <summary>
	/// The unit is sent back to idle only on request, and only while it still exists and carries
	/// nothing, so a unit already holding an item keeps its job.
	/// </summary>
	public void UnassignUnit(bool shouldResetUnit = false)
	{
		if (shouldResetUnit && assignedUnit != null && !assignedUnit.isDestroyed && assignedUnit.carryingItem == null)
		{
			assignedUnit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
		}
		assignedUnit = null;
	}

	public void ResetDestination()
	{
		destinationBuilding = null;
		isFinalDestination = false;
	}

	/// <summary>
	/// True only when no destination building is set and the item is not marked final.
	/// </summary>
	public bool NeedsDestination()
	{
		if (destinationBuilding == null)
		{
			return !isFinalDestination;
		}
		return false;
	}

	/// <summary>
	/// Picks the best destination from the pathfinder and commits to it through
	/// SetDestinationBuilding. The flag passed to the pathfinder is true when the current block
	/// belongs to a temporary storage building. Returns true only when SetDestinationBuilding
	/// reports that the destination changed.
	/// </summary>
	public bool CalculateDestination(Flag startFlag, Building currentBuilding = null, HashSet<Building> limitedTargetBuildingsHash = null)
	{
		if (currentStorageLocation == null)
		{
			return false;
		}
		float travelCost = 0f;
		List<RoutePathfinderResult> destinationResults = RoutePathfinder.FindDestinationBuilding(this, startFlag, lastFlag, currentBuilding, currentStorageLocation.storageBlock.entityStorage.typeId == EntityDataComponent.TypeID.Building_Storage_Temporary, ref travelCost);
		// Walking backward means RemoveAt only shifts entries that were already checked, so none
		// are skipped.
		if (limitedTargetBuildingsHash != null)
		{
			int resultIndex = destinationResults.Count;
			while (resultIndex-- > 0)
			{
				RoutePathfinderResult routePathfinderResult = destinationResults[resultIndex];
				if (!limitedTargetBuildingsHash.Contains(routePathfinderResult.destinationBuilding))
				{
					destinationResults.RemoveAt(resultIndex);
				}
			}
		}
		// Higher priority comes first, and equal priorities are ordered by lower subPriority. For
		// example, priorities 3, 5, 5 with subPriorities 0, 2, 1 sort to (5,1), (5,2), (3,0).
		destinationResults.Sort(delegate(RoutePathfinderResult res1, RoutePathfinderResult res2)
		{
			if (res1.priority >= res2.priority)
			{
				return res1.priority <= res2.priority ? res1.subPriority.CompareTo(res2.subPriority) : (-1);
			}
			return 1;
		});
		if (destinationResults.Count > 0)
		{
			RoutePathfinderResult routePathfinderResult = destinationResults[0];
			Building destinationBuilding = routePathfinderResult.destinationBuilding;
			List<TransportConnection> solution = routePathfinderResult.solution;
			int cost = routePathfinderResult.cost;
			// With no demand object, the demand type is 0 and the source type is None, so the
			// result counts as not final.
			int demandType = ((routePathfinderResult.itemDemandBase != null) ? routePathfinderResult.itemDemandBase.byteTypeId : 0);
			ItemDemandBase.SourceType sourceType = ((routePathfinderResult.itemDemandBase != null) ? routePathfinderResult.itemDemandBase.sourceType : ItemDemandBase.SourceType.None);
			bool isFinalDestination = routePathfinderResult.itemDemandBase != null && routePathfinderResult.itemDemandBase.sourceType != ItemDemandBase.SourceType.Storage;
			if (SetDestinationBuilding(destinationBuilding, solution, cost, (ItemDemandBase.Type)demandType, sourceType, isFinalDestination))
			{
				// Only non-storage demands are counted as sourced; once the remaining amount hits
				// zero, the demand is completed.
				if (routePathfinderResult.itemDemandBase != null && routePathfinderResult.itemDemandBase.sourceType != ItemDemandBase.SourceType.Storage)
				{
					routePathfinderResult.itemDemandBase.OnSourcedItem(this);
					if (routePathfinderResult.itemDemandBase.amount == 0)
					{
						routePathfinderResult.itemDemandBase.Complete();
					}
				}
				return true;
			}
		}
		return false;
	}

	public void SetFakeDestinationBuilding(Building fakeDestinationBuilding)
	{
		destinationBuilding = fakeDestinationBuilding;
	}

	public void CarryOverDestinationBuilding(Building newDestinationBuilding)
	{
		destinationBuilding = newDestinationBuilding;
	}

	/// <summary>
	/// Removes the one traffic unit that SetDestinationBuilding put on the route's first
	/// connection, then empties the route.
	/// </summary>
	private void ResetDestinationTransportConnections()
	{
		if (destinationTransportConnections.Count > 0 && destinationTransportConnections[0] != null)
		{
			destinationTransportConnections[0].AdjustTrafficCost(-1);
		}
		destinationTransportConnections.Clear();
	}

	/// <summary>
	/// Always replaces the stored route and cost. The demand fields, the delivery start tick and
	/// the storage reservation change only when the building is different, and the return value
	/// says whether it was.
	/// </summary>
	public bool SetDestinationBuilding(Building newDestinationBuilding, List<TransportConnection> connections, int cost, ItemDemandBase.Type demandType, ItemDemandBase.SourceType demandSourceType, bool isFinalDestination)
	{
		ResetDestinationTransportConnections();
		foreach (TransportConnection connection in connections)
		{
			destinationTransportConnections.Add(connection);
		}
		// Only the first hop carries the item's traffic unit; ResetDestinationTransportConnections
		// gives it back.
		if (destinationTransportConnections.Count > 0)
		{
			destinationTransportConnections[0].AdjustTrafficCost(1);
		}
		estimatedTicksToDestination = cost;
		// With an empty list, or a single connection, the older next and next-after values are not
		// overwritten here; CalculateRouteToDestination nulls both before it calls in.
		if (connections.Count > 0)
		{
			nextTransportConnection = connections[0];
			if (connections.Count > 1)
			{
				nextAfterTransportConnection = connections[1];
			}
		}
		if (destinationBuilding != newDestinationBuilding)
		{
			// Releases the reservation on the previous destination slot before a new one is
			// allocated.
			if (destinationStorageLocation != null)
			{
				destinationStorageLocation.storageBlock.UnExpectItem(this, destinationStorageLocation);
			}
			destinationBuilding = newDestinationBuilding;
			this.isFinalDestination = isFinalDestination;
			destinationDeliveryStartTick = Game.instance.gameTick;
			this.demandSourceType = demandSourceType;
			demandTimeMark = Game.instance.gameTick;
			this.demandType = demandType;
			// Construction and Upgrade demands reserve in construction storage, Trade in incoming
			// storage and Expedition in harbour expedition storage. Any other source type uses
			// temporary storage when the building has it, otherwise incoming storage, otherwise
			// nothing.
			switch (demandSourceType)
			{
			case ItemDemandBase.SourceType.Construction:
			case ItemDemandBase.SourceType.Upgrade:
				destinationBuilding.constructionIncomingStorageData.AllocateItem(this);
				break;
			case ItemDemandBase.SourceType.Trade:
				destinationBuilding.incomingStorageData.AllocateItem(this);
				break;
			case ItemDemandBase.SourceType.Expedition:
				destinationBuilding.harbourExpeditionStorageData.AllocateItem(this);
				break;
			default:
				if (destinationBuilding.temporaryStorageData != null)
				{
					destinationBuilding.temporaryStorageData.AllocateItem(this);
				}
				else if (destinationBuilding.incomingStorageData != null)
				{
					destinationBuilding.incomingStorageData.AllocateItem(this);
				}
				break;
			}
			if (this.onDestinationChanged != null)
			{
				this.onDestinationChanged(destinationBuilding);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Called when a storage block the item was heading for stops being usable. Any assigned unit
	/// is released, links into that block are dropped, and a new route is sought from where the
	/// item now sits.
	/// </summary>
	public void OnDestinationInvalidated(StorageBlock storageBlock)
	{
		if (assignedUnit != null)
		{
			assignedUnit.UnsetTargetItem(shouldResetUnit: true);
		}
		if (nextStorageLocation != null && nextStorageLocation.storageBlock == storageBlock)
		{
			nextStorageLocation = null;
		}
		if (destinationStorageLocation != null && destinationStorageLocation.storageBlock == storageBlock)
		{
			destinationBuilding = null;
			destinationStorageLocation = null;
			ResetDestinationTransportConnections();
			isFinalDestination = false;
		}
		nextAfterTransportConnection = null;
		if (currentStorageLocation == null)
		{
			return;
		}
		// Items in a non-storage building are re-routed and queued for export only when no unit is
		// still assigned. An idle item in a storage building just loses its next hops. Items on a
		// flag are re-routed from that flag.
		if (currentStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.BUILDING)
		{
			Building building = currentStorageLocation.storageBlock.entityStorage.entity as Building;
			building.OnItemDestinationInvalidated(this);
			if (!(assignedUnit == null))
			{
				return;
			}
			if (!building.IsStorageBuilding())
			{
				if (RefreshRoute(null, building, null, building))
				{
					building.AddItemToExportQueue(this);
				}
			}
			else
			{
				nextTransportConnection = null;
				nextAfterTransportConnection = null;
			}
		}
		else if (currentStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.FLAG)
		{
			Flag flag = currentStorageLocation.storageBlock.entityStorage.entity as Flag;
			RefreshRoute(flag, null, null, flag);
		}
	}

	/// <summary>
	/// Drops the destination, its storage reservation and the route without issuing the demand
	/// again, unlike UnsetDestinationBuilding.
	/// </summary>
	public void ClearDestinationBuilding()
	{
		destinationBuilding = null;
		if (destinationStorageLocation != null)
		{
			destinationStorageLocation.storageBlock.UnExpectItem(this, destinationStorageLocation);
		}
		// destinationStorageLocation is still set at this point, so the comparison sees the old
		// slot before it is cleared below.
		if (nextStorageLocation != null && destinationStorageLocation != null && nextStorageLocation.storageBlock == destinationStorageLocation.storageBlock)
		{
			nextStorageLocation = null;
		}
		destinationStorageLocation = null;
		isFinalDestination = false;
		ResetDestinationTransportConnections();
	}

	/// <summary>
	/// Drops the destination, its reservation and the route. When the item had a recorded demand,
	/// it issues one unit of that demand again so the destination can get another item.
	/// </summary>
	public void UnsetDestinationBuilding()
	{
		if (destinationStorageLocation != null && destinationStorageLocation.storageBlock != null)
		{
			destinationStorageLocation.storageBlock.UnExpectItem(this, destinationStorageLocation);
		}
		// Re-demands only when the building still exists, is not being torn down or captured,
		// shouldRedemand holds, the source type is not None, and a construction demand is not
		// paused.
		if (demandTimeMark > 0 && destinationBuilding != null && destinationBuilding.uid >= 0 && !destinationBuilding.isDestroyed && destinationBuilding.state != Building.State.UNDER_DESTRUCTION_1 && destinationBuilding.state != Building.State.DESTRUCTION_COMPLETE && shouldRedemand && demandSourceType != ItemDemandBase.SourceType.None && !destinationBuilding.isBeingCaptured && (demandSourceType != ItemDemandBase.SourceType.Construction || !destinationBuilding.constructionData.IsPaused()))
		{
			if (demandType == ItemDemandBase.Type.Item_Type)
			{
				// An Item_Type demand asks again for this exact typeId, and an Item_Category
				// demand asks for any item of its category, one unit each time.
				destinationBuilding.ownerData.owner.DemandItem(destinationBuilding, typeId, 1, demandSourceType);
			}
			else if (demandType == ItemDemandBase.Type.Item_Category)
			{
				destinationBuilding.ownerData.owner.DemandCategoryItem(destinationBuilding, category, 1, demandSourceType);
			}
			destinationBuilding.UpdateItemDemandsUrgency();
		}
		if (nextStorageLocation != null && destinationStorageLocation != null && nextStorageLocation.storageBlock == destinationStorageLocation.storageBlock)
		{
			nextStorageLocation = null;
		}
		destinationBuilding = null;
		destinationStorageLocation = null;
		isFinalDestination = false;
		ResetDestinationTransportConnections();
	}

	/// <summary>
	/// SetDestinationBuilding first records Item_Type, and then the caller's type overwrites it.
	/// The source type and time mark are set again here even when the destination did not change.
	/// </summary>
	public void OnDemandSourced(ItemDemandBase.Type type, ItemDemand itemDemand, List<TransportConnection> connections, int cost, bool isFinalDestination)
	{
		SetDestinationBuilding(itemDemand.sourcingBuilding, connections, cost, ItemDemandBase.Type.Item_Type, itemDemand.sourceType, isFinalDestination);
		demandType = type;
		demandSourceType = itemDemand.sourceType;
		demandTimeMark = Game.instance.gameTick;
	}

	/// <summary>
	/// Same as OnDemandSourced, except Item_Category is what is recorded first.
	/// </summary>
	public void OnCategoryDemandSourced(ItemDemandBase.Type type, ItemCategoryDemand itemCategoryDemand, List<TransportConnection> connections, int cost, bool isFinalDestination)
	{
		SetDestinationBuilding(itemCategoryDemand.sourcingBuilding, connections, cost, ItemDemandBase.Type.Item_Category, itemCategoryDemand.sourceType, isFinalDestination);
		demandType = type;
		demandSourceType = itemCategoryDemand.sourceType;
		demandTimeMark = Game.instance.gameTick;
	}

	/// <summary>
	/// Makes the next hop the final slot that was reserved at the destination.
	/// </summary>
	public void FinaliseDestinationDelivery()
	{
		nextStorageLocation = destinationStorageLocation;
	}

	/// <summary>
	/// Adds the floor layers walked to reach this flag to the journey history, and remembers the
	/// road's opposite flag for the next pathfinder call.
	/// </summary>
	public void OnFlagArrival(Flag currentFlag, LandRoute fromRoad, Building fromBuilding)
	{
		lastFlag = null;
		if (fromRoad != null)
		{
			lastFlag = fromRoad.GetOppositeFlag(currentFlag);
			List<FloorTileLayer> layerList = ReusableData.GetLayerList();
			fromRoad.GetLayers(layerList, currentFlag);
			// When history exists, the entry at the end of the fetched list is left out. For
			// example, 5 fetched layers add indices 3 down to 0, four entries in reverse order.
			int lastIndex = layerList.Count - 1;
			if (journeySoFarLayerRefs.Count > 0)
			{
				lastIndex--;
			}
			for (int layerIndex = lastIndex; layerIndex >= 0; layerIndex--)
			{
				journeySoFarLayerRefs.Add(layerList[layerIndex].GetRef());
			}
			ReusableData.Release(layerList);
		}
		else if (fromBuilding != null)
		{
			List<FloorTileLayer> layerList2 = ReusableData.GetLayerList();
			// A pier loading layer is used when the building has a pier, otherwise the first train
			// platform loading layer, otherwise the main base layer; pier and station are ignored
			// while the building is being deconstructed.
			FloorTileLayer fromLayer = ((fromBuilding.pierData != null && !fromBuilding.IsUnderDeconstruction()) ? fromBuilding.pierData.GetVisualPierLoadingLayer() : ((fromBuilding.trainStationData == null || fromBuilding.IsUnderDeconstruction()) ? fromBuilding.occupierData.mainBaseLayer : fromBuilding.trainStationData.GetVisualPlatformLoadingLayer(0)));
			FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(layerList2, fromLayer, currentFlag.layer);
			foreach (FloorTileLayer routeLayer in layerList2)
			{
				journeySoFarLayerRefs.Add(routeLayer.GetRef());
			}
			ReusableData.Release(layerList2);
		}
		if (this.onFlagArrival != null)
		{
			this.onFlagArrival(currentFlag);
		}
	}

	/// <summary>
	/// Gives back the route's traffic unit on reaching the destination's flag, and prompts the
	/// building to check its idle utilities.
	/// </summary>
	public void OnDestinationBuildingFlagArrival()
	{
		ResetDestinationTransportConnections();
		destinationBuilding.ForceUtilityIdleCheck();
	}

	/// <summary>
	/// Rebuilds the layers travelled over the previous connection into the journey history, then
	/// clears the route if this building is the destination.
	/// </summary>
	public void OnBuildingArrival(Building building)
	{
		if (CustomEnumExt.IsStorageBuilding(building.typeId))
		{
			lastStorageBuildingUId = building.uid;
		}
		if (previousTransportConnection != null)
		{
			FloorTileLayer startLayer = null;
			FloorTileLayer endLayer = null;
			Track track = null;
			Entity entity = currentStorageLocation?.storageBlock.entityStorage.entity;
			bool isSeaFreightRoute = false;
			bool isTrackFreightRoute = false;
			// Sea hops start at the start building's docking layer. Track hops start from its
			// platform docking track. Harbours start at the pier loading layer, and other
			// buildings at their main base layer.
			Building startBuilding = previousTransportConnection.GetStartBuilding();
			if (startBuilding != null)
			{
				if (previousTransportConnection.type == TransportConnection.Type.SEA)
				{
					isSeaFreightRoute = true;
					startLayer = startBuilding.pierData.GetVisualDockingLayer();
				}
				else if (previousTransportConnection.type == TransportConnection.Type.TRACK)
				{
					isTrackFreightRoute = true;
					track = startBuilding.trainStationData.GetPlatformDockingLayerTrack();
				}
				else if (CustomEnumExt.IsHarbour(startBuilding.typeId))
				{
					startLayer = startBuilding.pierData.GetVisualPierLoadingLayer();
				}
				else
				{
					startLayer = startBuilding.occupierData.mainBaseLayer;
				}
			}
			else if (previousTransportConnection.GetStartFlag() != null)
			{
				startLayer = previousTransportConnection.GetStartFlag().occupierData.mainBaseLayer;
			}
			if (entity != null && entity.type == EntityInfo.Type.BUILDING)
			{
				Building storageBuilding = entity as Building;
				if (storageBuilding.pierData != null && !storageBuilding.IsUnderDeconstruction())
				{
					endLayer = ((!isSeaFreightRoute) ? storageBuilding.pierData.GetVisualPierLoadingLayer() : storageBuilding.pierData.GetVisualDockingLayer());
				}
				else if (storageBuilding.trainStationData != null && !storageBuilding.IsUnderDeconstruction())
				{
					endLayer = storageBuilding.trainStationData.GetVisualPlatformLoadingLayer(0);
				}
				else
				{
					endLayer = entity.occupierData.mainBaseLayer;
				}
			}
			// The track branch fills its own list and leaves layerList empty. The final loop
			// starts at index 1, so the start layer is not added twice.
			if ((startLayer != null && endLayer != null) || track != null)
			{
				List<FloorTileLayer> layerList = ReusableData.GetLayerList();
				if (isSeaFreightRoute)
				{
					FloorTileLayerPathfinder.CalculateFloorTileLayerHarbourSeaRoute(startLayer, endLayer, FloorData.defaultBoatHeight, layerList);
				}
				else if (isTrackFreightRoute)
				{
					List<Track> trackList = ReusableData.GetTrackList();
					List<FloorTileLayer> layerList2 = ReusableData.GetLayerList();
					// The final argument 3 is passed to the track pathfinder unchanged.
					TrackPathfinder.CalculateFloorTileLayerTrackRoute(trackList, track, (entity as Building).trainStationData, 3);
					Track previousTrack = null;
					foreach (Track routeTrack in trackList)
					{
						layerList2.Clear();
						routeTrack.GetTrackDirectionLayers(previousTrack, layerList2);
						foreach (FloorTileLayer trackLayer in layerList2)
						{
							journeySoFarLayerRefs.Add(trackLayer.GetRef());
						}
						previousTrack = routeTrack;
					}
					ReusableData.Release(trackList);
					ReusableData.Release(layerList2);
				}
				else
				{
					FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(layerList, startLayer, endLayer);
				}
				for (int i = 1; i < layerList.Count; i++)
				{
					journeySoFarLayerRefs.Add(layerList[i].GetRef());
				}
				ReusableData.Release(layerList);
			}
		}
		// Arrival at the destination records the tick and building UID, drops the next hops and
		// the traffic unit, and logs the arrival in the building's lifetime stats. The storage
		// reservation stays as it is.
		if (destinationBuilding == building)
		{
			destinationArrivalTick = Game.instance.gameTick;
			destinationArrivalBuildingUId = destinationBuilding.uid;
			nextTransportConnection = null;
			nextAfterTransportConnection = null;
			destinationBuilding = null;
			ResetDestinationTransportConnections();
			building.buildingLifetimeStatsData.RecordItemArrival(this);
		}
		if (this.onBuildingArrival != null)
		{
			this.onBuildingArrival(building);
		}
	}

	/// <summary>
	/// Recomputes the route to the current destination. If that fails, the old demand is issued
	/// again and a new destination is tried; if that fails too, the item is destroyed and false is
	/// returned. On success, the party for the first hop is prompted to move the item.
	/// </summary>
	public bool RefreshRoute(Flag flag, Building building, Unit carryingUnit = null, Entity location = null)
	{
		ItemStorageLocation itemStorageLocation = nextStorageLocation;
		if (!CalculateRouteToDestination(flag, building))
		{
			// A unit that is heading for this item keeps it; a unit assigned but aimed at another
			// item is released and reset.
			if (assignedUnit != null && assignedUnit.targetItem != this)
			{
				UnassignUnit(shouldResetUnit: true);
			}
			// Captured before UnsetDestinationBuilding clears it, so DestroyUnroutableItem can be
			// told which destination failed.
			Building arg = destinationBuilding;
			UnsetDestinationBuilding();
			if (CalculateDestination(flag, building))
			{
				if (!CalculateRouteToDestination(flag, building))
				{
					Game.instance.DestroyUnroutableItem(ownerData.owner, this, arg, location);
					return false;
				}
			}
			else
			{
				Game.instance.DestroyUnroutableItem(ownerData.owner, this, arg, location);
				return false;
			}
		}
		// An expected slot on a boat or train hopper is released, because the new route may not
		// use that vehicle.
		if (itemStorageLocation != null && itemStorageLocation.storageBlock != null)
		{
			if (itemStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.BOAT)
			{
				itemStorageLocation.storageBlock.UnExpectItem(this, itemStorageLocation);
			}
			else if (itemStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.TRAIN_HOPPER)
			{
				itemStorageLocation.storageBlock.UnExpectItem(this, itemStorageLocation);
			}
		}
		nextStorageLocation = null;
		// After a successful route the first hop is always set, since the route had at least one
		// connection. A road hop goes to the carrying unit, or a carrier called from the flag, or
		// a recheck by the road's unit. Building hops finalise the delivery when their building is
		// the destination.
		switch (nextTransportConnection.type)
		{
		case TransportConnection.Type.ROAD:
			if (carryingUnit != null)
			{
				carryingUnit.OnCarryingItemRerouted(this, flag);
			}
			else if (flag != null)
			{
				flag.AlertCarrierToJob(this);
			}
			else
			{
				(nextTransportConnection as RoadConnection).road.unit.ForceCarrierRecheck();
			}
			break;
		case TransportConnection.Type.BUILDING_FLAG:
			if (flag != null)
			{
				Building endBuilding = (nextTransportConnection as BuildingFlagConnection).endBuilding;
				if (endBuilding != null)
				{
					if (endBuilding == destinationBuilding)
					{
						FinaliseDestinationDelivery();
					}
					endBuilding.ForceUtilityIdleCheck();
				}
			}
			else if (building != null)
			{
				Building startBuilding = (nextTransportConnection as BuildingFlagConnection).startBuilding;
				if (startBuilding != null)
				{
					if (startBuilding == destinationBuilding)
					{
						FinaliseDestinationDelivery();
					}
					startBuilding.ForceUtilityIdleCheck();
				}
			}
			break;
		default:
			if (building != null)
			{
				if (building == destinationBuilding)
				{
					FinaliseDestinationDelivery();
				}
				building.ForceUtilityIdleCheck();
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Clears both next hops first, so a failed search leaves no outdated hops behind. A success
	/// passes the same destination back to SetDestinationBuilding, which swaps the route and cost
	/// but leaves the reservation and demand fields untouched.
	/// </summary>
	private bool CalculateRouteToDestination(Flag flag, Building building)
	{
		nextTransportConnection = null;
		nextAfterTransportConnection = null;
		if (destinationBuilding == null)
		{
			return false;
		}
		int estimatedDeliveryTicks = 0;
		List<TransportConnection> list = RoutePathfinder.FindTransportRouteToBuilding(flag, lastFlag, building, destinationBuilding, ref estimatedDeliveryTicks, typeId, demandSourceType, false);
		if (list.Count == 0)
		{
			return false;
		}
		SetDestinationBuilding(destinationBuilding, list, estimatedDeliveryTicks, demandType, demandSourceType, isFinalDestination);
		return true;
	}

	/// <summary>
	/// Starts the drop animation: its end tick is scheduled through the timestamp data, and
	/// ProcessAction later calls OnCompleteDropWithinStorage.
	/// </summary>
	public void DropWithinStorageLocation()
	{
		AddItemDroppedWithinStorageEvent(currentStorageLocation);
		positionChangeMode = PositionChangeMode.Drop;
		SetDirty(EntityDirtyType.POSITION);
		CreateTimestampData();
		completionAnimatingTick = timestampData.MarkNextTimestamp(TimestampAction.ITEM_DROP_WITHIN_STORAGE, 0.5f);
		startedAnimatingTick = Game.instance.gameTick;
	}

	private void OnCompleteDropWithinStorage()
	{
		positionChangeMode = PositionChangeMode._None;
		AddItemAddedToStorageEvent(currentStorageLocation);
	}

	/// <summary>
	/// The nudge length depends on shelf level: level 1 passes 0.5, level 2 passes 0.7, and any
	/// other level passes 0.3 to MarkNextTimestamp.
	/// </summary>
	public void MoveWithinStorageLocation()
	{
		int shelfLevel = currentStorageLocation.GetShelfLevel();
		AddItemNudgedWithinStorageEvent(currentStorageLocation, currentStorageLocation);
		positionChangeMode = PositionChangeMode.Nudge;
		SetDirty(EntityDirtyType.POSITION);
		CreateTimestampData();
		switch (shelfLevel)
		{
		case 1:
			completionAnimatingTick = timestampData.MarkNextTimestamp(TimestampAction.ITEM_NUDGE_WITHIN_STORAGE, 0.5f);
			break;
		case 2:
			completionAnimatingTick = timestampData.MarkNextTimestamp(TimestampAction.ITEM_NUDGE_WITHIN_STORAGE, 0.7f);
			break;
		default:
			completionAnimatingTick = timestampData.MarkNextTimestamp(TimestampAction.ITEM_NUDGE_WITHIN_STORAGE, 0.3f);
			break;
		}
		startedAnimatingTick = Game.instance.gameTick;
	}

	private void OnCompleteMoveWithinStorage()
	{
		positionChangeMode = PositionChangeMode._None;
		AddItemAddedToStorageEvent(currentStorageLocation);
	}

	/// <summary>
	/// Fraction of the animation done. For example, a start at tick 100, an end at tick 120 and now
	/// at tick 110 give 0.5.
	/// </summary>
	public float GetProgress()
	{
		return (Game.instance.gameTick - startedAnimatingTick) / (float)(completionAnimatingTick - startedAnimatingTick);
	}

	/// <summary>
	/// The base class handles the action first. This override handles the two storage animations
	/// only when the base did not, and returns true only in those two cases.
	/// </summary>
	public override bool ProcessAction(int action)
	{
		if (!base.ProcessAction(action))
		{
			switch ((TimestampAction)action)
			{
			case TimestampAction.ITEM_NUDGE_WITHIN_STORAGE:
				OnCompleteMoveWithinStorage();
				return true;
			case TimestampAction.ITEM_DROP_WITHIN_STORAGE:
				OnCompleteDropWithinStorage();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clears the route overlay, draws the walked history, then draws the remaining route, and
	/// returns the draw call's result for the remaining route.
	/// </summary>
	public int RefreshRouteOverlay()
	{
		GameRender.instance.floorRender.routeOverlayRenderManager.Clear();
		List<FloorTileLayerDirectionsItem> floorTileLayerDirectionsItemList = ReusableData.GetFloorTileLayerDirectionsItemList();
		FloorTileLayer.ConvertListToDirections(journeySoFarLayerRefs, floorTileLayerDirectionsItemList);
		GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_SO_FAR, floorTileLayerDirectionsItemList);
		floorTileLayerDirectionsItemList.Clear();
		List<FloorTileLayer> layerList = ReusableData.GetLayerList();
		Flag flag = null;
		// With no route left, a starting flag is passed only when the item sits on a flag. When
		// the only connection is one and nothing has been walked yet, a direct land path from the
		// source to the destination is built first.
		if (destinationTransportConnections.Count == 0)
		{
			if (currentStorageLocation != null && currentStorageLocation.storageBlock.entityStorage.entity.type == EntityInfo.Type.FLAG)
			{
				flag = currentStorageLocation.storageBlock.entityStorage.entity as Flag;
			}
		}
		else if (destinationTransportConnections.Count == 1 && journeySoFarLayerRefs.Count == 0 && destinationBuilding != null && sourceBuilding != null)
		{
			FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(layerList, sourceBuilding.occupierData.mainBaseLayer, destinationBuilding.occupierData.mainBaseLayer);
		}
		FloorTileLayer.ConvertTransportConnectionsToLayers(destinationTransportConnections, destinationBuilding, flag, layerList);
		FloorTileLayer.ConvertListToDirections(layerList, floorTileLayerDirectionsItemList);
		int result = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_TO_GO, floorTileLayerDirectionsItemList);
		ReusableData.Release(layerList);
		ReusableData.Release(floorTileLayerDirectionsItemList);
		return result;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("Item[{0}]:{1}, destinationArrivalTick:{2}", typeId, uid, destinationArrivalTick);
	}

	/// <summary>
	/// Each pp*UId field holds a UID read by Deserialise and waits for OnPostDeserialise; -1 means
	/// none.
	/// </summary>
	private int ppSourceBuildingUId = -1;

	private int ppCreatorUnitUId = -1;

	private int ppDestinationBuildingUId = -1;

	/// <summary>
	/// UID of the building where the item last reached its destination; -1 until then.
	/// </summary>
	public int destinationArrivalBuildingUId = -1;

	/// <summary>
	/// UID of the last storage building the item entered, set in OnBuildingArrival.
	/// </summary>
	public int lastStorageBuildingUId = -1;

	public List<int> zzz_journeyFlagUIds = new List<int>();

	/// <summary>
	/// Floor layers already travelled: appended on each flag and building arrival, drawn by
	/// RefreshRouteOverlay and cleared in OnDestroy.
	/// </summary>
	public List<FloorTileLayerRef> journeySoFarLayerRefs = new List<FloorTileLayerRef>();

	private int ppCarryingEntityUId = -1;

	/// <summary>
	/// Remaining route; while it is not empty, its first entry holds one traffic unit for this
	/// item.
	/// </summary>
	public List<TransportConnection> destinationTransportConnections = new List<TransportConnection>();

	private int ppAssignedUnitUId = -1;

	private int ppPreviousTransportConnectionUId = -1;

	private int ppNextTransportConnectionUId = -1;

	private int ppNextAfterTransportConnectionUId = -1;

	public ItemDemandBase.SourceType demandSourceType = ItemDemandBase.SourceType.None;

	/// <summary>
	/// Starts true so that a plain destroy issues the demand again; OnPreDestroy can change that.
	/// </summary>
	private bool shouldRedemand = true;

	public PositionChangeMode positionChangeMode = PositionChangeMode._None;

	private int ppLastFlagUId = -1;

	public event Action<Building> onDestinationChanged;

	public event Action<Flag> onFlagArrival;

	public event Action<Building> onBuildingArrival;

	/// <summary>
	/// Writes references as UIDs, or -1 for null, so that they can be resolved after loading. The
	/// field order here must match Deserialise exactly.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(destinationBuilding?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(destinationDeliveryStartTick, buffer, offset);
		offset = DataEncoder.Encode(isFinalDestination, buffer, offset);
		offset = DataEncoder.Encode(zzz_destinationSourceType, buffer, offset);
		offset = DataEncoder.EncodeEntity(zzz_carryingEntity, buffer, offset);
		offset = DataEncoder.EncodeObj(destinationStorageLocation, buffer, offset);
		// A current slot with no storage block is logged and reported as a bug, but is still
		// written.
		if (currentStorageLocation != null && currentStorageLocation.storageBlock == null)
		{
			Debug.Log("Item[" + uid + "] - currentStorageLocation storageBlock is null!");
			BugReportManager.QueueRegisterBug();
		}
		offset = DataEncoder.EncodeObj(currentStorageLocation, buffer, offset);
		offset = DataEncoder.EncodeObj(nextStorageLocation, buffer, offset);
		offset = DataEncoder.Encode(estimatedTicksToDestination, buffer, offset);
		offset = DataEncoder.Encode(zzz_estimatedTickToDestination, buffer, offset);
		offset = DataEncoder.Encode(nextTransportConnection?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(nextAfterTransportConnection?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(previousTransportConnection?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(sourceBuilding?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(creatorUnit?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(demandType, buffer, offset);
		offset = DataEncoder.Encode(demandSourceType, buffer, offset);
		offset = DataEncoder.Encode(demandTimeMark, buffer, offset);
		offset = DataEncoder.Encode(zzz_journeyFlagUIds, buffer, offset);
		// Null route entries are written as -1 so the list keeps its length.
		List<int> intList = ReusableData.GetIntList();
		foreach (TransportConnection destinationTransportConnection in destinationTransportConnections)
		{
			intList.Add((destinationTransportConnection != null) ? destinationTransportConnection.uid : (-1));
		}
		offset = DataEncoder.Encode(intList, buffer, offset);
		ReusableData.Release(intList);
		offset = DataEncoder.EncodeList(journeySoFarLayerRefs, buffer, offset);
		offset = DataEncoder.Encode(startedAnimatingTick, buffer, offset);
		offset = DataEncoder.Encode(completionAnimatingTick, buffer, offset);
		offset = DataEncoder.Encode(positionChangeMode, buffer, offset);
		offset = DataEncoder.EncodeEntity(assignedUnit, buffer, offset);
		offset = DataEncoder.Encode(destinationArrivalTick, buffer, offset);
		offset = DataEncoder.Encode(destinationArrivalBuildingUId, buffer, offset);
		offset = DataEncoder.Encode(lastStorageBuildingUId, buffer, offset);
		offset = DataEncoder.EncodeEntity(lastFlag, buffer, offset);
		offset = DataEncoder.Encode(lastCurrentStorageSetTick, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Reads fields in the same order Serialise writes them. Each version check reads a field only
	/// when the buffer's bundle version is at least the given number; otherwise the field keeps its
	/// default.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		int bundleVersion = Game.instance.currentBundleVersion;
		offset = DataEncoder.Decode(out ppDestinationBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out destinationDeliveryStartTick, buffer, offset);
		offset = DataEncoder.Decode(out isFinalDestination, buffer, offset);
		offset = DataEncoder.Decode(out zzz_destinationSourceType, buffer, offset);
		if (bundleVersion >= 241)
		{
			offset = DataEncoder.DecodeEntity(out ppCarryingEntityUId, buffer, offset);
		}
		offset = DataEncoder.DecodeObj(out destinationStorageLocation, buffer, offset);
		offset = DataEncoder.DecodeObj(out currentStorageLocation, buffer, offset);
		offset = DataEncoder.DecodeObj(out nextStorageLocation, buffer, offset);
		if (bundleVersion >= 329)
		{
			offset = DataEncoder.Decode(out estimatedTicksToDestination, buffer, offset);
		}
		offset = DataEncoder.Decode(out zzz_estimatedTickToDestination, buffer, offset);
		// From bundle version 1653 the connections are stored as UIDs and resolved in
		// OnPostDeserialise; older buffers hold whole connection objects.
		if (bundleVersion >= 1653)
		{
			offset = DataEncoder.Decode(out ppNextTransportConnectionUId, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Decode(out nextTransportConnection, buffer, offset);
		}
		if (bundleVersion >= 1653)
		{
			offset = DataEncoder.Decode(out ppNextAfterTransportConnectionUId, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Decode(out nextAfterTransportConnection, buffer, offset);
		}
		if (bundleVersion >= 631)
		{
			if (bundleVersion >= 1653)
			{
				offset = DataEncoder.Decode(out ppPreviousTransportConnectionUId, buffer, offset);
			}
			else
			{
				offset = DataEncoder.Decode(out previousTransportConnection, buffer, offset);
			}
		}
		offset = DataEncoder.Decode(out ppSourceBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out ppCreatorUnitUId, buffer, offset);
		offset = DataEncoder.Decode(out demandType, buffer, offset);
		offset = DataEncoder.Decode(out demandSourceType, buffer, offset);
		offset = DataEncoder.Decode(out demandTimeMark, buffer, offset);
		if (bundleVersion >= 193)
		{
			offset = DataEncoder.Decode(out zzz_journeyFlagUIds, buffer, offset);
		}
		if (bundleVersion >= 327)
		{
			if (bundleVersion >= 1653)
			{
				offset = DataEncoder.Decode(out ppDestinationTransportConnectionUIds, buffer, offset);
			}
			else
			{
				offset = DataEncoder.DecodeExtList(out destinationTransportConnections, buffer, offset);
			}
			offset = DataEncoder.DecodeList(out journeySoFarLayerRefs, buffer, offset);
		}
		if (bundleVersion >= 331)
		{
			offset = DataEncoder.Decode(out startedAnimatingTick, buffer, offset);
			offset = DataEncoder.Decode(out completionAnimatingTick, buffer, offset);
		}
		if (bundleVersion >= 356)
		{
			offset = DataEncoder.Decode(out positionChangeMode, buffer, offset);
		}
		if (bundleVersion >= 435)
		{
			offset = DataEncoder.DecodeEntity(out ppAssignedUnitUId, buffer, offset);
		}
		if (bundleVersion >= 474)
		{
			offset = DataEncoder.Decode(out destinationArrivalTick, buffer, offset);
		}
		if (bundleVersion >= 475)
		{
			offset = DataEncoder.Decode(out destinationArrivalBuildingUId, buffer, offset);
		}
		if (bundleVersion >= 634)
		{
			offset = DataEncoder.Decode(out lastStorageBuildingUId, buffer, offset);
		}
		if (bundleVersion >= 949)
		{
			offset = DataEncoder.DecodeEntity(out ppLastFlagUId, buffer, offset);
		}
		if (bundleVersion >= 985)
		{
			offset = DataEncoder.Decode(out lastCurrentStorageSetTick, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
