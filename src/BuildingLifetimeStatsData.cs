/*
 * Keeps lifetime statistics for one building: the tick it was created, a running count per item
 * type, and a rolling log of its 20 most recent item arrivals. RecordItemArrival measures how long
 * each delivered item took and compares that with the expected time from the building's production
 * consumption stats. It passes records with a usable factor to the owner and fires
 * onItemArrivalRecorded. Everything is saved and loaded in one fixed field order.
 */
using System.Collections.Generic;

public class BuildingLifetimeStatsData : EntityDataComponent
{
    #region Variables.
    public int creationTick;

    /// <summary>
    /// Counts keyed by item type, compared through ItemIDComparer; RegisterItem creates an entry on
    /// first use.
    /// </summary>
    public Dictionary<ItemID, int> itemStats = new Dictionary<ItemID, int>(new ItemIDComparer());
    /// <summary>
    /// Saved and loaded, but not otherwise used in this class.
    /// </summary>
    List<int> zzz_constructionTimestamps = new List<int>();
    /// <summary>
    /// Oldest first; RecordItemArrival drops the head once more than 20 are held.
    /// </summary>
    public Queue<BuildingItemArrivalRecord> recentItemArrivals = new Queue<BuildingItemArrivalRecord>();

    public event System.Action onItemArrivalRecorded;
    #endregion

    #region Getters / Setters.
    #endregion

    #region Virtual / abstract functions.
    #endregion

    public BuildingLifetimeStatsData()
    {
        typeId = EntityDataComponent.TypeID.Building_Lifetime_Stats;
    }

    #region Entity Data Functions
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        // Set only on creation; a load keeps the saved value, or 0 for bundles before version 828.
        creationTick = Game.instance.gameTick;
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);
    }
    #endregion

    /// <summary>
    /// Adds to the running count, or starts a new entry at addAmount: two calls with the default
    /// leave 2.
    /// </summary>
    public void RegisterItem(ItemID itemTypeId, int addAmount = 1)
    {
        int amount;
        if (itemStats.TryGetValue(itemTypeId, out amount) == true)
        {
            itemStats[itemTypeId] = amount + addAmount;
        }
        else
        {
            itemStats.Add(itemTypeId, addAmount);
        }
    }

    public void RecordItemArrival(Item item)
    {
        Building building = entity as Building;
        Dictionary<Item.Category, ItemConsumptionStat> productionCategoryStats;
        Dictionary<ItemID, ItemConsumptionStat> productionStats;

        // Ticks since the item set off for this building.
        int journeyTicks = Game.instance.gameTick - item.destinationDeliveryStartTick;
        // Stays -1 when the building has no production stat for the item, which keeps the record
        // from reaching the owner below.
        float journeyTimeFactor = -1f;
        ItemConsumptionStat itemDemandComponent = null;
        // The expected journey is this many consumption intervals; the item-type branch raises it
        // to 4 for energy, coal and charcoal.
        int defaultAmountRequired = 2;

        // Category stats are checked before item-type stats, so a category match wins and always
        // uses the multiplier of 2.
        if (building.itemCategoryConsumptionStatsDict.TryGetValue(ItemDemandBase.SourceType.Production, out productionCategoryStats) && productionCategoryStats.TryGetValue(item.category, out itemDemandComponent))
        {
            // The interval between consumed items is a day's ticks divided by consumptionRate /
            // amountRequired. For example, rate 4 and amount 1 give a quarter day, times 2 is half
            // a day, so a half-day journey scores 1.0 and a full-day journey 2.0.
            journeyTimeFactor = journeyTicks / ((NumberExtensions.dayTicks / (itemDemandComponent.consumptionRate / itemDemandComponent.amountRequired)) * defaultAmountRequired);
        }
        else if (building.itemConsumptionStatsDict.TryGetValue(ItemDemandBase.SourceType.Production, out productionStats) && productionStats.TryGetValue(item.typeId, out itemDemandComponent))
        {
            if (item.typeId == ItemID.ENERGY_L1 || item.typeId == ItemID.ENERGY_L2 || item.typeId == ItemID.ENERGY_L3 || item.typeId == ItemID.COAL || item.typeId == ItemID.CHARCOAL)
                defaultAmountRequired = 4;

            journeyTimeFactor = journeyTicks / ((NumberExtensions.dayTicks / (itemDemandComponent.consumptionRate / itemDemandComponent.amountRequired)) * defaultAmountRequired);
        }

        // Layer refs are copied into a new list, so the record keeps the path as it stood on
        // arrival; the flag id list below is the item's own list, assigned by reference.
        List<FloorTileLayerRef> journeySoFar = new List<FloorTileLayerRef>();
        foreach(FloorTileLayerRef journeyItem in item.journeySoFarLayerRefs)
        {
            journeySoFar.Add(journeyItem);
        }
        BuildingItemArrivalRecord itemArrivalStat = new BuildingItemArrivalRecord()
        {
            itemTypeId = item.typeId,                   //Item Type:
            itemCategory = item.category,               //What category was consumed by this building?
            sourceType = item.demandSourceType,
            itemUId = item.uid,
            sourceBuildingUId = item.sourceBuilding != null ? item.sourceBuilding.uid : -1,
            lastStorageBuildingUId = item.lastStorageBuildingUId,
            destinationBuildingUId = entity.uid,        //What building was the destination.
            arrivalTick = Game.instance.gameTick,       //On what tick did this arrive at the destination building?
            journeyTicks = journeyTicks,                //How many ticks did this take?
            journeyTimeFactor = journeyTimeFactor,      //How many 'recipe processes' was this journey duration from the recipe's duration?
                                                        //If this is 1.0, that means it took exactly as expected. If it was 2.0, that means it took twice as long as expected - i.e. the recipe consumes twice as fast.
                                                        //Expected journeyTicks = 1800 / (recipe.sizePerDayPerUnit / recipe.itemAmount) * 2         //Note that for energy, it's four (4) not two (2).
            journeyLayerRefs = journeySoFar,
            zzz_journeyFlagUIds = item.zzz_journeyFlagUIds,
        };

        //We only record item arrivals if production time was greater than 0.
        if (journeyTimeFactor > 0)
        {
            // Only records with a positive factor go to the owner; every record still enters the
            // local log.
            building.ownerData.owner.RecordProductionItemArrival(itemArrivalStat);
        }
               
        recentItemArrivals.Enqueue(itemArrivalStat);

        // Each call adds one record, so removing one keeps the log at 20 at most.
        if(recentItemArrivals.Count > 20)
        {
            recentItemArrivals.Dequeue();
        }

        if (onItemArrivalRecorded != null)
            onItemArrivalRecorded();
    }

    #region Serialisation / Deserialisation.
    /// <summary>
    /// Order has to match Deserialise; creationTick comes last and is read only for bundle version
    /// 828 and later.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemStats, buffer, offset);
        offset = DataEncoder.Encode(zzz_constructionTimestamps, buffer, offset);
        offset = DataEncoder.Encode(recentItemArrivals, buffer, offset);
        offset = DataEncoder.Encode(creationTick, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemStats, buffer, offset);
        offset = DataEncoder.Decode(out zzz_constructionTimestamps, buffer, offset);
        offset = DataEncoder.Decode(out recentItemArrivals, buffer, offset);
        if (Game.instance.currentBundleVersion >= 828)
        {
            offset = DataEncoder.Decode(out creationTick, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
    #endregion
}
