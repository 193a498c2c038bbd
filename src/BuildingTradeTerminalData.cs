/*
 * Runs a trade terminal building's cycle of visiting ships and the trading done while a ship is
 * docked. Each call to OnProcessAction moves the ship state one step through waiting, landing,
 * landed and departing. Each step replaces the building's trade-terminal timestamp with the next
 * duration and records start and completion ticks for GetProgress. Selling rules, supply rules and
 * purchase orders are each kept as a list plus an item-keyed dictionary, and CalculateDemands
 * turns the rules into item demands. While a ship is docked, OnIdleUtilityUnit gives idle units
 * one sell, supply or purchase fetch at a time, and each is tracked in activeWorkerActions until
 * OnCompleteWorkerAction settles it. Only lists and counters are serialised, so OnPostDeserialise
 * must rebuild the dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Building data component that owns the trade ship state machine, the trade rules, market contract
/// engagements and in-flight worker fetches for one building.
/// </summary>
public class BuildingTradeTerminalData : EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
    public BuildingTradeTerminalData()
	{
		typeId = EntityDataComponent.TypeID.Building_Trade_Terminal;
    }

    public override void OnCreation(Entity entity)
    {
        // Cached as a Building, since nearly every method here reaches storage, owner and
        // timestamps through it.
        building = entity as Building;

        base.OnCreation(entity);
    }

    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        building = entity as Building;

        // A stored timestamp of -1 for this action gets a new one marked one unit ahead.
        // In-progress worker actions are dropped in that case, so the state machine is called
        // again soon after loading without stale fetches.
        if (building.timestampData.GetActionTimestamp(TimestampAction.BUILDING_TRADE_TERMINAL_ACTION) == -1)
        {
            building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_TRADE_TERMINAL_ACTION, 1);
            activeWorkerActions.Clear();
        }

        // Rebuild contract engagement lookup.
        int i = marketContractItemEngagements.Count;
        // The dictionaries are not serialised, so they are rebuilt from the decoded lists. The
        // loop walks backwards, so each per-item engagement list ends up in reverse order of the
        // saved list.
        while (i-- > 0)
        {
            marketContractItemEngagements[i].OnPostDeserialise();

            List<MarketContractItemEngagement> marketContractItemEngagementList;
            if (marketContractItemEngagementsDict.TryGetValue(marketContractItemEngagements[i].itemTypeId, out marketContractItemEngagementList) == true)
            {
                marketContractItemEngagementList.Add(marketContractItemEngagements[i]);
            }
            else
            {
                marketContractItemEngagementsDict[marketContractItemEngagements[i].itemTypeId] = new List<MarketContractItemEngagement>() { marketContractItemEngagements[i] };
            }
        }

        // Selling Items!
        i = sellingRules.Count;
        while (i-- > 0)
        {
            // Plain assignment overwrites on a repeated item type, so with the backward walk the
            // entry with the lowest list index wins. The same holds for purchase orders and supply
            // rules below.
            sellingRulesDict[sellingRules[i].itemTypeId] = sellingRules[i];
        }

        // Purchase Orders
        i = purchaseOrders.Count;
        while (i-- > 0)
        {
            purchaseOrdersDict[purchaseOrders[i].itemTypeId] = purchaseOrders[i];
        }

        // Supply Resources
        i = supplyRules.Count;
        while (i-- > 0)
        {
            supplyRulesDict[supplyRules[i].itemTypeId] = supplyRules[i];
        }

        // Each action must resolve its references against the building before its item field can
        // be checked below.
        foreach (TraderTerminalWorkerAction action in activeWorkerActions)
        {
            action.OnPostDeserialise(building);
        }

        i = activeWorkerActions.Count;
        // Walks backwards because entries are removed in place. Actions whose item could not be
        // resolved are dropped. The rest subscribe to the item's destruction again, because event
        // subscriptions are not part of the saved data.
        while (i-- > 0)
        {
            if (activeWorkerActions[i].item == null)
            {
                activeWorkerActions.RemoveAt(i);
            }
            else
            {
                activeWorkerActions[i].item.onDestroyed += ItemOnonDestroyed;
            }
        }
    }

    public Building building { get; private set; }

    #region ShipData

    /// <summary>
    /// Ship cycle states in the order OnProcessAction advances them. After SHIP_DEPARTING the cycle
    /// wraps back to WAITING_FOR_SHIP through CallNextTradeShip.
    /// </summary>
    public enum ShipState
    {
        WAITING_FOR_SHIP,
        SHIP_LANDING,
        SHIP_LANDED,
        SHIP_DEPARTING,
    }
    public ShipState shipState;
    /// <summary>
    /// Tick at which the current state began; GetProgress measures from here.
    /// </summary>
    public int startShipProcessTick;
    /// <summary>
    /// Tick returned by the timestamp call when the current state was scheduled; GetProgress
    /// measures up to here.
    /// </summary>
    public int completionShipProcessTick;

    /// <summary>
    /// Every state change goes through here so that onShipStateChanged subscribers hear about it.
    /// </summary>
    private void SetShipState(ShipState newState)
    {
        shipState = newState;
        if (onShipStateChanged != null)
        {
            onShipStateChanged();
        }
    }

    #endregion

    /// <summary>
    /// Sent as the int payload of SpacePortShipAction events to tell listeners which part of the
    /// ship cycle began or finished.
    /// </summary>
    public enum SubAction
    {
        ShipLandingStarted,
        ShipLandingCompleted,
        ShipDepartureStarted,
        ShipDepartureCompleted,
    }
    
    public void OnConstructionComplete()
    {
        // Starts the first wait with the full interval. Passing true keeps the departure duration
        // from being subtracted, because no ship has left yet.
        CallNextTradeShip(true);
    }

    public void OnDestructionStart()
    {
    }

    public void OnDestructionComplete()
    {
    }

    public void OnCaptured()
    {
    }

    /// <summary>
    /// Starts from the configured interval and applies at most one tech reduction. The second tier
    /// is checked first, so it replaces the first tier's reduction rather than stacking with it.
    /// Example: an interval of 600 with a 25 percent reduction gives 600 × (1 − 0.25) = 450.
    /// </summary>
    public float GetShipInterval()
    {
        float interval = this.GetInfo<BuildingTradeTerminalDataInfo>().shipInterval;

        if(building.ownerData.owner.HasResearchedTech(TechID.TRADE_VISIT_INTERVAL_2))
        {
            TradeIntervalTechInfo info = TechID.TRADE_VISIT_INTERVAL_2.ToInfo<TradeIntervalTechInfo>();
            interval *= (1.0f - info.intervalReductionPercentage / 100.0f);
        }
        else if(building.ownerData.owner.HasResearchedTech(TechID.TRADE_VISIT_INTERVAL_1))
        {
            TradeIntervalTechInfo info = TechID.TRADE_VISIT_INTERVAL_1.ToInfo<TradeIntervalTechInfo>();
            interval *= (1.0f - info.intervalReductionPercentage / 100.0f);
        }

        return interval;
    }

    /// <summary>
    /// Enters WAITING_FOR_SHIP and schedules the landing. Example: an interval of 600 with a
    /// departure duration of 30 gives a wait of 570 after a departure, but the full 600 right after
    /// construction.
    /// </summary>
    public void CallNextTradeShip(bool isOnConstruction)
    {
        SetShipState( ShipState.WAITING_FOR_SHIP);
        startShipProcessTick = Game.instance.gameTick;

        float shipInterval = GetShipInterval();
        if (isOnConstruction == false)
        {
            // Delivering new ships only to station can save the time it takes for ships to depart.
            shipInterval -= this.GetInfo<BuildingTradeTerminalDataInfo>().shipDepartDuration;
        }

        // Replaces any pending timestamp for this action rather than adding a second one. The
        // returned tick becomes the end point for GetProgress.
        completionShipProcessTick = building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_TRADE_TERMINAL_ACTION, shipInterval);
    }

    /// <summary>
    /// Waiting ended: the ship starts landing for shipLandingDuration, and the animation is flagged
    /// dirty for the landing.
    /// </summary>
    private void OnTradeShipLanding()
    {
        SetShipState(ShipState.SHIP_LANDING);
        startShipProcessTick = Game.instance.gameTick;
        completionShipProcessTick = building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_TRADE_TERMINAL_ACTION, this.GetInfo<BuildingTradeTerminalDataInfo>().shipLandingDuration);
        building.AddEvent(EntityEvent.Type.SpacePortShipAction, (int)SubAction.ShipLandingStarted);
        building.SetDirty(EntityDirtyType.ANIMATION);
    }

    private void OnTradeShipLanded()
    {
        // The per-visit cap is reset at each landing. CheckDeparture and
        // IsAcceptingMoreResourceThisVisit compare against it.
        maxItemsLoadedThisVisit = this.GetInfo<BuildingTradeTerminalDataInfo>().maxSalesPerVisit;

        SetShipState(ShipState.SHIP_LANDED);
        startShipProcessTick = Game.instance.gameTick;
        // minShipDockDuration is only the earliest the ship may leave. When it runs out,
        // OnTradeShipVisitTimeUp still waits for active worker actions to finish.
        completionShipProcessTick = building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_TRADE_TERMINAL_ACTION, this.GetInfo<BuildingTradeTerminalDataInfo>().minShipDockDuration);
        // The ship can now accept loads, so idle units are prompted to query OnIdleUtilityUnit
        // again.
        building.ForceUtilityIdleCheck();
        building.AddEvent(EntityEvent.Type.SpacePortShipAction, (int)SubAction.ShipLandingCompleted);
        building.UnsetDirty(EntityDirtyType.ANIMATION);
    }

    /// <summary>
    /// Marks the dock time as spent. If units are still carrying items, departure is deferred, and
    /// later CheckDeparture calls from OnIdleUtilityUnit retry it.
    /// </summary>
    private void OnTradeShipVisitTimeUp()
    {
        isVisitTimeUp = true;
        CheckDeparture();
    }

    /// <summary>
    /// Leaves once the dock time is up or the completed-load count has reached the cap. In both
    /// cases every active worker action must be done first, so an item a unit is carrying is never
    /// left behind.
    /// </summary>
    private void CheckDeparture()
    {
        if (isVisitTimeUp == true || itemsLoadedThisVisit >= maxItemsLoadedThisVisit)
        {
            if (activeWorkerActions.Count == 0)
            {
                OnShipDeparture();
            }
        }
    }

    /// <summary>
    /// Raises trade demands so incoming storage fills toward each rule's target. Selling rules are
    /// handled before supply rules and share one running count of free space. Example: with a
    /// target of 10, 8 free spaces, 3 items stored and 2 already demanded, the demand is min(10, 8)
    /// − 3 − 2 = 3, leaving 5 spaces for the next rule.
    /// </summary>
    public void CalculateDemands()
    {
        int availableSpace = building.incomingStorageData.GetSpacesAvailable();
        
        foreach(BuildingTradeTerminalSellingRule saleRule in sellingRules)
        {
            int targetCount = 0;
            // Recurring rules aim at their fixed target, and one-off rules at their remaining
            // amount. Any other type keeps a target of 0 and so never yields a positive demand.
            if(saleRule.type == BuildingTradeTerminalSellingRule.Type.RECURRING)
            {
                targetCount = saleRule.recurringTargetAmount;
            }
            else if(saleRule.type == BuildingTradeTerminalSellingRule.Type.ONE_OFF)
            {
                targetCount = saleRule.currentAmount;
            }

            int demandAmount = Mathf.Min(targetCount, availableSpace) - building.incomingStorageData.GetAmountOfItem(saleRule.itemTypeId) - building.GetItemDemandCountForItem(saleRule.itemTypeId, ItemDemandBase.SourceType.Trade);

            UnityEngine.Debug.LogFormat("CalculateDemands - demandAmount: {0}", new object[] { demandAmount });

            if (demandAmount > 0)
            {
                availableSpace -= demandAmount;

                ItemDemand demand = building.ownerData.owner.DemandItem(building, saleRule.itemTypeId, demandAmount, ItemDemandBase.SourceType.Trade, demandAmount);

                // A demand with a checkTick of -1 gets a check scheduled for the next tick.
                if (demand.checkTick == -1)
                {
                    Game.instance.MarkItemDemand(demand, Game.instance.gameTick + 1);
                }
            }
        }

        // Same calculation as above for supply rules, using whatever space the selling rules left.
        foreach (BuildingTradeTerminalSupplyRule supplyRule in supplyRules)
        {
            int targetCount = 0;
            if (supplyRule.type == BuildingTradeTerminalSupplyRule.Type.RECURRING)
            {
                targetCount = supplyRule.recurringTargetAmount;
            }
            else if (supplyRule.type == BuildingTradeTerminalSupplyRule.Type.ONE_OFF)
            {
                targetCount = supplyRule.currentAmount;
            }

            int demandAmount = Mathf.Min(targetCount, availableSpace) - building.incomingStorageData.GetAmountOfItem(supplyRule.itemTypeId) - building.GetItemDemandCountForItem(supplyRule.itemTypeId, ItemDemandBase.SourceType.Trade);

            if (demandAmount > 0)
            {
                availableSpace -= demandAmount;

                ItemDemand demand = building.ownerData.owner.DemandItem(building, supplyRule.itemTypeId, demandAmount, ItemDemandBase.SourceType.Trade, demandAmount);

                if (demand.checkTick == -1)
                {
                    Game.instance.MarkItemDemand(demand, Game.instance.gameTick + 1);
                }
            }
        }
    }

    /// <summary>
    /// Closes the visit: it clears the visit flags, lets every rule and order close its visit, and
    /// tops up recurring sell demand. It consumes everything loaded into trade-sale storage, so
    /// those items leave with the ship. Then it schedules the departure duration.
    /// itemsLoadedThisVisit is reset later, in OnTradeShipDeparted.
    /// </summary>
    private void OnShipDeparture()
    {
        isVisitTimeUp = false;
        prospectiveItemsLoadedThisVisit = 0;

        int i = sellingRules.Count;
        while (i-- > 0)
        {
            sellingRules[i].OnShipVisitComplete();

            if(sellingRules[i].type == BuildingTradeTerminalSellingRule.Type.RECURRING)
            {
                // Demands back the shortfall against the recurring target. Example: a target of 10
                // with 4 stored adjusts the demand to 6. Nothing changes when storage already
                // meets the target.
                int changeAmount = sellingRules[i].recurringTargetAmount - building.incomingStorageData.GetAmountOfItem(sellingRules[i].itemTypeId);
                if (changeAmount > 0)
                {
                    building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Trade, building, sellingRules[i].itemTypeId, changeAmount);
                }
            }
        }

        i = purchaseOrders.Count;
        while (i-- > 0)
        {
            purchaseOrders[i].OnShipVisitComplete();
        }

        i = supplyRules.Count;
        while (i-- > 0)
        {
            supplyRules[i].OnShipVisitComplete();
        }

        // Copies stored items into a borrowed list first, because removing items while reading the
        // storage directly would disturb the read. The list is handed back with Release
        // afterwards.
        List<Item> tempItems = ReusableData.GetItemList();
        building.tradeSaleStorageData.GetAllStoredItems(tempItems);
        i = tempItems.Count;
        while (i-- > 0)
        {
            building.tradeSaleStorageData.RemoveItem(tempItems[i]);
            Game.instance.ConsumeItem(building.ownerData.owner, tempItems[i]);
        }
        ReusableData.Release(tempItems);

        SetShipState(ShipState.SHIP_DEPARTING);
        startShipProcessTick = Game.instance.gameTick;
        completionShipProcessTick = building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_TRADE_TERMINAL_ACTION, this.GetInfo<BuildingTradeTerminalDataInfo>().shipDepartDuration);
        // Runs after the sale storage is emptied and the rules have closed their visit, so the
        // demands reflect the post-visit amounts.
        CalculateDemands();
        building.AddEvent(EntityEvent.Type.SpacePortShipAction, (int)SubAction.ShipDepartureStarted);
        building.SetDirty(EntityDirtyType.ANIMATION);

        if (onShipStateChanged != null)
        {
            onShipStateChanged();
        }
    }

    /// <summary>
    /// The departure duration has elapsed, so the next wait starts with that duration already taken
    /// off. The completed-load count resets for the next ship.
    /// </summary>
    private void OnTradeShipDeparted()
    {
        CallNextTradeShip(false);
        itemsLoadedThisVisit = 0;

        building.AddEvent(EntityEvent.Type.SpacePortShipAction, (int)SubAction.ShipDepartureCompleted);
        building.UnsetDirty(EntityDirtyType.ANIMATION);
    }

    /// <summary>
    /// Full cycle length built from the base interval without tech reductions. Example: 600 + 60 +
    /// 30 + 30 = 720, which AddSellingRule divides by the target, so 12 items works out to 60
    /// seconds per item.
    /// </summary>
    private float GetTotalShipIntervalTime()
    {
        return this.GetInfo<BuildingTradeTerminalDataInfo>().shipInterval + this.GetInfo<BuildingTradeTerminalDataInfo>().minShipDockDuration + this.GetInfo<BuildingTradeTerminalDataInfo>().shipDepartDuration + this.GetInfo<BuildingTradeTerminalDataInfo>().shipLandingDuration;
    }

    #region MarketContractManagement
    public event Action onEngagedMarketContractsChanged;

    public List<MarketContractItemEngagement> marketContractItemEngagements = new List<MarketContractItemEngagement>();
    /// <summary>
    /// Groups engagements by item type for lookup. It must be kept in step with
    /// marketContractItemEngagements by every add and remove.
    /// </summary>
    public Dictionary<ItemID, List<MarketContractItemEngagement>> marketContractItemEngagementsDict = new Dictionary<ItemID, List<MarketContractItemEngagement>>();

    /// <summary>
    /// Resolves the contract id through the market data and returns null for an unknown id before
    /// searching.
    /// </summary>
    public MarketContractItemEngagement GetMarketContractItemEngagement(int marketContractUId, ItemID itemTypeId)
    {
        MarketContract contract = Game.instance.marketData.GetContract(marketContractUId);

        if (contract == null)
        {
            return null;
        }

        return GetMarketContractItemEngagement(contract, itemTypeId);
    }

    /// <summary>
    /// Linear search matching both the contract by reference and the item type. Returns null when
    /// there is no match.
    /// </summary>
    public MarketContractItemEngagement GetMarketContractItemEngagement(MarketContract marketContract, ItemID itemTypeId)
    {
        int i = marketContractItemEngagements.Count;
        while (i-- > 0)
        {
            if (marketContractItemEngagements[i].marketContract == marketContract && marketContractItemEngagements[i].itemTypeId == itemTypeId)
            {
                return marketContractItemEngagements[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true only when a new engagement was created. It returns false for an unknown
    /// contract id or when this contract and item are already engaged.
    /// </summary>
    public bool EngageMarketContract(int marketContractUId, ItemID itemTypeId)
    {
        MarketContract contract = Game.instance.marketData.GetContract(marketContractUId);

        if(contract == null)
        {
            return false;
        }

        if(GetMarketContractItemEngagement(contract, itemTypeId) == null)
        {
            EngageMarketContract(contract, itemTypeId);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds the engagement to the list and the per-item dictionary. Then it demands whatever this
    /// building still lacks for each of the contract's running costs on that item. Example: 8
    /// needed with 3 stored demands 5 under the Market_Contracts source.
    /// </summary>
    private void EngageMarketContract(MarketContract marketContract, ItemID itemTypeId)
    {
        if (GetMarketContractItemEngagement(marketContract, itemTypeId) == null)
        {
            MarketContractItemEngagement marketContractItemEngagement = new MarketContractItemEngagement() { marketContract = marketContract, itemTypeId = itemTypeId };
            marketContractItemEngagements.Add(marketContractItemEngagement);

            List<MarketContractItemEngagement> marketContractItemEngagementList;
            if (marketContractItemEngagementsDict.TryGetValue(marketContractItemEngagement.itemTypeId, out marketContractItemEngagementList) == true)
            {
                marketContractItemEngagementList.Add(marketContractItemEngagement);
            }
            else
            {
                marketContractItemEngagementsDict[marketContractItemEngagement.itemTypeId] = new List<MarketContractItemEngagement>() { marketContractItemEngagement };
            }

            foreach (RunningCost cost in marketContract.runningCosts)
            {
                if (cost.cost.itemTypeId == itemTypeId)
                {
                    int demand = cost.amountNeeded - building.incomingStorageData.GetAmountOfItem(cost.cost.itemTypeId);

                    if (demand > 0)
                    {
                        building.ownerData.owner.DemandItem(building, cost.cost.itemTypeId, demand, ItemDemandBase.SourceType.Market_Contracts, demand);
                    }
                }
            }

            if (onEngagedMarketContractsChanged != null)
            {
                onEngagedMarketContractsChanged();
            }
        }
    }

    public bool UnengageMarketContract(int marketContractUId, ItemID itemTypeId)
    {
        MarketContractItemEngagement marketContractItemEngagement = GetMarketContractItemEngagement(marketContractUId, itemTypeId);

        if (marketContractItemEngagement != null)
        {
            RemoveMarketContractItemEngagement(marketContractItemEngagement);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Undoes an engagement. It drops all Market_Contracts demands for the item, removes the
    /// engagement from the list and the dictionary, and clears the final-destination flag on stored
    /// and in-transit items of that type so they can be routed elsewhere.
    /// </summary>
    private void RemoveMarketContractItemEngagement(MarketContractItemEngagement doomedMarketContractItemEngagement)
    {
        // Remove from demand.
        building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Market_Contracts, building, doomedMarketContractItemEngagement.itemTypeId);

        marketContractItemEngagements.Remove(doomedMarketContractItemEngagement);

        List<MarketContractItemEngagement> marketContractItemEngagementList;
        if (marketContractItemEngagementsDict.TryGetValue(doomedMarketContractItemEngagement.itemTypeId, out marketContractItemEngagementList) == true)
        {
            marketContractItemEngagementList.Remove(doomedMarketContractItemEngagement);

            // An empty per-item list is removed so the dictionary only holds item types that still
            // have engagements.
            if (marketContractItemEngagementList.Count == 0)
            {
                marketContractItemEngagementsDict.Remove(doomedMarketContractItemEngagement.itemTypeId);
            }
        }

        // The shared scratch list is cleared before each fill, because GetAll calls add to it.
        ReusableData.tempItems.Clear();
        building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
        foreach (Item item in ReusableData.tempItems)
        {
            if (item.typeId == doomedMarketContractItemEngagement.itemTypeId)
            {
                item.isFinalDestination = false;
            }
        }

        ReusableData.tempItems.Clear();
        building.incomingStorageData.GetAllDestinedItems(ReusableData.tempItems);
        foreach (Item item in ReusableData.tempItems)
        {
            if (item.typeId == doomedMarketContractItemEngagement.itemTypeId)
            {
                item.isFinalDestination = false;
            }
        }

        if (onEngagedMarketContractsChanged != null)
        {
            onEngagedMarketContractsChanged();
        }
    }

    /// <summary>
    /// Same reference-and-type match as GetMarketContractItemEngagement, returning a bool instead.
    /// </summary>
    public bool HasEngagedMarketContract(MarketContract marketContract, ItemID itemTypeId)
    {
        int i = marketContractItemEngagements.Count;
        while (i-- > 0)
        {
            if (marketContractItemEngagements[i].marketContract == marketContract && marketContractItemEngagements[i].itemTypeId == itemTypeId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts toward the visit's load cap, then credits only the first engagement for the item type
    /// in list order. Both exits stop the loop, so a single item never counts toward two contracts.
    /// </summary>
    public void OnItemMarketContractFulfilled(ItemID itemTypeId)
    {
        itemsLoadedThisVisit++;

        for(int i = 0; i < marketContractItemEngagements.Count; i++)
        {
            MarketContractItemEngagement marketContractItemEngagement = marketContractItemEngagements[i];

            if (marketContractItemEngagement.itemTypeId == itemTypeId)
            {
                marketContractItemEngagement.OnItemFulfilled(building.ownerData.owner);

                // If the contract is still going, exit the loop.
                if (marketContractItemEngagement.marketContract.IsFinished() == false)
                {
                    break;
                }

                RemoveMarketContractItemEngagement(marketContractItemEngagement);
                // We must exit the function here to prevent other marketContractItemEngagements with the same itemTypeId from being affected.
                return;
            }
        }
    }

    /// <summary>
    /// Walks backwards because RemoveMarketContractItemEngagement shrinks the list during the walk.
    /// Every engagement on the expired contract is removed, whatever its item type.
    /// </summary>
    public void OnMarketContractExpired(MarketContract marketContract)
    {
        int i = marketContractItemEngagements.Count;
        while(i-- > 0)
        {
            if(marketContractItemEngagements[i].marketContract == marketContract)
            {
                RemoveMarketContractItemEngagement(marketContractItemEngagements[i]);
            }
        }
    }
    #endregion

    #region Selling
    public List<BuildingTradeTerminalSellingRule> sellingRules = new List<BuildingTradeTerminalSellingRule>();
    /// <summary>
    /// Keyed lookup for selling rules, one rule per item type. AddSellingRule enforces that
    /// uniqueness.
    /// </summary>
    public Dictionary<ItemID, BuildingTradeTerminalSellingRule> sellingRulesDict = new Dictionary<ItemID, BuildingTradeTerminalSellingRule>(ItemIDComparer.instance);

    public event Action<BuildingTradeTerminalSellingRule> onSellingRulesChanged;

    /// <summary>
    /// Refuses a second rule for the same item and returns false. Otherwise it registers the rule
    /// in both collections, records a consumption stat, and marks items of that type already in
    /// incoming storage as final destination so they stay for sale. Then it raises demands and
    /// prompts idle units.
    /// </summary>
    public bool AddSellingRule(BuildingTradeTerminalSellingRule.Type type, ItemID itemTypeId, int targetAmount)
    {
        if (HasSellingRule(itemTypeId))
        {
            return false;
        }

        BuildingTradeTerminalSellingRule newSalesRule = new BuildingTradeTerminalSellingRule();
        newSalesRule.OnCreation(type, itemTypeId, targetAmount);
        sellingRules.Add(newSalesRule);
        sellingRulesDict.Add(itemTypeId, newSalesRule);

        #region Consumption Stats

        float shipIntervalWithNonLandingTimes = GetTotalShipIntervalTime();
        building.OnAddConsumptionStat(new ItemConsumptionStat()
        {
            sourceType = ItemDemandBase.SourceType.Trade,
            itemTypeId = itemTypeId,
            building = building,
            consumptionRate = NumberExtensions.ToGameDayRateFromSeconds(shipIntervalWithNonLandingTimes / targetAmount),
            amountRequired = targetAmount,
        });

        #endregion

        ReusableData.tempItems.Clear();
        building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
        foreach (Item item in ReusableData.tempItems)
        {
            if (item.typeId == itemTypeId)
            {
                item.isFinalDestination = true;
            }
        }

        // Runs after the rule is registered, so the new rule gets its share of free space.
        CalculateDemands();
        building.ForceUtilityIdleCheck();

        // So we can update the UI.
        if (onSellingRulesChanged != null)
        {
            onSellingRulesChanged(newSalesRule);
        }

        return true;
    }

    /// <summary>
    /// Removes the rule and its consumption stat and trade demands. Items of that type already
    /// stored are routed elsewhere when CalculateDestination succeeds and destroyed otherwise.
    /// Demands are then recalculated for the freed space, and items still in transit lose their
    /// destination.
    /// </summary>
    public bool RemoveSellingRule(ItemID itemTypeId)
    {
        BuildingTradeTerminalSellingRule salesRuleToRemove;
        sellingRulesDict.TryGetValue(itemTypeId, out salesRuleToRemove);

        if (salesRuleToRemove == null)
        {
            return false;
        }

        sellingRules.Remove(salesRuleToRemove);
        sellingRulesDict.Remove(itemTypeId);
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Trade, itemTypeId);

        #region Demand Management
        building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Trade, building, itemTypeId);

        List<Item> items = ReusableData.GetItemList();
        building.incomingStorageData.GetAllStoredItems(items);
        foreach (Item item in items)
        {
            if (item.typeId == itemTypeId)
            {
                item.isFinalDestination = false;
                // CalculateDestination runs only after the final-destination flag is cleared, so
                // the item is free to leave this building.
                if(item.CalculateDestination(null, building, null) == true)
                {
                    building.AddItemToExportQueue(item);
                }
                else
                {
                    Game.instance.DestroyItem(building.ownerData.owner, item);
                }
            }
        }

        CalculateDemands();

        items.Clear();
        building.incomingStorageData.GetAllDestinedItems(items);
        foreach (Item item in items)
        {
            if (item.typeId == itemTypeId)
            {
                item.demandSourceType = ItemDemandBase.SourceType.None;
                item.UnsetDestinationBuilding();
            }
        }
        ReusableData.Release(items);
        #endregion

        if (onSellingRulesChanged != null)
        {
            onSellingRulesChanged(salesRuleToRemove);
        }

        return true;
    }

    /// <summary>
    /// Applies a change to the rule's target, then brings demand and the consumption stat in line.
    /// </summary>
    public bool UpdateSellingRule(ItemID itemTypeId, int changeAmount)
    {
        BuildingTradeTerminalSellingRule salesRuleToUpdate;
        sellingRulesDict.TryGetValue(itemTypeId, out salesRuleToUpdate);

        if (salesRuleToUpdate == null)
        {
            return false;
        }

        salesRuleToUpdate.ChangeTargetAmount(changeAmount);

        #region Demand/Consumption Stat Updates
        // A recurring rule cut to 0 gets its demand set to the full incoming capacity rather than
        // being removed.
        if (salesRuleToUpdate.type == BuildingTradeTerminalSellingRule.Type.RECURRING && salesRuleToUpdate.recurringTargetAmount == 0)
        {
            building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Trade, building, itemTypeId, building.incomingStorageData.capacity);
        }
        else
        {
            int targetCount = 0;
            if (salesRuleToUpdate.type == BuildingTradeTerminalSellingRule.Type.RECURRING)
            {
                targetCount = salesRuleToUpdate.recurringTargetAmount;
            }
            else if (salesRuleToUpdate.type == BuildingTradeTerminalSellingRule.Type.ONE_OFF)
            {
                targetCount = salesRuleToUpdate.currentAmount;
            }
            ItemConsumptionStat consumptionStat = building.GetItemConsumptionStat(ItemDemandBase.SourceType.Trade, salesRuleToUpdate.itemTypeId);
            consumptionStat.amountRequired = targetCount;
            consumptionStat.consumptionRate = NumberExtensions.ToGameDayRateFromSeconds(GetTotalShipIntervalTime() / targetCount);

            ItemDemand currentDemand = building.GetItemDemand(itemTypeId, ItemDemandBase.SourceType.Trade);

            // Example: a target of 12 with 5 stored adjusts the demand to 7. If storage already
            // meets or exceeds the target, any existing trade demand is removed instead.
            int demand = targetCount - building.incomingStorageData.GetAmountOfItem(itemTypeId);
            if (demand > 0)
            {
                building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Trade, building, itemTypeId, demand);
            }
            else
            {
                if (currentDemand != null)
                    building.ownerData.owner.RemoveItemDemand(currentDemand);
            }
        }
        #endregion

        if (onSellingRulesChanged != null)
        {
            onSellingRulesChanged(salesRuleToUpdate);
        }

        return true;
    }

    /// <summary>
    /// Walks backwards because each RemoveSellingRule call removes its entry from sellingRules.
    /// </summary>
    public void RemoveAllSellingRules()
    {
        int i = sellingRules.Count;
        while (i-- > 0)
        {
            RemoveSellingRule(sellingRules[i].itemTypeId);
        }
    }

    public bool HasSellingRule(ItemID itemTypeId)
    {
        return sellingRulesDict.ContainsKey(itemTypeId);
    }

    public event Action<ItemID> onSellItem;

    /// <summary>
    /// Counts toward the visit cap even when no rule matches. With a rule, it pays the item's
    /// current market price, adds reputation in proportion to that income, and removes the rule
    /// once it reports completion. The event fires in every case.
    /// </summary>
    public void OnItemSold(ItemID itemTypeId)
    {
        itemsLoadedThisVisit++;

        BuildingTradeTerminalSellingRule salesRuleToUpdate;
        if (sellingRulesDict.TryGetValue(itemTypeId, out salesRuleToUpdate) == true)
        {
            float incomeAmount = Game.instance.marketData.itemDict[itemTypeId].currentPrice;

            building.ownerData.owner.cashMoneyData.EarnCash(incomeAmount, itemTypeId);

            building.ownerData.owner.traderData.GainReputation(incomeAmount * Game.instance.codex.marketInfo.reputationPerDollar);

            salesRuleToUpdate.OnItemSold();
            if (building.ownerData.owner.IsMe() == true)
            {
                building.AddBuildingItemTradedEvent(EntityEvent.Type.BuildingItemSold, itemTypeId, incomeAmount);
            }

            if (salesRuleToUpdate.IsComplete() == true)
            {
                RemoveSellingRule(itemTypeId);
            }
        }

        if (onSellItem != null)
        {
            onSellItem(itemTypeId);
        }
    }

    /// <summary>
    /// Compares loads already assigned, not loads completed, so units are not sent for more items
    /// than the ship will take.
    /// </summary>
    private bool IsAcceptingMoreResourceThisVisit()
    {
        return prospectiveItemsLoadedThisVisit < maxItemsLoadedThisVisit;
    }

    /// <summary>
    /// Incoming capacity minus every rule's current amount, floored at zero. Example: a capacity of
    /// 20 with rules at 8 and 15 gives −3, which becomes 0.
    /// </summary>
    public int GetAvailableSellingCapacity()
    {
        int capacity = building.incomingStorageData.capacity;

        foreach(BuildingTradeTerminalSellingRule rule in sellingRules)
        {
            capacity -= rule.currentAmount;
        }

        return Mathf.Max(0, capacity);
    }

    #endregion

    #region Purchase Orders
    public enum OrderType
    {
        SELL,
        PURCHASE,
    }

    public List<BuildingTradeTerminalPurchaseOrder> purchaseOrders = new List<BuildingTradeTerminalPurchaseOrder>();
    public Dictionary<ItemID, BuildingTradeTerminalPurchaseOrder> purchaseOrdersDict = new Dictionary<ItemID, BuildingTradeTerminalPurchaseOrder>(ItemIDComparer.instance);

    public event Action<BuildingTradeTerminalPurchaseOrder> onPurchaseOrdersChanged;

    /// <summary>
    /// Unlike selling and supply rules, an existing order for the same item is not checked here.
    /// The dictionary entry is replaced and the list gains another entry.
    /// </summary>
    public bool AddPurchaseOrder(BuildingTradeTerminalPurchaseOrder.Type type, ItemID itemTypeId, int amount)
    {
        BuildingTradeTerminalPurchaseOrder newPurchaseOrder = new BuildingTradeTerminalPurchaseOrder();
        newPurchaseOrder.OnCreation(type, itemTypeId, amount);
        purchaseOrdersDict[itemTypeId] = newPurchaseOrder;
        purchaseOrders.Add(newPurchaseOrder);
        building.ForceUtilityIdleCheck();

        if (onPurchaseOrdersChanged != null)
        {
            onPurchaseOrdersChanged(newPurchaseOrder);
        }

        return true;
    }

    /// <summary>
    /// Looks the order up by item type and removes that exact object from both collections. Returns
    /// false when no order exists for the item.
    /// </summary>
    public bool RemovePurchaseOrder(ItemID itemTypeId)
    {
        BuildingTradeTerminalPurchaseOrder purchaseOrderToRemove;
        purchaseOrdersDict.TryGetValue(itemTypeId, out purchaseOrderToRemove);

        if (purchaseOrderToRemove == null)
        {
            return false;
        }

        purchaseOrdersDict.Remove(itemTypeId);
        purchaseOrders.Remove(purchaseOrderToRemove);

        if (onPurchaseOrdersChanged != null)
        {
            onPurchaseOrdersChanged(purchaseOrderToRemove);
        }

        return true;
    }

    public bool UpdatePurchaseOrder(ItemID itemTypeId, int changeAmount)
    {
        BuildingTradeTerminalPurchaseOrder purchaseOrderToUpdate;
        purchaseOrdersDict.TryGetValue(itemTypeId, out purchaseOrderToUpdate);

        if (purchaseOrderToUpdate == null)
        {
            return false;
        }

        purchaseOrderToUpdate.ChangeTargetAmount(changeAmount);

        building.ForceUtilityIdleCheck();

        if (onPurchaseOrdersChanged != null)
        {
            onPurchaseOrdersChanged(purchaseOrderToUpdate);
        }

        return true;
    }

    public bool HasPurchaseOrder(ItemID itemTypeId)
    {
        return purchaseOrdersDict.ContainsKey(itemTypeId);
    }

    public event Action<ItemID> onPurchaseItem;

    /// <summary>
    /// Advances the matching order and removes it once complete. The purchase path in
    /// OnIdleUtilityUnit advances the order itself and does not go through here, so onPurchaseItem
    /// is not raised on that path.
    /// </summary>
    public void OnItemPurchased(ItemID itemTypeId)
    {
        BuildingTradeTerminalPurchaseOrder purchaseOrderToUpdate;
        if (purchaseOrdersDict.TryGetValue(itemTypeId, out purchaseOrderToUpdate) == true)
        {
            purchaseOrderToUpdate.OnItemPurchased();
            if (purchaseOrderToUpdate.IsComplete() == true)
            {
                RemovePurchaseOrder(itemTypeId);
            }
        }

        if (onPurchaseItem != null)
        {
            onPurchaseItem(itemTypeId);
        }
    }

    public List<BuildingTradeTerminalPurchaseOrder> GetPurchaseOrders()
    {
        return purchaseOrders;
    }
    #endregion

    #region Supply Rules
    public List<BuildingTradeTerminalSupplyRule> supplyRules = new List<BuildingTradeTerminalSupplyRule>();
    /// <summary>
    /// Keyed lookup for supply rules, one rule per item type. AddSupplyRule enforces that
    /// uniqueness.
    /// </summary>
    public Dictionary<ItemID, BuildingTradeTerminalSupplyRule> supplyRulesDict = new Dictionary<ItemID, BuildingTradeTerminalSupplyRule>(ItemIDComparer.instance);

    public event Action<BuildingTradeTerminalSupplyRule> onSupplyRulesChanged;

    /// <summary>
    /// Mirrors AddSellingRule for supply rules: it refuses duplicates, records a consumption stat
    /// from the full cycle time, keeps matching stored items here, and recalculates demand.
    /// </summary>
    public bool AddSupplyRule(BuildingTradeTerminalSupplyRule.Type type, ItemID itemTypeId, int targetAmount)
    {
        if (HasSupplyRule(itemTypeId))
        {
            return false;
        }

        BuildingTradeTerminalSupplyRule newSalesRule = new BuildingTradeTerminalSupplyRule();
        newSalesRule.OnCreation(type, itemTypeId, targetAmount);
        supplyRules.Add(newSalesRule);
        supplyRulesDict.Add(itemTypeId, newSalesRule);

        #region Consumption Stats
        float shipIntervalWithNonLandingTimes = GetTotalShipIntervalTime();
        building.OnAddConsumptionStat(new ItemConsumptionStat()
        {
            sourceType = ItemDemandBase.SourceType.Trade,
            itemTypeId = itemTypeId,
            building = building,
            consumptionRate = NumberExtensions.ToGameDayRateFromSeconds(shipIntervalWithNonLandingTimes / targetAmount),
            amountRequired = targetAmount,
        });
        #endregion

        ReusableData.tempItems.Clear();
        building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
        foreach (Item item in ReusableData.tempItems)
        {
            if (item.typeId == itemTypeId)
            {
                item.isFinalDestination = true;
            }
        }

        CalculateDemands();
        building.ForceUtilityIdleCheck();

        onSupplyRulesChanged?.Invoke(newSalesRule);

        return true;
    }

    /// <summary>
    /// Mirrors RemoveSellingRule: it drops the stat and demands, re-routes or destroys matching
    /// stored items, recalculates demand, and then detaches in-transit items.
    /// </summary>
    public bool RemoveSupplyRule(ItemID itemTypeId)
    {
        BuildingTradeTerminalSupplyRule supplyRuleToRemove;
        supplyRulesDict.TryGetValue(itemTypeId, out supplyRuleToRemove);

        if (supplyRuleToRemove == null)
        {
            return false;
        }

        supplyRules.Remove(supplyRuleToRemove);
        supplyRulesDict.Remove(itemTypeId);
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Trade, itemTypeId);

        #region Demand Management
        building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Trade, building, itemTypeId);

        List<Item> items = ReusableData.GetItemList();
        building.incomingStorageData.GetAllStoredItems(items);
        foreach (Item item in items)
        {
            if (item.typeId == itemTypeId)
            {
                item.isFinalDestination = false;
                if (item.CalculateDestination(null, building, null) == true)
                {
                    building.AddItemToExportQueue(item);
                }
                else
                {
                    Game.instance.DestroyItem(building.ownerData.owner, item);
                }
            }
        }

        CalculateDemands();

        items.Clear();
        building.incomingStorageData.GetAllDestinedItems(items);
        foreach (Item item in items)
        {
            if (item.typeId == itemTypeId)
            {
                item.demandSourceType = ItemDemandBase.SourceType.None;
                item.UnsetDestinationBuilding();
            }
        }
        ReusableData.Release(items);
        #endregion

        onSupplyRulesChanged?.Invoke(supplyRuleToRemove);

        return true;
    }

    /// <summary>
    /// Mirrors UpdateSellingRule. A recurring target cut to 0 sets demand to full capacity.
    /// Otherwise demand is set to the target minus the stored amount, or removed when that is not
    /// positive.
    /// </summary>
    public bool UpdateSupplyRule(ItemID itemTypeId, int changeAmount)
    {
        BuildingTradeTerminalSupplyRule supplyRuleToUpdate;
        supplyRulesDict.TryGetValue(itemTypeId, out supplyRuleToUpdate);

        if (supplyRuleToUpdate == null)
        {
            return false;
        }

        supplyRuleToUpdate.ChangeTargetAmount(changeAmount);

        #region Demand/Consumption Stat Updates
        if (supplyRuleToUpdate.type == BuildingTradeTerminalSupplyRule.Type.RECURRING && supplyRuleToUpdate.recurringTargetAmount == 0)
        {
            building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Trade, building, itemTypeId, building.incomingStorageData.capacity);
        }
        else
        {
            int targetCount = 0;
            if (supplyRuleToUpdate.type == BuildingTradeTerminalSupplyRule.Type.RECURRING)
            {
                targetCount = supplyRuleToUpdate.recurringTargetAmount;
            }
            else if (supplyRuleToUpdate.type == BuildingTradeTerminalSupplyRule.Type.ONE_OFF)
            {
                targetCount = supplyRuleToUpdate.currentAmount;
            }
            ItemConsumptionStat consumptionStat = building.GetItemConsumptionStat(ItemDemandBase.SourceType.Trade, supplyRuleToUpdate.itemTypeId);
            consumptionStat.amountRequired = targetCount;
            consumptionStat.consumptionRate = NumberExtensions.ToGameDayRateFromSeconds(GetTotalShipIntervalTime() / targetCount);

            ItemDemand currentDemand = building.GetItemDemand(itemTypeId, ItemDemandBase.SourceType.Trade);

            int demand = targetCount - building.incomingStorageData.GetAmountOfItem(itemTypeId);
            if (demand > 0)
            {
                building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Trade, building, itemTypeId, demand);
            }
            else
            {
                if (currentDemand != null)
                    building.ownerData.owner.RemoveItemDemand(currentDemand);
            }
        }
        #endregion

        onSupplyRulesChanged?.Invoke(supplyRuleToUpdate);

        return true;
    }

    /// <summary>
    /// Walks backwards because each RemoveSupplyRule call removes its entry from supplyRules.
    /// </summary>
    public void RemoveAllSupplyRules()
    {
        int i = supplyRules.Count;
        while (i-- > 0)
        {
            RemoveSupplyRule(supplyRules[i].itemTypeId);
        }
    }

    public bool HasSupplyRule(ItemID itemTypeId)
    {
        return supplyRulesDict.ContainsKey(itemTypeId);
    }

    public event Action<ItemID> onSupplyItem;

    /// <summary>
    /// Counts toward the visit cap, notifies the owner, and advances the rule, removing it once it
    /// reports completion. Unlike selling, no cash or reputation is granted here.
    /// </summary>
    public void OnItemSupplied(ItemID itemTypeId)
    {
        itemsLoadedThisVisit++;

        BuildingTradeTerminalSupplyRule supplyRuleToUpdate;
        if (supplyRulesDict.TryGetValue(itemTypeId, out supplyRuleToUpdate) == true)
        {
            building.ownerData.owner.OnTradeTerminalItemSupplied(itemTypeId);
            supplyRuleToUpdate.OnItemSupplied();

            if (building.ownerData.owner.IsMe() == true)
            {
                building.AddBuildingItemSuppliedEvent(EntityEvent.Type.BuildingTradeTerminalItemSupplied, itemTypeId);
            }

            if (supplyRuleToUpdate.IsComplete() == true)
            {
                RemoveSupplyRule(itemTypeId);
            }
        }

        onSupplyItem?.Invoke(itemTypeId);
    }
    #endregion

    /// <summary>
    /// Fetches handed to units and not yet settled. CheckDeparture waits for this list to empty. It
    /// is serialised, and OnPostDeserialise subscribes to each item's destruction again.
    /// </summary>
    private List<TraderTerminalWorkerAction> activeWorkerActions = new List<TraderTerminalWorkerAction>();

    /// <summary>
    /// Returns true when the unit was given a fetch. Work is offered only while a ship is docked
    /// and its time is not up. Sell and supply loads come first; a purchase is made only when no
    /// sell or supply candidate exists. When nothing is available, departure is checked instead.
    /// </summary>
    public bool OnIdleUtilityUnit(Unit unit)
    {
        if (shipState != BuildingTradeTerminalData.ShipState.SHIP_LANDED)
        {
            return false;
        }
        
        if(isVisitTimeUp == true)
        {
            CheckDeparture();
            return false;
        }

        possibleWorkActions.Clear();

        int i;
        BuildingStorageData tradeSaleStorage = building.tradeSaleStorageData;
        validItemsToLoad.Clear();

        StorageBlock foundBlock = null;

        // Give ships on landing pad a chance to load in valid item deliveries before loading trade purchase orders.
        if (validItemsToLoad.Count == 0)
        {
            // Loading needs both spare capacity on the ship this visit and a free block in
            // trade-sale storage. The found block becomes the target of the fetch.
            if (IsAcceptingMoreResourceThisVisit() == true && tradeSaleStorage.HasRoom(ref foundBlock))
            {
                tempItems.Clear();
                building.incomingStorageData.GetUnassignedItems(tempItems);

                i = tempItems.Count;

                while (i-- > 0)
                {
                    Item item = tempItems[i];

                    if (HasSellingRule(item.typeId) == true)
                    {
                        // Candidates are unassigned incoming items that have a selling rule. The
                        // backward walk makes validItemsToLoad[0] the last such item in the
                        // storage listing.
                        validItemsToLoad.Add(item);
                    }
                }

                if (validItemsToLoad.Count > 0)
                {
                    TraderTerminalWorkerAction workerAction = new TraderTerminalWorkerAction()
                    {
                        type = TraderTerminalWorkerAction.Type.SELL,
                        item = validItemsToLoad[0],
                        storageBlock = foundBlock,
                    };

                    possibleWorkActions.Add(workerAction);
                }

                i = tempItems.Count;

                while (i-- > 0)
                {
                    Item item = tempItems[i];

                    if (HasSupplyRule(item.typeId) == true)
                    {
                        validItemsToLoad.Add(item);
                    }
                }

                if (validItemsToLoad.Count > 0)
                {
                    TraderTerminalWorkerAction workerAction = new TraderTerminalWorkerAction()
                    {
                        type = TraderTerminalWorkerAction.Type.SUPPLY,
                        item = validItemsToLoad[0],
                        storageBlock = foundBlock,
                    };

                    possibleWorkActions.Add(workerAction);
                }
            }
        }

        // Handle only purchasing if we have nothing to sell/supply.
        if (validItemsToLoad.Count == 0 && building.outgoingStorageData.HasRoom() == true)
        {
            BuildingTradeTerminalPurchaseOrder selectedPurchaseOrder = null;
            float purchasePrice = 0.0f;
            foreach (BuildingTradeTerminalPurchaseOrder order in purchaseOrders)
            {
                // The purchase price is the market price plus commission on top. Example: a price
                // of 50 with a commission of 0.1 costs 55. The loop breaks on the first active
                // order the owner can afford, so purchasePrice holds that order's price when one
                // is selected.
                purchasePrice = Game.instance.marketData.itemDict[order.itemTypeId].currentPrice;
                float commissionAmount = purchasePrice * building.ownerData.owner.traderData.currentMarketCommissionPercent;
                purchasePrice += commissionAmount;
                if (order.IsActivelyRequestingItem() == true && building.ownerData.owner.cashMoneyData.CanAfford(purchasePrice) == true)
                {
                    selectedPurchaseOrder = order;
                    break;
                }
            }

            if (selectedPurchaseOrder != null)
            {
                // Payment, reputation, item creation and order progress all happen here, when the
                // fetch is assigned, not when the unit finishes it.
                building.ownerData.owner.cashMoneyData.SpendCash(purchasePrice, selectedPurchaseOrder.itemTypeId);
                building.ownerData.owner.traderData.GainReputation(purchasePrice * Game.instance.codex.marketInfo.reputationPerDollar);

                Item purchasedItem = Game.instance.CreateItem(selectedPurchaseOrder.itemTypeId, building.ownerData.owner, building, null);

                building.tradePurchaseStorageData.AutoAddItem(purchasedItem);

                selectedPurchaseOrder.OnItemPurchased();
                if (selectedPurchaseOrder.IsComplete() == true)
                {
                    RemovePurchaseOrder(selectedPurchaseOrder.itemTypeId);
                }

                if (building.ownerData.owner.IsMe() == true)
                {
                    building.AddBuildingItemTradedEvent(EntityEvent.Type.BuildingItemPurchased, selectedPurchaseOrder.itemTypeId, purchasePrice);
                }

                TraderTerminalWorkerAction workerAction = new TraderTerminalWorkerAction()
                {
                    type = TraderTerminalWorkerAction.Type.PURCHASE,
                    item = purchasedItem,
                    storageBlock = purchasedItem.currentStorageLocation.storageBlock,
                };

                possibleWorkActions.Add(workerAction);
            }
        }

        if (possibleWorkActions.Count == 0)
        {
            CheckDeparture();
            return false;
        }

        // Each branch of the switch returns, so only the first candidate action is recorded,
        // subscribed and given to the unit.
        i = 0;
        int count = possibleWorkActions.Count;
        for (; i < count; i++)
        {
            TraderTerminalWorkerAction workerAction = possibleWorkActions[i];
            workerAction.item.onDestroyed += ItemOnonDestroyed;
            activeWorkerActions.Add(workerAction);

            switch (workerAction.type)
            {
                case TraderTerminalWorkerAction.Type.PURCHASE:
                    building.outgoingStorageData.AllocateItem(workerAction.item);
                    unit.FetchItem(workerAction.item, null);
                    return true;
                case TraderTerminalWorkerAction.Type.SELL:
                    // Sell and supply fetches count against the visit cap as soon as they are
                    // assigned. Purchases do not.
                    prospectiveItemsLoadedThisVisit++;
                    workerAction.storageBlock.entityStorage.AllocateItem(workerAction.item);
                    unit.FetchItem(workerAction.item, null);
                    return true;
                case TraderTerminalWorkerAction.Type.SUPPLY:
                    prospectiveItemsLoadedThisVisit++;
                    workerAction.storageBlock.entityStorage.AllocateItem(workerAction.item);
                    unit.FetchItem(workerAction.item, null);
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Drops the first action whose item was destroyed, so CheckDeparture does not wait on it
    /// forever.
    /// </summary>
    private void ItemOnonDestroyed(Entity obj)
    {
        int i = activeWorkerActions.Count;
        while(i-- > 0)
        {
            if(activeWorkerActions[i].item == obj)
            {
                activeWorkerActions.RemoveAt(i);
                return;
            }
        }
    }

    private List<Item> tempItems = new List<Item>();
    private List<Item> validItemsToLoad = new List<Item>();

    /// <summary>
    /// Set when the minimum dock time runs out and cleared when departure starts.
    /// </summary>
    private bool isVisitTimeUp;

    // Resets on Departure
    private int prospectiveItemsLoadedThisVisit = 0;
    /// <summary>
    /// Completed loads this visit. OnItemSold, OnItemSupplied and contract fulfilments raise it,
    /// and CheckDeparture compares it with the cap.
    /// </summary>
    public int itemsLoadedThisVisit = 0;
    /// <summary>
    /// Set from maxSalesPerVisit at each landing.
    /// </summary>
    public int maxItemsLoadedThisVisit = 0;

    private List<TraderTerminalWorkerAction> possibleWorkActions = new List<TraderTerminalWorkerAction>();

    /// <summary>
    /// Settles the action whose item a unit delivered. Sell and supply actions are credited here.
    /// Purchases were already paid for at assignment, so nothing more happens for them. The
    /// destruction handler is then unsubscribed and the action removed.
    /// </summary>
    public void OnCompleteWorkerAction(Item item)
    {
        int count = activeWorkerActions.Count;
        for(int i = 0; i < count; i++)
        {
            TraderTerminalWorkerAction workerAction = activeWorkerActions[i];

            if(workerAction.item == item)
            {
                switch(workerAction.type)
                {
                    case TraderTerminalWorkerAction.Type.SELL:
                        OnItemSold(item.typeId);
                        break;
                    case TraderTerminalWorkerAction.Type.SUPPLY:
                        OnItemSupplied(item.typeId);
                        break;
                    default:
                        break;
                }

                activeWorkerActions[i].item.onDestroyed -= ItemOnonDestroyed;
                activeWorkerActions.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Fraction of the current state elapsed. Example: a start of 100, a completion of 160 and a
    /// current tick of 130 give 30 / 60 = 0.5.
    /// </summary>
    public float GetProgress()
    {
        return (Game.instance.gameTick - startShipProcessTick) / (float)(completionShipProcessTick - startShipProcessTick);
    }

    /// <summary>
    /// Advances the ship cycle by one state per call. In SHIP_LANDED the call only marks the time
    /// as up; the state changes once CheckDeparture finds no active actions.
    /// </summary>
    public void OnProcessAction()
    {
        switch(shipState)
        {
            case ShipState.WAITING_FOR_SHIP:
                OnTradeShipLanding();
                break;
            case ShipState.SHIP_LANDING:
                OnTradeShipLanded();
                break;
            case ShipState.SHIP_LANDED:
                OnTradeShipVisitTimeUp();
                break;
            case ShipState.SHIP_DEPARTING:
                OnTradeShipDeparted();
                break;
        }
    }

    #region Updating

    public event Action onShipStateChanged;

    #endregion

    #region Serialisation
    /// <summary>
    /// Field order here must match Deserialise exactly. The base class data is written last.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(shipState, buffer, offset);
        offset = DataEncoder.Encode(startShipProcessTick, buffer, offset);
        offset = DataEncoder.Encode(completionShipProcessTick, buffer, offset);
        offset = DataEncoder.Encode(prospectiveItemsLoadedThisVisit, buffer, offset);
        offset = DataEncoder.Encode(itemsLoadedThisVisit, buffer, offset);
        offset = DataEncoder.Encode(maxItemsLoadedThisVisit, buffer, offset);
        offset = DataEncoder.Encode(isVisitTimeUp, buffer, offset);
        offset = DataEncoder.EncodeList(marketContractItemEngagements, buffer, offset);
        offset = DataEncoder.EncodeList(sellingRules, buffer, offset);
        offset = DataEncoder.EncodeList(purchaseOrders, buffer, offset);
        offset = DataEncoder.EncodeList(supplyRules, buffer, offset);
        offset = DataEncoder.EncodeList(activeWorkerActions, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out shipState, buffer, offset);
        offset = DataEncoder.Decode(out startShipProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out completionShipProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out prospectiveItemsLoadedThisVisit, buffer, offset);
        offset = DataEncoder.Decode(out itemsLoadedThisVisit, buffer, offset);
        offset = DataEncoder.Decode(out maxItemsLoadedThisVisit, buffer, offset);
        offset = DataEncoder.Decode(out isVisitTimeUp, buffer, offset);
        offset = DataEncoder.DecodeList(out marketContractItemEngagements, buffer, offset);
        offset = DataEncoder.DecodeList(out sellingRules, buffer, offset);
        offset = DataEncoder.DecodeList(out purchaseOrders, buffer, offset);
        // Supply rules are decoded only when the bundle version meets this threshold. Otherwise
        // supplyRules keeps its initial empty list, and the worker actions that follow are still
        // read from the right offset.
        if (Game.instance.currentBundleVersion >= 1654)
        {
            offset = DataEncoder.DecodeList(out supplyRules, buffer, offset);
        }
        offset = DataEncoder.DecodeList(out activeWorkerActions, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
    #endregion
}
