/*
 * Drives a depot that supplies and builds a road bridge one segment at a time. Setting a bridge
 * adds up each segment's running construction cost per item type, registers requirements and
 * consumption stats, and asks the owner for items. Utility units move delivered items from
 * incoming storage into production incoming storage. The builder unit carries that batch to the
 * chosen end of the unfinished span and hands the items to the current segment, then works for a
 * fixed time. When the segment is finished the next one is picked, and when none remain the bridge
 * is dropped. Bridge and segment are saved as uids and resolved after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionRoadBridgeConstructionDepotData : BuildingProductionData
{
	/// <summary>
	/// Saved uids, turned back into entity references in OnPostDeserialise.
	/// </summary>
	private int ppTargetRoadBridgeUId;
	
	private int ppCurrentRoadBridgeSegmentUId = -1;
	
	public RoadBridge targetRoadBridge
	{
		get;
		private set;
	}
	
	public RoadBridgeSegment currentRoadBridgeSegment
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Per-item totals over all segments. Each entry holds a cloned cost, so adding to it leaves
	/// the segments' own costs unchanged.
	/// </summary>
	private List<RunningCost> tempRunningCosts = new List<RunningCost>();
	
	/// <summary>
	/// Layer the builder walks to before working on the current segment, chosen in
	/// SetTargetRoadBridgeSegment.
	/// </summary>
	private FloorTileLayer currentRoadBridgeSegmentConstructionLayer;
	
	/// <summary>
	/// Saved form of the construction layer, resolved to a layer after loading.
	/// </summary>
	private FloorTileLayerRef currentRoadBridgeSegmentConstructionLayerRef;
	
	/// <summary>
	/// While true, item demands are not made and new consumption stats are marked inactive.
	/// </summary>
	private bool isPaused;
	
	/// <summary>
	/// Most items one builder batch holds, set to 2 on creation. It is also the amount
	/// GetAmountOfItemRequired returns for every item.
	/// </summary>
	private int workerBotCapacity;

	public BuildingProductionRoadBridgeConstructionDepotData()
	{
		typeId = TypeID.Building_Production_Road_Bridge_Construction_Depot;
	}
	
	private BuildingProductionRoadBridgeConstructionDepotDataInfo GetMyInfo()
	{
		return GetInfo() as BuildingProductionRoadBridgeConstructionDepotDataInfo;
	}

	public override BuildingProductionDataInfo GetInfo()
	{
		return building.GetInfo().GetAgeCompInfo<BuildingProductionRoadBridgeConstructionDepotDataInfo>(building.age, TypeID.Building_Production_Road_Bridge_Construction_Depot);
	}

	public override BuildingProductionDataInfo GetUpgradeInfo()
	{
		return building.GetInfo().GetAgeCompInfo<BuildingProductionRoadBridgeConstructionDepotDataInfo>(building.age.ToNextAge(), TypeID.Building_Production_Road_Bridge_Construction_Depot);
	}

	public override void OnCreation(Entity entity)
	{
		// Set before the base creation step runs, so it already holds 2 while that step runs.
		workerBotCapacity = 2;
		base.OnCreation(entity);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		
		targetRoadBridge = Game.instance.GetEntityByUId<RoadBridge>(ppTargetRoadBridgeUId);
		currentRoadBridgeSegment = Game.instance.GetEntityByUId<RoadBridgeSegment>(ppCurrentRoadBridgeSegmentUId);
		
		if (currentRoadBridgeSegmentConstructionLayerRef != null)
		{
			currentRoadBridgeSegmentConstructionLayer = currentRoadBridgeSegmentConstructionLayerRef.GetLayer();
		}
	}
	
	public override void OnDestroy()
	{
		OnLose();
		base.OnDestroy();
	}

	public override void OnLose()
	{
		base.OnLose();
		
		if (targetRoadBridge != null)
		{
			// Tells the bridge it no longer has a depot before dropping the reference.
			targetRoadBridge.UnsetConstructionDepot();
			targetRoadBridge = null;
		}
	}
	
	public void SetRoadBridge(RoadBridge roadBridge)
	{
		targetRoadBridge = roadBridge;
		// Picks the segment to build first and then totals the costs of all segments.
		SetTargetRoadBridgeSegment();
		tempRunningCosts.Clear();
		foreach (RoadBridgeSegment _segment in targetRoadBridge.segments)
		{
			foreach (RunningCost segmentRunningConstructionCost in _segment.runningConstructionCosts)
			{
				// Merges entries with the same item type. For example, two segments that each need
				// 4 of one item, with 1 delivered to each, give one entry with quantity 8 and
				// currentAmount 2.
				RunningCost _retrievedTempRunningCost = tempRunningCosts.Find((_cost) => _cost.cost.itemTypeId == segmentRunningConstructionCost.cost.itemTypeId);
				if (_retrievedTempRunningCost != null)
				{
					_retrievedTempRunningCost.cost.quantity += segmentRunningConstructionCost.cost.quantity;
					_retrievedTempRunningCost.currentAmount += segmentRunningConstructionCost.currentAmount;
				}
				else
				{
					tempRunningCosts.Add(new RunningCost
					{
						cost = segmentRunningConstructionCost.cost.Clone(),
						currentAmount = segmentRunningConstructionCost.currentAmount
					});
				}
			}
		}
		// Replaces the requirement list, adding one requirement of 2 and one consumption stat per
		// item type.
		itemRequirements = new List<BuildingProductionRequirement>();
		int i = tempRunningCosts.Count;
		while (i-- > 0)
		{
			RunningCost _cost = tempRunningCosts[i];
			ItemID _itemTypeId = _cost.cost.itemTypeId;
			itemRequirements.Add(new BuildingProductionRequirement
			{
				itemTypeId = _itemTypeId,
				amount = 2
			});
			building.OnAddConsumptionStat(new ItemConsumptionStat
			{
				sourceType = ItemDemandBase.SourceType.Road_Bridge_Construction,
				itemTypeId = _itemTypeId,
				building = building,
				consumptionRate = 2f,
				amountRequired = _cost.cost.quantity,
				isActive = !isPaused
			});
		}
		// Only asks for items when not paused, then forces an idle check so units can react at
		// once.
		if (!isPaused)
		{
			CheckItemDemands();
		}
		building.ForceIdleCheck();
	}

	public void UnsetRoadBridge()
	{
		targetRoadBridge = null;
		currentRoadBridgeSegment = null;
		// Cancelling production and removing the owner's demands stops further deliveries for this
		// depot.
		CancelProduction();
		building.ownerData.owner.RemoveItemDemands(building);
	}
	
	private void SetTargetRoadBridgeSegment()
	{
		// Finds the first and last segments still under construction and the layer just outside
		// each one. That layer is the bridge entrance at either end or the base layer of the
		// finished neighbour segment.
		RoadBridgeSegment _startSegment = null;
		FloorTileLayer _startLayer = null;
		RoadBridgeSegment _endSegment = null;
		FloorTileLayer _endLayer = null;
		if (targetRoadBridge == null)
		{
			return;
		}
		for (int i = 0; i < targetRoadBridge.segments.Count; i++)
		{
			RoadBridgeSegment _segment = targetRoadBridge.segments[i];
			if (_segment.state == RoadBridgeSegment.State.UnderConstruction)
			{
				_startSegment = _segment;
				if (i == 0)
				{
					_startLayer = targetRoadBridge.entranceLayers[0];
				}
				else
				{
					_startLayer = targetRoadBridge.segments[i - 1].occupierData.mainBaseLayer;
				}
				break;
			}
		}
		for (int j = targetRoadBridge.segments.Count - 1; j >= 0; j--)
		{
			RoadBridgeSegment _segment2 = targetRoadBridge.segments[j];
			if (_segment2.state == RoadBridgeSegment.State.UnderConstruction)
			{
				_endSegment = _segment2;
				if (j == targetRoadBridge.segments.Count - 1)
				{
					_endLayer = targetRoadBridge.entranceLayers[1];
				}
				else
				{
					_endLayer = targetRoadBridge.segments[j + 1].occupierData.mainBaseLayer;
				}
				break;
			}
		}
		// Nothing is under construction, so the current choices stay as they are.
		if (_startSegment == null && _endSegment == null)
		{
			return;
		}
		// With one unfinished segment both ends point at it. This sets the segment even if neither
		// route below is found, but it does not set the construction layer.
		if (_startSegment == _endSegment)
		{
			currentRoadBridgeSegment = _startSegment;
		}
		FloorTileLayer _mainLayer = building.occupierData.GetMainEntranceLayer();
		// If the depot's entrance is itself one of the two approach layers, that end is used
		// without pathfinding.
		if (_startLayer == _mainLayer)
		{
			currentRoadBridgeSegment = _startSegment;
			currentRoadBridgeSegmentConstructionLayer = _startLayer;
			return;
		}
		if (_endLayer == _mainLayer)
		{
			currentRoadBridgeSegment = _endSegment;
			currentRoadBridgeSegmentConstructionLayer = _endLayer;
			return;
		}
		List<FloorTileLayer> _tempRoute = ReusableData.GetLayerList();
		List<FloorTileLayer> _tempRoute2 = ReusableData.GetLayerList();
		FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(_tempRoute, _mainLayer, _startLayer, 25000);
		FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(_tempRoute2, _mainLayer, _endLayer, 25000);
		// Otherwise picks the end with the shorter route from the depot entrance; on a tie, or
		// when only one end is reachable, the reachable end wins. Both routes come from shared
		// pools and are released before returning.
		if (_tempRoute.Count > 0 && (_tempRoute.Count < _tempRoute2.Count || _tempRoute2.Count == 0))
		{
			currentRoadBridgeSegment = _startSegment;
			currentRoadBridgeSegmentConstructionLayer = _startLayer;
		}
		else if (_tempRoute2.Count > 0)
		{
			currentRoadBridgeSegment = _endSegment;
			currentRoadBridgeSegmentConstructionLayer = _endLayer;
		}
		ReusableData.Release(_tempRoute);
		ReusableData.Release(_tempRoute2);
	}

	public override int GetAmountOfItemRequired(ItemID itemTypeId)
	{
		return workerBotCapacity;
	}

	/// <summary>
	/// Works out which items the bridge still lacks and adds owner demands for them one at a time.
	/// Types take turns and share incoming storage fairly.
	/// </summary>
	private void CheckItemDemands()
	{
		if (targetRoadBridge == null)
		{
			return;
		}
		if (isPaused)
		{
			return;
		}
		ItemDemandBase.SourceType _sourceType = ItemDemandBase.SourceType.Road_Bridge_Construction;
		List<Cost> _tempList = new List<Cost>();
		// Needs are summed over every segment of the bridge, not only the current one.
		foreach (RoadBridgeSegment _roadBridgeSegment in targetRoadBridge.segments)
		{
			foreach (RunningCost segmentRunningConstructionCost in _roadBridgeSegment.runningConstructionCosts)
			{
				Cost _retrievedTempCost = _tempList.Find((_cost) => _cost.itemTypeId == segmentRunningConstructionCost.cost.itemTypeId);
				if (_retrievedTempCost != null)
				{
					_retrievedTempCost.quantity += segmentRunningConstructionCost.amountNeeded;
				}
				else
				{
					_tempList.Add(new Cost
					{
						itemTypeId = segmentRunningConstructionCost.cost.itemTypeId,
						quantity = segmentRunningConstructionCost.amountNeeded
					});
				}
			}
		}
		// Each item the builder carries counts as one unit already supplied, and a type drops out
		// once it reaches zero.
		RoadBridgeBuilderUnit _roadBridgeBuilderUnit = building.GetWorkerUnit() as RoadBridgeBuilderUnit;
		if (_roadBridgeBuilderUnit != null)
		{
			foreach (Item carryingResource in _roadBridgeBuilderUnit.carryingResources)
			{
				Cost _retrievedTempCost2 = _tempList.Find((_cost) => _cost.itemTypeId == carryingResource.typeId);
				if (_retrievedTempCost2 != null)
				{
					_retrievedTempCost2.quantity--;
					if (_retrievedTempCost2.quantity <= 0)
					{
						_tempList.Remove(_retrievedTempCost2);
					}
				}
			}
		}
		int i = _tempList.Count;
		while (i-- > 0)
		{
			Cost _tempCost = _tempList[i];
			// Items already in either incoming store, and items already placed on the current
			// segment, are subtracted as well.
			int _incomingAmount = building.incomingStorageData.GetAmountOfItem(_tempCost.itemTypeId);
			int _productionIncomingAmount = building.productionIncomingStorageData.GetAmountOfItem(_tempCost.itemTypeId);
			_tempCost.quantity -= _incomingAmount + _productionIncomingAmount;
			if (currentRoadBridgeSegment != null)
			{
				ItemStack _retrievedItemStack = currentRoadBridgeSegment.activeConstructionItemStacks.Find((_a) => _a.itemTypeId == _tempCost.itemTypeId);
				if (_retrievedItemStack != null)
				{
					_tempCost.quantity -= _retrievedItemStack.quantity;
				}
			}
			if (_tempCost.quantity <= 0)
			{
				_tempList.RemoveAt(i);
			}
		}
		int _diffTypeCount = _tempList.Count;
		if (_diffTypeCount == 0)
		{
			return;
		}
		// Each remaining type may hold at most its fair share of incoming storage. For example, a
		// capacity of 10 and three types gives floor(10 / 3) = 3.
		int _projectedFairShare = Mathf.FloorToInt(building.incomingStorageData.capacity / _diffTypeCount);
		// The number of new demands is limited by free incoming space minus demands already open
		// for bridge construction.
		int _itemDemandCapacity = building.incomingStorageData.GetSpacesAvailable() - building.GetItemDemandCount(_sourceType);
		i = 0;
		int _loopDepth = 0;
		int _processedCount = 0;
		// Round-robin over the types, adding one demand for each type still short that is under
		// its share. _loopDepth counts skipped types in the current pass and is reset when the
		// index wraps. The loop therefore stops once a whole pass adds no demand or capacity runs
		// out.
		while (_itemDemandCapacity > 0)
		{
			int _currentAmount = building.incomingStorageData.GetAmountOfItem(_tempList[i].itemTypeId);
			int _existingDemandCount = building.GetItemDemandCountForItem(_tempList[i].itemTypeId, _sourceType);
			if (_tempList[i].quantity - _existingDemandCount > 0 && _existingDemandCount + _currentAmount < _projectedFairShare)
			{
				building.ownerData.owner.DemandItem(building, _tempList[i].itemTypeId, 1, _sourceType);
				_itemDemandCapacity--;
			}
			else
			{
				_loopDepth++;
			}
			if (_loopDepth == _diffTypeCount)
			{
				break;
			}
			i++;
			if (i == _diffTypeCount)
			{
				i = 0;
				_loopDepth = 0;
			}
			_processedCount++;
			// Logs an error on every iteration past 50, and the loop keeps going.
			if (_processedCount > 50)
			{
				string _val = string.Concat("oops, bad checkItemDemands - building:", building);
				Debug.LogError(_val);
			}
		}
	}

	public RunningCost GetRunningCost(ItemID itemTypeId)
	{
		int i = tempRunningCosts.Count;
		while (i-- > 0)
		{
			if (tempRunningCosts[i].cost.itemTypeId == itemTypeId)
			{
				return tempRunningCosts[i];
			}
		}
		return null;
	}

	public override void CheckProductionItemNeeds()
	{
		if (!isEnabled)
		{
			return;
		}
		CheckItemDemands();
	}

	public override bool OnIdleUnit(Unit unit)
	{
		RoadBridgeBuilderUnit _roadBridgeBuilderUnit = building.GetWorkerUnit() as RoadBridgeBuilderUnit;
		// Utility units fetch items for the current segment into production incoming storage while
		// the builder is idle and the batch is below capacity. Each fetch is one allocated item
		// and returns true.
		if (unit.typeId == UnitID.UTILITY)
		{
			if (_roadBridgeBuilderUnit != null && _roadBridgeBuilderUnit.state == Unit.State.IDLE && currentRoadBridgeSegment != null
				&& building.productionIncomingStorageData.GetTotalAmount() < workerBotCapacity)
			{
				foreach (RunningCost runningCost in currentRoadBridgeSegment.runningConstructionCosts)
				{
					if (runningCost.amountNeeded - building.productionIncomingStorageData.GetAmountOfItem(runningCost.cost.itemTypeId) > 0)
					{
						if (building.incomingStorageData.TryFindUnassignedStoredItem(runningCost.cost.itemTypeId, out var _item))
						{
							building.productionIncomingStorageData.AllocateItem(_item);
							unit.FetchItem(_item);
							return true;
						}
					}
				}
			}
		}
		else if (_roadBridgeBuilderUnit != null && _roadBridgeBuilderUnit.state == Unit.State.IDLE && isEnabled)
		{
			if (currentRoadBridgeSegment == null)
			{
				SetTargetRoadBridgeSegment();
			}
			if (currentRoadBridgeSegment != null)
			{
				// The builder leaves when the batch is full or when stored items already cover
				// every remaining need of the current segment.
				bool _doReturn = building.productionIncomingStorageData.GetStoredItemCount() == workerBotCapacity;
				if (!_doReturn)
				{
					bool _earlyExit = true;
					foreach (RunningCost runningCost2 in currentRoadBridgeSegment.runningConstructionCosts)
					{
						if (runningCost2.amountNeeded - building.productionIncomingStorageData.GetStoredAmountOfItem(runningCost2.cost.itemTypeId) > 0)
						{
							_earlyExit = false;
							break;
						}
					}
					if (_earlyExit)
					{
						_doReturn = true;
					}
				}
				if (_doReturn)
				{
					List<FloorTileLayer> _route = ReusableData.GetLayerList();
					// Carries the whole batch only when a route to the construction layer exists.
					// Otherwise the items stay stored and the call returns false.
					FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(_route, _roadBridgeBuilderUnit.locomotorData.currentLayer, currentRoadBridgeSegmentConstructionLayer, 25000);
					if (_route.Count > 0)
					{
						List<Item> _itemList = ReusableData.GetItemList();
						building.productionIncomingStorageData.GetAllStoredItems(_itemList);
						int i = _itemList.Count;
						// Moves every stored item out of production incoming storage and onto the
						// builder.
						while (i-- > 0)
						{
							Item _storedItem = _itemList[i];
							building.productionIncomingStorageData.RemoveItem(_storedItem);
							_roadBridgeBuilderUnit.carryingResources.Add(_storedItem);
						}
						ReusableData.Release(_itemList);
						// The builder stands 0.45 of a tile from the route's end toward the
						// segment, facing it. For example, a difference of (0, -1) gives subY
						// -0.45.
						FloorIntVector2 _diff = currentRoadBridgeSegment.occupierData.mainBaseLayer.coord - _route[_route.Count - 1].coord;
						FloorTileLayerSubLocation _floorTileLayerSubLocation = ReusableData.GetLayerSubLocation();
						_floorTileLayerSubLocation.layer = _route[_route.Count - 1];
						_floorTileLayerSubLocation.subX = _diff.x * 0.45f;
						_floorTileLayerSubLocation.subY = _diff.y * 0.45f;
						_floorTileLayerSubLocation.rotationY = _diff.ToRotation();
						_roadBridgeBuilderUnit.HeadToWork(_route, _floorTileLayerSubLocation);
						_roadBridgeBuilderUnit.AddEvent(EntityEvent.Type.RoadBridgeBuilderCarryResourcesChanged);
						ReusableData.Release(_route);
						// Demands are checked again because the builder's new load changes what is
						// still missing.
						CheckItemDemands();
						return true;
					}
					ReusableData.Release(_route);
				}
			}
		}
		return false;
	}

	public override bool OnWorkerUnitReachWork(Unit unit)
	{
		RoadBridgeBuilderUnit _roadBridgeBuilderUnit = building.GetWorkerUnit() as RoadBridgeBuilderUnit;
		if (_roadBridgeBuilderUnit != null)
		{
			// Each carried item is added to the segment's active stacks by type and then consumed
			// from the building.
			int _i = _roadBridgeBuilderUnit.carryingResources.Count;
			while (_i-- > 0)
			{
				Item _resource = _roadBridgeBuilderUnit.carryingResources[_i];
				ItemStack _retrievedItemStack = currentRoadBridgeSegment.activeConstructionItemStacks.Find((_a) => _a.itemTypeId == _resource.typeId);
				if (_retrievedItemStack != null)
				{
					_retrievedItemStack.quantity++;
				}
				else
				{
					currentRoadBridgeSegment.activeConstructionItemStacks.Add(new ItemStack
					{
						itemTypeId = _resource.typeId,
						quantity = 1
					});
				}
				building.ConsumeItem(_resource);
			}
			_roadBridgeBuilderUnit.carryingResources.Clear();
		}
		StartBuildingProcessing();
		unit.StartWorkerProcessing(GetProcessTime(unit), GetWorkerProcessingSubState(unit));
		CheckItemDemands();
		return true;
	}

	protected override float GetProcessTime(Unit unit = null)
	{
		// Worked example: a speed multiplier of 2 and a 1 s reduction give 10 / 2 - 1 = 4 s.
		return 10f / building.ownerData.owner.GetBuildingProductionSpeedMultiplier(building.typeId) - building.GetProcessReductionTime();
	}

	protected override void CancelProduction()
	{
		base.CancelProduction();
	}

	public override void OnCompleteWorkerProcessing(Unit unit)
	{
		currentRoadBridgeSegment.AdvanceConstruction();
		// Once a segment turns Active the next unfinished one is chosen. If none is left the
		// bridge is dropped, but it is not told to unset the depot.
		if (currentRoadBridgeSegment != null && currentRoadBridgeSegment.state == RoadBridgeSegment.State.Active)
		{
			currentRoadBridgeSegment = null;
			SetTargetRoadBridgeSegment();
			if (currentRoadBridgeSegment == null)
			{
				targetRoadBridge = null;
			}
		}
		base.OnCompleteWorkerProcessing(unit);
	}

	public override void OnWorkerReturnFromProcessing(Unit unit)
	{
		Debug.LogFormat("OnWorkerReturnFromProcessing()  - unit: {0}", unit);
		
		base.OnWorkerReturnFromProcessing(unit);
		// After the worker returns, utility units are prompted to check for idle work.
		building.ForceUtilityIdleCheck(2);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Entity references are written by uid, and Deserialise reads the same five fields in the
		// same order before the base data.
		offset = DataEncoder.EncodeEntity(targetRoadBridge, buffer, offset);
		offset = DataEncoder.EncodeEntity(currentRoadBridgeSegment, buffer, offset);
		offset = DataEncoder.EncodeFloorTileLayer(currentRoadBridgeSegmentConstructionLayer, buffer, offset);
		offset = DataEncoder.Encode(isPaused, buffer, offset);
		offset = DataEncoder.Encode(workerBotCapacity, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeEntity(out ppTargetRoadBridgeUId, buffer, offset);
		offset = DataEncoder.DecodeEntity(out ppCurrentRoadBridgeSegmentUId, buffer, offset);
		offset = DataEncoder.DecodeFloorTileLayer(out currentRoadBridgeSegmentConstructionLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out isPaused, buffer, offset);
		offset = DataEncoder.Decode(out workerBotCapacity, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
