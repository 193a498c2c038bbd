/*
 * Tracks a building's fuel reserve in game ticks and keeps the owner's fuel demands and
 * consumption stats in line with the fuel that the building's current age requires. Fuel moves in
 * two steps. First an idle utility unit fetches a fuel item from incoming storage into production
 * incoming storage (TrySupplyFuel). Then an idle worker consumes it there (TryAddFuel, AddFuel),
 * which adds ticks to availableProcessTicks. A process is announced with
 * SetProspectiveProcessTicksAndCheckFuel, begun with StartProcess and ended with CompleteProcess
 * or Cancel, the only methods that subtract elapsed ticks from the reserve. The fuel is either one
 * item type or, when that type is _NONE, an item category, and the code checks the item type
 * before the category.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingFuelConsumptionData : EntityDataComponent
{
    #region Variables.
    /// <summary>
    /// Index into the current age's fuelRequirements list that picks this building's fuel option;
    /// GetCurrentFuelType indexes with it, so it has to be in range for whatever age GetInfo reads.
    /// </summary>
    public int typeIndex;
    /// <summary>
    /// Only written and read by Serialise and Deserialise in this class.
    /// </summary>
    public bool lastCheckConsumptionAvailable;

    public int availableProcessTicks;  //The amount of time that the current fuel will power anything. (in game ticks).
    /// <summary>
    /// StartProcess sets it, and CompleteProcess and Cancel put it back to -1; GetCurrentPercentage
    /// uses -1 to tell a running process from a pending one.
    /// </summary>
    public int startProcessTick = -1;       //The startTick of the current process consuming this fuel (-1 if not active).
    public int endProcessTick;             //The endTick of the current process consuming this fuel (unused if startProcessTick is -1).
    /// <summary>
    /// Set by SetProspectiveProcessTicksAndCheckFuel and zeroed by CompleteProcess; while it is 0,
    /// NeedsFuelToStartProcess returns false, so no fuel is fetched.
    /// </summary>
    public int prospectiveProcessTicks;    //The processTick of the current prospective process consuming this fuel (0 if not active).

    /// <summary>
    /// Raised at the end of Upgrade, after stats, stored items and demands have been switched over.
    /// </summary>
    public event System.Action<BuildingFuelConsumptionData> onUpgraded;
    /// <summary>
    /// Raised by AddFuel, SetProspectiveProcessTicksAndCheckFuel, StartProcess and CompleteProcess;
    /// Cancel changes the reserve without raising it.
    /// </summary>
    public event System.Action<BuildingFuelConsumptionData> onAmountChanged;

    /// <summary>
    /// Assigned from the entity in OnCreation and OnPostDeserialise; almost every method
    /// dereferences it, so one of those has to run first.
    /// </summary>
    public Building building;
    /// <summary>
    /// Tag put on every demand and consumption stat this component creates; it is saved with the
    /// data, so a loaded building keeps its Research or Fuel tag.
    /// </summary>
    public ItemDemandBase.SourceType customSourceType = ItemDemandBase.SourceType.Fuel;

    /// <summary>
    /// Fuel the registered stats and demands were made for; OnPostDeserialise and Upgrade compare
    /// it with GetCurrentFuelType to know what to remove before adding the new one.
    /// </summary>
    public ItemID currentItemTypeId;
    public Item.Category currentItemCategory;
    #endregion

    #region Getters / Setters.
    #endregion

    #region Virtual / abstract functions.
    #endregion

    public BuildingFuelConsumptionData()
    {
        typeId = EntityDataComponent.TypeID.Building_Fuel_Consumption;
    }

    /// <summary>
    /// Reads this component's settings for building.age, so the result follows the building's
    /// current age.
    /// </summary>
    public BuildingFuelConsumptionDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingFuelConsumptionDataInfo>(building.age, TypeID.Building_Fuel_Consumption);
    }

    /// <summary>
    /// Same lookup for the age after the current one, so the next age's fuel needs can be read
    /// before an upgrade.
    /// </summary>
    public BuildingFuelConsumptionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingFuelConsumptionDataInfo>(building.age.ToNextAge(), TypeID.Building_Fuel_Consumption);
    }
    
    /// <summary>
    /// Captures the current age's fuel, picks the source type, then registers the consumption stat.
    /// </summary>
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        building = entity as Building;

        #region Setup Existing Consumption Types.
        currentItemTypeId = GetCurrentFuelType().itemTypeId;
        currentItemCategory = GetCurrentFuelType().itemCategory;

        // Buildings with tech research data report their fuel use under the research source type, so
        // demand and stats stay apart from ordinary fuel.
        customSourceType = building.techResearchData != null ? ItemDemandBase.SourceType.Research : ItemDemandBase.SourceType.Fuel;

        // Has to come after the assignments above: it picks item type or category from the fields
        // just set and tags the stat with customSourceType.
        AddConsumptionStat();
        #endregion
    }

    /// <summary>
    /// After a load, the saved fuel fields may no longer match the fuel that the building's info
    /// lists for its age; when they differ, the consumption stats are swapped over.
    /// </summary>
    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        building = entity as Building;

        #region Update Existing Consumption Types.
        ItemID currentFuelTypeId = GetCurrentFuelType().itemTypeId;
        Item.Category currentFuelItemCategory = GetCurrentFuelType().itemCategory;

        //If old fuel type doesn't match new fuel type...
        if(currentFuelTypeId != currentItemTypeId || currentFuelItemCategory != currentItemCategory)
        {
            // The old stats are removed under both the item type and the category, since either
            // may have been registered.
            building.OnRemoveConsumptionStats(customSourceType, currentItemTypeId);

            building.OnRemoveConsumptionStats(customSourceType, currentItemCategory);

            // The new fuel is adopted before re-adding, so the new stat and later demands use it.
            currentItemTypeId = currentFuelTypeId;
            currentItemCategory = currentFuelItemCategory;

            // As in AddConsumptionStat, a set item type takes priority over the category, and no
            // stat is added when both are _NONE.
            if(currentItemTypeId != ItemID._NONE)
            {
                building.OnAddConsumptionStat(new ItemConsumptionStat()
                {
                    sourceType = customSourceType,
                    itemTypeId = currentItemTypeId,
                    building = building,
                    consumptionRate = GetInfo().fuelRequirements[0].usageRatePerDay,
                    amountRequired = 1
                });
            }
            else if(currentItemCategory != Item.Category._NONE)
            {
                building.OnAddConsumptionStat(new ItemConsumptionStat()
                {
                    sourceType = customSourceType,
                    itemCategory = currentItemCategory,
                    building = building,
                    consumptionRate = GetInfo().fuelRequirements[0].usageRatePerDay,
                    amountRequired = 1
                });
            }
        }
        #endregion
    }

    /// <summary>
    /// Registers one consumption stat for the current fuel: by item type when one is set, otherwise
    /// by category, and nothing when both are _NONE. The stat uses usageRatePerDay from the first
    /// fuel requirement and an amountRequired of 1.
    /// </summary>
    public void AddConsumptionStat()
    {
        if (currentItemTypeId != ItemID._NONE)
        {
            building.OnAddConsumptionStat(new ItemConsumptionStat()
            {
                sourceType = customSourceType,
                itemTypeId = currentItemTypeId,
                building = building,
                consumptionRate = GetInfo().fuelRequirements[0].usageRatePerDay,
                amountRequired = 1
            });
        }
        else if (currentItemCategory != Item.Category._NONE)
        {
            building.OnAddConsumptionStat(new ItemConsumptionStat()
            {
                sourceType = customSourceType,
                itemCategory = currentItemCategory,
                building = building,
                consumptionRate = GetInfo().fuelRequirements[0].usageRatePerDay,
                amountRequired = 1
            });
        }
    }

    /// <summary>
    /// Moves the building to the fuel GetInfo now reports. It clears demands and old stats,
    /// registers the new stat and lets the owner finalise the change. It then destroys stored fuel
    /// of the old kind, clears the destination of inbound items of that kind, raises fresh demands
    /// and fires onUpgraded.
    /// </summary>
    public void Upgrade()
    {
        // The old values are kept because the fields are overwritten twice below, and they are
        // still needed to remove stats and purge items.
        ItemID oldItemTypeId = currentItemTypeId;
        Item.Category oldItemCategory = currentItemCategory;

        //Negate these so that we don't remove the fuel stuff we added.
        currentItemTypeId = ItemID._NONE;
        currentItemCategory = Item.Category._NONE;
        // Both fields were just set to _NONE, so this holds unless the old fuel was _NONE for
        // both; in that case the owner's demands for the building are removed.
        if (currentItemTypeId != oldItemTypeId || currentItemCategory != oldItemCategory)
        {
            building.ownerData.owner.RemoveItemDemands(building);
        }

        // Stats are removed under the same key they were added with: item type if set, else
        // category.
        if (oldItemTypeId != ItemID._NONE)
        {
            building.OnRemoveConsumptionStats(customSourceType, oldItemTypeId);
        }
        else if (oldItemCategory != Item.Category._NONE)
        {
            building.OnRemoveConsumptionStats(customSourceType, oldItemCategory);
        }

        // Reads the new fuel from the info; the two add branches below match AddConsumptionStat.
        currentItemTypeId = GetCurrentFuelType().itemTypeId;
        currentItemCategory = GetCurrentFuelType().itemCategory;
        if (currentItemTypeId != ItemID._NONE)
        {
            building.OnAddConsumptionStat(new ItemConsumptionStat
            {
                sourceType = customSourceType,
                itemTypeId = currentItemTypeId,
                building = building,
                consumptionRate = GetInfo().fuelRequirements[0].usageRatePerDay,
                amountRequired = 1
            });
        }
        else if (currentItemCategory != Item.Category._NONE)
        {
            building.OnAddConsumptionStat(new ItemConsumptionStat
            {
                sourceType = customSourceType,
                itemCategory = currentItemCategory,
                building = building,
                consumptionRate = GetInfo().fuelRequirements[0].usageRatePerDay,
                amountRequired = 1
            });
        }

        // Runs once, after the old stat is removed and the new one added, and before items are
        // purged and demands raised again.
        building.ownerData.owner.FinaliseConsumptionChanges();

        // Pooled list from ReusableData, handed back by ReusableData.Release after both branches.
        List<Item> items = ReusableData.GetItemList();
        // Item type changed: stored items of the old type are destroyed, and inbound ones of that
        // type lose their destination.
        if (oldItemTypeId != currentItemTypeId)
        {
            building.incomingStorageData.GetAllStoredItems(items);
            int i = items.Count;
            // Counts down from items.Count - 1 to 0 through the post-decrement in the condition.
            while (i-- > 0)
            {
                if (items[i].typeId == oldItemTypeId)
                {
                    Game.instance.DestroyItem(building.ownerData.owner, items[i]);
                }
            }

            // Emptied so the destined-items query starts from an empty list.
            items.Clear();

            building.incomingStorageData.GetAllDestinedItems(items);
            i = items.Count;
            while (i-- > 0)
            {
                if (items[i].typeId == oldItemTypeId)
                {
                    // Items still on their way are not destroyed; only their destination building
                    // is cleared.
                    items[i].ClearDestinationBuilding();
                }
            }
        }
        else if (oldItemCategory != currentItemCategory)
        {
            // Category changed while the item type did not: the same purge, matched by category.
            items.Clear();

            building.incomingStorageData.GetAllStoredItems(items);
            int i = items.Count;
            while (i-- > 0)
            {
                if (items[i].category == oldItemCategory)
                {
                    Game.instance.DestroyItem(building.ownerData.owner, items[i]);
                }
            }

            items.Clear();

            building.incomingStorageData.GetAllDestinedItems(items);
            i = items.Count;
            while (i-- > 0)
            {
                if (items[i].category == oldItemCategory)
                {
                    items[i].ClearDestinationBuilding();
                }
            }
        }
        ReusableData.Release(items);

        // Raises demands for the new fuel now that the old demands are gone.
        CheckFuelDemands();

        if (onUpgraded != null)
            onUpgraded(this);
    }

    /// <summary>
    /// Returns the requirement at typeIndex in the current age's list.
    /// </summary>
    public BuildingFuelConsumptionRequirement GetCurrentFuelType()
    {
        return GetInfo().fuelRequirements[typeIndex];
    }

    /// <summary>
    /// Returns true only when TrySupplyFuel gave the unit a fetch job.
    /// </summary>
    public bool OnIdleUtilityUnit(Unit unit)
    {
        if (TrySupplyFuel(unit))
            return true;
        return false;
    }

    /// <summary>
    /// Consumes at most one fuel item waiting in production storage and returns false in every
    /// case.
    /// </summary>
    public bool OnIdleWorkerUnit(Unit unit)
    {
        TryAddFuel(unit);
        return false;
    }

    /// <summary>
    /// Three checks come first: fuel is needed for the pending process, an idle worker is there to
    /// load it, and no current fuel item is already waiting in production storage. When they pass,
    /// an unassigned stored fuel item is allocated to production storage before the unit is sent to
    /// fetch it.
    /// </summary>
    bool TrySupplyFuel(Unit unit)
    {
        if (NeedsFuelToStartProcess() == false)
            return false;
        if (building.HasIdleWorkerUnit() == false)
            return false;
        if (building.productionIncomingStorageData.GetAmountOfItem(currentItemTypeId) > 0)
            return false;

        Item item = null;
        if(currentItemTypeId != ItemID._NONE)
        {
            if (building.incomingStorageData.TryFindUnassignedStoredItem(currentItemTypeId, out item) == true)
            {
                building.productionIncomingStorageData.AllocateItem(item);
                unit.FetchItem(item);
                return true;
            }

            // When ENERGY_L2 is needed and none is stored, a stored ENERGY_L1 item is fetched
            // instead.
            if (currentItemTypeId == ItemID.ENERGY_L2 && building.incomingStorageData.TryFindUnassignedStoredItem(ItemID.ENERGY_L1, out item) == true)
            {
                building.productionIncomingStorageData.AllocateItem(item);
                unit.FetchItem(item);
                return true;
            }
        }
        else if(currentItemCategory != Item.Category._NONE)
        {
            if (building.incomingStorageData.TryFindUnassignedStoredItem(GetCurrentFuelType().itemCategory, out item) == true)
            {
                building.productionIncomingStorageData.AllocateItem(item);
                unit.FetchItem(item);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Burns at most one unassigned fuel item already in production storage; the worker event is
    /// added whether or not one was found.
    /// </summary>
    bool TryAddFuel(Unit unit)
    {
        Item item = null;
        if(currentItemTypeId != ItemID._NONE)
        {
            // The exact type is tried first; the else-if branches fall back to ENERGY_L1 for
            // ENERGY_L2 and to ENERGY_L2 for ENERGY_L3.
            if (building.productionIncomingStorageData.TryFindUnassignedStoredItem(GetCurrentFuelType().itemTypeId, out item))
            {
                AddFuel(item);
            }
            else if (GetCurrentFuelType().itemTypeId == ItemID.ENERGY_L2 && building.productionIncomingStorageData.TryFindUnassignedStoredItem(ItemID.ENERGY_L1, out item))
            {
                AddFuel(item);
            }
            else if (GetCurrentFuelType().itemTypeId == ItemID.ENERGY_L3 && building.productionIncomingStorageData.TryFindUnassignedStoredItem(ItemID.ENERGY_L2, out item))
            {
                AddFuel(item);
            }
        }
        else if(currentItemCategory != Item.Category._NONE)
        {
            if (building.productionIncomingStorageData.TryFindUnassignedStoredItem(GetCurrentFuelType().itemCategory, out item))
            {
                AddFuel(item);
            }
        }

        unit.AddEvent(EntityEvent.Type.UnitOnWorkerBuildingFuelUpdated);

        return false;
    }

    /// <summary>
    /// Adds one item's worth of ticks. The amount comes from the current fuel's rate, not from the
    /// item passed in, so a substituted item adds the same ticks.
    /// </summary>
    void AddFuel(Item item)
    {
        // A negative reserve is reset to 0 first, so the new fuel is not spent paying it off.
        if(availableProcessTicks < 0)
        {
            availableProcessTicks = 0;
        }

        //The reserve is the amount of ticks that you can run at 100% capacity on the current fuel type.
        //It runs for a specific amount of time.
        int processTicks = Mathf.FloorToInt((1f / (GetCurrentFuelType().usageRatePerDay) * NumberExtensions.dayTicks));

        // processTicks is one day's ticks divided by usageRatePerDay, floored; at a rate of 4 per
        // day, each item adds a quarter of a day's ticks.
        availableProcessTicks += processTicks;

        // Needs the building to have a worker unit; TryAddFuel reaches here from an idle worker.
        building.GetWorkerUnit().AddEvent(EntityEvent.Type.UnitEnergySupplied);

        (entity as Building).ConsumeItem(item);

        // Consuming the item lowers the stored fuel count, so demands are topped up again.
        CheckFuelDemands();

        if (onAmountChanged != null)
            onAmountChanged(this);
    }

    /// <summary>
    /// True while a process length has been announced and not yet completed.
    /// </summary>
    public bool HasProspectiveJob()
    {
        return prospectiveProcessTicks > 0;
    }

    /// <summary>
    /// Only records the length and fires onAmountChanged; callers check fuel through
    /// NeedsFuelToStartProcess or CanStartProcess.
    /// </summary>
    public void SetProspectiveProcessTicksAndCheckFuel(int newTargetProcessTicks)
    {
        prospectiveProcessTicks = newTargetProcessTicks;

        if (onAmountChanged != null)
            onAmountChanged(this);
    }

    /// <summary>
    /// Fuel demands are shown only when a worker could load fuel and the reserve is short for the
    /// pending process.
    /// </summary>
    public bool ShouldShowFuelDemands()
    {
        return building.HasIdleWorkerUnit() && NeedsFuelToStartProcess();
    }

    /// <summary>
    /// False when no process is pending; otherwise true when the reserve cannot cover it.
    /// </summary>
    public bool NeedsFuelToStartProcess()
    {
        if (prospectiveProcessTicks <= 0)
            return false;

        return !CanStartProcess(prospectiveProcessTicks);
    }

    /// <summary>
    /// The reserve has to be strictly larger than the length: with 300 ticks left, a 300-tick
    /// process cannot start but a 299-tick one can, and lengths of zero or less never start.
    /// </summary>
    public bool CanStartProcess(int processTicks)
    {
        return processTicks > 0 && availableProcessTicks > processTicks;
    }

    /// <summary>
    /// The end tick is the start tick plus the pending length; the reserve is not reduced until
    /// CompleteProcess or Cancel.
    /// </summary>
    public void StartProcess()
    {
        startProcessTick = Game.instance.gameTick;
        endProcessTick = startProcessTick + prospectiveProcessTicks;

        if (onAmountChanged != null)
            onAmountChanged(this);
    }

    /// <summary>
    /// Deducts the ticks that actually passed since StartProcess, not the planned length, and
    /// clamps at 0: a reserve of 1000, started at tick 500 and completed at 800, leaves 700.
    /// Zeroing prospectiveProcessTicks stops fuel requests until the next process is announced.
    /// </summary>
    public void CompleteProcess()
    {
        availableProcessTicks -= Game.instance.gameTick - startProcessTick;
        if(availableProcessTicks < 0)
        {
            availableProcessTicks = 0;
        }
        startProcessTick = -1;
        prospectiveProcessTicks = 0;

        if (onAmountChanged != null)
            onAmountChanged(this);
    }

    /// <summary>
    /// Fraction of the running process that has passed: started at 100, ending at 300, at tick 200
    /// it gives 0.5; past the end tick it goes above 1.
    /// </summary>
    public float GetProgress()
    {
        return (Game.instance.gameTick - startProcessTick) / (float)(endProcessTick - startProcessTick);
    }

    /// <summary>
    /// Gives how many process lengths the reserve covers, using the running process's length when
    /// one is active, otherwise the pending length.
    /// </summary>
    public float GetCurrentPercentage()
    {
        int processTicks = prospectiveProcessTicks;
        if (startProcessTick > -1)
            processTicks = endProcessTick - startProcessTick;

        //It can be negative if ticketCost is negative for fuel consumptions!
        //This is intentional.
        if (processTicks <= 0)
            return -1000.0f;

        // The reserve only drops when a process ends, so the running process's progress is
        // subtracted here: a reserve of 600 with a 300-tick process half done gives 600/300 - 0.5
        // = 1.5.
        return availableProcessTicks / (float)processTicks - (startProcessTick > -1 ? GetProgress() : 0f);
    }

    /// <summary>
    /// Keeps the current fuel's open demands plus stored items at four, raising one demand at a
    /// time.
    /// </summary>
    public void CheckFuelDemands()
    {
        // No fuel is requested while production is switched off or the building is being
        // deconstructed; a building without production data carries on.
        if (building.productionData != null && !building.productionData.isEnabled)
            return;

        if (building.IsUnderDeconstruction())
            return;

        if(currentItemTypeId != ItemID._NONE)
        {
            // Free incoming slots, less those already promised to production demands.
            int availableIncomingStorageSpace = building.incomingStorageData.GetSpacesAvailable() - building.GetItemDemandCount(ItemDemandBase.SourceType.Production);
            // Open fuel demands plus fuel already in incoming storage; with 1 demand and 1 stored
            // item, 2 more demands are raised if at least 2 slots are free.
            int fuelDemand = building.GetItemDemandCountForItem(currentItemTypeId, customSourceType) + building.incomingStorageData.GetAmountOfItem(currentItemTypeId);
            int fuelDemandRemaining = 4 - fuelDemand;

            // Stops at four in total or when space runs out; if the count is already four or more,
            // nothing is raised and nothing is withdrawn.
            while (fuelDemandRemaining > 0 && (availableIncomingStorageSpace > 0 && fuelDemand < 4))
            {
                building.ownerData.owner.DemandItem(building, currentItemTypeId, 1, customSourceType);
                availableIncomingStorageSpace--;
                fuelDemandRemaining--;
                fuelDemand++;
            }
        }
        else if(currentItemCategory != Item.Category._NONE)
        {
            // The same top-up for category fuel, counting category demands and stored items of
            // that category.
            int availableIncomingStorageSpace = building.incomingStorageData.GetSpacesAvailable() - building.GetItemDemandCount(ItemDemandBase.SourceType.Production);
            int fuelDemand = building.GetItemCategoryDemandCountForCategory(currentItemCategory, customSourceType) + building.incomingStorageData.GetAmountOfItem(currentItemCategory);
            int fuelDemandRemaining = 4 - fuelDemand;

            while (fuelDemandRemaining > 0 && (availableIncomingStorageSpace > 0 && fuelDemand < 4))
            {
                building.ownerData.owner.DemandCategoryItem(building, currentItemCategory, 1, customSourceType);
                availableIncomingStorageSpace--;
                fuelDemandRemaining--;
                fuelDemand++;
            }
        }
    }

    /// <summary>
    /// Stops any running process, charging the reserve for the ticks it ran, and withdraws the
    /// building's item and category demands under its source type. There is no clamp here, so the
    /// reserve can go negative; AddFuel resets it to 0 before adding.
    /// </summary>
    public void Cancel()
    {
        if (startProcessTick > -1)
        {
            availableProcessTicks -= Game.instance.gameTick - startProcessTick;
        }

        startProcessTick = -1;
        endProcessTick = -1;

        building.ownerData.owner.RemoveItemDemands(customSourceType, building);
        building.ownerData.owner.RemoveItemCategoryDemands(customSourceType, building);
    }

    #region Serialising / Deserialising.
    /// <summary>
    /// Debug text; it reads building.productionData.state.
    /// </summary>
    public override string ToString()
    {
        return ReusableData.FormatString("state:{0}, sPT:{1}, ePT:{2}, prT:{3}", building.productionData.state.ToString(), startProcessTick, endProcessTick, prospectiveProcessTicks);
    }

    /// <summary>
    /// Field order here has to match Deserialise; the base component's data is written after these
    /// fields.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(typeIndex, buffer, offset);
        offset = DataEncoder.Encode(customSourceType, buffer, offset);

        offset = DataEncoder.Encode(currentItemTypeId, buffer, offset);
        offset = DataEncoder.Encode(currentItemCategory, buffer, offset);

        offset = DataEncoder.Encode(availableProcessTicks, buffer, offset);
        
        offset = DataEncoder.Encode(startProcessTick, buffer, offset);
        offset = DataEncoder.Encode(endProcessTick, buffer, offset);
        offset = DataEncoder.Encode(prospectiveProcessTicks, buffer, offset);
        offset = DataEncoder.Encode(lastCheckConsumptionAvailable, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// customSourceType is read only for bundle version 299 and later; older data keeps the field's
    /// current value, which is Fuel on a new object.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out typeIndex, buffer, offset);
        if (Game.instance.currentBundleVersion >= 299)
            offset = DataEncoder.Decode(out customSourceType, buffer, offset);

        offset = DataEncoder.Decode(out currentItemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out currentItemCategory, buffer, offset);

        offset = DataEncoder.Decode(out availableProcessTicks, buffer, offset);

        offset = DataEncoder.Decode(out startProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out endProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out prospectiveProcessTicks, buffer, offset);
        offset = DataEncoder.Decode(out lastCheckConsumptionAvailable, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
    #endregion
}
