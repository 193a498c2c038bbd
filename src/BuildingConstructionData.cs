/*
 * Runs a building's construction or age upgrade as a series of item deliveries and builder work
 * steps. On creation or upgrade it turns the configured costs into running costs, registers
 * consumption stats, and asks the owner for items and the game for a builder. CheckItemDemands
 * then tops up item demands to fit the incoming storage. Idle utility units carry one unassigned
 * incoming item at a time into construction storage, an idle builder heads over once a needed item
 * is stored, and each consumed item becomes one timed work step. The build finishes when completed
 * steps equal the cached total item count, and pause state, progress and working units are
 * serialised for saves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BuildingConstructionData : EntityDataComponent
{
    /// <summary>
    /// Moves between IDLE, PREPARING (a utility unit is fetching an item) and PROCESSING (a builder
    /// is working), and becomes INACTIVE once finished or cancelled.
    /// </summary>
    public State state;
    /// <summary>
    /// One entry per item type, each counting consumed items against its cost; OnCreation,
    /// InitiateUpgrade and Deserialise replace the whole list.
    /// </summary>
    public List<RunningCost> runningCosts = new List<RunningCost>();
    /// <summary>
    /// Queued pause or resume commands not yet applied; IsPreparedPaused reads the newest one, and
    /// the list is created on the first add.
    /// </summary>
    public List<ChangeBuildingConstructionStatusUserCommand> mpPreparedConstructionStateCommands;

    /// <summary>
    /// While true, CheckItemDemands places no demands, and consumption stats registered in
    /// OnCreation start inactive.
    /// </summary>
    bool isPaused;

    /// <summary>
    /// Number of items builders have finished processing; construction is complete when it equals
    /// GetTotalAmount.
    /// </summary>
    int completedCostCount = 0;
    /// <summary>
    /// Cached sum of all running costs, where -1 means not yet computed; Reset sets it back so an
    /// upgrade recomputes the sum from its own costs.
    /// </summary>
    int totalAmount = -1;

    /// <summary>
    /// Builders currently processing an item; GetProgress adds their partial progress.
    /// </summary>
    public List<Unit> workingUnits = new List<Unit>();

    public Age upgradeAge = Age._NONE;

    public event Action<bool> onStateChanged;

    /// <summary>
    /// Unit UIds read by Deserialise, held until OnPostDeserialise can look the units up.
    /// </summary>
    private int[] ppWorkingUnitsUIds;
    private Building building;

    /// <summary>
    /// Scratch list reused by CheckItemDemands so it can sort costs without reordering
    /// runningCosts.
    /// </summary>
    List<RunningCost> tempRunningCosts = new List<RunningCost>();

    /// <summary>
    /// Game tick at which construction or upgrade finished, set in OnCompleteBuilderProcessing.
    /// </summary>
    public int constructionCompleteTick;

    public enum State
    {
        INACTIVE,
        IDLE,
        PREPARING,
        PROCESSING
    }

    public BuildingConstructionData()
        : base()
    {
        this.typeId = TypeID.Building_Construction;
    }

    public struct PreparedState
    {
        public int commandUId;
        public bool isPaused;
    }

    /// <summary>
    /// Reads the construction settings for the building's current age; GetUpgradeInfo reads those
    /// for the next age.
    /// </summary>
    public BuildingConstructionDataInfo GetInfo() { return building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(building.age, TypeID.Building_Construction); }
    public BuildingConstructionDataInfo GetUpgradeInfo() { return building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(building.age.ToNextAge(), TypeID.Building_Construction); }

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        building = entity as Building;

        Player.me.SetVerification(Game.instance.codex.Validate());

        // Costs come from the settings for the building's current age.
        var costs = GetInfo().costs;

        this.runningCosts = Cost.CreateRunningCosts(costs);

        //  demand all the items
        if (building.state == Building.State.UNDER_CONSTRUCTION)
        {
            // Registers one consumption stat per running cost, marked inactive if the construction
            // was set to start paused.
            var count = runningCosts.Count;
            while (count-- > 0)
            {
                var runningCost = this.runningCosts[count];
                var itemTypeId = runningCost.cost.itemTypeId;

                // The rate is the per-item build time (time over the total item count) divided by
                // this type's share of that total; for time 60, total 10 and 4 items needed, that
                // is 6 / 0.4 = 15 seconds per item, before conversion to a per-game-day rate.
                building.OnAddConsumptionStat(new ItemConsumptionStat
                {
                    sourceType = ItemDemandBase.SourceType.Construction,
                    itemTypeId = itemTypeId,
                    building = building,
                    consumptionRate = ((GetInfo().time / GetTotalAmount() / (float)(runningCost.amountNeeded / (float)GetTotalAmount())).ToGameDayRateFromSeconds()),
                    amountRequired = runningCost.amountNeeded,
                    isActive = !isPaused
                });
            }

            // When paused, no demands are placed here; ResumeConstruction places them later.
            if (!isPaused)
                CheckItemDemands();

            // Also asks for a builder for this building on behalf of its owner.
            Game.instance.DemandUnit(UnitID.BUILDER, building, building.ownerData.owner, -1);
        }
        else if (building.state == Building.State.UNDER_FREE_CONSTRUCTION && Game.instance.isFreeConstruction)
        {
            // Free construction asks for no items and no builder: the building completes on the next tick.
            building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_COMPLETE_CONSTRUCTION, 1);
        }
    }

    /// <summary>
    /// Rebuilds workingUnits from the saved UIds, skipping -1 entries and any UId that no longer
    /// resolves to a unit, then lets the base class finish.
    /// </summary>
    public override void OnPostDeserialise(Entity entity)
    {
        building = entity as Building;

        for (int i = 0; i < ppWorkingUnitsUIds.Length; i++)
        {
            var uid = ppWorkingUnitsUIds[i];
            if (uid > -1)
            {
                var unit = Game.instance.GetEntityByUId<Unit>(uid);
                if (unit != null)
                    workingUnits.Add(unit);
            }
        }

        base.OnPostDeserialise(entity);
    }

    /// <summary>
    /// Sets the state to IDLE, the only state in which TrySupplyConstructionItem starts a delivery.
    /// </summary>
    public void InitiateConstruction()
    {
        this.state = State.IDLE;
    }

    public bool OnIdleUtilityUnit(Unit unit)
    {
        if (TrySupplyConstructionItem(unit)) return true;

        return false;
    }

    /// <summary>
    /// Starts a delivery only when IDLE, so at most one item is being carried into construction
    /// storage at a time.
    /// </summary>
    bool TrySupplyConstructionItem(Unit unit)
    {
        if (this.state == State.IDLE)
        {
            ReusableData.tempItems.Clear();
            building.constructionIncomingStorageData.GetUnassignedItems(ReusableData.tempItems);

            // Sorting by arrival tick in descending order and then walking from the end picks the
            // earliest-arrived unassigned item first.
            ReusableData.tempItems.Sort(delegate (Item item1, Item item2)
            {
                return item2.destinationArrivalTick.CompareTo(item1.destinationArrivalTick);
            });

            var count = ReusableData.tempItems.Count;
            while (count-- > 0)
            {
                var item = ReusableData.tempItems[count];
                // An item that already has a next storage location is on its way, so it is
                // skipped.
                if (item.nextStorageLocation == null)
                {
                    // Reserves room in construction storage before the unit fetches, then marks
                    // the construction PREPARING until a builder consumes the item.
                    building.constructionStorageData.AllocateItem(item);
                    unit.FetchItem(item);
                    this.state = State.PREPARING;
                    return true;
                }
            }
        }

        return false;
    }

    public bool OnIdleConstructionUnit(Unit unit)
    {
        return TryConstructionUnitHeadToConstruction(unit);
    }

    /// <summary>
    /// Sends the builder only if construction storage already holds at least one item of a type
    /// this construction costs.
    /// </summary>
    bool TryConstructionUnitHeadToConstruction(Unit unit)
    {
        var anyItemForConstruction = false;

        var count = this.runningCosts.Count;
        while (count-- > 0)
        {
            if (building.constructionStorageData.GetStoredAmountOfItem(this.runningCosts[count].cost.itemTypeId) > 0)
            {
                anyItemForConstruction = true;
                break;
            }
        }

        if (!anyItemForConstruction)
            return false;

        unit.HeadToConstructionWork();

        return true;
    }

    /// <summary>
    /// Consumes at most one stored item per visit and turns it into one timed work step; returns
    /// false, with state unchanged, when nothing is stored.
    /// </summary>
    public virtual bool OnConstructionUnitReachWork(Unit unit)
    {
        Item itemToConsume = null;

        if (building.constructionStorageData != null)
        {
            var itemList = ReusableData.GetItemList();
            building.constructionStorageData.GetAllStoredItems(itemList);

            // The loop breaks on its first pass, so only the last item in the list is consumed.
            var count = itemList.Count;
            while (count-- > 0)
            {
                building.ConsumeItem(itemList[count]);
                itemToConsume = itemList[count];
                break;
            }

            // Returns the pooled list obtained from ReusableData.
            ReusableData.Release(itemList);
        }

        if (itemToConsume == null)
            return false;

        {
            var count = this.runningCosts.Count;
            while (count-- > 0)
            {
                var cost = this.runningCosts[count];
                var itemTypeId = cost.cost.itemTypeId;
                // Counts the consumption against the matching type and removes that type's
                // consumption stat once nothing more of it is needed.
                if (itemTypeId == itemToConsume.typeId)
                {
                    cost.currentAmount++;

                    if (cost.amountNeeded == 0)
                    {
                        building.OnRemoveConsumptionStats(building.IsUpgrading() ? ItemDemandBase.SourceType.Upgrade : ItemDemandBase.SourceType.Construction, itemTypeId);
                    }
                    break;
                }
            }
        }

        this.workingUnits.Add(unit);

        // Step duration is the age's build time divided by the owner's speed multiplier and the
        // total item count; for time 60, multiplier 1.5 and 10 items, each step lasts 4 seconds.
        // While upgrading, the upgrade age's settings are used.
        var time = building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(building.IsUpgrading() ? building.GetUpgradeAge() : building.age, TypeID.Building_Construction).time / entity.ownerData.owner.GetBuildingConstructionSpeedMultiplier() / GetTotalAmount();
        unit.StartConstructionProcessing(time);
        // Recomputes demands now that an item has left storage, so more may be requested.
        this.CheckItemDemands(itemToConsume);
        this.state = State.PROCESSING;

        return true;
    }

    /// <summary>
    /// Called when a builder's step ends; returns true only when this step finished the whole
    /// construction or upgrade.
    /// </summary>
    public bool OnCompleteBuilderProcessing(Unit unit)
    {
        this.workingUnits.Remove(unit);

        this.completedCostCount++;

        this.state = State.IDLE;

        GameEventAggregator.Emit("meBuildingConstructionStageComplete", building);

        // On completion, either finishes the upgrade or switches the building to ACTIVE, then
        // marks this component INACTIVE and records the tick.
        if (IsComplete())
        {
            if (building.IsUpgrading())
                building.CompleteUpgrade();
            else
                building.CompleteConstruction(Building.State.ACTIVE, Building.State.ACTIVE);

            this.state = State.INACTIVE;
            this.constructionCompleteTick = Game.instance.gameTick;
            Player.me.SetVerification(Game.instance.codex.Validate());
            return true;
        }

        // Otherwise, utility units are prompted to look again so the next item can be carried in.
        building.ForceUtilityIdleCheck();

        return false;
    }

    /// <summary>
    /// Drops working units, upgrade consumption stats and the completed count.
    /// </summary>
    public void OnCancelUpgrade()
    {
        this.workingUnits.Clear();

        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Upgrade);

        this.completedCostCount = 0;
        this.state = State.INACTIVE;
    }

    /// <summary>
    /// Places item demands one at a time in round robin over the cost types, least consumed first.
    /// It stops when the free incoming space, minus demands already placed, is used up, or when a
    /// full pass places nothing.
    /// </summary>
    void CheckItemDemands(Item itemJustUsed = null)
    {
        if (this.isPaused)
            return;

        int costIndex = 0;
        int moves = 0;

        tempRunningCosts.Clear();
        foreach (var rc in runningCosts)
        {
            tempRunningCosts.Add(rc);
        }

        // Ascending currentAmount puts the least-consumed types first in each pass.
        tempRunningCosts.Sort(delegate (RunningCost r1, RunningCost r2)
        {
            return r1.currentAmount.CompareTo(r2.currentAmount);
        });

        var costsCount = tempRunningCosts.Count;

        var sourceType = building.IsUpgrading() ? ItemDemandBase.SourceType.Upgrade : ItemDemandBase.SourceType.Construction;

        costIndex = moves;

        var incCapacity = building.constructionIncomingStorageData.capacity;

        // Types that already need nothing do not take a share of incoming capacity.
        var nonCompleteCosts = tempRunningCosts.Count;
        foreach (var tempRC in this.runningCosts)
        {
            if (tempRC.amountNeeded <= 0 && nonCompleteCosts > 0)
            {
                nonCompleteCosts--;
            }
        }

        // Each remaining type may hold up to an equal share of incoming capacity, counting stored
        // items plus open demands; capacity 10 over 3 types gives floor(3.33) = 3 each.
        var desiredAmountPerCost = Mathf.FloorToInt(incCapacity / (float)nonCompleteCosts);
        // Space already promised to outstanding demands is not counted as free.
        var incSpace = building.constructionIncomingStorageData.GetSpacesAvailable() - building.GetItemDemandCount(sourceType);

        var safetyCount = 0;

        var spaceRequired = 0;

        while (incSpace > 0)
        {
            var amountAvailable = building.constructionIncomingStorageData.GetAmountOfItem(tempRunningCosts[costIndex].cost.itemTypeId) + building.constructionStorageData.GetAmountOfItem(tempRunningCosts[costIndex].cost.itemTypeId);
            var amountDemanded = building.GetItemDemandCountForItem(tempRunningCosts[costIndex].cost.itemTypeId, sourceType);

            var stillToSupply = tempRunningCosts[costIndex].amountNeeded - amountAvailable - amountDemanded;

            // A type gets one more demand only if it still lacks items and its held plus demanded
            // amount is below its share.
            if (stillToSupply > 0 && incSpace > 0 && amountDemanded < incCapacity && amountDemanded + amountAvailable < desiredAmountPerCost)
            {
                building.ownerData.owner.DemandItem(building, tempRunningCosts[costIndex].cost.itemTypeId, 1, sourceType);
                incSpace--;
                stillToSupply--;
            }
            else
                spaceRequired++;

            // spaceRequired counts types skipped since the last wrap, so reaching costsCount means
            // a whole pass placed no demand and the method returns.
            if (spaceRequired == costsCount)
            {
                return;
            }

            costIndex++;
            // Wrapping starts a new pass and clears the skip count.
            if (costIndex == costsCount)
            {
                costIndex = 0;
                spaceRequired = 0;
            }

            safetyCount++;

            if (safetyCount > 50)
            {
                Debug.LogError("oops, bad checkItemDemands - building:" + this.building);
            }
        }
    }

    /// <summary>
    /// Queues a pause or resume command and notifies listeners, passing the current pause flag, not
    /// the queued one.
    /// </summary>
    public void AddPreparedConstructionState(ChangeBuildingConstructionStatusUserCommand cmd)
    {
        if (this.mpPreparedConstructionStateCommands == null)
            this.mpPreparedConstructionStateCommands = new List<ChangeBuildingConstructionStatusUserCommand>();

        this.mpPreparedConstructionStateCommands.Add(cmd);

        if (this.onStateChanged != null)
            this.onStateChanged(this.isPaused);
    }

    public void RemovePreparedConstructionState(ChangeBuildingConstructionStatusUserCommand cmd)
    {
        this.mpPreparedConstructionStateCommands.Remove(cmd);

        if (this.onStateChanged != null)
            this.onStateChanged(this.isPaused);
    }

    /// <summary>
    /// Reports the pause state the newest queued command will set, falling back to the applied
    /// state when none is queued.
    /// </summary>
    public bool IsPreparedPaused()
    {
        if (this.mpPreparedConstructionStateCommands != null && this.mpPreparedConstructionStateCommands.Count > 0)
        {
            return this.mpPreparedConstructionStateCommands[this.mpPreparedConstructionStateCommands.Count - 1].isPaused;
        }

        return this.IsPaused();
    }

    /// <summary>
    /// Sets the flag directly without withdrawing demands or pausing stats, unlike
    /// PauseConstruction.
    /// </summary>
    public void SetInitialPaused()
    {
        this.isPaused = true;
    }

    public bool IsPaused()
    {
        return this.isPaused;
    }

    /// <summary>
    /// Does nothing if already paused; otherwise withdraws the owner's outstanding demands for this
    /// building and pauses its consumption stats.
    /// </summary>
    public void PauseConstruction()
    {
        if (this.isPaused)
            return;

        this.isPaused = true;

        var sourceType = building.IsUpgrading() ? ItemDemandBase.SourceType.Upgrade : ItemDemandBase.SourceType.Construction;
        building.ownerData.owner.RemoveItemDemands(sourceType, building);
        building.OnPauseConsumptionStats(sourceType);

        if (this.onStateChanged != null)
            this.onStateChanged(this.isPaused);
    }

    public void ResumeConstruction()
    {
        if (!this.isPaused)
            return;

        // The flag is cleared first because CheckItemDemands returns at once while paused.
        this.isPaused = false;

        CheckItemDemands();

        var sourceType = building.IsUpgrading() ? ItemDemandBase.SourceType.Upgrade : ItemDemandBase.SourceType.Construction;
        building.OnResumeConsumptionStats(sourceType);
        building.ForceIdleCheck();

        if (this.onStateChanged != null)
            this.onStateChanged(this.isPaused);
    }

    /// <summary>
    /// Withdraws stats and demands for whichever of construction or upgrade is running and marks
    /// the component INACTIVE.
    /// </summary>
    public void Cancel()
    {
        var sourceType = building.IsUpgrading() ? ItemDemandBase.SourceType.Upgrade : ItemDemandBase.SourceType.Construction;
        building.OnRemoveConsumptionStats(sourceType);
        building.ownerData.owner.RemoveItemDemands(sourceType, building);
        this.state = State.INACTIVE;
    }

    /// <summary>
    /// Prepares for a new set of costs; clearing totalAmount makes GetTotalAmount recompute from
    /// them.
    /// </summary>
    void Reset()
    {
        this.state = State.IDLE;
        completedCostCount = 0;
        totalAmount = -1;
        this.runningCosts.Clear();
    }

    /// <summary>
    /// Starts an upgrade to the given age, charging for each item type only the difference between
    /// that age's costs and the current age's costs; completes at once when nothing is left to pay.
    /// </summary>
    public void InitiateUpgrade(Age age)
    {
        Reset();
        upgradeAge = age;

        this.runningCosts = Cost.CreateRunningCosts(building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(upgradeAge, TypeID.Building_Construction).costs);

        var currentCosts = building.GetInfo().GetAgeCompInfo<BuildingConstructionDataInfo>(building.age, TypeID.Building_Construction).costs;

        {
            var count = runningCosts.Count;
            while (count-- > 0)
            {
                var runningCost = this.runningCosts[count];

                // Subtracts the current age's quantity of the same type; for an upgrade costing 10
                // of a type when the current age cost 6, 4 remain.
                foreach (var currentCost in currentCosts)
                {
                    if (currentCost.itemTypeId == runningCost.cost.itemTypeId)
                    {
                        runningCost.cost.quantity -= currentCost.quantity;
                    }
                }
            }
        }

        // Types left needing nothing are removed before GetTotalAmount caches the total below.
        runningCosts.RemoveAll(rc => rc.amountNeeded <= 0);

        {
            var count = runningCosts.Count;
            while (count-- > 0)
            {
                var runningCost = this.runningCosts[count];

                var itemTypeId = runningCost.cost.itemTypeId;
                var amountNeeded = runningCost.amountNeeded;

                building.OnAddConsumptionStat(new ItemConsumptionStat
                {
                    sourceType = ItemDemandBase.SourceType.Upgrade,
                    itemTypeId = itemTypeId,
                    building = building,
                    consumptionRate = ((GetUpgradeInfo().time / GetTotalAmount() / (float)(runningCost.amountNeeded / (float)GetTotalAmount())).ToGameDayRateFromSeconds()),
                    amountRequired = amountNeeded
                });
            }
        }

        // When costs remain, demands items and a builder just as construction does.
        if (this.runningCosts.Count > 0)
        {
            CheckItemDemands();
            Game.instance.DemandUnit(UnitID.BUILDER, building, building.ownerData.owner, -1);
        }
        else
        {
            building.CompleteUpgrade();
        }
    }

    /// <summary>
    /// Computes the sum once and caches it, so runningCosts must be final before the first call.
    /// </summary>
    int GetTotalAmount()
    {
        if (totalAmount == -1)
            totalAmount = RunningCost.GetTotalAmount(this.runningCosts);

        return totalAmount;
    }

    public bool IsComplete()
    {
        return completedCostCount == GetTotalAmount();
    }

    /// <summary>
    /// Adds each working unit's own progress to the finished steps; with 10 items, 3 done and one
    /// unit at 0.5, this gives 0.35.
    /// </summary>
    public float GetProgress()
    {
        var totalAmount = GetTotalAmount();
        var additionalFromWorkingUnits = 0f;
        for (int i = 0; i < workingUnits.Count; i++)
        {
            additionalFromWorkingUnits += workingUnits[i].GetProgress();
        }

        return (completedCostCount + additionalFromWorkingUnits) / totalAmount;
    }

    /// <summary>
    /// Returns the running cost for the item type, or null when none matches.
    /// </summary>
    public RunningCost GetRunningCost(ItemID itemTypeId)
    {
        var count = this.runningCosts.Count;
        while (count-- > 0)
        {
            if (this.runningCosts[count].cost.itemTypeId == itemTypeId)
            {
                return this.runningCosts[count];
            }
        }

        return null;
    }

    /// <summary>
    /// True only while the type still has an amount needed.
    /// </summary>
    public bool IsItemForRunningCost(ItemID itemTypeId)
    {
        var count = this.runningCosts.Count;
        while (count-- > 0)
        {
            if (this.runningCosts[count].cost.itemTypeId == itemTypeId && runningCosts[count].amountNeeded > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Field order here must match Deserialise.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.state, buffer, offset);
        offset = DataEncoder.Encode(this.isPaused, buffer, offset);
        offset = DataEncoder.EncodeList<RunningCost>(this.runningCosts, buffer, offset);
        offset = DataEncoder.Encode(this.completedCostCount, buffer, offset);
        offset = DataEncoder.EncodeEntities<Unit>(this.workingUnits, buffer, offset);
        offset = DataEncoder.Encode(this.upgradeAge, buffer, offset);
        offset = DataEncoder.Encode(this.constructionCompleteTick, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// State, pause flag and completion tick are read only for the bundle versions tested;
    /// otherwise those fields keep their defaults.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        if ((Game.instance.currentBundleVersion >= 209))
            offset = DataEncoder.Decode(out this.state, buffer, offset);

        if ((Game.instance.currentBundleVersion >= 241))
        {
            offset = DataEncoder.Decode(out this.isPaused, buffer, offset);
        }

        offset = DataEncoder.DecodeList<RunningCost>(out this.runningCosts, buffer, offset);
        offset = DataEncoder.Decode(out this.completedCostCount, buffer, offset);
        // Units are stored as UIds and resolved in OnPostDeserialise.
        offset = DataEncoder.DecodeEntities(out this.ppWorkingUnitsUIds, buffer, offset);
        offset = DataEncoder.Decode(out this.upgradeAge, buffer, offset);

        if ((Game.instance.currentBundleVersion >= 1241 && Game.instance.currentBundleVersion < 1300) || (Game.instance.currentBundleVersion >= 1337))
        {
            offset = DataEncoder.Decode(out this.constructionCompleteTick, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
