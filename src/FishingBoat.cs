/*
 * Drives a fishing boat through its cycle: it sails from its parent building to a water content,
 * waits in that spot's queue if the spot is busy, fishes for a timed process, then routes back to
 * its home dock to unload. The targetMode field records the current leg, and ReachDestination acts
 * on it when a route ends, so each navigation call is preceded by setting the matching mode. Timed
 * steps are scheduled through timestampData and come back through ProcessAction. Serialise and
 * Deserialise share one field order, and OnPostDeserialise turns the saved uids back into
 * references.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FishingBoat : Boat
{
    /// <summary>
    /// Leg of the trip the boat is on, which decides what ReachDestination does on arrival.
    /// Harbour_NoRoute marks a failed route home and has no arrival handling.
    /// </summary>
    public enum TargetMode
    {
        Harbour_Queue,
        Harbour_Dock,
        WaterContent_Queue,
        WaterContent_Dock,
        WaterContent_PreQueue,
        Harbour_NoRoute
    };

    public FishingBoat.TargetMode targetMode;

    public Building parentBuilding { get; private set; }
    public WaterContent targetWaterContent { get; private set; }

    /// <summary>
    /// Uids read by Deserialise, where -1 means no reference; OnPostDeserialise resolves them into
    /// parentBuilding and targetWaterContent.
    /// </summary>
    int ppParentBuildingUId = -1;
    int ppTargetWaterContentUId = -1;

    int dockedTick;
    int departureTick;
    int startProcessTick;
    /// <summary>
    /// Holds -1 whenever the boat is not fishing, which is what IsFishing tests; StartFishing sets
    /// it to the tick returned for the completion timestamp.
    /// </summary>
    int endProcessTick = -1;

	/// <summary>
	/// Reused buffer for routes home, cleared before each route calculation.
	/// </summary>
	List<FloorTileLayer> tempRoute = new List<FloorTileLayer>();
	/// <summary>
	/// Items still expected in storage: each one is removed as it arrives, and the list is emptied
	/// on Undock.
	/// </summary>
	List<Item> validItemsToLoad = new List<Item>();

    int[] ppValidItemsToLoadUIds;

    /// <summary>
    /// Item type of the first resource the current target generates, set by SetTargetWaterContent;
    /// _NONE until a target is set.
    /// </summary>
    ItemID targetCatchItemTypeId = ItemID._NONE;
    List<ItemStack> activeCatchResourceStacks = new List<ItemStack>();

    /// <summary>
    /// A completeUnloadingTick of 0 means the boat is not unloading; CompleteUnload resets it to 0.
    /// </summary>
    int startUnloadingTick;
    int completeUnloadingTick;

	int zzz_fishingQueueIndex;

    public override void OnCreation(
        Player owner,
        FloorTileLayer layer,
        FloorIntVector2 direction,
        Boat.State initialState = Boat.State.UNDER_CONSTRUCTION)
    {
        // Base set-up runs first, then the boat starts in Harbour_Dock mode and gets a captain
        // unit parented to it and added as a worker.
        base.OnCreation(owner, layer, direction, initialState);

        targetMode = TargetMode.Harbour_Dock;

        Unit unit = Game.instance.CreateUnit(UnitID.FISHING_BOAT_CAPTAIN, layer, owner, null, -1);
        unit.SetParentEntity(this);
        AddWorkerUnit(unit);
    }

    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();

        // A saved -1 means there was no reference, so the property stays null.
        if (ppParentBuildingUId > -1)
        {
            parentBuilding = Game.instance.GetEntityByUId<Building>(ppParentBuildingUId);
        }

        if (ppTargetWaterContentUId > -1)
        {
            targetWaterContent = Game.instance.GetEntityByUId<WaterContent>(ppTargetWaterContentUId);
        }
    }

    protected override void OnDestroy()
    {
        if (targetWaterContent != null)
        {
            targetWaterContent = null;
        }

        base.OnDestroy();
    }

    public override bool IsManuallyDestroyable()
    {
        return false;
    }

    public void SetParentBuilding(Building newParentBuilding)
    {
        parentBuilding = newParentBuilding;
    }

    public void SetTargetMode(FishingBoat.TargetMode newTargetMode)
    {
        targetMode = newTargetMode;
    }

    public void SetTargetWaterContent(WaterContent newTargetWaterContent)
    {
        targetWaterContent = newTargetWaterContent;
        // The catch type comes from entry 0 of resourcesGenerated, so the new target must be
        // non-null and that list must not be empty.
        targetCatchItemTypeId = targetWaterContent.fishProviderData.GetInfo().resourcesGenerated[0].itemTypeId;

        // Clears the building's in-production group and passes it by ref to
        // HasRoomToStartNextProduction, which may assign a new one; parentBuilding must already be
        // set.
        parentBuilding.productionData.itemStackGroupInProduction = null;
        parentBuilding.productionData.HasRoomToStartNextProduction(ref parentBuilding.productionData.itemStackGroupInProduction);
    }

    public List<ItemStack> GetCatchResourceStacks()
    {
        return activeCatchResourceStacks;
    }

    public void ClearCatchResources()
    {
        activeCatchResourceStacks.Clear();
    }

    public override void Undock()
    {
        // A boat leaving the boat yard only drops the yard reference and undocks; without a target
        // water content, no undock happens at all.
        if (constructionBoatYard != null)
        {
            constructionBoatYard = null;
            base.Undock();
            return;
        }

        if (targetWaterContent == null)
        {
            return;
        }

        base.Undock();
        validItemsToLoad.Clear();

        // Pending transport-boat retry and depart checks are dropped so they cannot fire after the
        // boat has left.
        timestampData.RemoveNextTimestamp(TimestampAction.TRANSPORT_BOAT_RETRY_ROUTE);
        timestampData.RemoveNextTimestamp(TimestampAction.TRANSPORT_BOAT_CHECK_DEPART);

        targetWaterContent = null;
    }

    public float GetProgress()
    {
        // Fishing is checked before unloading, and the result is 0 when neither is in progress.
        if (IsFishing())
            return GetFishingProgress();
        else if (IsUnloading())
            return GetUnloadProgress();

        return 0f;
    }

    protected override void StorageData_onAddItem(EntityStorageData storageData, Item item)
    {
        base.StorageData_onAddItem(storageData, item);

        if (validItemsToLoad.Contains(item))
        {
            validItemsToLoad.Remove(item);
        }
    }

    protected override void StorageData_onRemoveItem(EntityStorageData storageData, Item item, bool wasFull)
    {
        base.StorageData_onRemoveItem(storageData, item, wasFull);
    }

    public override bool ProcessAction(int action)
    {
        // The base handler always runs first, and its result is ignored; true is returned only for
        // the two fishing actions.
        base.ProcessAction(action);

        switch ((TimestampAction)action)
        {
            case TimestampAction.FISHING_BOAT_COMPLETE_JOB:
                CompleteFishing();
                return true;

            case TimestampAction.FISHING_BOAT_RETRY_RETURN_HOME:
                ReturnToHomeDock();
                return true;
        }

        return false;
    }

    public void HeadToWaterContentPreQueue(WaterContent waterContent, List<FloorTileLayer> route)
    {
        SetTargetWaterContent(waterContent);

        targetMode = TargetMode.WaterContent_PreQueue;

        foreach (Unit unit in workerUnits)
            unit.SetStateNoDirty(Unit.State.WORKER_TO_PROCESSING);

        // Drops the last three tiles so the boat stops short of the spot: a 10-tile route becomes
        // 7 tiles, while a route of 3 or fewer tiles is kept whole.
        if (route.Count > 3)
        {
            route.RemoveRange(route.Count - 3, 3);
        }

        SetTargetMode(targetMode);
        SetNavigateTo(route);
    }

    void OnReachPreQueue()
    {
        FloorTileLayer target = null;

        // A free spot is handed to OnBoatGoToSpot; otherwise the boat takes a queueing location,
        // and heads home if none is available.
        if (targetWaterContent.fishProviderData.IsFreeToFish())
        {
            targetWaterContent.fishProviderData.OnBoatGoToSpot(this);
            return;
        }

        SetTargetMode(TargetMode.WaterContent_Queue);

        WaterContentFishProviderQueueingLocation queueLocation = targetWaterContent.fishProviderData.AddBoatToAvailableQueueingLocation(this);

        if (queueLocation == null)
        {
            ReturnToHomeDock();
            return;
        }

        FloorIntVector2 targetCoord = queueLocation.coord;
        target = Game.instance.floorData.GetTopWaterLayer(targetCoord);

        // The route list comes from ReusableData's pool and goes back to it once SetNavigateTo has
        // been called.
        var route = ReusableData.GetLayerList();
		FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, target, boatLocomotorData.direction, GetInfo().height, null, route);
        SetNavigateTo(route);
        ReusableData.Release(route);
    }

    void OnReachQueue()
    {
        targetWaterContent.fishProviderData.OnBoatArrivedToQueue(this);
    }

    public void HeadToFish()
    {
        // Setting WaterContent_Dock before navigating makes the arrival start fishing at the water
        // content's main base layer.
        SetTargetMode(TargetMode.WaterContent_Dock);

        var route = ReusableData.GetLayerList();
        FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, targetWaterContent.occupierData.mainBaseLayer, boatLocomotorData.direction, GetInfo().height, null, route);
        SetNavigateTo(route);
        ReusableData.Release(route);
    }

    void ReturnToHomeDock()
    {
        tempRoute.Clear();

        // Arrival is allowed along the docking rotation or its reverse, so the boat can dock
        // facing either way.
        ReusableData.tempDirectionHash.Clear();
        ReusableData.tempDirectionHash.Add(targetMainDockingRotation);
        ReusableData.tempDirectionHash.Add(FloorIntVector2.Reverse(targetMainDockingRotation));
		FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, targetMainDockingLayer, boatLocomotorData.direction, GetInfo().height, ReusableData.tempDirectionHash, tempRoute);

		if (tempRoute.Count > 0)
        {
            SetTargetMode(TargetMode.Harbour_Dock);
            SetNavigateTo(tempRoute);
        }
        else
        {
            // The escape move runs only on the first failure: it tries the water tile 5 steps away
            // in each direction and takes the first reachable one, so a boat at (10,10) first
            // tries (15,10) if that direction comes first. Repeated failures only reschedule.
            if (targetMode != TargetMode.Harbour_NoRoute)
			{
				tempRoute.Clear();

				foreach (FloorIntVector2 dir in FloorIntVector2.allDirections)
				{
					FloorTileLayer waterSurface = Game.instance.floorData.GetTopWaterLayer(boatLocomotorData.currentLayer.coord + (dir * 5));
					FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, waterSurface, boatLocomotorData.direction, GetInfo().height, null, tempRoute);

					if (tempRoute.Count > 0)
					{
						SetNavigateTo(tempRoute);
						break;
					}
				}
			}

            // Harbour_NoRoute has no arrival case, so reaching the escape tile does nothing, and
            // the retry timestamp calls back into this method.
            SetTargetMode(TargetMode.Harbour_NoRoute);
            timestampData.MarkNextTimestamp(TimestampAction.FISHING_BOAT_RETRY_RETURN_HOME, 5f);
        }
    }

    public override void ReachDestination()
    {
        switch (targetMode)
        {
            case TargetMode.WaterContent_Dock:
                StartFishing();
                break;

            case TargetMode.Harbour_Dock:
                (parentBuilding.productionData as BuildingProductionFishingBoatData).OnBoatDockAtHarbour();
                break;

            case TargetMode.WaterContent_Queue:
                {	
                    // A boat in queue mode that holds no queueing location runs the pre-queue
                    // logic again; otherwise it reports reaching its queue slot.
                    if (!targetWaterContent.fishProviderData.queueingLocations.Exists(_q => _q.boat == this))
                    {
                        OnReachPreQueue();
                    }
                    else
                    {
                        OnReachQueue();
                    }
                }
                break;

            case TargetMode.WaterContent_PreQueue:
                OnReachPreQueue();
                break;
        }
    }

    public int GetQueueIndex()
	{
        // Without a target water content the index is 0.
        if (targetWaterContent == null)
            return 0;

		int queueingIndex = targetWaterContent.fishProviderData.GetQueueingIndex(this);
		return queueingIndex;
	}

	public bool IsQueueing()
    {
        return targetMode == TargetMode.WaterContent_Queue;
    }

    void StartFishing()
    {
        if (targetWaterContent == null)
            return;

		// Docks at the spot, then records the start tick and the completion tick of
		// FISHING_BOAT_COMPLETE_JOB, scheduled after processTime; the workers get the same
		// duration.
		targetWaterContent.fishProviderData.OnBoatDock(this);

        float workTime = targetWaterContent.fishProviderData.GetInfo().processTime;
        startProcessTick = Game.instance.gameTick;
        endProcessTick = timestampData.MarkNextTimestamp(TimestampAction.FISHING_BOAT_COMPLETE_JOB, workTime);

        foreach (Unit unit in workerUnits)
            unit.StartWorkerProcessing(workTime, Unit.SubState.FISHINGBOAT_BOT_FISHING);

        AddEvent(EntityEvent.Type.FishingBoatProcessChange, 0);
    }

    void CompleteFishing()
    {
        // Clearing the tick first makes IsFishing false.
        endProcessTick = -1;

        foreach (Unit unit in workerUnits)
            unit.SetStateNoDirty(Unit.State.WORKER_FROM_PROCESSING);

        // The catch is rebuilt from a Clone of each stack the water content generates.
        activeCatchResourceStacks.Clear();
        foreach (ItemStack resourceStack in targetWaterContent.fishProviderData.GetInfo().resourcesGenerated)
        {
            activeCatchResourceStacks.Add(resourceStack.Clone());
        }

        var route = ReusableData.GetLayerList();
        // The boat heads home only if the pier's ExpectBoat accepts it; otherwise no route is set
        // here.
        if (parentBuilding.pierData.ExpectBoat(this, route))
        {
            ReturnToHomeDock();
        }
        ReusableData.Release(route);

        AddEvent(EntityEvent.Type.FishingBoatToggleCatch, 0);
        AddEvent(EntityEvent.Type.FishingBoatProcessChange, 0);

        if (targetWaterContent != null)
		    targetWaterContent.fishProviderData.OnBoatUndock(this);

        // The target is dropped only after the spot has been told the boat left.
        targetWaterContent = null;
    }

    public bool IsFishing()
    {
        return endProcessTick > -1;
    }

    public float GetFishingProgress()
    {
        // Elapsed ticks over total ticks: starting at 100 and ending at 300, tick 150 gives 50 /
        // 200 = 0.25.
        float amount = (Game.instance.gameTick - startProcessTick) / (float)(endProcessTick - startProcessTick);
        return amount;
    }

    public ItemID GetTargetCatchItemTypeId()
    {
        return targetCatchItemTypeId;
    }

    public void StartUnload(int startTick, int completeTick)
    {
        startUnloadingTick = startTick;
        completeUnloadingTick = completeTick;

        // The boat counts as a dirty entity and animation-dirty for the whole unload;
        // CompleteUnload undoes both, so the two calls must pair.
        Game.instance.CustomAddDirtyEntity(this);
        SetDirty(EntityDirtyType.ANIMATION);
    }

    public bool IsUnloading()
    {
        return completeUnloadingTick > 0;
    }

    public float GetUnloadProgress()
    {
        float amount = (Game.instance.gameTick - startUnloadingTick) / (float)(completeUnloadingTick - startUnloadingTick);
        return amount;
    }

    public void CompleteUnload()
    {
        completeUnloadingTick = 0;

        foreach (Unit unit in workerUnits)
            unit.SetStateNoDirty(Unit.State.IDLE);

        Game.instance.CustomRemoveDirtyEntity(this);
        UnsetDirty(EntityDirtyType.ANIMATION);

        AddEvent(EntityEvent.Type.FishingBoatToggleCatch, 0);
    }

	public bool TryFindDockingPiersAtTargetPort()
	{
        var pierLayers = ReusableData.GetLayerList();
        // Works like ReturnToHomeDock, but on success it sets IN_MOTION, undocks and passes the
        // route straight to the locomotor. The pooled pier list is released on every exit path.
        if (parentBuilding.pierData.ExpectBoat(this, pierLayers))
		{
			Debug.Log("#BOAT# ---- targetMainDockingLayer:" + targetMainDockingLayer + ", targetPierDockingLayers:" + pierLayers.PrintInlineList());

			tempRoute.Clear();

			ReusableData.tempDirectionHash.Clear();
			ReusableData.tempDirectionHash.Add(targetMainDockingRotation);
			ReusableData.tempDirectionHash.Add(FloorIntVector2.Reverse(targetMainDockingRotation));
			FloorTileLayerPathfinder.CalculateFloorTileLayerSeaRoute(boatLocomotorData.currentLayer, targetMainDockingLayer, boatLocomotorData.direction, GetInfo().height, ReusableData.tempDirectionHash, tempRoute);

			if (tempRoute.Count > 0)
			{
				SetState(State.IN_MOTION);
				Undock();
				boatLocomotorData.SetFloorTileLayerSequence(tempRoute, null, false);
                ReusableData.Release(pierLayers);
                return true;
			}
			else
			{
				Debug.LogError(this + " couldn't find route to dockinglayer:" + targetMainDockingLayer + " at " + parentBuilding + ", from:" + boatLocomotorData.currentLayer);
                ReusableData.Release(pierLayers);
                return false;
			}
		}

        ReusableData.Release(pierLayers);
		return false;
	}

    public override string ToString()
    {
        return "[Boat(" + uid + ") state:" + state + "]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Field order must match Deserialise exactly. References are stored as uids, with -1 for
        // null, and the base data follows this class's fields.
        offset = DataEncoder.Encode(parentBuilding != null ? parentBuilding.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(targetWaterContent != null ? targetWaterContent.uid : -1, buffer, offset);
        offset = DataEncoder.Encode((int)targetMode, buffer, offset);
        offset = DataEncoder.Encode(dockedTick, buffer, offset);
        offset = DataEncoder.Encode(departureTick, buffer, offset);
        offset = DataEncoder.Encode(startProcessTick, buffer, offset);
        offset = DataEncoder.Encode(endProcessTick, buffer, offset);

        // Items are saved as an array of their uids.
        List<int> validItemsUids = new List<int>();
        for (int i = 0, max = validItemsToLoad.Count; i < max; ++i)
        {
            validItemsUids.Add(validItemsToLoad[i].uid);
        }
        offset = DataEncoder.Encode(validItemsUids.ToArray(), buffer, offset);

        offset = DataEncoder.Encode((int)targetCatchItemTypeId, buffer, offset);
        offset = DataEncoder.EncodeList(activeCatchResourceStacks, buffer, offset);

        offset = DataEncoder.Encode(startUnloadingTick, buffer, offset);
        offset = DataEncoder.Encode(completeUnloadingTick, buffer, offset);

        offset = DataEncoder.Encode(zzz_fishingQueueIndex, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out ppParentBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out ppTargetWaterContentUId, buffer, offset);
        offset = DataEncoder.Decode(out targetMode, buffer, offset);
        offset = DataEncoder.Decode(out dockedTick, buffer, offset);
        offset = DataEncoder.Decode(out departureTick, buffer, offset);
        offset = DataEncoder.Decode(out startProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out endProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out ppValidItemsToLoadUIds, buffer, offset);

        offset = DataEncoder.Decode(out targetCatchItemTypeId, buffer, offset);
        offset = DataEncoder.DecodeList(out activeCatchResourceStacks, buffer, offset);

        offset = DataEncoder.Decode(out startUnloadingTick, buffer, offset);
        offset = DataEncoder.Decode(out completeUnloadingTick, buffer, offset);

        // The queue index exists only in bundles of version 1317 or later; older data leaves it at
        // 0.
        if (Game.instance.currentBundleVersion >= 1317)
            offset = DataEncoder.Decode(out zzz_fishingQueueIndex, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
