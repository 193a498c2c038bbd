/*
 * Runs one technology's research inside a building. Items listed in the tech's costs are demanded
 * into the building's incoming storage, fetched by utility units toward production storage, and
 * consumed one at a time by worker units, each consumption starting a timed processing step.
 * OnIdleUnit drives this through a state field: IDLE becomes PREPARING when an item is allocated,
 * PROCESSING when a worker consumes it, and IDLE again when that worker finishes. Progress is
 * finished items plus in-progress fractions over the summed cost amount, while idle periods and
 * periodic samples feed day, week and all-time productivity figures. State is saved by Serialise
 * and restored by Deserialise, after which OnPostDeserialise must run to relink the building and
 * working units.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingTechResearchProject : ISerialisable
{
    /// <summary>
    /// One entry per cost item type; currentAmount is raised by one each time a worker consumes an
    /// item of that type.
    /// </summary>
    public List<RunningCost> runningCosts = new List<RunningCost>();

    private State state;

    /// <summary>
    /// Items whose worker processing has finished; the research is complete when this equals
    /// GetTotalAmount.
    /// </summary>
    private int completedCostCount;

    public float lastDayProductivityFactor;

    public float lastWeekProductivityFactor;

    public float totalProductivityFactor;

    private int countSinceLastWeekRecord;

    /// <summary>
    /// Cached sum of the running cost amounts. The value -1 means not yet computed, and the field
    /// is not saved, so after loading it is recomputed lazily from the decoded costs.
    /// </summary>
    private int totalAmount = -1;

    private Building building;

    public int lastItemConsumedTick = -1;

    /// <summary>
    /// Tick at which OnCreation ran; UpdateProductivity measures the total elapsed time from here.
    /// </summary>
    public int startResearchTick = -1;

    public TechID techId;

    private bool isCheat;

    /// <summary>
    /// Working unit UIds filled by Deserialise; OnPostDeserialise resolves them into workingUnits,
    /// so it needs Deserialise to have run first.
    /// </summary>
    private int[] ppWorkingUnitsUIds;

    /// <summary>
    /// Idle spans of the building's workers; an endTick of -1 marks a span that is still open.
    /// </summary>
    private List<BuildingIdlePeriod> idlePeriods = new List<BuildingIdlePeriod>();

    /// <summary>
    /// Holds up to recordsPerDay samples, each 1 when the building was busy and 0 when idle.
    /// </summary>
    public Queue<float> productivityFactorDayHistories = new Queue<float>();

    /// <summary>
    /// Trimmed to 28 entries; the all-time queue below is never trimmed.
    /// </summary>
    public Queue<float> productivityFactorWeekHistories = new Queue<float>();

    public Queue<float> productivityFactorAllTimeHistories = new Queue<float>();

    private List<Unit> workingUnits = new List<Unit>();

    private ItemID lastItemTypeIdConsumed = ItemID._NONE;

    public BuildingTechResearchProject()
    {
    }

    public void OnCreation(Building building, TechID techId)
    {
        this.building = building;
        this.techId = techId;
        TechInfo info = techId.ToInfo();
        // The running costs must exist before GetTotalAmount is first called, since that call
        // caches their total.
        runningCosts = Cost.CreateRunningCosts(info.costs);
        int costIndex = runningCosts.Count;
        while (costIndex-- > 0)
        {
            RunningCost runningCost = runningCosts[costIndex];
            ItemID itemTypeId = runningCost.cost.itemTypeId;
            // Seconds per item of this type, converted to a per-game-day rate. E.g. process time
            // 2.5, boost 1, 10 needed out of 20 total: 2.5 / 0.5 = 5 seconds per item.
            float consumptionRate = (GetProcessTime() / building.GetBoostFactor() / (runningCost.amountNeeded / (float)GetTotalAmount())).ToGameDayRateFromSeconds();
            building.OnAddConsumptionStat(new ItemConsumptionStat
            {
                sourceType = ItemDemandBase.SourceType.Research,
                itemTypeId = itemTypeId,
                building = building,
                consumptionRate = consumptionRate,
                amountRequired = runningCost.amountNeeded
            });
        }
        // With dev tools on and left shift held, every cost quantity is set to 0 and the project
        // is flagged as a cheat.
        if (ResourceSingleton<DevTools>.Instance.isOn && Input.GetKey(KeyCode.LeftShift))
        {
            foreach (RunningCost runningCost2 in runningCosts)
            {
                runningCost2.cost.quantity = 0;
            }
            isCheat = true;
        }
        startResearchTick = Game.instance.gameTick;
        // A worker already idle at creation opens the first idle period now, so productivity
        // counts it from the start.
        if (building.GetIdleWorkerUnit() != null)
        {
            OnWorkerStartIdlePeriod(startResearchTick);
        }
        // These start the productivity, rate-recording and demand cycles; the first two schedule
        // their next runs through the building's timestamps.
        StartProductivityCheck();
        RecordResearchRate();
        CheckItemDemands();
    }

    public void OnPostDeserialise(Building building)
    {
        this.building = building;
        // Saved ids PRINTING_1 and PRINTING_2 are replaced by PRINTING_1a and PRINTING_2a.
        if (techId == TechID.PRINTING_1)
        {
            techId = TechID.PRINTING_1a;
        }
        if (techId == TechID.PRINTING_2)
        {
            techId = TechID.PRINTING_2a;
        }
        // UIds that no longer resolve to a unit are skipped, so workingUnits never gets a null
        // entry.
        for (int i = 0; i < ppWorkingUnitsUIds.Length; i++)
        {
            Unit entityByUId = Game.instance.GetEntityByUId<Unit>(ppWorkingUnitsUIds[i]);
            if (entityByUId != null)
            {
                workingUnits.Add(entityByUId);
            }
        }
    }

    public void OnDestroy()
    {
        building.ownerData.owner.CancelResearchingTech(this);
    }

    public void SetState(State newState)
    {
        state = newState;
    }

    /// <summary>
    /// Called for a unit with nothing to do; returns true once the unit has a task. While IDLE,
    /// fuel jobs get the first claim on the unit, then an item may be allocated; after that a
    /// utility unit may carry an allocated item, and in PREPARING a worker is sent to consume one.
    /// </summary>
    public bool OnIdleUnit(Unit unit)
    {
        bool isUtilityUnit = unit.typeId == UnitID.UTILITY;
        if (state == State.IDLE)
        {
            if (building.fuelConsumptionData != null)
            {
                if (!building.fuelConsumptionData.HasProspectiveJob())
                {
                    // Registers the fuel the next processing step needs, in ticks, when no such
                    // job is pending.
                    building.fuelConsumptionData.SetProspectiveProcessTicksAndCheckFuel(GetTotalProcessTicks());
                }
                if (isUtilityUnit)
                {
                    if (building.fuelConsumptionData.OnIdleUtilityUnit(unit))
                    {
                        return true;
                    }
                }
                else if (building.fuelConsumptionData.OnIdleWorkerUnit(unit))
                {
                    return true;
                }
            }
            // The result is ignored; if it succeeds the state is now PREPARING and the checks
            // below apply to the same unit.
            TryPrepareProduction(unit);
        }
        if (isUtilityUnit && TrySupplyTechResearchItem(unit))
        {
            return true;
        }
        if (state == State.PREPARING)
        {
            if (isUtilityUnit)
            {
                if (TrySupplyTechResearchItem(unit))
                {
                    return true;
                }
            }
            else if (TryWorkerUnitHeadToResearch(unit))
            {
                SendUnitToWork(unit);
                return true;
            }
        }
        return false;
    }

    public bool TryPrepareProduction(Unit unit)
    {
        if (state != State.IDLE)
        {
            return false;
        }
        // A worker cannot bring fuel, so when fuel is missing a utility idle check is forced
        // instead.
        if (building.fuelConsumptionData != null && building.fuelConsumptionData.NeedsFuelToStartProcess())
        {
            if (unit.typeId != UnitID.UTILITY)
            {
                building.ForceUtilityIdleCheck();
            }
            return false;
        }
        int distanceScore = 999;
        ReusableData.tempItems.Clear();
        int index = runningCosts.Count;
        while (index-- > 0)
        {
            building.incomingStorageData.TryFindStoredItems(runningCosts[index].cost.itemTypeId, ref distanceScore, ReusableData.tempItems);
        }
        // No cost item is stored, so the state stays IDLE.
        if (ReusableData.tempItems.Count == 0)
        {
            return false;
        }
        SetState(State.PREPARING);
        // Sorted by arrival tick, latest first, so the backwards loop meets the earliest arrival
        // first; the break means only that one item is allocated to production storage.
        ReusableData.tempItems.Sort((Item item1, Item item2) => item2.destinationArrivalTick.CompareTo(item1.destinationArrivalTick));
        index = ReusableData.tempItems.Count;
        while (index-- > 0)
        {
            building.productionIncomingStorageData.AllocateItem(ReusableData.tempItems[index], true);
            break;
        }
        return true;
    }

    /// <summary>
    /// Gives a utility unit the earliest-arriving unassigned incoming item whose next stop is
    /// production storage. The pooled list is released on both exits.
    /// </summary>
    private bool TrySupplyTechResearchItem(Unit unit)
    {
        List<Item> itemList = ReusableData.GetItemList();
        building.incomingStorageData.GetUnassignedItems(itemList);
        itemList.Sort((Item item1, Item item2) => item2.destinationArrivalTick.CompareTo(item1.destinationArrivalTick));
        int itemIndex = itemList.Count;
        while (itemIndex-- > 0)
        {
            Item item = itemList[itemIndex];
            if (item.nextStorageLocation != null && item.nextStorageLocation.storageBlock.entityStorage == building.productionIncomingStorageData)
            {
                unit.FetchItem(item);
                ReusableData.Release(itemList);
                return true;
            }
        }
        ReusableData.Release(itemList);
        return false;
    }

    /// <summary>
    /// Returns true only in PREPARING, with fuel ready and at least one item of a cost type already
    /// held in production storage.
    /// </summary>
    public bool TryWorkerUnitHeadToResearch(Unit unit)
    {
        if (state != State.PREPARING)
        {
            return false;
        }
        if (building.fuelConsumptionData != null && building.fuelConsumptionData.NeedsFuelToStartProcess())
        {
            if (unit.typeId != UnitID.UTILITY)
            {
                building.ForceUtilityIdleCheck();
            }
            return false;
        }
        bool hasStoredCostItem = false;
        int costIndex = runningCosts.Count;
        while (costIndex-- > 0)
        {
            if (building.productionIncomingStorageData.GetStoredAmountOfItem(runningCosts[costIndex].cost.itemTypeId) > 0)
            {
                hasStoredCostItem = true;
                break;
            }
        }
        if (!hasStoredCostItem)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Starts the fuel process, when the building burns fuel, before the unit heads to work.
    /// </summary>
    protected virtual void SendUnitToWork(Unit unit)
    {
        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.StartProcess();
        }
        unit.HeadToWork();
    }

    /// <summary>
    /// Consumes one stored item, the last one listed, from production storage. With nothing stored
    /// it returns false and changes no state.
    /// </summary>
    public virtual bool OnWorkerUnitReachWork(Unit unit)
    {
        Item item = null;
        if (building.productionIncomingStorageData != null)
        {
            ReusableData.tempItems.Clear();
            building.productionIncomingStorageData.GetAllStoredItems(ReusableData.tempItems);
            int itemIndex = ReusableData.tempItems.Count;
            while (itemIndex-- > 0)
            {
                building.ConsumeItem(ReusableData.tempItems[itemIndex]);
                item = ReusableData.tempItems[itemIndex];
                lastItemTypeIdConsumed = item.typeId;
                break;
            }
        }
        if (item == null)
        {
            return false;
        }
        int costIndex = runningCosts.Count;
        while (costIndex-- > 0)
        {
            if (runningCosts[costIndex].cost.itemTypeId == item.typeId)
            {
                // Once this cost's amountNeeded reads 0, the building stops listing research
                // consumption for that type.
                runningCosts[costIndex].currentAmount++;
                if (runningCosts[costIndex].amountNeeded == 0)
                {
                    building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Research, runningCosts[costIndex].cost.itemTypeId);
                }
                break;
            }
        }
        SetState(State.PROCESSING);
        lastItemConsumedTick = Game.instance.gameTick;
        workingUnits.Add(unit);
        // Time per item shortened by the building boost; e.g. 2.5 with boost 2 gives 1.25.
        float processTime = GetProcessTime() / building.GetBoostFactor();
        unit.StartWorkerProcessing(processTime);
        building.SetDirty(EntityDirtyType.ANIMATION);
        building.AddEvent(EntityEvent.Type.BuildingStartProcessing, 0);
        // Passing the consumed item makes the demand pass start at a different item type.
        CheckItemDemands(item);
        return true;
    }

    /// <summary>
    /// E.g. a process time of 2.5 gives floor(150) = 150 ticks.
    /// </summary>
    private int GetTotalProcessTicks()
    {
        return Mathf.FloorToInt(GetProcessTime() * 60f);
    }

    /// <summary>
    /// Time for one item: the research time split over all cost items, then divided by the owner's
    /// speed multiplier; e.g. 100 / 20 items / 2 = 2.5.
    /// </summary>
    public virtual float GetProcessTime()
    {
        return techId.ToInfo().researchTime / GetTotalAmount() / building.ownerData.owner.GetResearchSpeedMultiplier();
    }

    /// <summary>
    /// Orders items one at a time, cycling through the costs, until the free incoming space runs
    /// out or a full cycle places no order. Does nothing while research is paused.
    /// </summary>
    public void CheckItemDemands(Item itemJustUsed = null)
    {
        if (building.techResearchData.IsPaused())
        {
            return;
        }
        int costIndex = 0;
        int startCostIndex = 0;
        int count = runningCosts.Count;
        if (itemJustUsed != null)
        {
            // Starts at the first cost whose type differs from the item just consumed, so that
            // type is not reordered first; if none differs the start stays 0.
            while (costIndex < count)
            {
                if (runningCosts[costIndex].cost.itemTypeId != itemJustUsed.typeId)
                {
                    startCostIndex = costIndex;
                    break;
                }
                costIndex++;
            }
        }
        // Cap on ordered plus held items per type: 4, or 3 when there are three or more costs.
        int maxPerCost = 4;
        if (runningCosts.Count >= 3)
        {
            maxPerCost = 3;
        }
        costIndex = startCostIndex;
        int capacity = building.incomingStorageData.capacity;
        // Free slots minus every outstanding demand of the building, so deliveries already on the
        // way keep their space.
        int spacesAvailable = building.incomingStorageData.GetSpacesAvailable() - building.GetAllDemandCount();
        int scanCount = 0;
        int costsWithoutDemand = 0;
        while (spacesAvailable > 0)
        {
            int demandedAndHeld = building.GetItemDemandCountForItem(runningCosts[costIndex].cost.itemTypeId, ItemDemandBase.SourceType.Research) + building.incomingStorageData.GetAmountOfItem(runningCosts[costIndex].cost.itemTypeId);
            int stillNeeded = runningCosts[costIndex].amountNeeded - demandedAndHeld;
            // A type is ordered while still needed, below half the capacity and below the cap;
            // e.g. capacity 8, 1 ordered and 2 held gives 3, under both 4 and the cap of 4, so one
            // more is ordered.
            if (stillNeeded > 0 && spacesAvailable > 0 && demandedAndHeld < capacity / 2 && demandedAndHeld < maxPerCost)
            {
                building.ownerData.owner.DemandItem(building, runningCosts[costIndex].cost.itemTypeId, 1, ItemDemandBase.SourceType.Research);
                spacesAvailable--;
                stillNeeded--;
            }
            else
            {
                costsWithoutDemand++;
            }
            // A full pass over all costs without a demand ends the loop; costsWithoutDemand is only reset when
            // wrapping from the last cost to the first.
            if (costsWithoutDemand == count)
            {
                break;
            }
            costIndex++;
            if (costIndex == count)
            {
                costIndex = 0;
                costsWithoutDemand = 0;
            }
            scanCount++;
            if (scanCount > 50)
            {
                Debug.LogError("oops, bad checkItemDemands - building:" + building);
            }
        }
    }

    public void Cancel()
    {
        int index = building.workerUnits.Count;
        // Every worker on the building has its production cancelled, not only those in
        // workingUnits.
        while (index-- > 0)
        {
            building.workerUnits[index].CancelProduction();
        }
        workingUnits.Clear();
        index = building.itemDemands.Count;
        // Walks from the end, so indices still ahead stay valid if a removal shrinks this list.
        while (index-- > 0)
        {
            ItemDemand itemDemand = building.itemDemands[index];
            if (itemDemand.sourceType == ItemDemandBase.SourceType.Research)
            {
                building.ownerData.owner.RemoveItemDemand(itemDemand);
            }
        }
        // The incoming storage is cleared with a set of the three energy types passed along, while
        // production storage is emptied with no filter.
        ReusableData.tempItemHash.Clear();
        ReusableData.tempItemHash.Add(ItemID.ENERGY_L1);
        ReusableData.tempItemHash.Add(ItemID.ENERGY_L2);
        ReusableData.tempItemHash.Add(ItemID.ENERGY_L3);
        building.incomingStorageData.DestroyStoredItems(false, ReusableData.tempItemHash);
        building.productionIncomingStorageData.DestroyStoredItems();
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Research);
        building.OnCancelBuildingProcessing();
    }

    private int GetTotalAmount()
    {
        if (totalAmount == -1)
        {
            totalAmount = RunningCost.GetTotalAmount(runningCosts);
        }
        return totalAmount;
    }

    public bool IsComplete()
    {
        return completedCostCount == GetTotalAmount();
    }

    /// <summary>
    /// A worker finished one item, so the completed count rises by one. The state returns to IDLE
    /// unless it already reads PREPARING, which is kept.
    /// </summary>
    public void OnCompleteWorkerProcessing(Unit unit)
    {
        workingUnits.Remove(unit);
        completedCostCount++;
        if (state != State.PREPARING)
        {
            SetState(State.IDLE);
        }
        building.OnCompleteBuildingProcessing();
        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.CompleteProcess();
        }
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    /// <summary>
    /// Finished items plus each working unit's progress over the total; e.g. 5 done and units at
    /// 0.5 and 0.25 out of 20 give 5.75 / 20 = 0.2875.
    /// </summary>
    public float GetProgress()
    {
        int totalAmount = GetTotalAmount();
        float workingUnitsProgress = 0f;
        for (int i = 0; i < workingUnits.Count; i++)
        {
            workingUnitsProgress += workingUnits[i].GetProgress();
        }
        return (completedCostCount + workingUnitsProgress) / totalAmount;
    }

    public RunningCost GetRunningCost(ItemID itemTypeId)
    {
        int costIndex = runningCosts.Count;
        while (costIndex-- > 0)
        {
            if (runningCosts[costIndex].cost.itemTypeId == itemTypeId)
            {
                return runningCosts[costIndex];
            }
        }
        return null;
    }

    /// <summary>
    /// Only costs still needing items count, so a type with amountNeeded at 0 gives false.
    /// </summary>
    public bool IsItemForResearch(ItemID itemTypeId)
    {
        int costIndex = runningCosts.Count;
        while (costIndex-- > 0)
        {
            if (runningCosts[costIndex].cost.itemTypeId == itemTypeId && runningCosts[costIndex].amountNeeded > 0)
            {
                return true;
            }
        }
        return false;
    }

    public void OnWorkerStartIdlePeriod(int startTick)
    {
        idlePeriods.Add(new BuildingIdlePeriod(startTick, -1));
    }

    /// <summary>
    /// Closes the most recent period whether or not it was open; with no periods recorded it does
    /// nothing.
    /// </summary>
    public void OnWorkerEndIdlePeriod(int endTick)
    {
        if (idlePeriods.Count != 0)
        {
            idlePeriods[idlePeriods.Count - 1] = new BuildingIdlePeriod(idlePeriods[idlePeriods.Count - 1].startTick, endTick);
        }
    }

    public void StartProductivityCheck()
    {
        UpdateProductivity();
    }

    /// <summary>
    /// Sums idle ticks over the last day and since research began, turns them into busy fractions,
    /// and reschedules itself 90 later.
    /// </summary>
    public void UpdateProductivity()
    {
        int periodIndex = idlePeriods.Count;
        int dayStartTick = Game.instance.gameTick - NumberExtensions.dayTicks;
        int dayTicks = NumberExtensions.dayTicks;
        int elapsedTicks = Game.instance.gameTick - startResearchTick;
        // Nothing has elapsed yet, so both factors start at 0 rather than dividing by zero elapsed
        // ticks.
        if (elapsedTicks == 0)
        {
            lastDayProductivityFactor = 0f;
            totalProductivityFactor = 0f;
            building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_RESEARCH_UPDATE_SCORE, 90);
            return;
        }
        int dayIdleTicks = 0;
        int totalIdleTicks = 0;
        while (periodIndex-- > 0)
        {
            BuildingIdlePeriod buildingIdlePeriod = idlePeriods[periodIndex];
            // An open period counts up to now; its day share starts at the window start if it
            // began earlier.
            if (buildingIdlePeriod.endTick == -1)
            {
                if (buildingIdlePeriod.startTick > dayStartTick)
                {
                    dayIdleTicks += Game.instance.gameTick - buildingIdlePeriod.startTick;
                }
                else
                {
                    dayIdleTicks += Game.instance.gameTick - dayStartTick;
                }
                totalIdleTicks += Game.instance.gameTick - buildingIdlePeriod.startTick;
            }
            else if (buildingIdlePeriod.startTick > dayStartTick)
            {
                dayIdleTicks += buildingIdlePeriod.endTick - buildingIdlePeriod.startTick;
                totalIdleTicks += buildingIdlePeriod.endTick - buildingIdlePeriod.startTick;
            }
            else if (buildingIdlePeriod.endTick > dayStartTick)
            {
                dayIdleTicks += buildingIdlePeriod.endTick - dayStartTick;
                totalIdleTicks += buildingIdlePeriod.endTick - buildingIdlePeriod.startTick;
            }
        }
        // The day denominator is always a full day, even when research began less than a day ago.
        // E.g. day 1000 ticks, now 5000, period 3800 to 4200: day idle 200, factor 1 - 200 / 1000
        // = 0.8.
        lastDayProductivityFactor = 1f - dayIdleTicks / (float)dayTicks;
        totalProductivityFactor = 1f - totalIdleTicks / (float)elapsedTicks;
        Debug.Log("#TECH1# UpdateProductivity() - idlePeriods:" + idlePeriods.PrintInlineList());
        Debug.Log("#TECH1# UpdateProductivity() - lastDayProductivityFactor:" + lastDayProductivityFactor);
        Debug.Log("#TECH1# UpdateProductivity() - totalProductivityFactor:" + totalProductivityFactor);
        building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_RESEARCH_UPDATE_SCORE, 90);
    }

    public void RecordResearchRate()
    {
        int recordsPerDay = Game.instance.codex.playerInfo.buildingProductionRecordsPerDay;
        float sample = (building.IsIdle() ? 0f : 1f);
        productivityFactorDayHistories.Enqueue(sample);
        if (productivityFactorDayHistories.Count > recordsPerDay)
        {
            productivityFactorDayHistories.Dequeue();
        }
        // The week value is taken once the counter reaches recordsPerDay / 4, after which it
        // resets; e.g. with 24 records per day that is every 7th call.
        if (countSinceLastWeekRecord == recordsPerDay / 4)
        {
            countSinceLastWeekRecord = 0;
            float daySampleSum = 0f;
            foreach (float productivityFactorDayHistory in productivityFactorDayHistories)
            {
                daySampleSum += productivityFactorDayHistory;
            }
            // Divides by recordsPerDay, not the queue length, so a partly filled day queue gives a
            // lower value.
            lastWeekProductivityFactor = daySampleSum / recordsPerDay;
            productivityFactorWeekHistories.Enqueue(lastWeekProductivityFactor);
            productivityFactorAllTimeHistories.Enqueue(lastWeekProductivityFactor);
            if (productivityFactorWeekHistories.Count > 28)
            {
                productivityFactorWeekHistories.Dequeue();
            }
        }
        else
        {
            countSinceLastWeekRecord++;
        }
        // Next sample comes 30 / recordsPerDay later, e.g. 1.25 for 24 records per day.
        building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_RESEARCH_RECORD_RATE, 30f / recordsPerDay);
    }

    /// <summary>
    /// The write order here is the save format; Deserialise reads the fields in the same order.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(state, buffer, offset);
        offset = DataEncoder.Encode(techId, buffer, offset);
        offset = DataEncoder.EncodeList(runningCosts, buffer, offset);
        offset = DataEncoder.Encode(completedCostCount, buffer, offset);
        offset = DataEncoder.EncodeEntities(workingUnits, buffer, offset);
        offset = DataEncoder.EncodeList(idlePeriods, buffer, offset);
        offset = DataEncoder.Encode(totalProductivityFactor, buffer, offset);
        offset = DataEncoder.Encode(lastDayProductivityFactor, buffer, offset);
        offset = DataEncoder.Encode(lastWeekProductivityFactor, buffer, offset);
        offset = DataEncoder.Encode(productivityFactorDayHistories, buffer, offset);
        offset = DataEncoder.Encode(productivityFactorWeekHistories, buffer, offset);
        offset = DataEncoder.Encode(countSinceLastWeekRecord, buffer, offset);
        offset = DataEncoder.Encode(productivityFactorAllTimeHistories, buffer, offset);
        offset = DataEncoder.Encode(lastItemTypeIdConsumed, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Older saves lack some fields: state is read only from bundle version 248, the
        // productivity fields from 197 and the last consumed type from 266; otherwise the field
        // defaults stay.
        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.Decode(out state, buffer, offset);
        }
        offset = DataEncoder.Decode(out techId, buffer, offset);
        offset = DataEncoder.DecodeList(out runningCosts, buffer, offset);
        offset = DataEncoder.Decode(out completedCostCount, buffer, offset);
        // Only unit UIds are read here; OnPostDeserialise turns them back into units once entities
        // can be looked up.
        offset = DataEncoder.DecodeEntities(out ppWorkingUnitsUIds, buffer, offset);
        if (Game.instance.currentBundleVersion >= 197)
        {
            offset = DataEncoder.DecodeList(out idlePeriods, buffer, offset);
            offset = DataEncoder.Decode(out totalProductivityFactor, buffer, offset);
            offset = DataEncoder.Decode(out lastDayProductivityFactor, buffer, offset);
            offset = DataEncoder.Decode(out lastWeekProductivityFactor, buffer, offset);
            offset = DataEncoder.Decode(out productivityFactorDayHistories, buffer, offset);
            offset = DataEncoder.Decode(out productivityFactorWeekHistories, buffer, offset);
            offset = DataEncoder.Decode(out countSinceLastWeekRecord, buffer, offset);
            offset = DataEncoder.Decode(out productivityFactorAllTimeHistories, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 266)
        {
            offset = DataEncoder.Decode(out lastItemTypeIdConsumed, buffer, offset);
        }
        return offset;
    }

    /// <summary>
    /// Stages of the item cycle driven by OnIdleUnit and the worker callbacks.
    /// </summary>
    public enum State
    {
        IDLE,
        PREPARING,
        PREPARED,
        PROCESSING
    }
}
