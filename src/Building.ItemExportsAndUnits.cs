/*
 * Moves a building's stored items toward their destinations and manages the units assigned to it.
 * Items waiting to leave sit in dueForFlagExportItems as entries that hold the item plus a target
 * flag or building. TryExportItem ranks these entries and gives one to a utility unit, and
 * RevalidateExportItems reroutes entries that have lost both targets. Scans of stored items work
 * out destinations through CheckStoredItemForDestination, using checkedItemTypeIdsHash so a type
 * that fails is tried only once per scan, and wake utility units when something gets queued. Units
 * are kept in three lists (utility, builder, everything else), each idle utility unit is offered
 * work by the building's data components in a fixed order, and boost values are pushed to every
 * assigned unit.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Debug = UnityEngine.Debug;

public partial class Building : Entity
{
    /// <summary>
    /// Hands the search straight to incomingStorageData. targetCount is passed by reference so the
    /// callee can report a changed count back to the caller, and matches are appended to the
    /// caller's foundItems list.
    /// </summary>
    public bool TryFindIncomingStoredItems(Item.Category itemCategory, ref int targetCount, List<Item> foundItems)
    {
        return this.incomingStorageData.TryFindStoredItems(itemCategory, ref targetCount, foundItems);
    }

    /// <summary>
    /// Drops every export entry whose flag and building are both null, then tries to route those
    /// items again from this building. Items whose route cannot be refreshed are not queued again.
    /// </summary>
    private void RevalidateExportItems()
    {
        // Pooled list from ReusableData; it is handed back at the end of the method.
        List<Item> releasedItems = ReusableData.GetItemList();
        // Counting down keeps RemoveAt(i) from shifting entries that have not been visited yet.
        for (int i = dueForFlagExportItems.Count; i-- > 0; )
        {
            FlagItemExport exportItem = dueForFlagExportItems[i];
            if (exportItem.flag == null && exportItem.building == null)
            {
                // The item is saved before the entry is released, because the entry is no longer
                // read after Release.
                releasedItems.Add(exportItem.item);
                dueForFlagExportItems.RemoveAt(i);
                exportItem.Release();
            }
        }
        // Rerouting happens only after the scan, so that anything AddItemToExportQueue does to the
        // export list cannot disturb the backward removal loop.
        if (releasedItems.Count > 0)
        {
            foreach (var exportItem in releasedItems)
            {
                // RefreshRoute is called with this building as the source. Only items it accepts
                // go back into the export queue.
                if (exportItem.RefreshRoute(null, this, null, null))
                {
                    AddItemToExportQueue(exportItem);
                }
            }
            // Idle utility units are only woken when at least one entry was dropped, since only
            // then could the queue have changed.
            ForceUtilityIdleCheck();
        }
        ReusableData.Release(releasedItems);
    }

    /// <summary>
    /// Gives at most one queued export to the unit. It returns true as soon as one entry is taken,
    /// and returns false when nothing could be placed.
    /// </summary>
    public bool TryExportItem(Unit unit)
    {
        if (this.dueForFlagExportItems.Count > 0)
        {
            // The sort is ascending, but the loop below reads from the end, so whatever sorts last
            // is tried first. A prioritised destination returns 1 and so moves toward the end.
            // Otherwise a lower transport priority value sorts later; for example, priorities 1
            // and 3 put the priority-1 item nearer the end. When the priorities are equal, the
            // earlier demandTimeMark sorts later, so the oldest demand is tried first.
            this.dueForFlagExportItems.Sort((FlagItemExport item1, FlagItemExport item2) => {
                if (item1.item.destinationBuilding != null && item1.item.destinationBuilding.isPrioritised)
                    return 1;
                if (item2.item.destinationBuilding != null && item2.item.destinationBuilding.isPrioritised)
                    return -1;
                int priority1 = ownerData.owner.itemTransportPriorities[item1.item.typeId];
                int priority2 = ownerData.owner.itemTransportPriorities[item2.item.typeId];
                if (priority1 == priority2)
                    return item2.item.demandTimeMark.CompareTo(item1.item.demandTimeMark);
                else
                    return priority2.CompareTo(priority1);
            });
            // Reads from the end so the highest-ranked entries are tried first, and so that
            // RemoveAt(i) is safe during the loop.
            for (int i = this.dueForFlagExportItems.Count; i-- > 0;)
            {
                FlagItemExport itemExport = this.dueForFlagExportItems[i];
                Item item = itemExport.item;
                Flag destinationFlag = itemExport.flag;
                Building destinationBldg = itemExport.building;

                bool wasExported = false;
                // When the item has lost its destination, the entry is released and dropped.
                // Nothing is exported for it.
                if (item.destinationBuilding == null)
                {
                    itemExport.Release();
                    this.dueForFlagExportItems.RemoveAt(i);
                    continue;
                }

                // For a building target, the next transport hop decides where the item is placed.
                // Sea and track hops go into the outgoing storage at the start port or station,
                // and only when that storage has room.
                if (destinationBldg != null)
                {
                    if (item.nextTransportConnection.type == TransportConnection.Type.SEA)
                    {
                        SeaConnection connection = item.nextTransportConnection as SeaConnection;
                        if (connection.startPort.transportOutgoingStorageData.HasRoom())
                        {
                            connection.startPort.transportOutgoingStorageData.AllocateItem(item, false);
                            wasExported = true;
                        }
                    }
                    else if (item.nextTransportConnection.type == TransportConnection.Type.TRACK)
                    {
                        TrackConnection connection = item.nextTransportConnection as TrackConnection;
                        if (connection.startStation.transportOutgoingStorageData.HasRoom())
                        {
                            connection.startStation.transportOutgoingStorageData.AllocateItem(item, false);
                            wasExported = true;
                        }
                    }
                    else if (item.nextTransportConnection.type == TransportConnection.Type.BUILDING)
                    {
                        // For a building hop, the end building decides the case. If it is a
                        // transport building, the item either bypasses transport storage or goes
                        // into that building's outgoing storage. If it is not, the delivery is
                        // finalised directly.
                        Building endBuilding = item.nextTransportConnection.GetEndBuilding();
                        if (endBuilding.IsTransportBuilding())
                        {
                            if (item.destinationStorageLocation.storageBlock.entityStorage.typeId == EntityDataComponent.TypeID.Building_Storage_Construction_Incoming && item.destinationStorageLocation.storageBlock.entityStorage.entity == endBuilding)
                            { // Skip transport storage and finalise construction/build demands (so that the unit doesn't double count the route distance)
                                item.FinaliseDestinationDelivery();
                                wasExported = true;
                            }
                            else
                            {
                                BuildingStorageData storageData = null;
                                // An item bound for this destination's harbour expedition storage
                                // is finalised straight away, with no room check.
                                if (destinationBldg == item.destinationBuilding && item.destinationStorageLocation.storageBlock.entityStorage.typeId == EntityDataComponent.TypeID.Building_Storage_Harbour_Expedition)
                                {
                                    storageData = endBuilding.harbourExpeditionStorageData;
                                    item.FinaliseDestinationDelivery();
                                    wasExported = true;
                                }
                                else
                                {
                                    // Any other item passing through a transport building needs
                                    // space in that building's outgoing storage. Without space the
                                    // entry stays queued for a later call.
                                    storageData = endBuilding.transportOutgoingStorageData;
                                    if (storageData.HasRoom())
                                    {
                                        storageData.AllocateItem(item, false);
                                        wasExported = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The end building is not a transport building, so the unit carries
                            // the item the whole way, and the delivery is finalised here.
                            item.FinaliseDestinationDelivery();
                            wasExported = true;
                        }
                    }
                    // Even after placement, the export does not count when the dirt-path search
                    // (owner, main base layer, destination building, limit 30) finds no accessible
                    // route. In that case the entry is not removed and no unit is sent.
                    if (wasExported && FloorTileLayerPathfinder.CalculateBuildingAccessibleOnDirtPath(ownerData.owner, occupierData.mainBaseLayer, destinationBldg, 30).Count == 0)
                    {
                        wasExported = false;
                    }
                }
                else if (destinationFlag != null)
                {
                    // For a flag target, the flag's storage must have room. This is why
                    // OnFlagSpaceCreated re-runs the idle utility check.
                    if (destinationFlag.storageData.HasRoom())
                    {
                        destinationFlag.storageData.AllocateItem(item, false);
                        wasExported = true;
                    }
                }
                else
                {
                    // The entry has neither a flag nor a building. It is logged and left in place,
                    // and the revalidate-due-for-export timestamp action is scheduled with a delay
                    // value of 1.
                    Debug.Log(ReusableData.FormatString("erroneous item export: {0} at building: {1}", itemExport, this));
                    this.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_REVALIDATE_DUE_FOR_EXPORT, 1);
                    continue;
                }

                // On success the export is recorded against the production stats when the building
                // produces anything. The entry is then removed, the unit is sent to fetch the
                // item, and the entry is released, in that order.
                if (wasExported)
                {
                    if (productionData != null)
                    {
                        productionData.RecordItemExport(item, item.destinationBuilding);
                    }
                    dueForFlagExportItems.RemoveAt(i);
                    unit.FetchItem(item);
                    itemExport.Release();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Removes every queued entry whose item has the same uid, releasing each one. Entries are
    /// compared by uid rather than by reference.
    /// </summary>
    public void OnItemDestinationInvalidated(Item item)
    {
        for (int i = dueForFlagExportItems.Count; i-- > 0;)
        {
            if (dueForFlagExportItems[i].item.uid == item.uid)
            {
                dueForFlagExportItems[i].Release();
                dueForFlagExportItems.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Looks for destinations for unassigned items across the building's storages. If any item was
    /// queued, idle utility units are woken once at the end.
    /// </summary>
    public virtual void CheckStoredItemsForDestination()
    {
        bool hasExport = false;
        // The type cache is shared by all the storages scanned in this call. A type that failed in
        // one storage is skipped in the ones after it unless the cache is cleared again.
        checkedItemTypeIdsHash.Clear();
        if (outgoingStorageData != null)
        {
            // A building with outgoing storage scans only that storage. Otherwise it scans its
            // temporary storage and, when present, the temporary storage of its shared-storage
            // partner.
            if (CheckStoredItemsForDestination(outgoingStorageData))
                hasExport = true;
        }
        else if (temporaryStorageData != null)
        {
            if (CheckStoredItemsForDestination(temporaryStorageData))
                hasExport = true;
            // The cache is cleared before the partner's storage, so types that failed in this
            // building's own temporary storage are tried again there.
            checkedItemTypeIdsHash.Clear();
            // The partner is skipped while it is under construction or destroyed.
            if (sharedStorageData?.matchBuilding != null && !sharedStorageData.matchBuilding.IsUnderConstruction() && !sharedStorageData.matchBuilding.isDestroyed && CheckStoredItemsForDestination(sharedStorageData.matchBuilding.temporaryStorageData))
                hasExport = true;
        }
        if (tradeTerminalData != null && incomingStorageData != null && CheckStoredItemsForDestination(incomingStorageData)) // if we are a tradeTerminal and have been partially post-deconstructed
        {
            hasExport = true;
        }
        // A building being deconstructed also empties its incoming and construction-incoming
        // storages. This reuses whatever the type cache already holds from the checks above.
        if (deconstructionData != null)
        {
            if (incomingStorageData != null && CheckStoredItemsForDestination(incomingStorageData))
                hasExport = true;
            if (constructionIncomingStorageData != null && CheckStoredItemsForDestination(constructionIncomingStorageData))
                hasExport = true;
        }
        if (hasExport)
        {
            CheckForIdleUtilityUnits();
        }
    }

    /// <summary>
    /// Scans one storage's unassigned items from last to first and reports whether any was queued
    /// for export. After one failed attempt for a type that still needs a destination, the rest of
    /// that type is skipped. For example, with five items of a type that has no reachable
    /// destination, CalculateDestination runs once and the other four are passed over.
    /// </summary>
    private bool CheckStoredItemsForDestination(BuildingStorageData checkStorageData)
    {
        // The list is filled from GetUnassignedItems and returned to the pool before the method
        // returns.
        var assignedItemList = ReusableData.GetItemList();
        checkStorageData.GetUnassignedItems(assignedItemList);
        bool hasExport = false;
        for (int j = assignedItemList.Count; j-- > 0; )
        {
            Item item = assignedItemList[j];
            if (!checkedItemTypeIdsHash.Contains(item.typeId))
            {
                if (CheckStoredItemForDestination(item))
                {
                    hasExport = true;
                }
                else if (item.NeedsDestination())
                {
                    // A type is only cached when the item still needs a destination. An item that
                    // failed for another reason does not block the other items of its type.
                    checkedItemTypeIdsHash.Add(item.typeId);
                }
            }
        }
        ReusableData.Release(assignedItemList);
        return hasExport;
    }

    /// <summary>
    /// Works like CheckStoredItemsForDestination but only for item types in validItemHash. It does
    /// not clear the cache between its own and the partner's storage, skips the trade-terminal
    /// case, and returns whether anything was queued.
    /// </summary>
    public bool CheckStoredItemsForExport(Building targetBuilding, HashSet<ItemID> validItemHash)
    {
        checkedItemTypeIdsHash.Clear();
        bool hasExport = false;
        if (outgoingStorageData != null)
        {
            if (CheckStoredItemForExport(outgoingStorageData, targetBuilding, validItemHash))
                hasExport = true;
        }
        else if (temporaryStorageData != null)
        {
            if (CheckStoredItemForExport(temporaryStorageData, targetBuilding, validItemHash))
                hasExport = true;
            if (sharedStorageData?.matchBuilding != null && !sharedStorageData.matchBuilding.IsUnderConstruction() && !sharedStorageData.matchBuilding.isDestroyed && CheckStoredItemForExport(sharedStorageData.matchBuilding.temporaryStorageData, targetBuilding, validItemHash))
                hasExport = true;
        }
        if (deconstructionData != null)
        {
            if (incomingStorageData != null && CheckStoredItemForExport(incomingStorageData, targetBuilding, validItemHash))
                hasExport = true;
            if (constructionIncomingStorageData != null && CheckStoredItemForExport(constructionIncomingStorageData, targetBuilding, validItemHash))
                hasExport = true;
        }
        if (hasExport)
        {
            CheckForIdleUtilityUnits();
        }
        return hasExport;
    }

    /// <summary>
    /// Filtered version of the single-storage scan. Adding ItemID._ALL_ITEMS to validItemHash
    /// admits every type.
    /// </summary>
    private bool CheckStoredItemForExport(BuildingStorageData checkStorageData, Building targetBuilding, HashSet<ItemID> validItemHash)
    {
        var assignedItemList = ReusableData.GetItemList();
        checkStorageData.GetUnassignedItems(assignedItemList);
        bool hasExport = false;
        for (int j = assignedItemList.Count; j-- > 0; )
        {
            Item item = assignedItemList[j];
            if (validItemHash.Contains(item.typeId) || validItemHash.Contains(ItemID._ALL_ITEMS))
            {
                if (!checkedItemTypeIdsHash.Contains(item.typeId))
                {
                    // targetBuilding is not used by CalculateDestination. It is only forwarded to
                    // the shared-partner call inside CheckStoredItemForDestination.
                    if (CheckStoredItemForDestination(item, targetBuilding))
                    {
                        hasExport = true;
                    }
                    else if (item.NeedsDestination())
                    {
                        checkedItemTypeIdsHash.Add(item.typeId);
                    }
                }
            }
        }
        ReusableData.Release(assignedItemList);
        return hasExport;
    }

    /// <summary>
    /// Tries to give one item a destination from this building, limited to the exportBuildingHash
    /// of its outgoing storage, else its temporary storage, else null. It returns true only when
    /// the item is queued here.
    /// </summary>
    public bool CheckStoredItemForDestination(Item item, Building targetBuilding = null, bool shouldCheckShared = true)
    {
        HashSet<Building> exportBuildingHash = null;
        if (outgoingStorageData != null)
        {
            exportBuildingHash = outgoingStorageData.exportBuildingHash;
        }
        else if (temporaryStorageData != null)
        {
            exportBuildingHash = temporaryStorageData.exportBuildingHash;
        }
        // An item that does not need a destination is never queued here and returns false. The
        // partner may still be asked about it below.
        if (item.NeedsDestination() && item.CalculateDestination(null, this, exportBuildingHash))
        {
            AddItemToExportQueue(item);
            return true;
        }
        if (shouldCheckShared)
        {
            // The partner is asked with shouldCheckShared false so that it does not ask back. Its
            // result is ignored, so this method still returns false even if the partner queues the
            // item itself.
            if (sharedStorageData?.matchBuilding != null && !sharedStorageData.matchBuilding.IsUnderConstruction() && !sharedStorageData.matchBuilding.isDestroyed)
            {
                sharedStorageData.matchBuilding.CheckStoredItemForDestination(item, targetBuilding, false);
            }
        }
        return false;
    }

    /// <summary>
    /// The item is taken out of its current storage block before it is consumed, and only when it
    /// has a current location.
    /// </summary>
    public void ConsumeItem(Item item)
    {
        item.currentStorageLocation?.storageBlock.entityStorage.RemoveItem(item);
        Game.instance.ConsumeItem(ownerData.owner, item);
    }

    /// <summary>
    /// Space at a flag can unblock flag exports in TryExportItem and stalled worker output, so both
    /// kinds of unit are re-checked.
    /// </summary>
    public void OnFlagSpaceCreated()
    {
        CheckForIdleUtilityUnits();
        CheckForIdleWorkerUnits();
    }

    /// <summary>
    /// No duplicate check is made, so the same demand can be listed twice.
    /// </summary>
    public void AddUnitDemand(UnitDemand unitDemand)
    {
        this.unitDemands.Add(unitDemand);
    }

    public List<UnitDemand> GetUnitDemands()
    {
        return this.unitDemands;
    }

    /// <summary>
    /// List.Remove takes out only the first occurrence of the demand.
    /// </summary>
    public void RemoveUnitDemand(UnitDemand unitDemand)
    {
        if (this.unitDemands.Contains(unitDemand))
        {
            this.unitDemands.Remove(unitDemand);
        }
    }

    /// <summary>
    /// Each demand is first removed from Game.instance, then the building's own list is cleared.
    /// </summary>
    public void ClearUnitDemands()
    {
        for (int i = this.unitDemands.Count; i-- > 0;)
        {
            Game.instance.RemoveUnitDemand(this.unitDemands[i]);
        }
        this.unitDemands.Clear();
    }

    /// <summary>
    /// Bot creation needs botCreationData, and a building that is destroyed, under deconstruction
    /// or in UNDER_DESTRUCTION_1 cannot create units.
    /// </summary>
    public bool CanCreateUnit()
    {
        if (this.botCreationData == null)
        {
            return false;
        }
        return !this.isDestroyed && this.state != Building.State.UNDER_DECONSTRUCTION && this.state != Building.State.UNDER_DESTRUCTION_1;
    }

    public void CreateAndDeployUnit(UnitDemand unitDemand, Flag startFlag)
    {
        this.botCreationData.CreateAndDeployUnit(unitDemand, startFlag);
    }

    public void UpdateBotCreationDirtyState()
    {
        // A startedUnitDeployTick of zero or more keeps the ANIMATION dirty flag set; a negative
        // value clears it.
        if (this.botCreationData.startedUnitDeployTick >= 0)
        {
            this.SetDirty(EntityDirtyType.ANIMATION);
        }
        else
        {
            this.UnsetDirty(EntityDirtyType.ANIMATION);
        }
    }

    /// <summary>
    /// Progress comes only from botCreationData; the unit argument is not consulted.
    /// </summary>
    public float GetBotCreationProgress(Unit unit)
    {
        return this.botCreationData.GetBotCreationProgress();
    }

    /// <summary>
    /// Registers a unit with the building. It applies the current boosts, files the unit by type
    /// with an index equal to its position at the time it is added, may rename the building, and
    /// notifies listeners.
    /// </summary>
    public void AssignUnit(Unit unit)
    {
        BuildingProximityBoostTargetData proximityBoostTargetData = this.GetDataComponent<BuildingProximityBoostTargetData>(EntityDataComponent.TypeID.Building_Proximity_Boost_Target);
        if (proximityBoostTargetData != null)
        {
            // Because ?? binds more loosely than *, the product is computed first and 1 is used
            // only when the owner is null. For example, a boost of 0.2 with a multiplier of 1.5
            // gives 0.3, while a missing owner gives 1.
            unit.SetProximityBoost(proximityBoostTargetData.currentBoost * ownerData.owner?.proximityBoostMultipler ?? 1);
        }
        BuildingBlessingReceiverData blessingReceiverData = this.GetDataComponent<BuildingBlessingReceiverData>(EntityDataComponent.TypeID.Building_Blessing_Receiver);
        if (blessingReceiverData != null)
        {
            unit.SetBlessingBoost(blessingReceiverData.GetBoost());
        }
        switch (unit.typeId)
        {
            case UnitID.UTILITY:
                this.utilityUnits.Add(unit);
                unit.SetWorkerBuilding(this, this.utilityUnits.Count - 1);
                // Storage, harbour, train station and trade buildings take their name from the
                // first utility unit only, and only when no custom name is set.
                if (CustomEnumExt.IsStorageBuilding(typeId) || CustomEnumExt.IsHarbour(typeId) || CustomEnumExt.IsTrainStation(typeId) || CustomEnumExt.IsTradeBuilding(typeId) || CustomEnumExt.IsAlliedTradeBuilding(typeId))
                {
                    if (this.utilityUnits.Count == 1 && !this.HasCustomName())
                    {
                        SetName("EntityNameFormat".Localize(unit.GetShortName(), base.GetName()), false);
                    }
                }
                break;
            case UnitID.BUILDER:
                this.constructionUnits.Add(unit);
                unit.SetWorkerBuilding(this, this.constructionUnits.Count - 1);
                break;
            default:
                this.workerUnits.Add(unit);
                unit.SetWorkerBuilding(this, this.workerUnits.Count - 1);
                if (productionData != null)
                    productionData.OnAssignWorkerUnit(unit);
                // Other buildings are renamed after each assigned worker that is not a military
                // repairer, when typeId is non-zero and no custom name is set.
                if (unit.typeId != UnitID.MILITARY_REPAIRER && typeId != 0 && !this.HasCustomName())
                    SetName("EntityNameFormat".Localize(unit.GetShortName(), GetInfo<EntityInfo>().GetName()), false);
                break;
        }
        if (onUnitsUpdated != null)
        {
            onUnitsUpdated(UnitAction.ADD, unit);
        }
    }

    /// <summary>
    /// Removes the unit from whichever list holds it. The REMOVE event fires even when the unit was
    /// in none of them. The total unit counters are not changed here.
    /// </summary>
    public virtual void UnassignUnit(Unit unit)
    {
        if (this.constructionUnits.Contains(unit))
        {
            this.constructionUnits.Remove(unit);
        }
        if (this.workerUnits.Contains(unit))
        {
            this.workerUnits.Remove(unit);
        }
        if (this.utilityUnits.Contains(unit))
        {
            this.utilityUnits.Remove(unit);
        }
        if (this.onUnitsUpdated != null)
        {
            this.onUnitsUpdated(UnitAction.REMOVE, unit);
        }
    }

    /// <summary>
    /// Counts the arrival by unit type and sends the unit back toward idle. A military component,
    /// if present, takes the unit first.
    /// </summary>
    public virtual void OnWorkerUnitArrive(Unit unit)
    {
        if (militaryData != null)
            militaryData.AssignUnit(unit);

        switch (unit.typeId)
        {
            case UnitID.UTILITY:
                totalUtilityUnitCount++;
                break;
            case UnitID.BUILDER:
                totalConstructionUnitCount++;
                break;
            default:
                totalWorkerUnitCount++;
                break;
        }

        unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
    }

    public bool HasProximityBoost()
    {
        return this.currentProximityBoost > 0;
    }

    public bool HasBlessingBoost()
    {
        return this.currentBlessingBoost > 0;
    }

    public bool HasAnyBoost()
    {
        return this.currentBlessingBoost > 0 || this.currentProximityBoost > 0;
    }

    /// <summary>
    /// Boosts add together. For example, a proximity boost of 0.25 and a blessing boost of 0.1 give
    /// a factor of 1.35.
    /// </summary>
    public float GetBoostFactor()
    {
        return 1 + this.currentProximityBoost + this.currentBlessingBoost;
    }

    /// <summary>
    /// Stores the blessing boost and pushes the same value to every worker, construction and
    /// utility unit, then raises BuildingBlessingChanged.
    /// </summary>
    public void SetBlessingBoost(float newBlessingBoost)
    {
        this.currentBlessingBoost = newBlessingBoost;
        foreach (Unit unit in workerUnits)
        {
            unit.SetBlessingBoost(currentBlessingBoost);
        }
        foreach (Unit unit in this.constructionUnits)
        {
            unit.SetBlessingBoost(currentBlessingBoost);
        }
        foreach (Unit unit in this.utilityUnits)
        {
            unit.SetBlessingBoost(currentBlessingBoost);
        }
        AddEvent(EntityEvent.Type.BuildingBlessingChanged);
    }

    /// <summary>
    /// Each unit gets the proximity boost times the owner's multiplier, with the same null-owner
    /// fallback to 1 as in AssignUnit. Unlike the blessing boost, this also recalculates
    /// production.
    /// </summary>
    public void SetProximityBoost(float newProximityBoost)
    {
        this.currentProximityBoost = newProximityBoost;
        foreach (Unit unit in workerUnits)
        {
            unit.SetProximityBoost(newProximityBoost * ownerData.owner?.proximityBoostMultipler ?? 1);
        }
        foreach (Unit unit in this.constructionUnits)
        {
            unit.SetProximityBoost(newProximityBoost * ownerData.owner?.proximityBoostMultipler ?? 1);
        }
        foreach (Unit unit in this.utilityUnits)
        {
            unit.SetProximityBoost(newProximityBoost * ownerData.owner?.proximityBoostMultipler ?? 1);
        }
        this.OnBoostUpdated();
    }

    void OnBoostUpdated()
    {
        // update the consumption rates + stats
        if (this.productionData != null)
        {
            // Rates are updated before the old production consumption stats are removed and the
            // new ones added, so the stats reflect the new rates. The fuel stat is added again
            // only when the building has production data.
            this.productionData.UpdateProductionRates();
            this.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Production);
            this.productionData.AddConsumptionRates();
            if (this.fuelConsumptionData != null)
            {
                this.fuelConsumptionData.AddConsumptionStat();
            }
        }
    }

    /// <summary>
    /// Any utility unit in a state other than IDLE counts as active.
    /// </summary>
    public bool HasActiveUtilityUnit()
    {
        for (int i = utilityUnits.Count; i-- > 0;)
        {
            if (utilityUnits[i].state != Unit.State.IDLE)
                return true;
        }
        return false;
    }

    public bool HasIdleUtilityUnit()
    {
        return GetIdleUtilityUnit() != null;
    }

    /// <summary>
    /// Here idle means sleeping, not state IDLE. The last matching unit in the list is returned.
    /// </summary>
    public Unit GetIdleUtilityUnit()
    {
        for (int i = utilityUnits.Count; i-- > 0;)
        {
            if (utilityUnits[i].isSleeping)
            {
                return utilityUnits[i];
            }
        }
        return null;
    }

    public bool HasIdleConstructionUnit()
    {
        return GetIdleConstructionUnit() != null;
    }

    public Unit GetIdleConstructionUnit()
    {
        for (int i = constructionUnits.Count; i-- > 0;)
        {
            if (constructionUnits[i].isSleeping)
            {
                return constructionUnits[i];
            }
        }
        return null;
    }

    public bool IsIdle()
    {
        return isIdle;
    }

    public bool HasIdleWorkerUnit()
    {
        return GetIdleWorkerUnit() != null;
    }

    public Unit GetIdleWorkerUnit()
    {
        for (int i = workerUnits.Count; i-- > 0;)
        {
            if (workerUnits[i].isSleeping)
            {
                return workerUnits[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the first matching reason in a fixed order: worker not yet arrived, full output queue,
    /// production checks, research, military, and finally an unknown reason.
    /// </summary>
    public BuildingIdleWorkerReason GetReasonForIdleWorker()
    {
        if (!hasWorkerUnitArrived)
            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForWorker);
        else if (outgoingStorageData != null && outgoingStorageData.IsFull())
            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.ResourceQueueFull);
        else if (productionData != null)
        {
            if (!productionData.isEnabled)
            {
                return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.ProductionHalted);
            }
            else if (outgoingStorageData != null && !productionData.HasRoomToStartNextProduction())
                return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.ResourceQueueFull);
            else if (fuelConsumptionData != null)
            {
                // A negative prospectiveProcessTicks is read as no resources left for surface
                // mines and lumberjack production. Other building types fall through to the fuel
                // availability check.
                if (fuelConsumptionData.prospectiveProcessTicks < 0)
                {
                    if (CustomEnumExt.IsSurfaceMine(typeId))
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.NoNaturalResources);
                    else if (productionData.typeId == EntityDataComponent.TypeID.Building_Production_Lumberjack)
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.LumberjackNoTrees);
                }
                if (!fuelConsumptionData.lastCheckConsumptionAvailable)
                    return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForResources);
            }
            // A Lumberjack_Hut that gets past the checks above always reports no trees.
            if (typeId == BuildingID.Lumberjack_Hut)
                return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.LumberjackNoTrees);
            switch (productionData.typeId)
            {
                case EntityDataComponent.TypeID.Building_Production_Tree_Farm:
                case EntityDataComponent.TypeID.Building_Production_Plantable_Farm:
                    // Farm reasons name the structure type of the first structure allowance. With
                    // no structures the farm needs fields; otherwise it is waiting for them to
                    // grow.
                    if (structuresData != null)
                    {
                        if (structuresData.structures.Count == 0)
                            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.FarmNoFields, structuresData.GetInfo().structureAllowances[0].structureTypeId);
                        else
                            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.FarmWaitingToGrow, structuresData.GetInfo().structureAllowances[0].structureTypeId);
                    }
                    break;
                case EntityDataComponent.TypeID.Building_Production_Road_Improver:
                    // A road improver with empty incoming storage is waiting for resources.
                    // Otherwise it has nothing to improve.
                    if (productionIncomingStorageData.IsEmpty())
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForResources);
                    else
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.RoadLayerNoRoads);
                case EntityDataComponent.TypeID.Building_Production_Forestry:
                    if (priorityLayersData.GetLayers().Count == 0)
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.ForestryNoLayersSet);
                    else
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.ForestryNoLayersAvailable);
                case EntityDataComponent.TypeID.Building_Production_Road_Bridge_Construction_Depot:
                    if (((BuildingProductionRoadBridgeConstructionDepotData)productionData).targetRoadBridge == null)
                        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.RoadBridgeConstructionDepotNoBridgeAssigned);
                    break;
                default:
                    // A farm whose first item requirement names an animal reports not enough
                    // fields. Any other production building falls back to waiting for resources.
                    if (structuresData != null)
                    {
                        var itemRequirements = productionData.GetInfo().itemRequirements;
                        if (itemRequirements != null && itemRequirements.Count > 0 && itemRequirements[0].animalTypeId != AnimalID._NONE)
                        {
                            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.AnimalFarmNotEnoughFields, structuresData.GetInfo().structureAllowances[0].structureTypeId);
                        }
                    }
                    break;
            }
            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForResources);
        }
        else if (techResearchData != null && techResearchData.GetActiveResearchProject() != null)
        {
            if (fuelConsumptionData != null && !fuelConsumptionData.lastCheckConsumptionAvailable)
            {
                return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForResources);
            }
            else
            {
                return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForResources);
            }
        }
        else if (militaryData != null)
        {
            return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.WaitingForResources);
        }
        return new BuildingIdleWorkerReason(BuildingIdleWorkerReason.ReasonType.Unknown_Reason);
    }

    /// <summary>
    /// Buildings without production data count as fully productive.
    /// </summary>
    public float GetLastDayProductivityFactor()
    {
        if (productionData != null)
        {
            return productionData.lastDayProductivityFactor;
        }
        return 1;
    }

    /// <summary>
    /// Only units that have reached state IDLE are given new work, using the handler for their
    /// type.
    /// </summary>
    public void OnUnitUpdate(Unit unit)
    {
        if (unit.state == Unit.State.IDLE)
        {
            if (unit.typeId == UnitID.UTILITY)
            {
                OnIdleUtilityUnit(unit);
            }
            else if (unit.typeId == UnitID.BUILDER)
            {
                OnIdleConstructionUnit(unit);
            }
            else
            {
                OnIdleWorkerUnit(unit);
            }
        }
    }

    public void ForceConstructionIdleCheck()
    {
        CheckForIdleConstructionUnits();
    }

    public void ForceWorkerIdleCheck()
    {
        CheckForIdleWorkerUnits();
    }

    public void ForceUtilityIdleCheck()
    {
        CheckForIdleUtilityUnits();
    }
    /// <summary>
    /// Defers the utility check by delayTicks through the timestamp system instead of running it
    /// now. CreateTimestampData is called first so timestampData is available to mark.
    /// </summary>
    public void ForceUtilityIdleCheck(int delayTicks)
    {
        CreateTimestampData();
        timestampData.MarkNextTimestamp(TimestampAction.BUILDING_CHECK_IDLE_UTILITY_UNITS, delayTicks);
    }

    public void ForceIdleCheck()
    {
        CheckForIdleUtilityUnits();
        CheckForIdleWorkerUnits();
    }

    /// <summary>
    /// Offers work to each idle utility unit but stops at the first one that gets no task. Always
    /// returns false.
    /// </summary>
    protected bool CheckForIdleUtilityUnits()
    {
        foreach (Unit utilityUnit in utilityUnits)
        {
            if (utilityUnit.state == Unit.State.IDLE)
            {
                if (!OnIdleUtilityUnit(utilityUnit))
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Unlike the utility check, every idle worker is offered work with no early stop. Always
    /// returns false.
    /// </summary>
    public bool CheckForIdleWorkerUnits()
    {
        foreach (Unit worker in workerUnits)
        {
            if (worker.state == Unit.State.IDLE)
            {
                OnIdleWorkerUnit(worker);
            }
        }

        return false;
    }

    /// <summary>
    /// Every idle builder is offered work. Always returns false.
    /// </summary>
    protected bool CheckForIdleConstructionUnits()
    {
        foreach (Unit worker in constructionUnits)
        {
            if (worker.state == Unit.State.IDLE)
            {
                OnIdleConstructionUnit(worker);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first worker in the list, or null when there is none.
    /// </summary>
    public Unit GetWorkerUnit()
    {
        if (this.workerUnits.Count > 0)
        {
            return this.workerUnits[0];
        }
        return null;
    }

    /// <summary>
    /// Offers an idle utility unit work from each data component in a fixed order: production,
    /// research, port, train station, military, construction, deconstruction, trade terminals,
    /// resource exchange, boatyard docks. The first one that accepts wakes the unit and returns
    /// true. Special storage, flag pickups and exports come after that, and with no work the unit
    /// is put to sleep and false is returned.
    /// </summary>
    public bool OnIdleUtilityUnit(Unit unit)
    {
        if (this.productionData != null)
        {
            if (this.productionData.OnIdleUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.techResearchData != null)
        {
            if (this.techResearchData.OnIdleUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.portData != null)
        {
            if (this.portData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.trainStationData != null)
        {
            if (this.trainStationData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.militaryData != null)
        {
            if (this.militaryData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.constructionData != null)
        {
            if (this.constructionData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.deconstructionData != null)
        {
            if (this.deconstructionData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.tradeTerminalData != null)
        {
            if (this.tradeTerminalData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.alliedTradeTerminalData != null)
        {
            if (this.alliedTradeTerminalData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.resourceExchangeData != null)
        {
            if (this.resourceExchangeData.OnIdleUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        if (this.boatyardDocksData != null)
        {
            if (this.boatyardDocksData.OnIdleUtilityUnit(unit))
            {
                unit.SetSleeping(false);
                return true;
            }
        }
        // Special storage is handled only by the first utility unit.
        if (this.specialStorageData != null && unit == this.utilityUnits[0])
        {
            var assignedItemList = ReusableData.GetItemList();
            this.specialStorageData.GetUnassignedItems(assignedItemList);
            for (int i = assignedItemList.Count; i-- > 0; )
            {
                Item item = assignedItemList[i];
                // Demand tiers in order: urgent demand for the type, urgent demand for the
                // category, ordinary type demand, ordinary category demand. In each tier an item
                // without a destination is given room in outgoing storage when possible and then
                // fetched at once; an item that still has no destination is dropped from the
                // candidates.
                if (ownerData.owner.itemUrgentDemandBuildingCountDict[item.typeId] > 0)
                {
                    if (item.destinationStorageLocation == null && this.outgoingStorageData.HasRoom())
                    {
                        this.outgoingStorageData.AllocateItem(item, true);
                    }
                    if (item.destinationStorageLocation == null)
                    {
                        assignedItemList.RemoveAt(i);
                    }
                    else
                    {
                        unit.FetchItem(item);
                        ReusableData.Release(assignedItemList);
                        return true;
                    }
                }
                else if (ownerData.owner.itemCategoryUrgentDemandBuildingCounts[item.category] > 0)
                {
                    if (item.destinationStorageLocation == null && this.outgoingStorageData.HasRoom())
                    {
                        this.outgoingStorageData.AllocateItem(item, true);
                    }
                    if (item.destinationStorageLocation == null)
                    {
                        assignedItemList.RemoveAt(i);
                    }
                    else
                    {
                        unit.FetchItem(item);
                        ReusableData.Release(assignedItemList);
                        return true;
                    }
                }
                else if (ownerData.owner.GetItemDemandCount(item.typeId) > 0)
                {
                    if (item.destinationStorageLocation == null && this.outgoingStorageData.HasRoom())
                    {
                        this.outgoingStorageData.AllocateItem(item, true);
                    }
                    if (item.destinationStorageLocation == null)
                    {
                        assignedItemList.RemoveAt(i);
                    }
                    else
                    {
                        unit.FetchItem(item);
                        ReusableData.Release(assignedItemList);
                        return true;
                    }
                }
                else if (ownerData.owner.GetItemCategoryDemandCount(item.category) > 0)
                {
                    if (item.destinationStorageLocation == null && this.outgoingStorageData.HasRoom())
                    {
                        this.outgoingStorageData.AllocateItem(item, true);
                    }
                    if (item.destinationStorageLocation == null)
                    {
                        assignedItemList.RemoveAt(i);
                    }
                    else
                    {
                        unit.FetchItem(item);
                        ReusableData.Release(assignedItemList);
                        return true;
                    }
                }
                else
                {
                    // An item with no demand is still allocated when there is room, but it is not
                    // fetched here. Only items without a destination are dropped.
                    if (item.destinationStorageLocation == null && this.outgoingStorageData.HasRoom())
                    {
                        this.outgoingStorageData.AllocateItem(item, true);
                    }
                    if (item.destinationStorageLocation == null)
                    {
                        assignedItemList.RemoveAt(i);
                    }
                }
            }
            // After the scan, the first remaining item is fetched. For example, with three
            // undemanded items and room for one: item 2 is allocated and kept, items 1 and 0 are
            // dropped, and item 2 is fetched.
            if (assignedItemList.Count > 0)
            {
                Item item = assignedItemList[0];
                unit.FetchItem(item);
                ReusableData.Release(assignedItemList);
                return true;
            }
            ReusableData.Release(assignedItemList);
        }
        if (this.DoBaseUtilityUnitChecks(unit))
        {
            return true;
        }
        // if nothing to do, put back to sleep
        if (unit.SetSleeping(true))
        {
            if (onUtilityBotSleepingStateChanged != null)
            {
                onUtilityBotSleepingStateChanged(unit, false);
            }
        }
        return false;
    }

    /// <summary>
    /// Picking up from flags comes before exporting. Either one wakes the unit and returns true.
    /// </summary>
    public bool DoBaseUtilityUnitChecks(Unit unit)
    {
        if (TryFetchFlagItem(unit))
        {
            unit.SetSleeping(false);
            return true;
        }
        if (TryExportItem(unit))
        {
            unit.SetSleeping(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans the building's flags from last to first. The first flag holding an item for this
    /// building gets the unit.
    /// </summary>
    private bool TryFetchFlagItem(Unit unit)
    {
        Item itemToFetch;
        for (int i = this.flags.Count; i-- > 0;)
        {
            if (this.flags[i].HasItemForBuilding(this, out itemToFetch))
            {
                unit.FetchItem(itemToFetch, this.flags[i]);
                return true;
            }
        }
        return false;
    }
}
