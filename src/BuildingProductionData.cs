/*
 * Runs one building's production cycle and keeps its production statistics. OnCreation and
 * OnUpgrade copy requirements and produced item stack groups from the age-specific info.
 * UpdateProductionRates and AddConsumptionRates turn those into per-item rates, and the owner is
 * notified through OnAddProductionData and OnRemoveProductionData. Idle units drive a state
 * machine through OnIdleUnit: IDLE, then PREPARING in TryPrepareProduction, then PROCESSING once a
 * worker reaches work and consumes the staged inputs, then IDLE again when
 * OnCompleteWorkerProcessing spawns the output. Rate recording and the daily productivity factor
 * reschedule themselves through the building's timestamp data, and Serialise and Deserialise must
 * read and write fields in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The building property is assigned only in OnCreation and OnPostDeserialise. GetInfo and the
/// methods that touch storage or the owner dereference it, so one of those two must run before
/// anything else is called.
/// </summary>
public class BuildingProductionData : EntityDataComponent, IBuildingEntityDataComponent
{
    /// <summary>
    /// The cycle driven by this class goes IDLE, then PREPARING (inputs are allocated to production
    /// incoming storage), then PROCESSING (a worker is at work), then back to IDLE.
    /// </summary>
    public enum State
    {
        UNDER_CONSTRUCTION,
        IDLE,
        PREPARING,
        PREPARED,
        PROCESSING,
    }

    /// <summary>
    /// Cast from the owning entity, and used for info lookup, storages, owner and timestamps
    /// throughout.
    /// </summary>
    public Building building { get; private set; }

    public State state;

    private int startedProcessingTick;
    private int completionProcessingTick;

    /// <summary>
    /// When false, TryPrepareProduction, OnIdleUnit's preparation branch and
    /// CheckProductionItemNeeds do nothing, and UpdateProductionRates writes zero rates. Change it
    /// through UpdateEnabled so production is also cancelled or resumed.
    /// </summary>
    public bool isEnabled = true;
    /// <summary>
    /// When true, TryPrepareProduction may start a cycle even though no produced group fits in
    /// outgoing storage.
    /// </summary>
    public bool isClearanceModeEnabled = false;

    /// <summary>
    /// Split between the first two produced groups, from 0 (only group 0) to 100 (only group 1).
    /// UpdateProductionRates and GetNextItemStackGroupToProduce react only to 0, 25, 50, 75 and
    /// 100. It is serialised as a single byte, and OnPostDeserialise resets values above 100.
    /// </summary>
    public int productionBalance = 50;

    /// <summary>
    /// Per-instance clones of the info's requirements, so that mine code can replace them without
    /// touching the shared info.
    /// </summary>
    public List<BuildingProductionRequirement> itemRequirements = new List<BuildingProductionRequirement>();
    /// <summary>
    /// Per-instance clones of the info's groups; mines rewrite the stacks' item types here. The
    /// order matters, because balance logic treats index 0 and index 1 differently.
    /// </summary>
    public List<ItemStackGroup> itemStackGroupsProduced = new List<ItemStackGroup>();
    /// <summary>
    /// Ids of recently produced groups, newest last, capped at five entries by
    /// OnCompleteWorkerProcessing.
    /// </summary>
    private List<int> recentProductionItemStackIdHistory = new List<int>();

    /// <summary>
    /// One queue per produced item type, created whenever a produced type is added and written out
    /// by Serialise.
    /// </summary>
    private Dictionary<ItemID, Queue<ItemDestinationHistory>> itemDestinationHistories = new Dictionary<ItemID, Queue<ItemDestinationHistory>>(ItemIDComparer.instance);

    /// <summary>
    /// Call counters for RecordProductionRate: a week record is taken when this reaches 7, and a
    /// month record when the other counter reaches 28.
    /// </summary>
    private int countSinceLastWeekRecord;
    private int countSinceLastMonthRecord;

    /// <summary>
    /// Per-game-day rate for each produced item type. RecordProductionRate samples it into the day
    /// history queues.
    /// </summary>
    public Dictionary<ItemID, float> optimalItemProductionRates = new Dictionary<ItemID, float>(ItemIDComparer.instance);
    /// <summary>
    /// Day queues hold at most buildingProductionRecordsPerDay samples, week queues hold 7 and
    /// month queues hold 28.
    /// </summary>
    public Dictionary<ItemID, Queue<float>> optimalItemProductionRateDayHistories = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
    public Dictionary<ItemID, Queue<float>> optimalItemProductionRateWeekHistories = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
    public Dictionary<ItemID, Queue<float>> optimalItemProductionRateMonthHistories = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
    /// <summary>
    /// One entry per category; when two produced items share a category, the last one written by
    /// UpdateProductionRates wins.
    /// </summary>
    public Dictionary<Item.Category, float> optimalItemCategoryProductionRates = new Dictionary<Item.Category, float>(ItemCategoryComparer.instance);
    public Dictionary<Item.Category, Queue<float>> optimalItemCategoryProductionRateDayHistories = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);
    /// <summary>
    /// Rates measured from real cycles in RecordItemProductionComplete. While present, they replace
    /// the computed rate for that item in UpdateProductionRates.
    /// </summary>
    protected Dictionary<ItemID, float> customOptimalItemProductionRates = new Dictionary<ItemID, float>(ItemIDComparer.instance);
    /// <summary>
    /// Selects which natural resource a mine works; it is turned into an item type through the
    /// codex.
    /// </summary>
    public NaturalResourceID targetNaturalResourceTypeId = NaturalResourceID._NONE;
    /// <summary>
    /// Stays 0 until the first RecordProductionStart, and is then never overwritten.
    /// </summary>
    private int firstProductionStartTick;
    /// <summary>
    /// Tick of the latest RecordProductionStart, used to measure cycle length.
    /// </summary>
    private int workerStartedTick;
    /// <summary>
    /// Set by UpdateProductivity to 1 minus the idle fraction of the last day.
    /// </summary>
    public float lastDayProductivityFactor;
    public float lastPositiveProductivityRate;
    /// <summary>
    /// Week and month queues of daily factors, capped at 7 and 28 entries and averaged by
    /// GetProductivityFactor.
    /// </summary>
    public Queue<float> lastWeekProductivityFactors = new Queue<float>();
    public Queue<float> lastMonthProductivityFactors = new Queue<float>();
    /// <summary>
    /// Stays -1 until StartProductivityCheck, and is used by UpdateProductivity to shorten the
    /// window for a building that started recently.
    /// </summary>
    private int startProductivityTick = -1;
    /// <summary>
    /// Intervals in which both worker and utility units were idle. An endTick of -1 marks the open,
    /// still-running period.
    /// </summary>
    private List<BuildingIdlePeriod> idlePeriods = new List<BuildingIdlePeriod>();

    /// <summary>
    /// Chosen by TryPrepareProduction and cleared after its items are spawned. When it is null at
    /// completion, no items are created.
    /// </summary>
    public ItemStackGroup itemStackGroupInProduction;
    /// <summary>
    /// Scratch list refilled on every HasRoomToStartNextProduction call.
    /// </summary>
    private List<ItemStackGroup> nextItemStackGroupsToProduce = new List<ItemStackGroup>();

    /// <summary>
    /// In staggered mode, one running cost per requirement. A non-empty list means staggered
    /// production is under way.
    /// </summary>
    public List<RunningCost> staggeredRunningCosts = new List<RunningCost>();
    /// <summary>
    /// Number of completed worker passes in the current staggered cycle; output is spawned when
    /// this equals the total.
    /// </summary>
    private int staggeredCompletedCostCount;
    /// <summary>
    /// Cached total of the running costs, where -1 means not yet computed; it is reset on every
    /// staggered restart.
    /// </summary>
    private int staggeredTotalAmount = -1;
    private List<Unit> staggeredWorkingUnits = new List<Unit>();

    /// <summary>
    /// Compared with the building's age at completion, so that an upgrade during processing
    /// schedules a post-upgrade check.
    /// </summary>
    private Age buildingAgeAtStartOfProcessing = Age._NONE;

    /// <summary>
    /// Starts true, so the first CheckProductionIdle that finds busy units calls
    /// OnWorkerEndIdlePeriod, which returns early on an empty list.
    /// </summary>
    private bool isCurrentlyIdle = true;

    // Menu
    public event Action<bool> onProductionStateUpdated;
    /// <summary>
    /// UI notifications; the state event carries IsPreparedEnabled, so it reflects pending
    /// multiplayer commands rather than only isEnabled.
    /// </summary>
    public event Action<bool> onProductionClearanceModeUpdated;
    public event Action<int> onProductionBalanceUpdated;
    public event Action<NaturalResourceID> onTargetNaturalResourceChanged;
    public event Action<FloraID> onFloraTypeIdChanged;

    // Multiplayer locking
    private List<ChangeBuildingProductionStateUserCommand> mpPreparedChangeProductionStateCommands;

    /// <summary>
    /// The type id lets the entity look this component up as Building_Production.
    /// </summary>
    public BuildingProductionData()
    {
        typeId = EntityDataComponent.TypeID.Building_Production;
    }

    /// <summary>
    /// Looks up the info for the building's current age, so its result changes after an upgrade.
    /// </summary>
    public virtual BuildingProductionDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionDataInfo>(building.age, EntityDataComponent.TypeID.Building_Production);
    }

    /// <summary>
    /// Info for the age after the current one, for previewing an upgrade.
    /// </summary>
    public virtual BuildingProductionDataInfo GetUpgradeInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingProductionDataInfo>(building.age.ToNextAge(), EntityDataComponent.TypeID.Building_Production);
    }

    /// <summary>
    /// The order is significant: histories must exist before rates are recorded, and
    /// UpdateProductionRates must fill the LOGS rate before AddConsumptionRates reads it for tree
    /// requirements.
    /// </summary>
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        building = entity as Building;

        productionBalance = GetInfo().defaultProductionBalance;

        foreach (BuildingProductionRequirement requirement in GetInfo().itemRequirements)
        {
            itemRequirements.Add(requirement.Clone());
        }

        foreach (ItemStackGroup itemStackGroup in GetInfo().itemStackGroupsProduced)
        {
            // Each group is cloned even for tree planters, whose produced list stays empty,
            // because the clone still seeds the per-item history queues below.
            ItemStackGroup itemStackGroupClone = itemStackGroup.Clone();
            // Tree planters don't produce anything until they plant a sapling
            if (!building.typeId.IsTreePlanter())
            {
                itemStackGroupsProduced.Add(itemStackGroupClone);
            }

            for (int i = 0; i < itemStackGroupClone.stacks.Count; i++)
            {
                ItemID itemTypeId = itemStackGroupClone.stacks[i].itemTypeId;

                // So if the hut was built, we will set the target resource to something before the production rates are updated
                if (itemTypeId == ItemID._UNSPECIFIED_NATURAL_RESOURCE && building.typeId.IsMine())
                {
                    // Mines default to STONE, and the stack's item type is rewritten to the
                    // matching item so rates are never computed for the unspecified placeholder.
                    targetNaturalResourceTypeId = NaturalResourceID.STONE;
                    itemTypeId = itemStackGroupClone.stacks[i].itemTypeId = Game.instance.codex.GetItemByNaturalResourceId(targetNaturalResourceTypeId);
                }

                // Dictionary.Add throws on a duplicate key, so the same item type must not appear
                // in two produced stacks of the info.
                itemDestinationHistories.Add(itemTypeId, new Queue<ItemDestinationHistory>());
                optimalItemProductionRateDayHistories.Add(itemTypeId, new Queue<float>());
                optimalItemProductionRateWeekHistories.Add(itemTypeId, new Queue<float>());
                optimalItemProductionRateMonthHistories.Add(itemTypeId, new Queue<float>());
                Item.Category itemTypeCategory = itemTypeId.ToInfo().category;
                // Several items can share a category, hence the existence check, while per-item
                // queues are added unconditionally.
                if (!optimalItemCategoryProductionRateDayHistories.ContainsKey(itemTypeCategory))
                {
                    optimalItemCategoryProductionRateDayHistories.Add(itemTypeCategory, new Queue<float>());
                }
            }
        }

        UpdateProductionRates();
        AddConsumptionRates();

        buildingAgeAtStartOfProcessing = building.age;

        // Schedules the first rate record after 30 divided by the records per day; for example, 10
        // records per day gives 3.
        building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_PRODUCTION_RECORD_RATE, 30f / Game.instance.codex.playerInfo.buildingProductionRecordsPerDay);
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        building = entity as Building;

        // DecodeByte can yield up to 255, so values above 100 are caught here after loading.
        if (productionBalance > 100)
        {
            productionBalance = 50;
            // There was a game state error with the productionBalance value being a byte above 100 was attempted to be serialised so I just need to set this here and disable the building
            isEnabled = false;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // Destruction reuses the loss path so the owner's production registration and the rate
        // dictionaries are cleared once.
        OnLose();
    }

    public override void OnLose()
    {
        base.OnLose();

        // Buildings owned by Player.NO_ONE are not registered with an owner, so only other owners
        // are told to drop this building.
        if (building.ownerData.owner.gameId != Player.NO_ONE)
        {
            building.ownerData.owner.OnRemoveProductionData(building);
        }

        // Clearing the rates empties what RecordProductionRate and GetMainProductionRate report
        // afterwards.
        optimalItemProductionRates.Clear();
        optimalItemCategoryProductionRates.Clear();
        customOptimalItemProductionRates.Clear();
    }

    /// <summary>
    /// Plain assignment with no events or checks, used for every transition in this class.
    /// </summary>
    public void SetState(State newState)
    {
        state = newState;
    }

    /// <summary>
    /// Construction finishing, destruction starting and capture all reset the cycle to IDLE, so a
    /// new cycle has to be prepared from scratch.
    /// </summary>
    public virtual void OnConstructionComplete()
    {
        SetState(State.IDLE);
    }

    public void OnDestructionStart()
    {
        SetState(State.IDLE);
    }

    public void OnDestructionComplete()
    {

    }

    public void OnCaptured()
    {
        SetState(State.IDLE);
    }

    /// <summary>
    /// Rebuilds production data for the building's new age. It snapshots the consumed and produced
    /// types, reloads requirements and groups from the new info, drops statistics for types no
    /// longer produced, swaps consumption stats, re-registers with the owner, and then disposes of
    /// incoming inputs no longer needed. The owner unregistration comes first and the
    /// re-registration after rates are rebuilt, so the owner never sees a half-updated state.
    /// </summary>
    public virtual void OnUpgrade()
    {
        building.ownerData.owner.OnRemoveProductionData(building);

        // These sets capture the production consumption stats before they are replaced, so inputs
        // that the new age no longer uses can be found afterwards.
        HashSet<ItemID> previouslyConsumedItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
        HashSet<Item.Category> previouslyConsumedItemCategories = new HashSet<Item.Category>(ItemCategoryComparer.instance);
        if (building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Production))
        {
            foreach (KeyValuePair<ItemID, ItemConsumptionStat> kvp in building.itemConsumptionStatsDict[ItemDemandBase.SourceType.Production])
            {
                previouslyConsumedItemTypeIds.Add(kvp.Key);
            }
        }
        if (building.itemCategoryConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Production))
        {
            foreach (KeyValuePair<Item.Category, ItemConsumptionStat> kvp in building.itemCategoryConsumptionStatsDict[ItemDemandBase.SourceType.Production])
            {
                previouslyConsumedItemCategories.Add(kvp.Key);
            }
        }

        itemRequirements.Clear();
        foreach (BuildingProductionRequirement requirement in GetInfo().itemRequirements)
        {
            itemRequirements.Add(requirement.Clone());
        }

        // Every currently produced type goes into these sets; types that survive the rebuild are
        // removed below, leaving only dropped ones.
        HashSet<ItemID> previouslyProducedItemTypeIds = new HashSet<ItemID>(ItemIDComparer.instance);
        HashSet<Item.Category> previouslyProducedItemCategories = new HashSet<Item.Category>(ItemCategoryComparer.instance);
        foreach (KeyValuePair<ItemID, float> kvp in optimalItemProductionRates)
        {
            previouslyProducedItemTypeIds.Add(kvp.Key);
            previouslyProducedItemCategories.Add(kvp.Key.ToInfo().category);
        }

        List<BuildingProductionDataInfoStorageHeightChange> storageHeightChanges = GetInfo().storageHeightChanges;
        if (storageHeightChanges != null)
        {
            foreach (BuildingProductionDataInfoStorageHeightChange storageHeightChange in storageHeightChanges)
            {
                if (storageHeightChange.storageType == EntityStorageData.StorageType.Outgoing)
                {
                    // Requires the building info to carry a Building_Storage_Outgoing component.
                    // The new capacity is that component's first storage offset height plus the
                    // change, for example 3 plus 2 gives 5.
                    BuildingStorageOutgoingDataInfo infoStorageOutgoing = building.GetInfo().componentInfos.Find(_comp => _comp.typeId == EntityDataComponent.TypeID.Building_Storage_Outgoing) as BuildingStorageOutgoingDataInfo;
                    building.outgoingStorageData.SetCapacity(infoStorageOutgoing.storageOffsets[0].height + storageHeightChange.change);
                }
            }
        }

        itemStackGroupsProduced.Clear();
        foreach (ItemStackGroup itemStackGroup in GetInfo().itemStackGroupsProduced)
        {
            ItemStackGroup itemStackGroupClone = itemStackGroup.Clone();
            itemStackGroupsProduced.Add(itemStackGroupClone);

            for (int i = 0; i < itemStackGroupClone.stacks.Count; i++)
            {
                ItemID itemTypeId = itemStackGroupClone.stacks[i].itemTypeId;

                // So if the hut was built, we will set the target resource to something before the production rates are updated
                if (itemTypeId == ItemID._UNSPECIFIED_NATURAL_RESOURCE && building.typeId.IsMine())
                {
                    // A mine keeps its current target resource across the upgrade instead of
                    // resetting to STONE as in OnCreation.
                    itemTypeId = itemStackGroupClone.stacks[i].itemTypeId = Game.instance.codex.GetItemByNaturalResourceId(targetNaturalResourceTypeId);
                }

                Item.Category itemTypeCategory = itemTypeId.ToInfo().category;
                // A type still produced after the upgrade is taken out of the removal sets, and
                // its existing histories are kept.
                previouslyProducedItemTypeIds.Remove(itemTypeId);
                previouslyProducedItemCategories.Remove(itemTypeCategory);
                if (!itemDestinationHistories.ContainsKey(itemTypeId))
                {
                    itemDestinationHistories.Add(itemTypeId, new Queue<ItemDestinationHistory>());
                }
                if (!optimalItemProductionRateDayHistories.ContainsKey(itemTypeId))
                {
                    optimalItemProductionRateDayHistories.Add(itemTypeId, new Queue<float>());
                    optimalItemProductionRateWeekHistories.Add(itemTypeId, new Queue<float>());
                    optimalItemProductionRateMonthHistories.Add(itemTypeId, new Queue<float>());
                }
                if (!optimalItemCategoryProductionRateDayHistories.ContainsKey(itemTypeCategory))
                {
                    optimalItemCategoryProductionRateDayHistories.Add(itemTypeCategory, new Queue<float>());
                }
            }
        }

        // Whatever is left was produced before but not now, so its rates and histories go, and the
        // owner is told to forget it.
        foreach (ItemID itemTypeId in previouslyProducedItemTypeIds)
        {
            optimalItemProductionRates.Remove(itemTypeId);
            customOptimalItemProductionRates.Remove(itemTypeId);
            optimalItemProductionRateDayHistories.Remove(itemTypeId);
            optimalItemProductionRateWeekHistories.Remove(itemTypeId);
            optimalItemProductionRateMonthHistories.Remove(itemTypeId);
            building.ownerData.owner.OnRemoveProductionItemTypeId(building, itemTypeId);
        }
        foreach (Item.Category itemTypeCategory in previouslyProducedItemCategories)
        {
            optimalItemCategoryProductionRates.Remove(itemTypeCategory);
            optimalItemCategoryProductionRateDayHistories.Remove(itemTypeCategory);
        }

        // Rates must be rebuilt before AddConsumptionRates, and the old production consumption
        // stats removed first so the stats are not doubled.
        UpdateProductionRates();
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Production);
        AddConsumptionRates();

        building.ownerData.owner.OnAddProductionData(building);

        // For each input that is no longer consumed, stored copies in incoming storage are
        // destroyed and copies still on their way lose this building as destination.
        foreach (ItemID itemTypeId in previouslyConsumedItemTypeIds)
        {
            if (!building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Production) || !building.itemConsumptionStatsDict[ItemDemandBase.SourceType.Production].ContainsKey(itemTypeId))
            {
                // So anything in an incoming storage for production of this itemType should be destroyed, materials used in a recipe should fit in the incoming storage
                // So in destinedItems and in incoming storage there... that's where the items for this will end up
                ReusableData.tempItems.Clear();
                building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
                // Walks the snapshot list from the end; matching is by exact item type here and by
                // category in the next loop.
                int i = ReusableData.tempItems.Count;
                while (i-- > 0)
                {
                    Item item = ReusableData.tempItems[i];
                    if (item.typeId == itemTypeId)
                    {
                        Game.instance.DestroyItem(building.ownerData.owner, item);
                    }
                }

                ReusableData.tempItems.Clear();
                building.incomingStorageData.GetAllDestinedItems(ReusableData.tempItems);
                i = ReusableData.tempItems.Count;
                while (i-- > 0)
                {
                    Item item = ReusableData.tempItems[i];
                    if (item.typeId == itemTypeId)
                    {
                        item.ClearDestinationBuilding();
                    }
                }
            }
        }

        foreach (Item.Category itemCategory in previouslyConsumedItemCategories)
        {
            if (!building.itemCategoryConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Production) || !building.itemCategoryConsumptionStatsDict[ItemDemandBase.SourceType.Production].ContainsKey(itemCategory))
            {
                // So anything in an incoming storage for production of this itemType should be destroyed, materials used in a recipe should fit in the incoming storage
                // So in destinedItems and in incoming storage there... that's where the items for this will end up
                ReusableData.tempItems.Clear();
                building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
                int i = ReusableData.tempItems.Count;
                while (i-- > 0)
                {
                    Item item = ReusableData.tempItems[i];
                    if (item.category == itemCategory)
                    {
                        // Category inputs are removed from incoming storage before they are
                        // destroyed.
                        building.incomingStorageData.RemoveItem(item);
                        Game.instance.DestroyItem(building.ownerData.owner, item);
                    }
                }

                ReusableData.tempItems.Clear();
                building.incomingStorageData.GetAllDestinedItems(ReusableData.tempItems);
                i = ReusableData.tempItems.Count;
                while (i-- > 0)
                {
                    Item item = ReusableData.tempItems[i];
                    if (item.category == itemCategory)
                    {
                        item.ClearDestinationBuilding();
                    }
                }
            }
        }

        // A staggered cycle in progress is restarted with the new requirements and their items
        // requested again.
        if (IsInStaggeredProduction())
        {
            CancelStaggeredProduction();
            CheckProductionItemNeeds();
        }

        // These building's will chop down / plant trees, mine resources so they don't need to stop production / resume production
        if (!building.typeId.IsTreeChopper() && !building.typeId.IsTreePlanter() && !building.typeId.IsMine())
        {
            // Cancelling and resuming drops outstanding demands and re-requests inputs for the new
            // requirements, and the post-upgrade check two units later clears outgoing items that
            // need a destination.
            CancelProduction();
            ResumeProduction();

            building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_PRODUCTION_POST_UPGRADE_CHECK, 2);
        }
    }

    /// <summary>
    /// Switches every produced stack to one item type and resets all rate statistics. When
    /// isInitial is true, owner unregistration and re-registration are skipped, as
    /// SetInitialTargetNaturalResourceType does during setup.
    /// </summary>
    public void SetItemProduction(ItemID newItemTypeId, bool isInitial = false)
    {
        if (!isInitial)
        {
            building.ownerData.owner.OnRemoveProductionData(building);
        }

        // Load in the correct requirement from the resource being mined
        if (building.typeId.IsShaftMine())
        {
            // Shaft mines require the matching individual natural resource and surface mines the
            // natural resource type; other buildings keep their requirements unchanged.
            itemRequirements = new List<BuildingProductionRequirement>() { new BuildingProductionRequirement() { individualNaturalResourceTypeId = Game.instance.codex.GetNaturalResourceByItemTypeId(newItemTypeId) } };
        }
        else if (building.typeId.IsSurfaceMine())
        {
            itemRequirements = new List<BuildingProductionRequirement>() { new BuildingProductionRequirement() { naturalResourceTypeId = Game.instance.codex.GetNaturalResourceByItemTypeId(newItemTypeId) } };
        }

        if (!itemDestinationHistories.ContainsKey(newItemTypeId))
        {
            itemDestinationHistories.Add(newItemTypeId, new Queue<ItemDestinationHistory>());
        }

        // All histories are wiped, including those for the old type, so the statistics start fresh
        // for the new item.
        optimalItemProductionRateDayHistories.Clear();
        optimalItemProductionRateWeekHistories.Clear();
        optimalItemProductionRateMonthHistories.Clear();
        optimalItemCategoryProductionRateDayHistories.Clear();

        optimalItemProductionRateDayHistories.Add(newItemTypeId, new Queue<float>());
        optimalItemProductionRateWeekHistories.Add(newItemTypeId, new Queue<float>());
        optimalItemProductionRateMonthHistories.Add(newItemTypeId, new Queue<float>());
        optimalItemCategoryProductionRateDayHistories.Add(newItemTypeId.ToInfo().category, new Queue<float>());

        optimalItemProductionRates.Clear();
        optimalItemCategoryProductionRates.Clear();
        customOptimalItemProductionRates.Clear();

        itemStackGroupsProduced.Clear();

        // Starts from the info's default groups rather than the current ones, and overwrites every
        // stack's item type. For example, a default group with one stack of
        // _UNSPECIFIED_NATURAL_RESOURCE becomes a single stack of the mined item.
        List<ItemStackGroup> itemStackGroupsDefaultProduced = GetInfo().itemStackGroupsProduced;

        int len = itemStackGroupsDefaultProduced.Count;
        int groupIdx = 0;
        while (groupIdx < len) {
            ItemStackGroup itemStackGroup = itemStackGroupsDefaultProduced[groupIdx].Clone();
            int stackIdx = itemStackGroup.stacks.Count;
            while (--stackIdx >= 0)
            {
                itemStackGroup.stacks[stackIdx].itemTypeId = newItemTypeId;
            }
            itemStackGroupsProduced.Add(itemStackGroup);
            ++groupIdx;
        }

        if (!isInitial)
        {
            building.ownerData.owner.OnAddProductionData(building);
        }

        UpdateProductionRates();
    }

    /// <summary>
    /// Recomputes the per-day rate of every produced item type from process time, balance, stack
    /// quantity, boost and the owner's speed multiplier. Disabled buildings get zeros, and
    /// DoCustomOptimalRates runs last so it can override.
    /// </summary>
    public void UpdateProductionRates()
    {
        int groupCount = itemStackGroupsProduced.Count;
        int len = groupCount;
        int groupIdx = 0;
        while (groupIdx < len) {
            ItemStackGroup itemStackGroup = itemStackGroupsProduced[groupIdx];

            float itemStackGroupProductionTimeMultiplier = 1f;
            // Do the production balance here, so if there are 2 production items from here
            if (groupCount > 1) {
                if (productionBalance == 0) {
                    itemStackGroupProductionTimeMultiplier = groupIdx == 0 ? 1f : 0f;
                }
                else if (productionBalance == 25) {
                    itemStackGroupProductionTimeMultiplier = groupIdx == 0 ? 1.5f : 3f;
                }
                else if (productionBalance == 50) {
                    itemStackGroupProductionTimeMultiplier = 2f;
                }
                else if (productionBalance == 75) {
                    itemStackGroupProductionTimeMultiplier = groupIdx == 0 ? 3f : 1.5f;
                }
                else if (productionBalance == 100) {
                    itemStackGroupProductionTimeMultiplier = groupIdx == 0 ? 0f : 1f;
                }
            }

            for (int j = 0; j < itemStackGroup.stacks.Count; j++)
            {
                ItemID itemTypeId = itemStackGroup.stacks[j].itemTypeId;
                int itemTypeQuantity = itemStackGroup.stacks[j].quantity;

                // The placeholder type has no real item info, so it is skipped until a mine sets
                // its target.
                if (itemTypeId != ItemID._UNSPECIFIED_NATURAL_RESOURCE)
                {
                    Item.Category itemType = itemTypeId.ToInfo().category;
                    if (isEnabled)
                    {
                        // A measured rate is already per day, so it is multiplied by boost and
                        // speed instead of divided.
                        if (customOptimalItemProductionRates.ContainsKey(itemTypeId))
                        {
                            optimalItemProductionRates[itemTypeId] = customOptimalItemProductionRates[itemTypeId] * building.GetBoostFactor() * building.ownerData.owner.GetBuildingProductionSpeedMultiplier(building.typeId);
                            optimalItemCategoryProductionRates[itemType] = customOptimalItemProductionRates[itemTypeId] * building.GetBoostFactor() * building.ownerData.owner.GetBuildingProductionSpeedMultiplier(building.typeId);
                        }
                        else
                        {
                            // Seconds per item, converted afterwards to a per-day rate. For
                            // example, a display time of 20, multiplier 2, quantity 1, boost 1 and
                            // speed 1 gives 40 seconds per item.
                            float productionRate = GetDisplayProcessTime() * itemStackGroupProductionTimeMultiplier / itemTypeQuantity / building.GetBoostFactor() / building.ownerData.owner.GetBuildingProductionSpeedMultiplier(building.typeId);
                            optimalItemProductionRates[itemTypeId] = productionRate.ToGameDayRateFromSeconds();
                            optimalItemCategoryProductionRates[itemType] = productionRate.ToGameDayRateFromSeconds();
                        }
                    }
                    else
                    {
                        // Zero is written rather than removing the key, so the recording loops
                        // keep a sample for the item while disabled.
                        optimalItemProductionRates[itemTypeId] = 0f;
                        optimalItemCategoryProductionRates[itemType] = 0f;
                    }
                }
            }
            ++groupIdx;
        }

        DoCustomOptimalRates();
    }

    /// <summary>
    /// Buildings whose info produces the TREES miscellaneous category get a SAPLING rate, measured
    /// if available, otherwise derived from the total process time.
    /// </summary>
    protected virtual void DoCustomOptimalRates()
    {
        if (GetInfo().miscCatProduced == Game.MiscellaneousCategory.TREES)
        {
            if (customOptimalItemProductionRates.ContainsKey(ItemID.SAPLING))
            {
                optimalItemProductionRates[ItemID.SAPLING] = customOptimalItemProductionRates[ItemID.SAPLING];
            }
            else
            {
                optimalItemProductionRates[ItemID.SAPLING] = GetTotalProcessTime().ToGameDayRateFromSeconds();
            }
        }
    }

    /// <summary>
    /// Prefers a positive displayProcessTime, and otherwise uses processTime plus additionalTime
    /// from the info, without the owner's speed multiplier or the building's reduction.
    /// </summary>
    protected virtual float GetInfoProcessTime()
    {
        BuildingProductionDataInfo info = GetInfo();
        if (info.displayProcessTime > 0)
        {
            return info.displayProcessTime;
        }
        return GetInfo().processTime + GetInfo().additionalTime;
    }

    /// <summary>
    /// Registers one production consumption stat per requirement. Item and category requirements
    /// use process time divided by boost and amount, for example 30 divided by 1 divided by 3 gives
    /// 10 before conversion. The caller must remove old production stats first, as OnUpgrade does.
    /// </summary>
    public void AddConsumptionRates()
    {
        foreach (BuildingProductionRequirement requirement in GetInfo().itemRequirements)
        {
            if (requirement.itemTypeId != ItemID._NONE)
            {
                building.OnAddConsumptionStat(new ItemConsumptionStat()
                {
                    sourceType = ItemDemandBase.SourceType.Production,
                    itemTypeId = requirement.itemTypeId,
                    building = building,
                    consumptionRate = (GetInfoProcessTime() / building.GetBoostFactor() / requirement.amount).ToGameDayRateFromSeconds(),
                    amountRequired = requirement.amount,
                });
            }
            else if (requirement.itemCategory != Item.Category._NONE)
            {
                building.OnAddConsumptionStat(new ItemConsumptionStat()
                {
                    sourceType = ItemDemandBase.SourceType.Production,
                    itemCategory = requirement.itemCategory,
                    building = building,
                    consumptionRate = (GetInfoProcessTime() / building.GetBoostFactor() / requirement.amount).ToGameDayRateFromSeconds(),
                    amountRequired = requirement.amount,
                });
            }
            else if (requirement.miscCatTypeId == Game.MiscellaneousCategory.TREES)
            {
                // Tree requirements consume SAPLING at the LOGS production rate, so LOGS must
                // already be in optimalItemProductionRates or the lookup throws.
                building.OnAddConsumptionStat(new ItemConsumptionStat()
                {
                    sourceType = ItemDemandBase.SourceType.Production,
                    itemTypeId = ItemID.SAPLING,
                    building = building,
                    consumptionRate = optimalItemProductionRates[ItemID.LOGS] / building.GetBoostFactor(),
                    amountRequired = requirement.amount,
                });
            }
        }
    }

    /// <summary>
    /// Appends to the caller's list without clearing it, one entry per stack, so a type appearing
    /// in two stacks is added twice.
    /// </summary>
    public void GetItemTypesProduced(List<ItemID> itemTypeIds)
    {
        int groupCount = itemStackGroupsProduced.Count;
        int groupIdx = 0;
        while (groupIdx < groupCount) {
            ItemStackGroup itemStackGroup = itemStackGroupsProduced[groupIdx];
            int stackCount = itemStackGroup.stacks.Count;
            int stackIdx = 0;
            while (stackIdx < stackCount) {
                itemTypeIds.Add(itemStackGroup.stacks[stackIdx].itemTypeId);
                ++stackIdx;
            }
            ++groupIdx;
        }
    }

    public bool HasRoomToStartNextProduction()
    {
        // The shared field only receives the chosen group, which this overload discards.
        return HasRoomToStartNextProduction(ref tempNextItemStackGroupToProduce);
    }

    /// <summary>
    /// Outputs the first candidate group, in balance order, that fits in outgoing storage, and
    /// returns whether one fit. When no candidate exists, it returns true with the output left
    /// null.
    /// </summary>
    public bool HasRoomToStartNextProduction(ref ItemStackGroup nextItemStackGroupToProduce)
    {
        nextItemStackGroupToProduce = null;

        nextItemStackGroupsToProduce.Clear();
        GetNextItemStackGroupToProduce(nextItemStackGroupsToProduce);

        int itemStackGroupsToProduceLen = nextItemStackGroupsToProduce.Count;
        if (itemStackGroupsToProduceLen == 0) {
            return true;
        }

        for (int idx = 0; idx < itemStackGroupsToProduceLen; idx++)
        {
            if (building.outgoingStorageData.HasRoom(nextItemStackGroupsToProduce[idx]))
            {
                nextItemStackGroupToProduce = nextItemStackGroupsToProduce[idx];
                break;
            }
        }
        return nextItemStackGroupToProduce != null;
    }

    private void StartStaggeredProduction()
    {
        // Builds one running cost per current requirement, resets the pass count and invalidates
        // the cached total, then requests inputs.
        staggeredRunningCosts = Cost.CreateRunningCosts(itemRequirements);
        staggeredCompletedCostCount = 0;
        staggeredTotalAmount = -1;

        CheckProductionItemNeeds();
    }

    private void CancelStaggeredProduction()
    {
        staggeredRunningCosts.Clear();
        // Cancelling and completing both clear the list and start a fresh staggered cycle.
        StartStaggeredProduction();
    }

    private void CompleteStaggeredProduction()
    {
        staggeredRunningCosts.Clear();
        StartStaggeredProduction();
    }

    private bool IsInStaggeredProduction()
    {
        return staggeredRunningCosts.Count > 0;
    }

    public int GetStaggeredCurrentAmount()
    {
        return staggeredCompletedCostCount;
    }

    /// <summary>
    /// Computed lazily from the running costs and cached until the next staggered restart sets it
    /// back to -1.
    /// </summary>
    public int GetStaggeredTotalAmount()
    {
        if (staggeredTotalAmount == -1)
        {
            staggeredTotalAmount = RunningCost.GetTotalAmount(staggeredRunningCosts);
        }
        return staggeredTotalAmount;
    }

    private void UpdateStaggeredAmount()
    {
        Cost.CreateRunningCosts(GetInfo().itemRequirements);

        int idx = staggeredRunningCosts.Count;
        while (idx-- > 0)
        {
            float progress = staggeredRunningCosts[idx].currentAmount / (float)staggeredRunningCosts[idx].cost.quantity;
        }
    }

    /// <summary>
    /// Called when a unit has nothing to do; returns true if this building gave it a task. The
    /// order is: start a cycle if idle (fuel first when the building burns fuel), let UTILITY units
    /// fetch finished products, and while PREPARING, either carry inputs (UTILITY) or send another
    /// unit to work.
    /// </summary>
    public virtual bool OnIdleUnit(Unit unit)
    {
        bool isWorkerUnit = unit.typeId == UnitID.UTILITY;

        if (state == State.IDLE && isEnabled)
        {
            if (building.fuelConsumptionData != null)
            {
                // The prospective fuel job is sized from the total process ticks before any unit
                // is offered fuel work.
                if (!building.fuelConsumptionData.HasProspectiveJob())
                {
                    building.fuelConsumptionData.SetProspectiveProcessTicksAndCheckFuel(GetTotalProcessTicks());
                }

                if (building.fuelConsumptionData.HasProspectiveJob())
                {
                    if (isWorkerUnit)
                    {
                        if (building.fuelConsumptionData.OnIdleUtilityUnit(unit))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (building.fuelConsumptionData.OnIdleWorkerUnit(unit))
                        {
                            return true;
                        }
                    }

                    // Preparation is tried only when a prospective fuel job exists and the fuel
                    // component did not take the unit.
                    TryPrepareProduction(unit);
                }
            }
            else
            {
                TryPrepareProduction(unit);
            }
        }

        if (isWorkerUnit && TryFetchProducedItem(unit))
        {
            return true;
        }

        if (state == State.PREPARING)
        {
            if (isWorkerUnit)
            {
                if (TrySupplyProductionItem(unit))
                {
                    return true;
                }
            }
            else
            {
                if (TryWorkerUnitHeadToProduction(unit))
                {
                    SendUnitToWork(unit);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Moves the building from IDLE to PREPARING when enabled, valid, fuelled and stocked. It
    /// chooses the output group, reserves unassigned inputs from incoming storage and allocates
    /// them to production incoming storage. Returns false without changing the state when any check
    /// fails.
    /// </summary>
    public bool TryPrepareProduction(Unit unit)
    {
        if (!isEnabled)
        {
            return false;
        }

        if (state != State.IDLE)
        {
            return false;
        }

        if (!IsValid())
        {
            return false;
        }

        if (building.fuelConsumptionData != null && building.fuelConsumptionData.NeedsFuelToStartProcess())
        {
            // Non-UTILITY units cannot bring fuel, so the building asks for a utility idle check
            // instead.
            if (unit.typeId != UnitID.UTILITY)
            {
                building.ForceUtilityIdleCheck(2);
            }

            return false;
        }

        if (building.typeId == BuildingID.Well || building.typeId.IsShaftMine())
        {
            // Wells and shaft mines wait until their production storage is empty before starting
            // again.
            if (building.productionStorageData.storedItemCount > 0)
            {
                return false;
            }
        }

        itemStackGroupInProduction = null;

        // Also sets itemStackGroupInProduction; in clearance mode the cycle may start even when
        // that group is null because nothing fits.
        if (!HasRoomToStartNextProduction(ref itemStackGroupInProduction) && !isClearanceModeEnabled)
        {
            return false;
        }

        tempItems.Clear();
        int amountToFind;
        // Staggered buildings need just one stored unit of any running cost to start; other
        // buildings need the full amount of every requirement.
        if (GetInfo().zzz_isStaggered)
        {
            bool hasAnyItems = false;
            int idx = staggeredRunningCosts.Count;
            while (idx-- > 0)
            {
                amountToFind = 1;
                if (building.incomingStorageData.TryFindUnassignedStoredItems(staggeredRunningCosts[idx].cost.itemTypeId, ref amountToFind, tempItems))
                {
                    hasAnyItems = true;
                    break;
                }
            }
            if (!hasAnyItems)
            {
                return false;
            }
        }
        else
        {
            BuildingProductionDataInfo info = GetInfo();
            int idx = info.itemRequirements.Count;
            while (idx-- > 0)
            {
                BuildingProductionRequirement requirement = info.itemRequirements[idx];
                if (requirement.itemTypeId != ItemID._NONE)
                {
                    // amountToFind starts at the full requirement, and the search must succeed for
                    // each item or category requirement in turn.
                    amountToFind = requirement.amount;
                    if (!building.incomingStorageData.TryFindUnassignedStoredItems(requirement.itemTypeId, ref amountToFind, tempItems))
                    {
                        return false;
                    }
                }
                else if (requirement.itemCategory != Item.Category._NONE)
                {
                    amountToFind = requirement.amount;
                    if (!building.incomingStorageData.TryFindUnassignedStoredItems(requirement.itemCategory, ref amountToFind, tempItems))
                    {
                        return false;
                    }
                }
            }
        }

        // The state changes before items move, so the worker and utility checks triggered below
        // already see PREPARING.
        SetState(State.PREPARING);

        // This moves it from the incomingStorage to the productionIncoming storage
        if (tempItems.Count > 0)
        {
            int idx = tempItems.Count;
            while (idx-- > 0)
            {
                building.productionIncomingStorageData.AllocateItem(tempItems[idx]);
                if (unit.typeId != UnitID.UTILITY)
                {
                    building.ForceUtilityIdleCheck();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Finds one unassigned incoming item whose next location is production incoming storage and
    /// has the unit fetch it. At most one item is handled per call.
    /// </summary>
    private bool TrySupplyProductionItem(Unit unit)
    {
        if (building.incomingStorageData == null)
        {
            return false;
        }

        ReusableData.tempItems.Clear();
        building.incomingStorageData.GetUnassignedItems(ReusableData.tempItems);

        int idx = ReusableData.tempItems.Count;
        while (idx-- > 0)
        {
            if (ReusableData.tempItems[idx].nextStorageLocation != null && ReusableData.tempItems[idx].nextStorageLocation.storageBlock.entityStorage == building.productionIncomingStorageData)
            {
                unit.FetchItem(ReusableData.tempItems[idx]);
                return true;
            }
        }

        return false;
    }

    public virtual void OnAssignWorkerUnit(Unit unit)
    {
        // The worker's locomotor takes its production speed factor from the current age's info.
        unit.locomotorData.SetProductionSpeedFactor(GetInfo().workerProductionSpeedBoostFactor);
    }

    /// <summary>
    /// Returns true only while PREPARING and when production incoming storage already holds enough:
    /// one unit of any running cost in staggered mode, or every requirement's amount otherwise.
    /// </summary>
    protected virtual bool TryWorkerUnitHeadToProduction(Unit unit)
    {
        if (state != State.PREPARING)
        {
            return false;
        }

        if (GetInfo().zzz_isStaggered)
        {
            bool hasAnyItems = false;
            int idx = staggeredRunningCosts.Count;
            while (idx-- > 0)
            {
                if (building.productionIncomingStorageData.GetStoredAmountOfItem(staggeredRunningCosts[idx].cost.itemTypeId) > 0)
                {
                    hasAnyItems = true;
                    break;
                }
            }
            if (!hasAnyItems)
            {
                return false;
            }
        }
        else
        {
            ReusableData.tempItems.Clear();
            BuildingProductionDataInfo info = GetInfo();
            int idx = info.itemRequirements.Count;
            while (idx-- > 0)
            {
                BuildingProductionRequirement requirement = info.itemRequirements[idx];
                int dropOffAmountInStackStorage;
                if (requirement.itemTypeId != ItemID._NONE)
                {
                    dropOffAmountInStackStorage = requirement.amount;
                    if (!building.productionIncomingStorageData.TryFindStoredItems(requirement.itemTypeId, ref dropOffAmountInStackStorage, ReusableData.tempItems))
                    {
                        return false;
                    }
                }
                else if (requirement.itemCategory != Item.Category._NONE)
                {
                    dropOffAmountInStackStorage = requirement.amount;
                    if (!building.productionIncomingStorageData.TryFindStoredItems(requirement.itemCategory, ref dropOffAmountInStackStorage, ReusableData.tempItems))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    protected virtual void SendUnitToWork(Unit unit)
    {
        // The fuel process starts just before the unit heads to work, so fuel is committed only
        // when inputs are ready.
        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.StartProcess();
        }

        unit.HeadToWork();
    }

    /// <summary>
    /// Consumes everything in production incoming storage, switches to PROCESSING, and starts the
    /// unit's timer with GetProcessTime for that unit.
    /// </summary>
    public virtual bool OnWorkerUnitReachWork(Unit unit)
    {
        if (building.productionIncomingStorageData != null)
        {
            List<Item> storedItems = ReusableData.GetItemList();
            building.productionIncomingStorageData.GetAllStoredItems(storedItems);
            int idx = storedItems.Count;
            while (idx-- > 0)
            {
                building.ConsumeItem(storedItems[idx]);
            }
            ReusableData.Release(storedItems);
        }

        StartBuildingProcessing();

        unit.StartWorkerProcessing(GetProcessTime(unit), GetWorkerProcessingSubState(unit));

        return true;
    }

    protected virtual Unit.SubState GetWorkerProcessingSubState(Unit unit)
    {
        return Unit.SubState._NONE;
    }

    /// <summary>
    /// Records the age for the post-upgrade check, marks the entity dirty if the info names a dirty
    /// type, and raises the start-processing event.
    /// </summary>
    protected virtual void StartBuildingProcessing()
    {
        SetState(State.PROCESSING);

        buildingAgeAtStartOfProcessing = building.age;

        EntityDirtyType activeDirtyType = GetInfo().activeDirtyType;
        if (activeDirtyType != EntityDirtyType.NONE)
        {
            entity.SetDirty(activeDirtyType);
        }

        entity.AddEvent(EntityEvent.Type.BuildingStartProcessing);
    }

    protected void OnCompleteBuildingProcessing()
    {
        SetState(State.IDLE);
        building.OnCompleteBuildingProcessing();

        // A utility check follows so the finished products can be collected.
        building.ForceUtilityIdleCheck();
    }

    public void OnCancelBuildingProcessing()
    {
        // A building under construction keeps its state; otherwise the cycle returns to IDLE.
        if (!building.IsUnderConstruction())
        {
            SetState(State.IDLE);
        }
        building.OnCancelBuildingProcessing();
    }

    public virtual void OnWorkerReturnFromProcessing(Unit unit)
    {
        // A building already PREPARING for its next cycle keeps that state; any other state
        // returns to IDLE before the fuel process completes.
        if (state != State.PREPARING)
        {
            SetState(State.IDLE);
        }

        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.CompleteProcess();
        }
    }

    protected virtual int GetTotalProcessTicks()
    {
        // Process time times 60, floored; for example, 2.51 gives 150.
        return Mathf.FloorToInt(GetProcessTime() * 60f);
    }

    protected virtual float GetProcessTime(Unit unit = null)
    {
        // Info processTime divided by the owner's speed multiplier, minus the building's
        // reduction; for example, 20 divided by 2 minus 3 gives 7.
        return (GetInfo().processTime / building.ownerData.owner.GetBuildingProductionSpeedMultiplier(building.typeId)) - building.GetProcessReductionTime();
    }

    // This is the time the building takes until 'completing' the production, the total process time may also wait a short time
    // for colonist animations
    private float GetTotalProcessTime(Unit unit = null)
    {
        return GetProcessTime(unit) + GetInfo().additionalTime;
    }

    private float GetDisplayProcessTime(Unit unit = null)
    {
        // A negative displayProcessTime means none is set, and the computed process time plus
        // additionalTime is used; a value of 0 is returned unchanged.
        float processTime = GetInfo().displayProcessTime;
        if (processTime < 0)
        {
            processTime = GetProcessTime(unit) + GetInfo().additionalTime;
        }
        return processTime;
    }

    public virtual void OnCompleteWorkerIntoProcessing(Unit unit)
    {
        OnWorkerUnitReachWork(unit);
    }

    /// <summary>
    /// Spawns the group's items, records production, updates the group history and schedules a
    /// post-upgrade check if the age changed during processing. It then returns the building to
    /// IDLE and the unit home, even when nothing was produced.
    /// </summary>
    public virtual void OnCompleteWorkerProcessing(Unit unit)
    {
        Item producedItem = null;
        if (itemStackGroupInProduction != null)
        {
            bool allowProduction = true;

            // Each staggered pass counts once, and items appear only on the final pass. With a
            // total of 3, the first two completions return no output and leave the group selected.
            if (GetInfo().zzz_isStaggered)
            {
                staggeredWorkingUnits.Remove(unit);
                staggeredCompletedCostCount += 1;

                if (staggeredCompletedCostCount == GetStaggeredTotalAmount())
                {
                    CompleteStaggeredProduction();
                }
                else
                {
                    allowProduction = false;
                }
            }

            if (allowProduction)
            {
                int stackIdx = itemStackGroupInProduction.stacks.Count;
                int spawnedCount = 0;
                while (--stackIdx >= 0) {
                    ItemID itemTypeId = itemStackGroupInProduction.stacks[stackIdx].itemTypeId;
                    int itemTypeQuantity = itemStackGroupInProduction.stacks[stackIdx].quantity;
                    int totalSpawnedOfThisItemType = 0;
                    while (--itemTypeQuantity >= 0) {
                        // If either storage is missing the room check is skipped; otherwise both
                        // must have room, and an item that does not fit is not created.
                        if ((building.productionStorageData == null || building.outgoingStorageData == null) || (building.productionStorageData.HasRoom() && building.outgoingStorageData.HasRoom())) {
                            producedItem = Game.instance.CreateItem(itemTypeId, building.ownerData.owner, building, unit);
                            // The new item is placed in production storage and also allocated in
                            // outgoing storage.
                            if (building.productionStorageData != null) {
                                building.productionStorageData.AllocateItem(producedItem);
                                building.productionStorageData.AddItem(producedItem);
                                building.outgoingStorageData.AllocateItem(producedItem);
                            }
                            else if (building.outgoingStorageData != null) {
                                List<Item> products = ReusableData.GetItemList();
                                building.outgoingStorageData.GetAllItems(products);
                                foreach (Item product in products)
                                {
                                    Game.instance.DestroyItem(building.ownerData.owner, product, true);
                                }
                                ReusableData.Release(products);
                                building.outgoingStorageData.AllocateItem(producedItem);
                                building.outgoingStorageData.AddItem(producedItem);
                            }
                            if (building.ownerData.owner.IsMe()) {
                                // Only raised when the owner's IsMe() holds, with a second
                                // argument of 0, 10, 20 and so on for successive items.
                                producedItem.AddEvent(EntityEvent.Type.ItemCreation, spawnedCount * 10);
                            }
                            ++spawnedCount;
                            ++totalSpawnedOfThisItemType;
                        }
                    }
                    if (totalSpawnedOfThisItemType > 0) {
                        // Recorded once per stack with the count actually spawned, using the type
                        // of the last created item.
                        building.productionData.RecordItemProductionComplete(producedItem.typeId, totalSpawnedOfThisItemType);
                    }
                }

                // Removing the oldest entry before adding keeps at most five ids, newest last,
                // which is what the balance logic reads.
                if (recentProductionItemStackIdHistory.Count > 4)
                {
                    recentProductionItemStackIdHistory.RemoveAt(0);
                }
                recentProductionItemStackIdHistory.Add(itemStackGroupInProduction.id);

                itemStackGroupInProduction = null;
            }

            if (building.age != buildingAgeAtStartOfProcessing)
            {
                building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_PRODUCTION_POST_UPGRADE_CHECK, 2);
            }
        }

        OnCompleteBuildingProcessing();
        SendUnitHome(unit);
    }

    /// <summary>
    /// Destroys every outgoing stored product that still needs a destination, and wakes utility
    /// units if anything was destroyed.
    /// </summary>
    public virtual void PostUpgradeCheck()
    {
        if (building.outgoingStorageData != null)
        {
            bool hasDestroyedItem = false;

            List<Item> products = ReusableData.GetItemList();
            building.outgoingStorageData.GetAllStoredItems(products);
            foreach (Item product in products)
            {
                if (product.NeedsDestination())
                {
                    Game.instance.DestroyItem(building.ownerData.owner, product);
                    hasDestroyedItem = true;
                }
            }
            ReusableData.Release(products);

            if (hasDestroyedItem)
            {
                building.ForceUtilityIdleCheck();
            }
        }
    }

    protected virtual void SendUnitHome(Unit unit)
    {
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    public virtual void OnCompleteWorkerOutOfProcessing(Unit unit)
    {
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
    }

    /// <summary>
    /// The unit fetches at most one unassigned product per call; the loop returns on its first
    /// element.
    /// </summary>
    private bool TryFetchProducedItem(Unit unit)
    {
        if (building.productionStorageData == null)
        {
            return false;
        }

        ReusableData.tempItems.Clear();
        building.productionStorageData.GetUnassignedItems(ReusableData.tempItems, unit);

        int idx = ReusableData.tempItems.Count;
        while (idx-- > 0)
        {
            unit.FetchItem(ReusableData.tempItems[idx]);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requests enough of each requirement to reach twice its amount, counting stock and
    /// outstanding demand. For example, amount 3, 2 stored and 1 demanded gives 6 minus 3, so 3 are
    /// requested; nothing is requested at or above the target.
    /// </summary>
    public virtual void CheckProductionItemNeeds()
    {
        if (!isEnabled)
        {
            return;
        }

        int idx = GetInfo().itemRequirements.Count;
        while (idx-- > 0)
        {
            BuildingProductionRequirement requirement = GetInfo().itemRequirements[idx];

            if (requirement.itemTypeId != ItemID._NONE)
            {
                int amountToRequest = (requirement.amount * 2) - (building.incomingStorageData.GetAmountOfItem(requirement.itemTypeId) + building.GetItemDemandCountForItem(requirement.itemTypeId, ItemDemandBase.SourceType.Production));
                if (amountToRequest > 0)
                {
                    building.ownerData.owner.DemandItem(building, requirement.itemTypeId, amountToRequest, ItemDemandBase.SourceType.Production);
                }
            }
            else if (requirement.itemCategory != Item.Category._NONE)
            {
                int amountToRequest = (requirement.amount * 2) - (building.incomingStorageData.GetAmountOfItem(requirement.itemCategory) + building.GetItemCategoryDemandCountForCategory(requirement.itemCategory, ItemDemandBase.SourceType.Production));
                if (amountToRequest > 0)
                {
                    building.ownerData.owner.DemandCategoryItem(building, requirement.itemCategory, amountToRequest, ItemDemandBase.SourceType.Production);
                }
            }
        }
    }

    /// <summary>
    /// Matches only item-type requirements, so a category requirement or an unknown type returns 1.
    /// </summary>
    public virtual int GetAmountOfItemRequired(ItemID itemTypeId)
    {
        foreach (BuildingProductionRequirement requirement in GetInfo().itemRequirements)
        {
            if (requirement.itemTypeId == itemTypeId)
            {
                return requirement.amount;
            }
        }

        return 1;
    }

    /// <summary>
    /// Scratch containers reused between calls to avoid allocating new lists.
    /// </summary>
    private List<Item> tempItems = new List<Item>();
    private List<ItemStackGroup> tempItemStackGroups = new List<ItemStackGroup>(2);
    private ItemStackGroup tempNextItemStackGroupToProduce;

    /// <summary>
    /// Returns the first candidate in balance order, or null when there is none.
    /// </summary>
    public ItemStackGroup GetNextItemStackGroupToProduce()
    {
        tempItemStackGroups.Clear();
        GetNextItemStackGroupToProduce(tempItemStackGroups);

        if (tempItemStackGroups.Count > 0)
        {
            return tempItemStackGroups[0];
        }
        return null;
    }

    /// <summary>
    /// Appends candidate groups in the order they should be tried. With one group it is the only
    /// candidate, and with none the list stays empty. With two or more groups, only the first two
    /// are considered, ordered by the balance and the recent history. A balance outside 0, 25, 50,
    /// 75 and 100 adds nothing.
    /// </summary>
    public void GetNextItemStackGroupToProduce(List<ItemStackGroup> resultantStackGroups)
	{
		if (this.itemStackGroupsProduced.Count <= 1) {
			if (this.itemStackGroupsProduced.Count == 1) {
			    resultantStackGroups.Add(this.itemStackGroupsProduced[0]);
			}
			return;
		}
			
		ItemStackGroup _stackGroupCurrent = this.itemStackGroupsProduced[0];
		ItemStackGroup _stackGroupNext = this.itemStackGroupsProduced[1];
		if (this.productionBalance == 0) {
			resultantStackGroups.Add(_stackGroupCurrent);
			return;
		}
		// Looks at the last two history entries: if either is not group 0, group 0 goes first;
		// otherwise group 1 does. Starting from an empty history this yields group 1, then 0, 0,
		// 1, 0, 0, so group 0 is produced twice as often.
		if (this.productionBalance == 25) {
			int _cursor = this.recentProductionItemStackIdHistory.Count - 1;
			int _count = 1;
			bool _addNext = false;
			for (; _cursor >= 0 && _count <= 2; --_cursor, ++_count) {
				if (this.recentProductionItemStackIdHistory[_cursor] != _stackGroupCurrent.id) {
					_addNext = true;
				}
			}
			if (_addNext) {
				resultantStackGroups.Add(_stackGroupCurrent);
				resultantStackGroups.Add(_stackGroupNext);
				return;
			}
			resultantStackGroups.Add(_stackGroupNext);
			resultantStackGroups.Add(_stackGroupCurrent);
			return;
		}
		if (this.productionBalance == 50) {
			// Alternates: the group not produced last goes first, and an empty history starts with
			// group 0.
			if (this.recentProductionItemStackIdHistory.Count == 0) {
				resultantStackGroups.Add(_stackGroupCurrent);
            	resultantStackGroups.Add(_stackGroupNext);
				return;
			}
			resultantStackGroups.Add((this.recentProductionItemStackIdHistory[this.recentProductionItemStackIdHistory.Count - 1]==_stackGroupCurrent.id)?_stackGroupNext:_stackGroupCurrent);
			resultantStackGroups.Add((this.recentProductionItemStackIdHistory[this.recentProductionItemStackIdHistory.Count - 1]==_stackGroupCurrent.id)?_stackGroupCurrent:_stackGroupNext);
			return;
		}
		// Mirror of the 25 case: group 1 goes first unless both of the last two entries were group
		// 1, so group 1 is produced twice as often.
		if (this.productionBalance == 75) {
			int _cursor = this.recentProductionItemStackIdHistory.Count - 1;
			int _count = 1;
			bool _addNext = false;
			for (; _cursor >= 0 && _count <= 2; --_cursor, ++_count) {
				if (this.recentProductionItemStackIdHistory[_cursor] != _stackGroupNext.id) {
					_addNext = true;
				}
			}
			if (_addNext) {
				resultantStackGroups.Add(_stackGroupNext);
				resultantStackGroups.Add(_stackGroupCurrent);
				return;
			}
			resultantStackGroups.Add(_stackGroupCurrent);
			resultantStackGroups.Add(_stackGroupNext);
			return;
		}
		if (this.productionBalance == 100) {
			resultantStackGroups.Add(_stackGroupNext);
			return;
		}
	}

    public int GetItemPriority(ItemID itemTypeId)
    {
        return 0;
    }

    /// <summary>
    /// Rates are recomputed and an idle check is forced so the new split takes effect; it always
    /// returns true.
    /// </summary>
    public bool UpdateProductionBalance(int newProductionBalance)
    {
        productionBalance = newProductionBalance;

        if (onProductionBalanceUpdated != null) onProductionBalanceUpdated(productionBalance);

        UpdateProductionRates();
        building.ForceIdleCheck();

        return true;
    }

    /// <summary>
    /// Searches the info's groups from the last one down. Group 0 reports 100 minus the balance and
    /// group 1 the balance itself, so at balance 25 they give 75 and 25; an unmatched type gives
    /// 50.
    /// </summary>
    public int GetProductionBalance(ItemID itemTypeId)
    {
        int stackGroupIdx = -1;
        int idx = GetInfo().itemStackGroupsProduced.Count;
        while (idx-- > 0 && stackGroupIdx == -1)
        {
            foreach (ItemStack itemStack in GetInfo().itemStackGroupsProduced[idx].stacks)
            {
                if (itemStack.itemTypeId == itemTypeId)
                {
                    stackGroupIdx = idx;
                    break;
                }
            }
        }

        if (stackGroupIdx == 0)
        {
            return 100 - productionBalance;
        }
        else if (stackGroupIdx == 1)
        {
            return productionBalance;
        }

        return 50;
    }

    /// <summary>
    /// Used during setup: no owner re-registration and no equality check, unlike
    /// SetTargetNaturalResourceType.
    /// </summary>
    public void SetInitialTargetNaturalResourceType(NaturalResourceID targetNaturalResourceTypeId)
    {
        this.targetNaturalResourceTypeId = targetNaturalResourceTypeId;
        SetItemProduction(Game.instance.codex.GetItemByNaturalResourceId(targetNaturalResourceTypeId), true);
    }

    /// <summary>
    /// Returns false when the target is unchanged. Otherwise it clears priority layers, switches
    /// production, cancels each awake worker's cycle along with its fuel process, forces an idle
    /// check and notifies listeners.
    /// </summary>
    public bool SetTargetNaturalResourceType(NaturalResourceID targetNaturalResourceTypeId)
    {
        if (this.targetNaturalResourceTypeId == targetNaturalResourceTypeId)
        {
            return false;
        }

        this.targetNaturalResourceTypeId = targetNaturalResourceTypeId;
        if (building.priorityLayersData != null)
        {
            building.priorityLayersData.ClearAllPriorityLayers();
        }
        SetItemProduction(Game.instance.codex.GetItemByNaturalResourceId(targetNaturalResourceTypeId));

        int idx = building.workerUnits.Count;
        while (idx-- > 0)
        {
            if (!building.workerUnits[idx].isSleeping)
            {
                OnCancelBuildingProcessing();

                if (building.fuelConsumptionData != null)
                {
                    building.fuelConsumptionData.CompleteProcess();
                }
                building.workerUnits[idx].CancelProduction();
            }
        }

        building.ForceIdleCheck();

        if (onTargetNaturalResourceChanged != null) onTargetNaturalResourceChanged(targetNaturalResourceTypeId);

        return true;
    }

    protected void OnFloraTypeIdChanged(FloraID floraTypeId)
    {
        // The flora id is passed as the event's integer argument.
        building.AddEvent(EntityEvent.Type.BuildingChangeFlora, (int)floraTypeId);

        if (onFloraTypeIdChanged != null) onFloraTypeIdChanged(floraTypeId);
    }

    protected bool IsValid()
    {
        // A building without structures data counts as valid.
        return building.structuresData == null || building.structuresData.isValid;
    }

    public virtual void RecordProductionStart()
    {
        if (firstProductionStartTick == 0)
        {
            firstProductionStartTick = Game.instance.gameTick;
        }
        workerStartedTick = Game.instance.gameTick;
    }

    /// <summary>
    /// Reports the item to the owner and to lifetime stats. For lumberjack huts, surface mines,
    /// tree planters and fishing stations, it then replaces the rate with one measured from the
    /// ticks since RecordProductionStart: 1800 divided by the elapsed ticks, times the quantity, so
    /// 900 ticks with quantity 2 gives 4.
    /// </summary>
    public void RecordItemProductionComplete(ItemID itemTypeId, int quantity = 1)
    {
        building.ownerData.owner.RecordItemProduction(itemTypeId, itemTypeId.ToInfo().category, building.GetWorkerUnit(), building);
        building.buildingLifetimeStatsData.RegisterItem(itemTypeId, quantity);

        if (building.typeId == BuildingID.Lumberjack_Hut || building.typeId == BuildingID.Surface_Mine)
        {
            int newTotalProcessTicks = Game.instance.gameTick - workerStartedTick;
            customOptimalItemProductionRates[itemTypeId] = 1800f / newTotalProcessTicks * quantity;
            UpdateProductionRates();
        }
        else if (building.typeId.IsTreePlanter())
        {
            int newTotalProcessTicks = Game.instance.gameTick - workerStartedTick;
            // Tree planters store the measured rate under SAPLING whatever item type was reported.
            customOptimalItemProductionRates[ItemID.SAPLING] = 1800f / newTotalProcessTicks * quantity;
            UpdateProductionRates();
        }
        else if (building.typeId.IsFishingStation())
        {
            int newTotalProcessTicks = Game.instance.gameTick - workerStartedTick;
            customOptimalItemProductionRates[itemTypeId] = 1800f / newTotalProcessTicks * quantity;
            UpdateProductionRates();
        }

        if (building.typeId == BuildingID.Lumberjack_Hut)
        {
            // The lumberjack's SAPLING consumption follows its current LOGS production rate.
            building.GetItemConsumptionStat(ItemDemandBase.SourceType.Production, ItemID.SAPLING).consumptionRate = optimalItemProductionRates[ItemID.LOGS];
        }
    }

    /// <summary>
    /// Appends one day sample per produced item type and category, with 0 recorded while the
    /// building is idle. Every eighth call also averages the day queue into a week sample, and
    /// every twenty-ninth call into a month sample. It then reschedules itself.
    /// </summary>
    public void RecordProductionRate()
    {
        int productionRecordsPerDay = Game.instance.codex.playerInfo.buildingProductionRecordsPerDay;

        bool isInIdleState = building.IsIdle();
        // The counters are read once before the loop. If there are no produced types, the loop
        // does not run and the counters do not advance.
        int monthCount = countSinceLastMonthRecord;
        int weekCount = countSinceLastWeekRecord;
        foreach (KeyValuePair<ItemID, float> kvp in optimalItemProductionRates)
        {
            if (!Mathf.Approximately(kvp.Value, 0f))
            {
                lastPositiveProductivityRate = kvp.Value;
            }
            optimalItemProductionRateDayHistories[kvp.Key].Enqueue(isInIdleState ? 0f : kvp.Value);
            if (optimalItemProductionRateDayHistories[kvp.Key].Count > productionRecordsPerDay)
            {
                optimalItemProductionRateDayHistories[kvp.Key].Dequeue();
            }
            float calcScore;
            // The week and month counters advance once per call, whatever the number of item
            // types, so every item type records on the same calls.
            if (monthCount == 28)
            {
                countSinceLastMonthRecord = 0;

                float total = 0;
                foreach (float productionRecord in optimalItemProductionRateDayHistories[kvp.Key])
                {
                    total += productionRecord;
                }

                // The sum is divided by records per day rather than the queue length, so a day
                // queue that is not yet full gives a lower average.
                calcScore = total / productionRecordsPerDay;

                optimalItemProductionRateMonthHistories[kvp.Key].Enqueue(calcScore);
                if (optimalItemProductionRateMonthHistories[kvp.Key].Count > 28)
                {
                    optimalItemProductionRateMonthHistories[kvp.Key].Dequeue();
                }

                // The week and month factor queues take a copy of the current daily factor
                // whenever a week or month sample is taken.
                lastMonthProductivityFactors.Enqueue(lastDayProductivityFactor);
                if (lastMonthProductivityFactors.Count > 28)
                {
                    lastMonthProductivityFactors.Dequeue();
                }
            }
            else
            {
                countSinceLastMonthRecord = monthCount + 1;
            }

            if (weekCount == 7)
            {
                countSinceLastWeekRecord = 0;

                float total = 0;
                foreach (float productionRecord in optimalItemProductionRateDayHistories[kvp.Key])
                {
                    total += productionRecord;
                }

                calcScore = total / productionRecordsPerDay;

                optimalItemProductionRateWeekHistories[kvp.Key].Enqueue(calcScore);
                if (optimalItemProductionRateWeekHistories[kvp.Key].Count > 7)
                {
                    optimalItemProductionRateWeekHistories[kvp.Key].Dequeue();
                }

                lastWeekProductivityFactors.Enqueue(lastDayProductivityFactor);
                if (lastWeekProductivityFactors.Count > 7)
                {
                    lastWeekProductivityFactors.Dequeue();
                }
            }
            else
            {
                countSinceLastWeekRecord = weekCount + 1;
            }

        }
        foreach (KeyValuePair<Item.Category, float> kvp in optimalItemCategoryProductionRates)
        {
            optimalItemCategoryProductionRateDayHistories[kvp.Key].Enqueue(isInIdleState ? 0f : kvp.Value);
            if (optimalItemCategoryProductionRateDayHistories[kvp.Key].Count > productionRecordsPerDay)
            {
                optimalItemCategoryProductionRateDayHistories[kvp.Key].Dequeue();
            }
        }

        // The same interval as in OnCreation: 30 divided by records per day.
        building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_PRODUCTION_RECORD_RATE, 30f / productionRecordsPerDay);
    }

    public float GetMainProductionRate()
    {
        // Returns the value of whichever entry the dictionary enumerates first, or 0 when there
        // are none.
        foreach (KeyValuePair<ItemID, float> kvp in optimalItemProductionRates)
        {
            return kvp.Value;
        }

        return 0f;
    }

    /// <summary>
    /// LAST_DAY returns the stored factor, and the week and month modes average their queues (0
    /// when empty). NOW is 1 while the building is neither idle nor under construction, and 0
    /// otherwise.
    /// </summary>
    public float GetProductivityFactor(ItemStatsMode itemStatsMode)
    {
        float total = 0;
        int count = 0;
        switch (itemStatsMode)
        {
            case ItemStatsMode.LAST_DAY:
                return lastDayProductivityFactor;
            case ItemStatsMode.LAST_WEEK:
                foreach (float productivity in lastWeekProductivityFactors)
                {
                    total += productivity;
                    count += 1;
                }
                if (count == 0)
                {
                    return 0f;
                }
                return total / count;
            case ItemStatsMode.LAST_MONTH:
                foreach (float productivity in lastMonthProductivityFactors)
                {
                    total += productivity;
                    count += 1;
                }
                if (count == 0)
                {
                    return 0f;
                }
                return total / count;
            case ItemStatsMode.NOW:
                if (!building.IsIdle() && !building.IsUnderConstruction())
                {
                    return 1f;
                }
                return 0f;
            default:
                return 0f;
        }
    }

    public void CheckProductionIdle()
    {
        // Idle means both a worker unit and a utility unit are idle; only a change of this value
        // opens or closes a period.
        bool idle = building.HasIdleWorkerUnit() && building.HasIdleUtilityUnit();
        if (isCurrentlyIdle != idle)
        {
            if (idle)
            {
                OnWorkerStartIdlePeriod(Game.instance.gameTick);
            }
            else
            {
                OnWorkerEndIdlePeriod(Game.instance.gameTick);
            }
            isCurrentlyIdle = idle;
        }
    }

    public void OnWorkerStartIdlePeriod(int startTick)
    {
        // Opens a period with endTick -1; UpdateProductivity treats it as running until the
        // current tick.
        idlePeriods.Add(new BuildingIdlePeriod(startTick, -1));
    }

    public void OnWorkerEndIdlePeriod(int endTick)
    {
        // Closes only the latest period and does nothing when there is none.
        if (idlePeriods.Count == 0)
        {
            return;
        }

        idlePeriods[idlePeriods.Count - 1] = new BuildingIdlePeriod(idlePeriods[idlePeriods.Count - 1].startTick, endTick);
    }

    public void StartProductivityCheck()
    {
        // Records the start and asks for UpdateProductivity after 1, replacing any pending update.
        startProductivityTick = Game.instance.gameTick;
        building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_PRODUCTION_UPDATE_SCORE, 1);
    }

    /// <summary>
    /// Sums idle ticks that fall within the last dayTicks, dividing by the whole day or, for a
    /// recent start, the ticks since StartProductivityCheck. For example, a start 500 ticks ago
    /// with a longer day and 100 idle ticks gives 1 minus 100 over 500, which is 0.8. It then
    /// reschedules itself after 90.
    /// </summary>
    public void UpdateProductivity()
    {
        int idx = idlePeriods.Count;
        int tickForPreviousDay = Game.instance.gameTick - NumberExtensions.dayTicks;
        int trueTicksSinceStartProductivityTick = Game.instance.gameTick - startProductivityTick;
        int ticksInDayAfterStart = NumberExtensions.dayTicks;
        if (ticksInDayAfterStart > trueTicksSinceStartProductivityTick)
        {
            ticksInDayAfterStart = trueTicksSinceStartProductivityTick;
        }

        int timeWastedWaitingForItems = 0;

        while (idx-- > 0)
        {
            BuildingIdlePeriod idlePeriod = idlePeriods[idx];

            if (idlePeriod.endTick == -1)
            {
                // An open period is clipped to the day window and counted up to now.
                if (idlePeriod.startTick > tickForPreviousDay)
                {
                    timeWastedWaitingForItems += (Game.instance.gameTick - idlePeriod.startTick);
                }
                else
                {
                    timeWastedWaitingForItems += (Game.instance.gameTick - tickForPreviousDay);
                }
            }
            else
            {
                // Closed periods are clipped to the window, and periods that ended before it are
                // removed while walking backwards, so the removal does not skip entries.
                if (idlePeriod.startTick > tickForPreviousDay)
                {
                    timeWastedWaitingForItems += (idlePeriod.endTick - idlePeriod.startTick);
                }
                else if (idlePeriod.endTick > tickForPreviousDay)
                {
                    timeWastedWaitingForItems += (idlePeriod.endTick - tickForPreviousDay);
                }
                else
                {
                    // We can get rid of this idlePeriod as it doesn't matter for the prior day's calculation anymore
                    idlePeriods.RemoveAt(idx);
                }
            }
        }

        lastDayProductivityFactor = 1f - (timeWastedWaitingForItems / (float)ticksInDayAfterStart);
        building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_PRODUCTION_UPDATE_SCORE, 90);
    }

    public void RecordItemExport(Item item, Building destinationBuilding)
    {
    }

    /// <summary>
    /// Pending multiplayer commands are queued here until applied, and listeners are told the state
    /// that will result.
    /// </summary>
    public void AddPreparedChangePrioritisationCommand(ChangeBuildingProductionStateUserCommand cmd)
    {
        if (mpPreparedChangeProductionStateCommands == null)
            mpPreparedChangeProductionStateCommands = new List<ChangeBuildingProductionStateUserCommand>();
        mpPreparedChangeProductionStateCommands.Add(cmd);
        onProductionStateUpdated?.Invoke(IsPreparedEnabled());
    }

    public void RemovePreparedChangePrioritisationCommand(ChangeBuildingProductionStateUserCommand cmd)
    {
        // Only valid after AddPreparedChangePrioritisationCommand, since the list is created
        // lazily there.
        mpPreparedChangeProductionStateCommands.Remove(cmd);
        onProductionStateUpdated?.Invoke(IsPreparedEnabled());
    }

    public bool IsPreparedEnabled()
    {
        // The most recently queued command decides the reported state; with none pending, the live
        // isEnabled is used.
        if (mpPreparedChangeProductionStateCommands != null && mpPreparedChangeProductionStateCommands.Count > 0)
        {
            return mpPreparedChangeProductionStateCommands[mpPreparedChangeProductionStateCommands.Count - 1].isEnabled;
        }
        return IsEnabled();
    }

    public virtual void StartDeconstruction()
    {
        // Deconstruction disables production, which cancels the current cycle and drops demands.
        UpdateEnabled(false);
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public bool UpdateEnabled(bool isOn)
    {
        // Disabling cancels the cycle and demands, and enabling re-requests inputs and fuel.
        // Either way the rates are rebuilt, becoming zero while disabled.
        isEnabled = isOn;
        if (!isEnabled)
        {
            CancelProduction();
        }
        else
        {
            ResumeProduction();
        }

        UpdateProductionRates();
        onProductionStateUpdated?.Invoke(IsPreparedEnabled());
        return true;
    }

    public void UpdateClearanceEnabled(bool isOn)
    {
        isClearanceModeEnabled = isOn;
        // A worker idle check lets the change in clearance mode apply straight away.
        building.ForceWorkerIdleCheck();

        if (onProductionClearanceModeUpdated != null) onProductionClearanceModeUpdated(isClearanceModeEnabled);
    }

    /// <summary>
    /// Cancels workers, removes production item and category demands, releases expected storage
    /// slots for inputs on their way, cancels fuel, and resets processing.
    /// </summary>
    protected virtual void CancelProduction()
    {
        CancelProductionWorkers();

        building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Production, building);
        building.ownerData.owner.RemoveItemCategoryDemands(ItemDemandBase.SourceType.Production, building);
        
        if (building.productionIncomingStorageData != null)
        {
            List<Item> incomingItems = ReusableData.GetItemList();
            building.productionIncomingStorageData.GetAllDestinedItems(incomingItems);
            foreach (Item item in incomingItems)
            {
                // The expected slot is released before the location is cleared, because
                // UnExpectItem is passed that location.
                if (item.nextStorageLocation != null)
                {
                    item.nextStorageLocation.storageBlock.UnExpectItem(item, item.nextStorageLocation);
                    item.nextStorageLocation = null;
                }
            }
            ReusableData.Release(incomingItems);
        }

        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.Cancel();
        }

        OnCancelBuildingProcessing();
    }

    protected virtual void CancelProductionWorkers()
    {
        foreach (Unit unit in building.workerUnits)
        {
            unit.CancelProduction();
        }
    }

    private void ResumeProduction()
    {
        // Inputs are requested again, fuel demands rechecked, and an idle check forced so units
        // pick up the cycle.
        CheckProductionItemNeeds();

        if (building.fuelConsumptionData != null)
        {
            building.fuelConsumptionData.CheckFuelDemands();
        }

        building.ForceIdleCheck();
    }

    public virtual bool IsValidPriorityLayer(FloorTileLayer layer)
    {
        return true;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The write order must match Deserialise exactly, as must the encoded types;
        // productionBalance is cast to a byte.
        offset = DataEncoder.Encode(state, buffer, offset);
        offset = DataEncoder.Encode(startedProcessingTick, buffer, offset);
        offset = DataEncoder.Encode(completionProcessingTick, buffer, offset);
        offset = DataEncoder.Encode((byte)productionBalance, buffer, offset);
        offset = DataEncoder.Encode(isEnabled, buffer, offset);
        offset = DataEncoder.EncodeList(itemRequirements, buffer, offset);
        offset = DataEncoder.EncodeList(itemStackGroupsProduced, buffer, offset);
        offset = DataEncoder.Encode(recentProductionItemStackIdHistory, buffer, offset);
        offset = DataEncoder.Encode(itemDestinationHistories, buffer, offset);
        offset = DataEncoder.Encode(firstProductionStartTick, buffer, offset);
        offset = DataEncoder.Encode(workerStartedTick, buffer, offset);
        offset = DataEncoder.Encode(optimalItemProductionRates, buffer, offset);
        offset = DataEncoder.Encode(optimalItemCategoryProductionRates, buffer, offset);
        offset = DataEncoder.Encode(customOptimalItemProductionRates, buffer, offset);
        offset = DataEncoder.Encode(targetNaturalResourceTypeId, buffer, offset);
        offset = DataEncoder.Encode(lastDayProductivityFactor, buffer, offset);
        offset = DataEncoder.Encode(lastWeekProductivityFactors, buffer, offset);
        offset = DataEncoder.Encode(lastMonthProductivityFactors, buffer, offset);
        offset = DataEncoder.EncodeList(idlePeriods, buffer, offset);
        offset = DataEncoder.Encode(startProductivityTick, buffer, offset);
        // NOTE: I found it quite strange that we didn't serialise this, so now we do! Added v193
        offset = DataEncoder.Encode(optimalItemProductionRateDayHistories, buffer, offset);
        offset = DataEncoder.Encode(optimalItemProductionRateWeekHistories, buffer, offset);
        offset = DataEncoder.Encode(optimalItemProductionRateMonthHistories, buffer, offset);
        offset = DataEncoder.Encode(countSinceLastMonthRecord, buffer, offset);
        offset = DataEncoder.Encode(countSinceLastWeekRecord, buffer, offset);
        offset = DataEncoder.Encode(optimalItemCategoryProductionRateDayHistories, buffer, offset);
        offset = DataEncoder.Encode(lastPositiveProductivityRate, buffer, offset);

        offset = DataEncoder.EncodeList(staggeredRunningCosts, buffer, offset);
        offset = DataEncoder.EncodeObj(itemStackGroupInProduction, buffer, offset);
        offset = DataEncoder.Encode(isCurrentlyIdle, buffer, offset);
        offset = DataEncoder.Encode(buildingAgeAtStartOfProcessing, buffer, offset);
        offset = DataEncoder.Encode(isClearanceModeEnabled, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Reads fields in Serialise order. Fields guarded by currentBundleVersion are read only
        // from saves at or above that number and otherwise keep their current values, such as the
        // initialisers of a new instance.
        offset = DataEncoder.Decode(out state, buffer, offset);
        offset = DataEncoder.Decode(out startedProcessingTick, buffer, offset);
        offset = DataEncoder.Decode(out completionProcessingTick, buffer, offset);
        offset = DataEncoder.DecodeByte(out productionBalance, buffer, offset);
        offset = DataEncoder.Decode(out isEnabled, buffer, offset);
        offset = DataEncoder.DecodeList(out itemRequirements, buffer, offset);
        offset = DataEncoder.DecodeList(out itemStackGroupsProduced, buffer, offset);
        offset = DataEncoder.Decode(out recentProductionItemStackIdHistory, buffer, offset);
        offset = DataEncoder.Decode(out itemDestinationHistories, buffer, offset);
        offset = DataEncoder.Decode(out firstProductionStartTick, buffer, offset);
        offset = DataEncoder.Decode(out workerStartedTick, buffer, offset);
        if (Game.instance.currentBundleVersion >= 187)
        {
            // Saves below 187 carry neither rate dictionary, so the rates stay as initialised
            // until UpdateProductionRates runs.
            offset = DataEncoder.Decode(out optimalItemProductionRates, buffer, offset);
            offset = DataEncoder.Decode(out optimalItemCategoryProductionRates, buffer, offset);
        }
        offset = DataEncoder.Decode(out customOptimalItemProductionRates, buffer, offset);
        offset = DataEncoder.Decode(out targetNaturalResourceTypeId, buffer, offset);
        offset = DataEncoder.Decode(out lastDayProductivityFactor, buffer, offset);
        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.Decode(out lastWeekProductivityFactors, buffer, offset);
            offset = DataEncoder.Decode(out lastMonthProductivityFactors, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 193)
        {
            // Idle periods, the productivity start and the rate histories exist only from 193 on;
            // within that block, week data needs 248.
            offset = DataEncoder.DecodeList(out idlePeriods, buffer, offset);
            offset = DataEncoder.Decode(out startProductivityTick, buffer, offset);
            offset = DataEncoder.Decode(out optimalItemProductionRateDayHistories, buffer, offset);
            if (Game.instance.currentBundleVersion >= 248)
            {
                offset = DataEncoder.Decode(out optimalItemProductionRateWeekHistories, buffer, offset);
            }
            offset = DataEncoder.Decode(out optimalItemProductionRateMonthHistories, buffer, offset);
            offset = DataEncoder.Decode(out countSinceLastMonthRecord, buffer, offset);
            if (Game.instance.currentBundleVersion >= 248)
            {
                offset = DataEncoder.Decode(out countSinceLastWeekRecord, buffer, offset);
            }
            offset = DataEncoder.Decode(out optimalItemCategoryProductionRateDayHistories, buffer, offset);
            offset = DataEncoder.Decode(out lastPositiveProductivityRate, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 218)
        {
            offset = DataEncoder.DecodeList(out staggeredRunningCosts, buffer, offset);
        }
        // Read unconditionally, in the same position Serialise writes it after the staggered
        // costs.
        offset = DataEncoder.DecodeObj(out itemStackGroupInProduction, buffer, offset);
        if (Game.instance.currentBundleVersion >= 266)
        {
            offset = DataEncoder.Decode(out isCurrentlyIdle, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 358)
        {
            offset = DataEncoder.Decode(out buildingAgeAtStartOfProcessing, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 932)
        {
            offset = DataEncoder.Decode(out isClearanceModeEnabled, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
