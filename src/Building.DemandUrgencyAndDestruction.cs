/*
 * Handles the building side of unit idleness, item-demand urgency, destruction, capture, and
 * outgoing transport rules. The idle handlers offer a unit to each data component in a fixed
 * order. If none takes it, the unit is put to sleep. AdjustIdleUnitCount keeps the idle counters,
 * and the Update*State methods derive three flags from them: idle, construction-idle and
 * repair-idle. Whenever a flag flips, every demand is re-rated through ShouldDemandBeUrgent and
 * the matching consumption stats are switched on or off. Destruction and capture both detach
 * demands, stats, units and transport connections from the current owner before the building
 * changes state or owner.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public partial class Building : Entity
{
    /// <summary>
    /// Returns true when the unit is busy, when the building is not ACTIVE, or when a component has
    /// claimed the unit. It returns false only after putting the unit to sleep. Components are
    /// asked in this order: research, production, military, boatyard docks. The first one that
    /// accepts the unit wins.
    /// </summary>
    protected bool OnIdleWorkerUnit(Unit unit) {
        if(unit.state != Unit.State.IDLE) {
            return true;
        }
        // -1 marks that no worker has been idle yet, so this block runs only once. It sits before
        // the ACTIVE check, so arrival is recorded even on a building that is not active.
        // GetIncomingStoragePriority reads hasWorkerUnitArrived before touching workerUnits[0].
        if(firstIdleTick == -1) {
            firstIdleTick = Game.instance.gameTick;
            hasWorkerUnitArrived = true;
            if(productionData != null) {
                productionData.StartProductivityCheck();
                ForceUtilityIdleCheck();
            }
        }
        if(state != Building.State.ACTIVE) {
            return true;
        }
        // A research job wakes the unit with substate _NONE. The other components keep whatever
        // substate they have just given the unit.
        if(techResearchData != null && techResearchData.OnIdleUnit(unit)) {
            if(unit.SetSleeping(false, Unit.SubState._NONE)) {
                if(onWorkerSleepingStateChanged != null) {
                    onWorkerSleepingStateChanged.Invoke(unit, false);
                }
            }
            return true;
        }
        if(productionData != null && productionData.OnIdleUnit(unit)) {
            // The substate is read after the component has handled the unit, so a substate it
            // assigned survives the wake-up.
            Unit.SubState tempSubState = unit.subState;
            if(unit.SetSleeping(false, tempSubState)) {
                if(onWorkerSleepingStateChanged != null) {
                    onWorkerSleepingStateChanged.Invoke(unit, false);
                }
            }
            return true;
        }
        if(militaryData != null && militaryData.OnIdleWorkerUnit(unit)) {
            Unit.SubState tempSubState = unit.subState;
            if(unit.SetSleeping(false, tempSubState)) {
                if(onWorkerSleepingStateChanged != null) {
                    onWorkerSleepingStateChanged.Invoke(unit, false);
                }
            }
            return true;
        }
		if(boatyardDocksData != null && boatyardDocksData.OnIdleWorkerUnit(unit)) {
            Unit.SubState tempSubState = unit.subState;
            if(unit.SetSleeping(false, tempSubState)) {
                if(onWorkerSleepingStateChanged != null) {
                    onWorkerSleepingStateChanged.Invoke(unit, false);
                }
            }
            return true;
        }
        // No component claimed the unit, so it sleeps and listeners are told with true.
        unit.SetSleeping(true, Unit.SubState._NONE);
        if(onWorkerSleepingStateChanged != null) {
            onWorkerSleepingStateChanged.Invoke(unit, true);
        }
        return false;
    }
    /// <summary>
    /// Derives isConstructionIdle from the builder and utility counters. Outside construction or
    /// upgrade the flag is always false.
    /// </summary>
    private void UpdateIdleConstructionState() {
        bool newIsConstructionIdle = false;
        // For example, 2 of 2 builders idle and 1 of 1 utility idle gives true. With no utility
        // units, 0 == 0 also counts as idle.
        if(IsUnderConstruction() || IsUpgrading()) {
            newIsConstructionIdle = idleConstructionUnitCount == totalConstructionUnitCount && idleUtilityUnitCount == totalUtilityUnitCount;
        }
        // Work is done only on a transition, so repeated calls with unchanged counters cost
        // nothing.
        if(newIsConstructionIdle != isConstructionIdle) {
            isConstructionIdle = newIsConstructionIdle;
            UpdateItemDemandsUrgency();
        
            // Construction and Upgrade stats are set active on either transition of the flag.
            foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> kvp in itemConsumptionStatsDict) {
                if(kvp.Key == ItemDemandBase.SourceType.Construction || kvp.Key == ItemDemandBase.SourceType.Upgrade) {
                    foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                        consumptionStat.isActive = true;
                    }
                }
            }
            foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> kvp in itemCategoryConsumptionStatsDict) {
                if(kvp.Key == ItemDemandBase.SourceType.Construction || kvp.Key == ItemDemandBase.SourceType.Upgrade) {
                    foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                        consumptionStat.isActive = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Idle needs at least one idle worker. A building with no workers (0 == 0) therefore never
    /// becomes idle here. For example, 3 of 3 workers idle with 0 of 0 utility units gives idle.
    /// </summary>
    private void UpdateIdleState() {
        bool newIsIdle = false;
        newIsIdle = idleWorkerUnitCount > 0 && idleWorkerUnitCount == totalWorkerUnitCount && idleUtilityUnitCount == totalUtilityUnitCount;
        if(newIsIdle != isIdle) {
            isIdle = newIsIdle;
            UpdateItemDemandsUrgency();
            foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> kvp in itemConsumptionStatsDict) {
                // Construction, Upgrade and Boat_Construction stats belong to the construction and
                // boat side and are left untouched. Every other source is active only while the
                // building is not idle.
                if(kvp.Key != ItemDemandBase.SourceType.Construction && kvp.Key != ItemDemandBase.SourceType.Upgrade && kvp.Key != ItemDemandBase.SourceType.Boat_Construction) {
                    foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                        consumptionStat.isActive = !isIdle;
                    }
                }
            }
            foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> kvp in itemCategoryConsumptionStatsDict) {
                if(kvp.Key != ItemDemandBase.SourceType.Construction && kvp.Key != ItemDemandBase.SourceType.Upgrade && kvp.Key != ItemDemandBase.SourceType.Boat_Construction) {
                    foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                        consumptionStat.isActive = !isIdle;
                    }
                }
            }
        }
    }
	/// <summary>
	/// Only the Repair source is affected. Its stats are active while the repair unit is not IDLE.
	/// Without a repair unit the method leaves everything as it is.
	/// </summary>
	private void UpdateRepairState() {
		if(militaryData?.repairUnit == null) {
			return;
		}
        bool newIsRepairIdle = false;
        newIsRepairIdle = militaryData.repairUnit.state == Unit.State.IDLE;
        if(newIsRepairIdle != isRepairIdle) {
            isRepairIdle = newIsRepairIdle;
            UpdateItemDemandsUrgency();
            foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> kvp in itemConsumptionStatsDict) {
				if(kvp.Key == ItemDemandBase.SourceType.Repair) {
                    foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                        consumptionStat.isActive = !isRepairIdle;
                    }
                }
            }
            foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> kvp in itemCategoryConsumptionStatsDict) {
				if(kvp.Key == ItemDemandBase.SourceType.Repair) {
                    foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                        consumptionStat.isActive = !isRepairIdle;
                    }
                }
            }
        }
	}
    /// <summary>
    /// Recomputes urgency for every item and category demand on this building. The idle-state
    /// methods call it on each flag change.
    /// </summary>
    public void UpdateItemDemandsUrgency() {
        foreach(ItemDemand itemDemand in itemDemands) {
            itemDemand.ChangeUrgency(ShouldDemandBeUrgent(itemDemand.sourceType, itemDemand.itemTypeId));
        }
        foreach(ItemCategoryDemand itemDemand in itemCategoryDemands) {
            itemDemand.ChangeUrgency(ShouldDemandBeUrgent(itemDemand.sourceType, itemDemand.category));
        }
    }
    /// <summary>
    /// Picks the urgency rule by demand source. Construction and Upgrade check the construction
    /// incoming storage. Military, boat construction and repair check the normal incoming storage.
    /// Each of these is URGENT only when none of the item is held. Storage is always DEFAULT.
    /// Expedition is URGENT while any colony provision running costs are listed.
    /// </summary>
    public virtual ItemDemandUrgency ShouldDemandBeUrgent(ItemDemandBase.SourceType sourceType, ItemID itemTypeId) {
        switch(sourceType) {
        case ItemDemandBase.SourceType.Construction:
        case ItemDemandBase.SourceType.Upgrade:
            if(constructionIncomingStorageData.GetAmountOfItem(itemTypeId) == 0) {
                return ItemDemandUrgency.URGENT;
            }
            return ItemDemandUrgency.DEFAULT;
        case ItemDemandBase.SourceType.Military:
        case ItemDemandBase.SourceType.Boat_Construction:
		case ItemDemandBase.SourceType.Repair:
            if(incomingStorageData.GetAmountOfItem(itemTypeId) == 0) {
                return ItemDemandUrgency.URGENT;
            }
            return ItemDemandUrgency.DEFAULT;
        case ItemDemandBase.SourceType.Storage:
            return ItemDemandUrgency.DEFAULT;
        case ItemDemandBase.SourceType.Expedition:
            if(portExpeditionData.colonyProvisionRunningCosts.Count > 0) {
                return ItemDemandUrgency.URGENT;
            }
            return ItemDemandUrgency.DEFAULT;
        // Production-style sources compare the stock against the recipe amount, which falls back
        // to 1 without production data. They are URGENT only when every worker and utility unit is
        // idle outside construction. For example, recipe 2 with 1 held gives URGENT. While any
        // unit works the result is SOFT.
        default:
            int itemTypeIdRequiredCount = 1;
            if(productionData != null) {
                itemTypeIdRequiredCount = productionData.GetAmountOfItemRequired(itemTypeId);
            }
            // Unlike UpdateIdleState, this check has no "at least one worker" condition, so zero
            // workers counts as all idle.
            if(IsUnderConstruction() == false && idleWorkerUnitCount == totalWorkerUnitCount && idleUtilityUnitCount == totalUtilityUnitCount) {
                if(incomingStorageData == null) {
                    Debug.Log("---incomingStorageData is null for " + this);     
                }
                if(incomingStorageData != null && incomingStorageData.GetAmountOfItem(itemTypeId) < itemTypeIdRequiredCount) {
                    return ItemDemandUrgency.URGENT;
                }
                return ItemDemandUrgency.DEFAULT;
            }
            return ItemDemandUrgency.SOFT;
        }
    }
    /// <summary>
    /// The source type is not consulted. With every unit idle, the demand is URGENT when the
    /// category stock is zero and DEFAULT otherwise. While anyone works it is SOFT.
    /// </summary>
    public ItemDemandUrgency ShouldDemandBeUrgent(ItemDemandBase.SourceType sourceType, Item.Category itemCategory) {
        if(IsUnderConstruction() == false && idleWorkerUnitCount == totalWorkerUnitCount && idleUtilityUnitCount == totalUtilityUnitCount) {
            if(incomingStorageData.GetAmountOfItem(itemCategory) == 0) {
                return ItemDemandUrgency.URGENT;
            }
            return ItemDemandUrgency.DEFAULT;
        }
        return ItemDemandUrgency.SOFT;
    }
    /// <summary>
    /// The owner is notified first and building listeners second.
    /// </summary>
    public void OnItemDemandUrgencyChanged(ItemDemandBase itemDemandBase) {
        ownerData.owner.OnItemDemandBaseUrgencyChanged(itemDemandBase);
        if(onItemDemandBaseUrgencyChanged != null) {
            onItemDemandBaseUrgencyChanged.Invoke(itemDemandBase);
        }
    }
    /// <summary>
    /// isSleeping true adds one to a counter and false subtracts one. Utility units feed all three
    /// states. Builders feed only construction idleness. Military repairers have no counter and
    /// just re-read the repair unit's state. Every other unit type counts as a worker.
    /// </summary>
    public void AdjustIdleUnitCount(UnitID unitTypeId, bool isSleeping) {
        switch(unitTypeId) {
        case UnitID.UTILITY:
            idleUtilityUnitCount += isSleeping ? 1 : -1;
            UpdateIdleConstructionState();
            UpdateIdleState();
			if(militaryData != null) {
				UpdateRepairState();
			}
            break;
        case UnitID.BUILDER:
            idleConstructionUnitCount += isSleeping ? 1 : -1;
            UpdateIdleConstructionState();
            break;
            case UnitID.MILITARY_REPAIRER:
			UpdateRepairState();
			break;
        default:
            idleWorkerUnitCount += isSleeping ? 1 : -1;
            UpdateIdleState();
            break;
        }
    }
    /// <summary>
    /// Construction or upgrade work is offered first, then deconstruction. Unlike the worker
    /// handler, no sleeping-state event is raised here.
    /// </summary>
    protected bool OnIdleConstructionUnit(Unit unit) {
        if(IsUnderConstruction() || IsUpgrading()) {
            if(constructionData.OnIdleConstructionUnit(unit)) {
                unit.SetSleeping(false, Unit.SubState._NONE);
                return true;
            }
        }
        if(deconstructionData != null && deconstructionData.OnIdleDeconstructionUnit(unit)) {
            unit.SetSleeping(false, Unit.SubState._NONE);
            return true;
        }
        unit.SetSleeping(true, Unit.SubState._NONE);
        return false;
    }
    /// <summary>
    /// Combines stock and production progress into one integer.
    /// </summary>
    public int GetIncomingStoragePriority(ItemID itemTypeId) {
        // Buildings with temporary storage that are not under construction use the fill fraction
        // scaled to 800, plus 100 minus the capacity. For example, capacity 10 with 5 held gives
        // floor(0.5 × 800) + 90 = 490.
        if(temporaryStorageData != null && IsUnderConstruction() == false) {
            int itemCapacity = temporaryStorageData.GetCapacityForItem(itemTypeId);
            return Mathf.FloorToInt(temporaryStorageData.GetAmountOfItem(itemTypeId) / (float)itemCapacity * 800) + (100 - itemCapacity);
        }
        int productionCompletePercent = 0;
        if(productionData != null) {
            if(productionData.state == BuildingProductionData.State.PROCESSING) {
                if(hasWorkerUnitArrived) {
                    // The progress term runs from 20 at the start down to 0 at completion. A
                    // progress of 0.25 gives 20 − 5 = 15. It uses the first worker, which is why
                    // it waits for hasWorkerUnitArrived.
                    productionCompletePercent = 20 - Mathf.FloorToInt(workerUnits[0].GetProgress() * 20);
                }
            } else if(productionData.state == BuildingProductionData.State.PREPARING) {
                productionCompletePercent = 20;
            }
        }
        if(incomingStorageData == null) {
            return 0;
        }
        // Each held item is worth 20. For example, 3 items while processing at 0.25 progress gives
        // 60 + 15 = 75.
        return (incomingStorageData.GetTotalAmountOfItem(itemTypeId) * 20) + productionCompletePercent;
    }
    /// <summary>
    /// Completion and cancellation share the stop step and differ only in the event they add. Both
    /// then force a utility idle check.
    /// </summary>
    public void OnCompleteBuildingProcessing() {
        OnStopBuildingProcessing();
        AddEvent(EntityEvent.Type.BuildingCompleteProcessing);
        ForceUtilityIdleCheck();
    }
    public void OnCancelBuildingProcessing() {
        OnStopBuildingProcessing();
        AddEvent(EntityEvent.Type.BuildingCancelProcessing);
        ForceUtilityIdleCheck();
    }
    protected void OnStopBuildingProcessing() {
        UnsetDirty(EntityDirtyType.ANIMATION);
    }
    /// <summary>
    /// The loop body returns on its first pass. It takes the last due item, removes it from the
    /// list and sends the unit to fetch it. An empty list returns false.
    /// </summary>
    protected bool TryRetrieveConsumptionItem(Unit unit) {
        for(int i = dueForConsumptionItems.Count; i-- > 0;) {
            Item item = dueForConsumptionItems[i];
            dueForConsumptionItems.RemoveAt(i);
            unit.FetchItem(item);
            return true;
        }
        return false;
    }
    /// <summary>
    /// An idle building makes every demand URGENT. Production demands are SOFT once some of the
    /// item or category is already in incoming storage and DEFAULT when none is. Every other source
    /// is DEFAULT.
    /// </summary>
    public virtual ItemDemandUrgency GetItemDemandBasePriority(ItemDemandBase itemDemandBase) {
        if(IsIdle()) {
            return ItemDemandUrgency.URGENT;
        }
        if(itemDemandBase.sourceType == ItemDemandBase.SourceType.Production) {
            if(itemDemandBase is ItemDemand) {
                if(incomingStorageData.GetAmountOfItem((itemDemandBase as ItemDemand).itemTypeId) > 0) {
                    return ItemDemandUrgency.SOFT;
                }
                return ItemDemandUrgency.DEFAULT;
            }
            if(itemDemandBase is ItemCategoryDemand) {
                if(incomingStorageData.GetAmountOfItem((itemDemandBase as ItemCategoryDemand).category) > 0) {
                    return ItemDemandUrgency.SOFT;
                }
                return ItemDemandUrgency.DEFAULT;
            }
        }
        return ItemDemandUrgency.DEFAULT;
    }
    /// <summary>
    /// With active needs, the item must have an entry in activeNeedItemDict, or the dictionary
    /// lookup throws. The demand is URGENT until that need is Full, then SOFT.
    /// </summary>
    public virtual ItemDemandUrgency GetItemDemandPriority(ItemDemand itemDemand) {
        if(productionData != null) {
            productionData.GetItemPriority(itemDemand.itemTypeId);
        } else if(activeNeedsData != null) {
            if(activeNeedsData.activeNeedItemDict[itemDemand.itemTypeId].state != BuildingActiveNeed.State.Full) {
                return ItemDemandUrgency.URGENT;
            }
            return ItemDemandUrgency.SOFT;
        }
        return ItemDemandUrgency.DEFAULT;
    }
    /// <summary>
    /// Expects activeNeedsData and an entry for the category. The demand is URGENT until the need
    /// is Full, then SOFT.
    /// </summary>
    public virtual ItemDemandUrgency GetItemCategoryDemandPriority(ItemCategoryDemand itemCategoryDemand) {
        if(activeNeedsData.activeNeedCategoryDict[itemCategoryDemand.category].state != BuildingActiveNeed.State.Full) {
            return ItemDemandUrgency.URGENT;
        }
        return ItemDemandUrgency.SOFT;
    }
    public virtual void ProcessActiveNeeds() {

    }
    /// <summary>
    /// An item id other than _NONE selects the item overload; otherwise the category overload runs.
    /// </summary>
    public void ProcessActiveNeedConsumption(BuildingActiveNeedTimestamp activeNeedTimestamp) {
        if(activeNeedTimestamp.itemTypeId != ItemID._NONE) {
            ProcessActiveNeedConsumption(activeNeedTimestamp.itemTypeId);
        } else {
            ProcessActiveNeedConsumption(activeNeedTimestamp.category);
        }
    }
    public void ProcessActiveNeedConsumption(Item.Category category) {
    }
    public void ProcessActiveNeedConsumption(ItemID itemTypeId) {
    }
    /// <summary>
    /// Adds the category stock already held to the amounts still on order for that category. It
    /// then demands enough to reach 2. For example, 1 held and 0 ordered demands 1 more. At 2 or
    /// above, nothing is demanded.
    /// </summary>
    public void CheckActiveNeedDemandByCategory(BuildingActiveNeed activeNeed) {
        int totalAmountRequired = 0;
        totalAmountRequired += incomingStorageData.GetTotalAmountOfItem(activeNeed.info.itemCategory);
        for(int i = activeNeed.itemCategoryDemands.Count; i-- > 0;) {
            if(activeNeed.itemCategoryDemands[i].category == activeNeed.info.itemCategory) {
                totalAmountRequired += activeNeed.itemCategoryDemands[i].amount;
            }
        }
        if(totalAmountRequired < 2) {
            ownerData.owner.DemandCategoryItem(this, activeNeed.info.itemCategory, 2 - totalAmountRequired, ItemDemandBase.SourceType.Residents_Active_Needs);
        }
    }
    void CheckActiveNeedDemandByItem(BuildingActiveNeed activeNeed) {
        int totalAmountRequired = 0;
        totalAmountRequired += incomingStorageData.GetTotalAmountOfItem(activeNeed.info.itemTypeId);
        for(int i = activeNeed.itemDemands.Count; i-- > 0;) {
            if(activeNeed.itemDemands[i].itemTypeId == activeNeed.info.itemTypeId) {
                totalAmountRequired += activeNeed.itemDemands[i].amount;
            }
        }
    }
    /// <summary>
    /// Only the boatyard docks component is driven from this per-update hook.
    /// </summary>
    public override void CustomUpdate() {
		if(boatyardDocksData != null) {
			boatyardDocksData.CustomUpdate();
		}
    }
    public override bool CanSetName() { return true; }
    /// <summary>
    /// Construction progress is rounded to a whole number for the message. States other than
    /// construction and ACTIVE show "-".
    /// </summary>
    public override string GetStatus() {
        switch(state) {
        case Building.State.UNDER_CONSTRUCTION:
        case Building.State.UNDER_FREE_CONSTRUCTION:
            return "Construction " + Mathf.RoundToInt(constructionData.GetProgress()).ToString() + "% complete";
        case Building.State.ACTIVE:
            return "Active";
        }
        return "-";
    }
    public bool IsMilitaryBuilding() {
        return militaryData != null;
    }
    public bool IsAttackingMilitaryBuilding() {
        return Game.instance.codex.IsAttackingMilitaryBuilding(typeId);
    }
    /// <summary>
    /// Buildings without structures data get no reduction.
    /// </summary>
    public virtual float GetProcessReductionTime() {
        if(structuresData != null) {
            return structuresData.processReduction;
        }
        return 0f;
    }
    /// <summary>
    /// Starts timed destruction. It first detaches the building from its owner's demands, its
    /// units, its components and its transport connections. Then it schedules the first completion
    /// step after a random delay.
    /// </summary>
    public override void StartDestruction(Player destroyer = null) {
        Debug.Log("Building[" + this.typeId.ToString() + "][" + this.uid.ToString() + "].StartDestruction() - state:" + this.state.ToString() + ", destroyer:" + destroyer + ", isCaptured:" + isCaptured);
        if(state == Building.State.UNDER_DESTRUCTION_1
        || state == Building.State.DESTRUCTION_COMPLETE
        || state == Building.State.DESTROYED) {
            return; /* Already been destroyed */
        }
        // A captured building ignores destruction until OnRepairedFromCapture clears isCaptured.
        if(isCaptured) {
            return; /* Cant destroy because ownership would change, throwing errors. */
        }
        float destroyDuration = 1f;
        // Captured before SetState changes the state, so the event below can report whether the
        // building was still under construction.
        wasUnderConstructionWhenDestroyed = IsUnderConstruction();
        SetState(Building.State.UNDER_DESTRUCTION_1);
        doesAcceptItems = false;
        if(structuresData != null) {
            structuresData.OnDestructionStart();
        }
        ownerData.owner.RemoveItemCategoryDemands(this);
        ownerData.owner.RemoveItemDemands(this);
        ClearUnitDemands();
        // Counting down keeps each loop valid if a unit's StartDestruction removes it from the
        // list.
        int i = utilityUnits.Count;
        while(i-- > 0) {
            utilityUnits[i].StartDestruction(null);
        }
        i = workerUnits.Count;
        while(i-- > 0) {
            workerUnits[i].StartDestruction(null);
        }
        i = constructionUnits.Count;
        while(i-- > 0) {
            constructionUnits[i].StartDestruction(null);
        }
        i = buildingDataComponents.Count;
        while(i-- > 0) {
            buildingDataComponents[i].OnDestructionStart();
        }

        // Works on a copy so the loop stays valid while connections are destroyed. The building's
        // own lists are cleared afterwards either way.
        List<TransportConnection> transportConnectionList = new List<TransportConnection>(outgoingTransportConnections);
        i = transportConnectionList.Count;
        while(i-- > 0) {
            ownerData.owner.DestroyTransportConnection(transportConnectionList[i], TransportConnectionRemovalSource.BUILDING);
        }
        outgoingTransportConnections.Clear();
        transportConnectionList.Clear();
        transportConnectionList.AddRange(incomingTransportConnections);
        i = transportConnectionList.Count;
        while(i-- > 0) {
            ownerData.owner.DestroyTransportConnection(transportConnectionList[i], TransportConnectionRemovalSource.BUILDING);
        }
        incomingTransportConnections.Clear();

        // When the owner destroys its own building, OnLoseBuilding is skipped. With a null
        // destroyer, the owner always loses it.
        if(ownerData.owner != destroyer) {
            ownerData.owner.OnLoseBuilding(this, true);
        }
        if(ownerData.owner != null) {
            // The duration is a uid-seeded random value between the global min and max, multiplied
            // by (age + 1) × the age multiplier. For example, 10 at age value 2 with multiplier
            // 0.5 gives 10 × 1.5 = 15. Without an owner the default of 1 stays.
            destroyDuration = ownerData.owner.GetRandomRange(Game.instance.codex.globalInfo.minBuildingDestructionTime, Game.instance.codex.globalInfo.maxBuildingDestructionTime, this.uid) * (((int)age + 1) * Game.instance.codex.globalInfo.buildingDestructionAgeMultiplier);
        }
        AddEvent(EntityEvent.Type.BuildingStartDestruction1, wasUnderConstructionWhenDestroyed ? 1 : 0);
        // Any pending timestamps are dropped, so only the destruction step remains scheduled.
        timestampData.ClearNextTimestamps();
        timestampData.MarkNextTimestamp(TimestampAction.BUILDING_COMPLETE_DESTRUCTION_1, destroyDuration);
        // GetDestructionProgress measures elapsed ticks from this value.
        startedDestructionTick = Game.instance.gameTick;
        if(onDestructionStarted != null) {
            onDestructionStarted(this);
        }
    }
    /// <summary>
    /// SetState is called twice. The DESTROYED state set here is replaced by DESTRUCTION_COMPLETE
    /// inside CompleteDestruction1.
    /// </summary>
    public void OnBurnComplete() {
        SetState(Building.State.DESTROYED);
        OnLose();
        ownerData.owner.OnLoseBuilding(this, true);
        CompleteDestruction1();
    }
    /// <summary>
    /// Renames the building to the localized "Rubble" and marks destruction complete.
    /// </summary>
    private void CompleteDestruction1() {
        SetName(LocalizationManager.GetTranslation("Rubble"), false);
        SetState(Building.State.DESTRUCTION_COMPLETE);
        AddEvent(EntityEvent.Type.BuildingDestructionComplete);
    }
    void CompleteDestruction2() {
        Game.instance.DestroyBuilding(this);
    }
    /// <summary>
    /// Returns 1 when DESTROYED and -1 when no destruction timestamp exists. Otherwise it returns
    /// the fraction of ticks elapsed toward the second completion step, or toward the first when
    /// the second is absent. For example, start 100, target 200 and now 150 gives 0.5.
    /// </summary>
    public float GetDestructionProgress() {
        if(state == Building.State.DESTROYED) {
            return 1f;
        }
        int timestamp;
        if(timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.BUILDING_COMPLETE_DESTRUCTION_2, out timestamp)) {
            return (Game.instance.gameTick - startedDestructionTick) / (float)(timestamp - startedDestructionTick);
        } else if(timestampData.actionTimestampDict.TryGetValue((int)TimestampAction.BUILDING_COMPLETE_DESTRUCTION_1, out timestamp)) {
            return (Game.instance.gameTick - startedDestructionTick) / (float)(timestamp - startedDestructionTick);
        }
        return -1f;
    }
    /// <summary>
    /// Only ACTIVE buildings can be captured. The captured flags are set, and any upgrade
    /// cancelled, even when the new owner is the current one; in that case the method then stops.
    /// </summary>
    public void OnCaptured(Player newOwner) {
        Debug.Log("#CAPTURE# - Building.Capture() - this:" + this);
        if(state != Building.State.ACTIVE) {
            Debug.LogError("Building being captured state:" + state);
            return;
        }
        isCaptured = isBeingCaptured = true;
        if(IsUpgrading()) {
            CancelUpgrade();
        }
        if(ownerData.owner == newOwner) {
            return;
        }
        // Demands and stats are removed while ownerData still points at the old owner, so they are
        // taken out of the old owner's registries.
        for(int i = itemDemands.Count; i-- > 0;) {
            ownerData.owner.RemoveItemDemand(itemDemands[i]);
        }
        itemDemands.Clear();
        for(int i = itemCategoryDemands.Count; i-- > 0;) {
            ownerData.owner.RemoveItemCategoryDemand(itemCategoryDemands[i]);
        }
        itemCategoryDemands.Clear();
        foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, ItemConsumptionStat>> kvp in itemConsumptionStatsDict) {
            foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                ownerData.owner.OnRemoveItemConsumptionStat(this, consumptionStat);
            }
        }
        itemConsumptionStatsDict.Clear();
        foreach(KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, ItemConsumptionStat>> kvp in itemCategoryConsumptionStatsDict) {
            foreach(ItemConsumptionStat consumptionStat in kvp.Value.Values) {
                ownerData.owner.OnRemoveItemConsumptionStat(this, consumptionStat);
            }
        }
        itemCategoryConsumptionStatsDict.Clear();
        ClearUnitDemands();
        // Flags are told the building is gone. They are destroyed only when the building is in
        // free construction.
        for(int i = flags.Count; i-- > 0;) {
            var flag = flags[i];
            flag.OnDestroyBuilding(this);
            if(state == State.UNDER_FREE_CONSTRUCTION) {
                Game.instance.DestroyFlag(flag);
            }
        }
        flags.Clear();
        flagsHash.Clear();
        for(int i = outgoingTransportConnections.Count; i-- > 0;) {
            ownerData.owner.DestroyTransportConnection(outgoingTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
        }
        outgoingTransportConnections.Clear();
        for(int i = incomingTransportConnections.Count; i-- > 0;) {
            ownerData.owner.DestroyTransportConnection(incomingTransportConnections[i], TransportConnectionRemovalSource.BUILDING);
        }
        incomingTransportConnections.Clear();
        // Passes false here, whereas destruction paths pass true.
        ownerData.owner.OnLoseBuilding(this, false);
        // Everything below runs against the new owner.
        ChangeOwner(newOwner);
        // Units are recycled and the total counters reset to zero.
        for(int i = utilityUnits.Count; i-- > 0;) {
            utilityUnits[i].RecycleToPrinter(true);
        }
        totalUtilityUnitCount = 0;
        for(int i = workerUnits.Count; i-- > 0;) {
            workerUnits[i].RecycleToPrinter(true);
        }
        totalWorkerUnitCount = 0;
        for(int i = constructionUnits.Count; i-- > 0;) {
            constructionUnits[i].RecycleToPrinter(true);
        }
        totalConstructionUnitCount = 0;
        foreach(IBuildingEntityDataComponent buildingDataComponent in buildingDataComponents) {
            buildingDataComponent.OnCaptured();
        }

        BuildingInfo info = this.GetInfo<BuildingInfo>();

        //Request the new owner to fill every position that is not a soldier position
        for(int i = info.unitPositions.Count; i-- > 0;) {
            if(info.unitPositions[i].unitTypeId != UnitID.SOLDIER) {
                Game.instance.DemandUnit(info.unitPositions[i].unitTypeId, this, ownerData.owner, i);
            }
        }

        if(onCaptured != null) {
            onCaptured(this);
        }
        // isBeingCaptured is true only while this method runs.
        isBeingCaptured = false;
    }
    /// <summary>
    /// Clearing isCaptured lets StartDestruction work again. The soldier positions skipped at
    /// capture are then requested from the owner.
    /// </summary>
    public void OnRepairedFromCapture() {
        Debug.Log("OnRepairedFromCapture");
        isCaptured = false;
        BuildingInfo info = this.GetInfo<BuildingInfo>();

        //Request the owner to fill every soldier position
        for(int i = info.unitPositions.Count; i-- > 0;) {
            if(info.unitPositions[i].unitTypeId == UnitID.SOLDIER) {
                Game.instance.DemandUnit(info.unitPositions[i].unitTypeId, this, ownerData.owner, i);
            }
        }
    }
    public void OnPrioritisationChanged(bool isOn) {
        isPrioritised = isOn;
        if(onPrioritisationChanged != null) {
            onPrioritisationChanged(isOn);
        }
    }
    public void OnForceExportChanged(bool isOn) {
        if(onForceExportChanged != null) {
            onForceExportChanged(isOn);
        }
    }
    /// <summary>
    /// The import list is created on first use and accepts duplicates. Deregistering keeps an empty
    /// list in place.
    /// </summary>
    public void RegisterImportBuilding(Building building) {
        if(importStorageBuildings == null) {
            importStorageBuildings = new List<Building>();
        }
        importStorageBuildings.Add(building);
    }
    public void DeregisterImportBuilding(Building building) {
        if(importStorageBuildings == null) {
            return;
        }
        importStorageBuildings.Remove(building);
    }
    /// <summary>
    /// The export list ignores duplicates and goes back to null once its last entry is removed.
    /// </summary>
    public void RegisterExportBuilding(Building building) {
        if(exportStorageBuildings == null) {
            exportStorageBuildings = new List<Building>();
        }
        if(!exportStorageBuildings.Contains(building)) {
            exportStorageBuildings.Add(building);
        }
    }
    public void DeregisterExportBuilding(Building building) {
        if(exportStorageBuildings == null) {
            return;
        }
        exportStorageBuildings.Remove(building);
        if(exportStorageBuildings.Count == 0) {
            exportStorageBuildings = null;
        }
    }
    /// <summary>
    /// Both blacklist sets are expected to exist. Whitelists are created on demand. Adding
    /// _ALL_ITEMS first clears the set, leaving only _ALL_ITEMS in it.
    /// </summary>
    public void AddOutgoingTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType) {
        switch(transportRuleType) {
        case TransportRuleType.BLACKLIST_FULL:
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingBannedFullItemTypeIds.Clear();
            }
            outgoingBannedFullItemTypeIds.Add(itemTypeId);
            // Any blacklist rule discards both whitelists.
            outgoingAllowedFullItemTypeIds = null;
            outgoingAllowedOnlyStorageItemTypeIds = null;
            break;
        case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingBannedExceptStorageItemTypeIds.Clear();
            }
            outgoingBannedExceptStorageItemTypeIds.Add(itemTypeId);
            outgoingAllowedFullItemTypeIds = null;
            outgoingAllowedOnlyStorageItemTypeIds = null;
            break;
        case TransportRuleType.WHITELIST_FULL:
            if(outgoingAllowedFullItemTypeIds == null) {
                outgoingAllowedFullItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
            }
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingAllowedFullItemTypeIds.Clear();
            }
            outgoingAllowedFullItemTypeIds.Add(itemTypeId);
            break;
        case TransportRuleType.WHITELIST_ONLY_STORAGE:
            if(outgoingAllowedOnlyStorageItemTypeIds == null) {
                outgoingAllowedOnlyStorageItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
            }
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingAllowedOnlyStorageItemTypeIds.Clear();
            }
            outgoingAllowedOnlyStorageItemTypeIds.Add(itemTypeId);
            break;
        }
        // The cached acceptance state is recomputed for both the item and _ALL_ITEMS. The owner
        // then rechecks exports, and the rule-change event is emitted only for the local player.
        UpdateOutgoingAcceptItemAtAll(itemTypeId);
        UpdateOutgoingAcceptItemAtAll(ItemID._ALL_ITEMS);
        UpdateOutgoingIsBannedExceptForStorage(itemTypeId);
        UpdateOutgoingIsBannedExceptForStorage(ItemID._ALL_ITEMS);
        ownerData.owner.RecheckAllItemExports();
        if(ownerData.owner.IsMe()) {
            GameEventAggregator.Emit("meFlagRulesChanged", this);
        }
        if(onTransportRulesUpdated != null) {
            onTransportRulesUpdated(this);
        }
    }
    /// <summary>
    /// Expects a whitelist set to exist when one of its rules is removed. _ALL_ITEMS empties the
    /// whole set. Whitelists go back to null when empty, and the same caches and notifications
    /// follow as when adding.
    /// </summary>
    public void RemoveOutgoingTransportRule(ItemID itemTypeId, TransportRuleType transportRuleType) {
        switch(transportRuleType) {
        case TransportRuleType.BLACKLIST_FULL:
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingBannedFullItemTypeIds.Clear();
            }
            outgoingBannedFullItemTypeIds.Remove(itemTypeId);
            break;
        case TransportRuleType.BLACKLIST_EXCEPTSTORAGE:
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingBannedExceptStorageItemTypeIds.Clear();
            }
            outgoingBannedExceptStorageItemTypeIds.Remove(itemTypeId);
            break;
        case TransportRuleType.WHITELIST_FULL:
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingAllowedFullItemTypeIds.Clear();
            }
            outgoingAllowedFullItemTypeIds.Remove(itemTypeId);
            if(outgoingAllowedFullItemTypeIds.Count == 0) {
                outgoingAllowedFullItemTypeIds = null;
            }
            break;
        case TransportRuleType.WHITELIST_ONLY_STORAGE:
            if(itemTypeId == ItemID._ALL_ITEMS) {
                outgoingAllowedOnlyStorageItemTypeIds.Clear();
            }
            outgoingAllowedOnlyStorageItemTypeIds.Remove(itemTypeId);
            if(outgoingAllowedOnlyStorageItemTypeIds.Count == 0) {
                outgoingAllowedOnlyStorageItemTypeIds = null;
            }
            break;
        }
        UpdateOutgoingAcceptItemAtAll(itemTypeId);
        UpdateOutgoingAcceptItemAtAll(ItemID._ALL_ITEMS);
        UpdateOutgoingIsBannedExceptForStorage(itemTypeId);
        UpdateOutgoingIsBannedExceptForStorage(ItemID._ALL_ITEMS);
        ownerData.owner.RecheckAllItemExports();
        if(ownerData.owner.IsMe()) {
            GameEventAggregator.Emit("meFlagRulesChanged", this);
        }
        if(onTransportRulesUpdated != null) {
            onTransportRulesUpdated(this);
        }
    }
    /// <summary>
    /// Whitelists count as a rule whenever they are non-null, since removal nulls them once they
    /// are empty.
    /// </summary>
    public bool HasOutgoingRuleAtAll() {
        if(outgoingBannedFullItemTypeIds.Count > 0) {
            return true;
        }
        if(outgoingBannedExceptStorageItemTypeIds.Count > 0) {
            return true;
        }
        if(outgoingAllowedFullItemTypeIds != null) {
            return true;
        }
        if(outgoingAllowedOnlyStorageItemTypeIds != null) {
            return true;
        }
        return false;
    }
}
