/*
 * Runs a building that harvests natural resources near it and turns each harvest into items in its
 * own storage. On creation it finds the nearest mineable resource within its radius and sets that
 * resource type as the target. Before each job it looks for a route to a resource of that type and
 * estimates the job's length in ticks. It then sends the worker out and harvests on arrival, and
 * creates the items once the worker is back. The route, the route's end sub-location and the
 * pending item stacks are shared fields that carry state between these steps. They are also
 * written to and read back from the save buffer.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingProductionResourceCollectorData : BuildingProductionData
{
	/*
	`NaturalResourceID` to `NaturalResource`
	*/
	private Dictionary<NaturalResourceID, List<NaturalResource>> availableNaturalResourcesDict = new Dictionary<NaturalResourceID, List<NaturalResource>>(NaturalResourceIDComparer.instance);
	
	/*
	`NaturalResourceID` to `NaturalResourceGroup`(s)
	*/
	private Dictionary<NaturalResourceID, List<NaturalResourceGroup>> zzz_availableNaturalResourceGroupsDict = new Dictionary<NaturalResourceID, List<NaturalResourceGroup>>(NaturalResourceIDComparer.instance);
	
	/*
	`NaturalResourceID` to uid(s)
	*/
	private Dictionary<NaturalResourceID, int[]> ppAvailableNaturalResourceUIDsDict = new Dictionary<NaturalResourceID, int[]>(NaturalResourceIDComparer.instance);
	
	/// <summary>
	/// Target uid read by Deserialise and resolved to targetNaturalResource in OnPostDeserialise;
	/// -1 means no target was saved.
	/// </summary>
	private int ppTargetNaturalResourceUId = -1;
	
	/// <summary>
	/// Current harvest target. While set through TryWorkerUnitHeadToProduction it carries a handler
	/// on onDestroyed that nulls this field again.
	/// </summary>
	public NaturalResource targetNaturalResource;
	
	/// <summary>
	/// Layers the worker walks, filled by the pathfinder and cleared before each new search. A
	/// route found in CalculateNearestResource is kept here until TryWorkerUnitHeadToProduction
	/// searches again.
	/// </summary>
	private List<FloorTileLayer> route = new List<FloorTileLayer>();
	
	private FloorTileLayerSubLocation routeEndSubLoc;
	
	/// <summary>
	/// Cached estimate of a whole job in ticks; -1 means not yet worked out or no route was found.
	/// </summary>
	private int prospectiveJobTicks = -1;
	
	/// <summary>
	/// Item stacks produced by the last harvest, waiting for the worker to return before they
	/// become real items.
	/// </summary>
	private List<ItemStack> resourcesToGenerate = new List<ItemStack>();

	public BuildingProductionResourceCollectorData()
	{
		typeId = TypeID.Building_Production_Resource_Collector;
	}

	public override BuildingProductionDataInfo GetInfo()
	{
		// Settings come from the building's info for its current age, so they change when the
		// building ages up.
		return building.GetInfo().GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(building.age, TypeID.Building_Production_Resource_Collector);
	}

	public override BuildingProductionDataInfo GetUpgradeInfo()
	{
		return building.GetInfo().GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(building.age.ToNextAge(), TypeID.Building_Production_Resource_Collector);
	}

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		
		// Reads the building's coordinate and its radius for the current age into locals and does
		// nothing more with them.
		CalculateNaturalResourceGroupsInRange();
		
		NaturalResource _resource = null;
		
		// Set nearest target resource
		(GetInfo() as BuildingProductionResourceCollectorDataInfo).GetMineableNaturalResourceHash(ref ReusableData.tempNaturalResourceTypeIdHash);
		
		FloorTileLayerPathfinder.CalculateNearestResource(
			building.ownerData.owner,
			building.occupierData.mainBaseLayer,
			NaturalResourceID._ANY,
			(GetInfo() as BuildingProductionResourceCollectorDataInfo).radius,
			ReusableData.tempNaturalResourceTypeIdHash,
			out _resource, ref route
		);
		
		if (_resource != null)
		{
			// The first resource found fixes which resource type later searches look for.
			SetInitialTargetNaturalResourceType(_resource.typeId);
			
			// The owner may have ai, ai2, both or neither, and each one present is told about the
			// collector and the resource it found.
			if (building.ownerData.owner.ai != null)
			{
				building.ownerData.owner.ai.RegisterResourceCollector(building, _resource);
			}
			
			if (building.ownerData.owner.ai2 != null)
			{
				building.ownerData.owner.ai2.RegisterResourceCollector(building, _resource);
			}
		}
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		
		// The sub-location object was decoded from the buffer and needs its own post-load step
		// before it is used.
		if (routeEndSubLoc != null)
		{
			routeEndSubLoc.OnPostDeserialise();
		}
		
		if (ppTargetNaturalResourceUId > -1)
		{
			targetNaturalResource = Game.instance.GetEntityByUId<NaturalResource>(ppTargetNaturalResourceUId);
		}
	}

	public override void OnDestroy()
	{
		// Runs the lose cleanup first so the destroyed handler is detached from the target before
		// the base tears the data down.
		OnLose();
		base.OnDestroy();
	}

	public override void OnLose()
	{
		base.OnLose();
		
		if (targetNaturalResource != null)
		{
			// Detaches the handler but leaves the field set.
			targetNaturalResource.onDestroyed -= TargetStoneResource_onDestroyed;
		}
	}
	
	public void CalculateNaturalResourceGroupsInRange()
	{
		FloorIntVector2 _coord = building.occupierData.mainBaseLayer.coord;
		float _radius = building.GetInfo().GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(building.age, TypeID.Building_Production_Resource_Collector).radius;
	}
	
	public void OnGainAccessTo(NaturalResource naturalResource)
	{
		
	}
	
	public void OnLoseAccessTo(NaturalResource naturalResource)
	{
		
	}
	
	private void TargetStoneResource_onDestroyed(Entity obj)
	{
		targetNaturalResource = null;
	}
	
	protected void CalculateNearestResource()
	{
		// Recomputes the route from the building itself only to estimate job time. The worker's
		// own route is rebuilt in TryWorkerUnitHeadToProduction.
		NaturalResource _resource = null;
		route.Clear();
		
		List<FloorTileLayer> _priorityLayers = building.priorityLayersData?.GetLayers();
		if (_priorityLayers != null && _priorityLayers.Count > 0)
		{
			// Walks the priority layers from the end of the list backwards and checks at most five
			// of them. It skips any tile owned by someone else and takes the first one that holds
			// a resource of the target type with a reachable route.
			int _i = _priorityLayers.Count;
			int _limit = 5;
			while (_i-- > 0 && _limit-- > 0)
			{
				FloorTileLayer _layer = _priorityLayers[_i];
				if (_layer.parentTile.owner != building.ownerData.owner)
					continue;
				
				NaturalResource _tempResource;
				if (_layer.HasOccupier(out _tempResource))
				{
					if (_tempResource.typeId == targetNaturalResourceTypeId)
					{
						FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(route, building.occupierData.mainBaseLayer, _priorityLayers[_i], 8000);
						if (route.Count > 0)
						{
							_resource = _tempResource;
							break;
						}
					}
				}
			}
		}
		
		// If no priority layer worked, the nearest resource of the target type within the
		// building's radius is used.
		if (route.Count == 0)
		{
			// Check others in range...
			FloorTileLayerPathfinder.CalculateNearestResource(building.ownerData.owner, building.occupierData.mainBaseLayer, targetNaturalResourceTypeId, (GetInfo() as BuildingProductionResourceCollectorDataInfo).radius, null, out _resource, ref route);
		}
		
		if (route.Count > 0)
		{
			// Worked example: a 3 s process gives FloorToInt(180) = 180 ticks, and a 5-layer route
			// adds 5 × 2 × 60 = 600, so the job is 780 ticks.
			int _processTicks = Mathf.FloorToInt(GetProcessTime() * 60f);
			int _moveTicks = route.Count * 2 * 60;
			prospectiveJobTicks = _processTicks + _moveTicks;
		}
		else
		{
			prospectiveJobTicks = -1;
		}
	}

	/// <summary>
	/// Same search as CalculateNearestResource, except that the fallback starts from the worker's
	/// current layer instead of the building. It also commits the result as the target.
	/// </summary>
	protected override bool TryWorkerUnitHeadToProduction(Unit unit)
	{
		if (base.TryWorkerUnitHeadToProduction(unit))
		{
			NaturalResource _resource = null;
			route.Clear();
			
			List<FloorTileLayer> _priorityLayers = building.priorityLayersData?.GetLayers();
			if (_priorityLayers != null && _priorityLayers.Count > 0)
			{
				int _i = _priorityLayers.Count;
				int _limit = 5;
				while (_i-- > 0 && _limit-- > 0)
				{
					FloorTileLayer _layer = _priorityLayers[_i];
					if (_layer.parentTile.owner != building.ownerData.owner)
						continue;
					
					NaturalResource _tempResource;
					if (_layer.HasOccupier(out _tempResource))
					{
						if (_tempResource.typeId == targetNaturalResourceTypeId)
						{
							FloorTileLayerPathfinder.CalculateFloorTileLayerRoute(route, building.occupierData.mainBaseLayer, _priorityLayers[_i], 8000);
							if (route.Count > 0)
							{
								_resource = _tempResource;
								break;
							}
						}
					}
				}
			}
			
			if (route.Count == 0)
			{
				// Check others in range...
				FloorTileLayerPathfinder.CalculateNearestResource(building.ownerData.owner, unit.locomotorData.currentLayer, targetNaturalResourceTypeId, (GetInfo() as BuildingProductionResourceCollectorDataInfo).radius, null, out _resource, ref route);
			}
			
			if (route.Count > 0)
			{
				// Moves the destroyed handler from the old target to the new one so only the
				// current target can null the field.
				if (targetNaturalResource != null)
				{
					targetNaturalResource.onDestroyed -= TargetStoneResource_onDestroyed;
				}
				targetNaturalResource = _resource;
				targetNaturalResource.onDestroyed += TargetStoneResource_onDestroyed;
				
				// Drops the final layer so the worker stops on the layer before it. The work point
				// is then pushed 0.4 of a tile toward the resource. For example, a coordinate
				// difference of (1, 0) gives subX 0.4 and subY 0.
				route.RemoveAt(route.Count - 1);
				
				routeEndSubLoc = ReusableData.GetLayerSubLocation();
				routeEndSubLoc.layer = route[route.Count - 1];
				
				FloorIntVector2 _diff = targetNaturalResource.occupierData.mainBaseLayer.coord - routeEndSubLoc.layer.coord;
				routeEndSubLoc.subX = _diff.x * 0.4f;
				routeEndSubLoc.subY = _diff.y * 0.4f;
				
				return true;
			}
		}
		
		return false;
	}

	protected override void SendUnitToWork(Unit unit)
	{
		if (building.fuelConsumptionData != null)
		{
			building.fuelConsumptionData.StartProcess();
		}
		
		// Uses the route and end point prepared by TryWorkerUnitHeadToProduction, so that call
		// must come first.
		unit.HeadToWork(route, routeEndSubLoc);
		
		// Forces the next GetTotalProcessTicks call to compute a new estimate.
		prospectiveJobTicks = -1;
	}

	public override void OnCompleteWorkerProcessing(Unit unit)
	{
		if (targetNaturalResource != null)
		{
			NaturalResource _naturalResource = targetNaturalResource;
			FloorTileLayer _layer = _naturalResource.occupierData.mainBaseLayer;
			BuildingProductionResourceCollectorDataInfo _info = GetInfo() as BuildingProductionResourceCollectorDataInfo;
			
			BuildingProductionResourceCollectorDataMineableNaturalResourceInfo _otherInfo = _info.GetMineableNaturalResourceInfo(_naturalResource.typeId);
			
			// The harvest amount comes from the info for the resource's type. If there is no info
			// or the amount is zero, 1 is used so every trip harvests something.
			int _harvestAmount = 0;
			
			if (_otherInfo != null)
			{
				_harvestAmount += _otherInfo.harvestAmount;
			}
			
			if (_harvestAmount == 0)
			{
				_harvestAmount = 1;
			}
			
			// Harvest returns the amount actually taken, which may be less than asked for, and
			// that amount is used as the quantity of each queued stack.
			int _harvested = _naturalResource.Harvest(_harvestAmount);
			resourcesToGenerate.Clear();
			// Queues one stack for each stack listed in the produced groups. Each one holds the
			// item matching the resource type with quantity equal to the harvested amount, and the
			// listed stack's own fields are not read.
			foreach (ItemStackGroup _stackGroup in _info.itemStackGroupsProduced)
			{
				foreach (ItemStack _stack in _stackGroup.stacks)
				{
					resourcesToGenerate.Add(new ItemStack {
						itemTypeId = Game.instance.codex.GetItemByNaturalResourceId(_naturalResource.typeId),
						quantity = _harvested
					});
				}
			}
			
			// When the harvest used up the resource, the layer under it is reset if it can be
			// sculpted.
			if (_naturalResource.isDestroyed)
			{
				if (_layer.CanSculpt())
				{
					_layer.TryResetFull();
				}
			}
			
			((ResourceCollectorUnit)unit).ToggleCarryRawMaterial(targetNaturalResourceTypeId, true);
		}
		
		unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
	}

	public override void OnWorkerReturnFromProcessing(Unit unit)
	{
		// Only a worker marked as carrying by OnCompleteWorkerProcessing produces items.
		if (((ResourceCollectorUnit)unit).IsCarryingRawMaterial())
		{
			int timeOffset = 0;
			
			var itemStackList = ReusableData.GetItemStackList();
			
			// Creates one item per loop while both storages have room, taking it from the first
			// pending stack. Worked example: one stack of 3 with room for 2 creates two items with
			// event offsets 0 and 5. The third unit is then dropped by the Clear below, and 2 is
			// reported as harvested.
			while (resourcesToGenerate.Count > 0
				&& building.productionStorageData.HasRoom()
				&& building.outgoingStorageData.HasRoom()
			) {
				ItemStack _itemStack = resourcesToGenerate[0];
				Item _newResource = Game.instance.CreateItem(_itemStack.itemTypeId, building.ownerData.owner, building, unit);
				
				// Tallies created items by type so that completion is recorded once per type after
				// the loop.
				var _itemStack2 = itemStackList.Find(stack => stack.itemTypeId == _newResource.typeId);
				if (_itemStack2 == null)
				{
					itemStackList.Add(new ItemStack { itemTypeId = _newResource.typeId, quantity = 1 });
				}
				else
				{
					_itemStack2.quantity += 1;
				}
				
				// The item is allocated and added to production storage but only allocated in
				// outgoing storage.
				building.productionStorageData.AllocateItem(_newResource);
				building.productionStorageData.AddItem(_newResource);
				building.outgoingStorageData.AllocateItem(_newResource);
				
				if (building.ownerData.owner.IsMe())
				{
					// Item creation events are added only for the local player, spaced 5 apart so
					// the items appear one after another.
					_newResource.AddEvent(EntityEvent.Type.ItemCreation, timeOffset * 5);
				}
				
				_itemStack.quantity--;
				if (_itemStack.quantity <= 0)
				{
					resourcesToGenerate.RemoveAt(0);
				}
				
				timeOffset++;
			}
			
			foreach (var _itemStack2 in itemStackList)
			{
				RecordItemProductionComplete(_itemStack2.itemTypeId, _itemStack2.quantity);
			}
			ReusableData.Release(itemStackList);
			
			resourcesToGenerate.Clear();
			
			building.ownerData.owner.OnHarvestNaturalResourceCount(
				targetNaturalResourceTypeId,
				timeOffset
			);
			
			((ResourceCollectorUnit)unit).ToggleCarryRawMaterial(targetNaturalResourceTypeId, false);
		}
		
		base.OnWorkerReturnFromProcessing(unit);
	}

	protected override float GetProcessTime(Unit unit = null)
	{
		// Worked example: a 6 s process time with a mining multiplier of 1.5 gives 4 s.
		return (GetInfo() as BuildingProductionResourceCollectorDataInfo).GetMineableNaturalResourceInfo(targetNaturalResourceTypeId).processTime
			/ building.ownerData.owner.GetMiningSpeedMultiplier();
	}

	protected override int GetTotalProcessTicks()
	{
		// Computed lazily and cached until SendUnitToWork resets it. If no route exists the value
		// stays -1, so every call searches again.
		if (prospectiveJobTicks == -1)
		{
			CalculateNearestResource();
		}
		return prospectiveJobTicks;
	}

	protected override void CancelProduction()
	{
		base.CancelProduction();
		
		if (targetNaturalResource != null)
		{
			targetNaturalResource.onDestroyed -= TargetStoneResource_onDestroyed;
			targetNaturalResource = null;
		}
	}

	/// <summary>
	/// Writes fields in the exact order Deserialise reads them, and the base class data goes last.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		// Save resources
		offset = DataEncoder.EncodeEntities(availableNaturalResourcesDict, buffer, offset);
		
		// Save groups
		offset = DataEncoder.Encode(zzz_availableNaturalResourceGroupsDict, buffer, offset);
		
		// Save uid
		offset = DataEncoder.Encode((targetNaturalResource != null) ? targetNaturalResource.uid : -1, buffer, offset);
		
		// Save ticks
		offset = DataEncoder.Encode(prospectiveJobTicks, buffer, offset);
		
		// Save sub loc
		offset = DataEncoder.EncodeObj(routeEndSubLoc, buffer, offset);
		
		offset = DataEncoder.EncodeList(resourcesToGenerate, buffer, offset);
		
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Fields added in later bundle versions are read only when the loaded bundle is new
		// enough. An older save skips them and keeps the field initialisers.
		if (Game.instance.currentBundleVersion >= 385)
		{
			offset = DataEncoder.DecodeEntities(out ppAvailableNaturalResourceUIDsDict, buffer, offset);
		}
		
		if (Game.instance.currentBundleVersion >= 248)
		{
			offset = DataEncoder.Decode(out zzz_availableNaturalResourceGroupsDict, buffer, offset);
		}
		
		offset = DataEncoder.Decode(out ppTargetNaturalResourceUId, buffer, offset);
		
		offset = DataEncoder.Decode(out prospectiveJobTicks, buffer, offset);
		
		if (Game.instance.currentBundleVersion >= 267)
		{
			offset = DataEncoder.DecodeObj(out routeEndSubLoc, buffer, offset);
		}
		
		// The item stack list is read for bundle versions in two separate ranges.
		if (Game.instance.currentBundleVersion >= 1340 ||
			(Game.instance.currentBundleVersion >= 1246 && Game.instance.currentBundleVersion < 1300)
		) {
			offset = DataEncoder.DecodeList(out resourcesToGenerate, buffer, offset);
		}
		
		return base.Deserialise(buffer, offset);
	}
}
