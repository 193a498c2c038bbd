/*
 * Pairs a building with the building on a configured tile offset from it, and keeps per-item
 * requests that the partner's owner is asked to supply. OnPostCreation finds the partner and
 * points the partner's own component back, so both sides are linked. AddRequest, UpdateRequest and
 * RemoveRequest keep the requests list and requestDict in step and adjust the partner's
 * consumption stats and its owner's item demands. CalculateDemands then raises demands capped by
 * the partner's free incoming space. OnIdleUnit and OnExchangeItem move items across, and a
 * one-off request is dropped once its count reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingResourceExchangeData : EntityDataComponent
{
	/// <summary>
	/// The partner building. It is set at creation, by the partner calling SetMatchBuilding, or
	/// from ppMatchBuildingUId after loading.
	/// </summary>
	public Building matchBuilding;

	/// <summary>
	/// Uid of the partner read by Deserialise; OnPostDeserialise turns it back into matchBuilding.
	/// </summary>
	private int ppMatchBuildingUId;

	/// <summary>
	/// Raised after a request is added, updated or removed, with that request as the argument.
	/// </summary>
	public event Action<BuildingResourceExchangeRequest> onRequestsChanged;

	public Building building { get; private set; }

	public BuildingResourceExchangeDataInfo GetInfo()
	{
		return GetInfo<BuildingResourceExchangeDataInfo>();
	}

	public List<BuildingResourceExchangeRequest> requests = new List<BuildingResourceExchangeRequest>();

	/// <summary>
	/// Index of requests by item type. Every add and remove touches both collections, so HasRequest
	/// can reject a second request for the same item.
	/// </summary>
	public Dictionary<ItemID, BuildingResourceExchangeRequest> requestDict = new Dictionary<ItemID, BuildingResourceExchangeRequest>(ItemIDComparer.instance);

	public BuildingResourceExchangeData()
	{
		typeId = EntityDataComponent.TypeID.Building_Resource_Exchange;
	}

	public override void OnCreation(Entity entity)
	{
		// The as cast leaves building null when the entity is not a Building.
		building = entity as Building;
		base.OnCreation(entity);
	}

	public override void OnPostCreation()
	{
		base.OnPostCreation();
		matchBuilding = null;
		// The offset is flipped for a flipped building and then rotated by the building's rotation
		// before it is added to the main coordinate, so the partner tile turns with the building.
		FloorIntVector2 offsetCoord = GetInfo().offsetCoord;
		Building building = entity as Building;
		if (building.isFlipped)
		{
			offsetCoord.Flip();
		}
		FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(offsetCoord, building.occupierData.rotation);
		FloorTileLayer landLayer = Game.instance.floorData.GetLandLayer(building.occupierData.mainBaseLayer.coord + rotatedOffset);
		// A building standing on that tile becomes the partner, and its component is told about
		// this building, so the link holds in both directions.
		if (landLayer.HasOccupier(out matchBuilding))
		{
			BuildingResourceExchangeData dataComponent = matchBuilding.GetDataComponent<BuildingResourceExchangeData>(EntityDataComponent.TypeID.Building_Resource_Exchange);
			dataComponent.SetMatchBuilding(building);
		}
		// When the target tile has an owner, that owner gets a notification naming this building
		// and its owner.
		if (landLayer.parentTile.owner != null)
		{
			landLayer.parentTile.owner.CreateSharedStoragePlacedNextToTerritoryNotification(building.ownerData.owner, building);
		}
	}

	public override void OnPostDeserialise(Entity entity)
	{
		building = entity as Building;
		base.OnPostDeserialise(entity);
		// Resolves the uid read in Deserialise, after the base has run.
		matchBuilding = Game.instance.GetEntityByUId<Building>(ppMatchBuildingUId);
	}

	public void OnConstructionComplete()
	{
	}

	public void SetMatchBuilding(Building building)
	{
		matchBuilding = building;
	}

	public bool OnIdleUnit(Unit unit)
	{
		// A hand-off needs a partner that exists, is not destroyed, is finished and has outgoing
		// room; otherwise the unit gets no task.
		if (matchBuilding == null || matchBuilding.isDestroyed || matchBuilding.IsUnderConstruction())
		{
			return false;
		}
		if (!matchBuilding.outgoingStorageData.HasRoom())
		{
			return false;
		}
		Building building = entity as Building;
		// ReusableData.tempItems is a shared scratch list, so it is cleared before it is filled.
		ReusableData.tempItems.Clear();
		building.incomingStorageData.GetUnassignedItems(ReusableData.tempItems, unit);
		int count = ReusableData.tempItems.Count;
		// The body returns on its first pass. One call hands out at most one item, the last in the
		// list, which is allocated into the partner's outgoing storage and fetched by the unit.
		while (count-- > 0)
		{
			Item item = ReusableData.tempItems[count];
			matchBuilding.outgoingStorageData.AllocateItem(item, true);
			unit.FetchItem(item);
			return true;
		}
		return false;
	}

	public bool AddRequest(BuildingResourceExchangeRequest.Type type, ItemID itemTypeId, int targetAmount)
	{
		// The partner is read through building.resourceExchangeData. Nothing is added when there
		// is no partner or when a request for this item already exists.
		Building matchBuilding = building.resourceExchangeData.matchBuilding;
		if (matchBuilding == null)
		{
			return false;
		}
		if (HasRequest(itemTypeId))
		{
			return false;
		}
		BuildingResourceExchangeRequest buildingResourceExchangeRequest = new BuildingResourceExchangeRequest();
		buildingResourceExchangeRequest.OnCreation(type, itemTypeId, targetAmount);
		requests.Add(buildingResourceExchangeRequest);
		requestDict.Add(itemTypeId, buildingResourceExchangeRequest);
		// The partner gets a consumption stat with a zero rate and the target amount as
		// amountRequired.
		ItemConsumptionStat stat = new ItemConsumptionStat();
		stat.sourceType = ItemDemandBase.SourceType.Resource_Exchange;
		stat.itemTypeId = itemTypeId;
		stat.building = building;
		stat.consumptionRate = 0f;
		stat.amountRequired = targetAmount;
		matchBuilding.OnAddConsumptionStat(stat);
		// Items of this type already in the partner's incoming storage are marked as final
		// destination, so they stay to count toward the request.
		ReusableData.tempItems.Clear();
		matchBuilding.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
		foreach (Item tempItem in ReusableData.tempItems)
		{
			if (tempItem.typeId == itemTypeId)
			{
				tempItem.isFinalDestination = true;
			}
		}
		// Demands are recalculated after the request is listed, so the new request is included;
		// the partner is then made to recheck its idle units.
		CalculateDemands();
		matchBuilding.ForceUtilityIdleCheck();
		if (this.onRequestsChanged != null)
		{
			this.onRequestsChanged(buildingResourceExchangeRequest);
		}
		return true;
	}

	public bool RemoveRequest(ItemID itemTypeId)
	{
		Building matchBuilding = building.resourceExchangeData.matchBuilding;
		if (matchBuilding == null)
		{
			return false;
		}
		BuildingResourceExchangeRequest request = null;
		requestDict.TryGetValue(itemTypeId, out request);
		// With no request for this item, nothing changes and false is returned.
		if (request == null)
		{
			return false;
		}
		// The request leaves both collections before CalculateDemands runs, so no new demand is
		// raised for this item. Its stats and its owner's demands are removed as well.
		requests.Remove(request);
		requestDict.Remove(itemTypeId);
		matchBuilding.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Resource_Exchange, itemTypeId);
		matchBuilding.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Resource_Exchange, matchBuilding, itemTypeId);
		List<Item> itemList = ReusableData.GetItemList();
		matchBuilding.incomingStorageData.GetAllStoredItems(itemList);
		// Stored items of this type stop being final. Each one is queued for export from the
		// partner if a new destination is found, and destroyed otherwise.
		foreach (Item item in itemList)
		{
			if (item.typeId == itemTypeId)
			{
				item.isFinalDestination = false;
				if (item.CalculateDestination(null, building))
				{
					matchBuilding.AddItemToExportQueue(item);
				}
				else
				{
					Game.instance.DestroyItem(matchBuilding.ownerData.owner, item);
				}
			}
		}
		CalculateDemands();
		itemList.Clear();
		// Items listed as destined for the partner's incoming storage with this type lose their
		// demand source and their destination building.
		matchBuilding.incomingStorageData.GetAllDestinedItems(itemList);
		foreach (Item destinedItem in itemList)
		{
			if (destinedItem.typeId == itemTypeId)
			{
				destinedItem.demandSourceType = ItemDemandBase.SourceType.None;
				destinedItem.UnsetDestinationBuilding();
			}
		}
		// The pooled list is handed back through ReusableData.Release.
		ReusableData.Release(itemList);
		if (this.onRequestsChanged != null)
		{
			this.onRequestsChanged(request);
		}
		return true;
	}

	public bool UpdateRequest(ItemID itemTypeId, int changeAmount)
	{
		BuildingResourceExchangeRequest request = null;
		requestDict.TryGetValue(itemTypeId, out request);
		if (request == null)
		{
			return false;
		}
		Building matchBuilding = building.resourceExchangeData.matchBuilding;
		if (matchBuilding == null)
		{
			return false;
		}
		// ChangeTargetAmount clamps the amount to at least 1.
		request.ChangeTargetAmount(changeAmount);
		if (request.type == BuildingResourceExchangeRequest.Type.RECURRING && request.recurringTargetAmount == 0)
		{
			matchBuilding.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Resource_Exchange, matchBuilding, itemTypeId, building.incomingStorageData.capacity);
		}
		else
		{
			// A recurring request uses recurringTargetAmount and a one-off request uses
			// currentAmount.
			int amount = 0;
			switch (request.type)
			{
			case BuildingResourceExchangeRequest.Type.RECURRING:
				amount = request.recurringTargetAmount;
				break;
			case BuildingResourceExchangeRequest.Type.ONE_OFF:
				amount = request.currentAmount;
				break;
			}
			ItemConsumptionStat itemConsumptionStat = matchBuilding.GetItemConsumptionStat(ItemDemandBase.SourceType.Resource_Exchange, request.itemTypeId);
			itemConsumptionStat.amountRequired = amount;
			itemConsumptionStat.consumptionRate = 0f;
			ItemDemand itemDemand = matchBuilding.GetItemDemand(itemTypeId, ItemDemandBase.SourceType.Resource_Exchange);
			// Stock already on either side is subtracted: an amount of 5, with 1 in this
			// building's outgoing storage and 2 in the partner's incoming storage, gives a demand
			// of 2. A result of 0 or less removes any existing demand instead.
			int demandAmount = amount - building.outgoingStorageData.GetAmountOfItem(itemTypeId) - matchBuilding.incomingStorageData.GetAmountOfItem(itemTypeId);
			Debug.LogFormat("UpdateRequest() - amount: {0}, stored: {1}, demandAmount: {2}", amount, building.incomingStorageData.GetAmountOfItem(itemTypeId), demandAmount);
			if (demandAmount > 0)
			{
				matchBuilding.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Resource_Exchange, matchBuilding, itemTypeId, demandAmount);
			}
			else if (itemDemand != null)
			{
				matchBuilding.ownerData.owner.RemoveItemDemand(itemDemand);
			}
		}
		if (this.onRequestsChanged != null)
		{
			this.onRequestsChanged(request);
		}
		return true;
	}

	public void RemoveAllRequests()
	{
		// Walks backwards because RemoveRequest takes entries out of requests, so the lower
		// indices stay valid.
		int count = requests.Count;
		while (count-- > 0)
		{
			RemoveRequest(requests[count].itemTypeId);
		}
	}

	public bool HasRequest(ItemID itemTypeId)
	{
		return requestDict.ContainsKey(itemTypeId);
	}

	/// <summary>
	/// Reads the partner's storage directly; callers in this file reach it only after checking that
	/// a partner exists.
	/// </summary>
	public void CalculateDemands()
	{
		Building matchBuilding = building.resourceExchangeData.matchBuilding;
		// capacityLeft is shared across all requests and shrinks with each new demand, so requests
		// earlier in the list get space first.
		int capacityLeft = matchBuilding.incomingStorageData.GetSpacesAvailable();
		foreach (BuildingResourceExchangeRequest request in requests)
		{
			int amount = 0;
			switch (request.type)
			{
			case BuildingResourceExchangeRequest.Type.RECURRING:
				amount = request.recurringTargetAmount;
				break;
			case BuildingResourceExchangeRequest.Type.ONE_OFF:
				amount = request.currentAmount;
				break;
			}
			// Example: capacity 10, one-off amount 8, 2 in the partner's incoming storage, 1 in
			// this building's outgoing storage and 3 already demanded give min(8,10)-2-1-3 = 2.
			// That leaves a capacity of 8 for the next request.
			int demandAmount = Mathf.Min(amount, capacityLeft) - matchBuilding.incomingStorageData.GetAmountOfItem(request.itemTypeId) - building.outgoingStorageData.GetAmountOfItem(request.itemTypeId) - matchBuilding.GetItemDemandCountForItem(request.itemTypeId, ItemDemandBase.SourceType.Resource_Exchange);
			Debug.LogFormat("CalculateDemands[{0}] - Mathf.Min(amount, capacityLeft): {1}", request.itemTypeId, Mathf.Min(amount, capacityLeft));
			Debug.LogFormat("CalculateDemands[{0}] - building.incomingStorageData.GetAmountOfItem(request.itemTypeId): {1}", request.itemTypeId, matchBuilding.incomingStorageData.GetAmountOfItem(request.itemTypeId));
			Debug.LogFormat("CalculateDemands[{0}] - otherPlayerBuilding.outgoingStorageData.GetAmountOfItem(request.itemTypeId): {1}", request.itemTypeId, building.outgoingStorageData.GetAmountOfItem(request.itemTypeId));
			Debug.LogFormat("CalculateDemands[{0}] - demandAmount: {1}", request.itemTypeId, demandAmount);
			if (demandAmount > 0)
			{
				capacityLeft -= demandAmount;
				ItemDemand itemDemand = matchBuilding.ownerData.owner.DemandItem(matchBuilding, request.itemTypeId, demandAmount, ItemDemandBase.SourceType.Resource_Exchange, demandAmount);
				// A demand whose checkTick is -1 is scheduled for a check on the next game tick.
				if (itemDemand.checkTick == -1)
				{
					Game.instance.MarkItemDemand(itemDemand, Game.instance.gameTick + 1);
				}
			}
		}
	}

	public void OnExchangeItem(Item item, Player newOwner)
	{
		// Ownership passes to newOwner and the destination is reset before the request for the
		// item's type is counted down.
		item.ChangeOwner(newOwner);
		item.ResetDestination();
		BuildingResourceExchangeRequest request = null;
		if (requestDict.TryGetValue(item.typeId, out request))
		{
			request.OnItemExchanged();
			// A one-off request at 1 falls to 0 here and is removed. A recurring request's amount
			// is not changed by an exchange.
			if (request.GetAmount() <= 0)
			{
				RemoveRequest(request.itemTypeId);
			}
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Writes the partner, then the request list, then the base data; Deserialise reads them in
		// the same order.
		offset = DataEncoder.EncodeEntity(matchBuilding, buffer, offset);
		offset = DataEncoder.EncodeList(requests, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Only the uid is read here; OnPostDeserialise resolves it.
		offset = DataEncoder.DecodeEntity(out ppMatchBuildingUId, buffer, offset);
		// The list is restored and requestDict is rebuilt from the loaded list.
		offset = DataEncoder.DecodeList(out requests, buffer, offset);
		requestDict.Clear();
		foreach (BuildingResourceExchangeRequest request in requests)
		{
			requestDict[request.itemTypeId] = request;
		}
		return base.Deserialise(buffer, offset);
	}
}
