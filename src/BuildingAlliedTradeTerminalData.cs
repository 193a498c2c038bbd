/*
 * Runs a building's allied trade terminal, a timed ship cycle that moves team resources in and out
 * through worker units. OnProcessAction moves the ship through WAITING_FOR_SHIP, SHIP_LANDING,
 * SHIP_LANDED and SHIP_DEPARTING, and each step schedules the next one through the building's
 * timestamp data. While the ship is landed, OnIdleUtilityUnit hands an idle unit one contribute or
 * withdraw job, which stays in activeWorkerActions until OnCompleteWorkerAction or the item's
 * destruction removes it. Contribution rules and withdrawal orders live in both a list and an
 * ItemID-keyed dictionary that must stay in step. Contributed counts and withdrawn stacks are
 * settled with the team when the ship has departed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingAlliedTradeTerminalData : EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
	public Building building { get; private set; }

	public event Action onShipStateChanged;

	public event Action onEngagedMarketContractsChanged;

	public event Action<BuildingAlliedTradeTerminalContributionRule> onContributionRulesChanged;

	public event Action<BuildingAlliedTradeTerminalWithdrawalOrder> onWithdrawalOrdersChanged;

	public event Action<ItemID> onContributeItem;

	public event Action<ItemID> onWithdrawItem;

	public BuildingAlliedTradeTerminalData()
	{
		this.typeId = EntityDataComponent.TypeID.Building_Allied_Trade_Terminal;
	}

	public override void OnCreation(Entity entity)
	{
		this.building = (entity as Building);
		base.OnCreation(entity);
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		this.building = (entity as Building);
		// When this lookup returns -1, no ship action is pending, so one is scheduled one unit
		// ahead and every saved worker action is discarded.
		if (this.building.timestampData.GetActionTimestamp(64) == -1)
		{
			this.building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_ALLIED_TRADE_TERMINAL_ACTION, 1);
			this.activeWorkerActions.Clear();
		}
		// The dictionaries are not serialised, so they are rebuilt here from the decoded lists.
		for (int i = this.contributionRules.Count; i-- > 0; )
		{
			this.contributionRulesDict[this.contributionRules[i].itemTypeId] = this.contributionRules[i];
		}
		for (int i = this.withdrawalOrders.Count; i-- > 0; )
		{
			this.withdrawalOrdersDict[this.withdrawalOrders[i].itemTypeId] = this.withdrawalOrders[i];
		}
		// Each action resolves its item and storage block first. The next loop then drops actions
		// whose item could not be found and subscribes the rest to onDestroyed, so that
		// ItemOnonDestroyed can remove them later.
		foreach (AlliedTradeTerminalWorkerAction alliedTradeTerminalWorkerAction in this.activeWorkerActions)
		{
			alliedTradeTerminalWorkerAction.OnPostDeserialise(this.building);
		}
		// The loop counts down so that RemoveAt does not shift entries that have not been checked
		// yet.
		for (int i = this.activeWorkerActions.Count; i-- > 0; )
		{
			if (this.activeWorkerActions[i].item == null)
			{
				this.activeWorkerActions.RemoveAt(i);
			}
			else
			{
				this.activeWorkerActions[i].item.onDestroyed += this.ItemOnonDestroyed;
			}
		}
	}

	private void SetShipState(BuildingAlliedTradeTerminalData.ShipState newState)
	{
		// The field is set before the event fires, so listeners read the new state.
		this.shipState = newState;
		Action action = this.onShipStateChanged;
		if (action == null)
		{
			return;
		}
		action();
	}

	public void OnConstructionComplete()
	{
		// A newly built terminal waits a full interval for its first ship, because no departure
		// time is subtracted.
		this.CallNextTradeShip(true);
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

	public float GetShipInterval()
	{
		// Tier 2 is checked first, so its reduction replaces tier 1 rather than adding to it. For
		// example, an interval of 600 with a 25 percent reduction gives 600 × 0.75 = 450.
		float shipInterval = base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipInterval;
		if (this.building.ownerData.owner.HasResearchedTech(TechID.TRADE_VISIT_INTERVAL_2))
		{
			shipInterval *= 1f - TechID.TRADE_VISIT_INTERVAL_2.ToInfo<TradeIntervalTechInfo>().intervalReductionPercentage / 100f;
		}
		else if (this.building.ownerData.owner.HasResearchedTech(TechID.TRADE_VISIT_INTERVAL_1))
		{
			shipInterval *= 1f - TechID.TRADE_VISIT_INTERVAL_1.ToInfo<TradeIntervalTechInfo>().intervalReductionPercentage / 100f;
		}
		return shipInterval;
	}

	public void CallNextTradeShip(bool isOnConstruction)
	{
		this.SetShipState(BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP);
		this.startShipProcessTick = Game.instance.gameTick;
		float shipInterval = this.GetShipInterval();
		// After a visit, the departure phase has already used part of the interval. For example,
		// an interval of 450 with a departure of 60 leaves 390 until the next landing.
		if (!isOnConstruction)
		{
			shipInterval -= base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipDepartDuration;
		}
		// The returned value becomes the end tick that GetProgress measures against, with
		// startShipProcessTick as the start.
		this.completionShipProcessTick = this.building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_ALLIED_TRADE_TERMINAL_ACTION, shipInterval);
	}

	private void OnTradeShipLanding()
	{
		this.SetShipState(BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDING);
		// The list is cleared first so that TryWithdrawItems fills it, through ref, with this
		// visit's stacks only. The items are taken from the team as the ship lands and are
		// unloaded by workers later.
		this.withdrawnItemStacks.Clear();
		this.building.ownerData.owner.team.TryWithdrawItems(this.building.ownerData.owner, this.withdrawalOrders, ref this.withdrawnItemStacks);
		this.startShipProcessTick = Game.instance.gameTick;
		this.completionShipProcessTick = this.building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_ALLIED_TRADE_TERMINAL_ACTION, base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipLandingDuration);
		// The event argument follows the cycle: 0 at landing, 1 when landed, 2 at departure and 3
		// when departed.
		this.building.AddEvent(EntityEvent.Type.SpacePortShipAction, 0);
		this.building.SetDirty(EntityDirtyType.ANIMATION);
	}

	private void OnTradeShipLanded()
	{
		// The load cap is reset on every landing.
		this.maxItemsLoadedThisVisit = base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().maxSalesPerVisit;
		this.SetShipState(BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDED);
		this.startShipProcessTick = Game.instance.gameTick;
		// This is only a minimum dock time, because when it expires CheckDeparture can still hold
		// the ship.
		this.completionShipProcessTick = this.building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_ALLIED_TRADE_TERMINAL_ACTION, base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().minShipDockDuration);
		// The state is now SHIP_LANDED, so idle units can be offered jobs straight away instead of
		// waiting for the next idle check.
		this.building.ForceUtilityIdleCheck();
		this.building.AddEvent(EntityEvent.Type.SpacePortShipAction, 1);
		this.building.UnsetDirty(EntityDirtyType.ANIMATION);
	}

	private void OnTradeShipVisitTimeUp()
	{
		// The flag stays set until OnShipDeparture, so OnIdleUtilityUnit stops handing out jobs
		// and keeps re-checking departure.
		this.isVisitTimeUp = true;
		this.CheckDeparture();
	}

	/// <summary>
	/// The ship leaves once the visit time is up or the load cap is reached, and only when no
	/// worker action is still in flight. For example, with 5 of 5 items loaded and one action
	/// active, the ship waits. OnCompleteWorkerAction does not call this method; the next idle unit
	/// does.
	/// </summary>
	private void CheckDeparture()
	{
		Debug.Log(ReusableData.FormatString<bool, int, int, string>("CheckDeparture - isVisitTimeUp:{0}, itemsLoadedThisVisit:{1}, maxItemsLoadedThisVisit:{2}, activeWorkerActions:{3}", this.isVisitTimeUp, this.itemsLoadedThisVisit, this.maxItemsLoadedThisVisit, this.activeWorkerActions.PrintInlineList<AlliedTradeTerminalWorkerAction>()));
		if (!this.isVisitTimeUp && this.itemsLoadedThisVisit < this.maxItemsLoadedThisVisit)
		{
			return;
		}
		if (this.activeWorkerActions.Count > 0)
		{
			return;
		}
		this.OnShipDeparture();
	}

	public void CalculateDemands()
	{
		// spacesAvailable is one budget shared by all rules in list order, so earlier rules claim
		// space first.
		int spacesAvailable = this.building.incomingStorageData.GetSpacesAvailable();
		foreach (BuildingAlliedTradeTerminalContributionRule buildingAlliedTradeTerminalContributionRule in this.contributionRules)
		{
			int targetAmount = 0;
			// A recurring rule aims at its fixed target, and a one-off rule aims at its remaining
			// currentAmount.
			if (buildingAlliedTradeTerminalContributionRule.type == BuildingAlliedTradeTerminalContributionRule.Type.RECURRING)
			{
				targetAmount = buildingAlliedTradeTerminalContributionRule.recurringTargetAmount;
			}
			else if (buildingAlliedTradeTerminalContributionRule.type == BuildingAlliedTradeTerminalContributionRule.Type.ONE_OFF)
			{
				targetAmount = buildingAlliedTradeTerminalContributionRule.currentAmount;
			}
			// Demand is the target capped by free space, less stock already held and less items
			// already demanded. For example, a target of 10 with 6 free spaces, 2 stored and 1
			// already demanded gives 6 − 2 − 1 = 3, which leaves 3 spaces for the next rule.
			int demandAmount = Mathf.Min(targetAmount, spacesAvailable) - this.building.incomingStorageData.GetAmountOfItem(buildingAlliedTradeTerminalContributionRule.itemTypeId) - this.building.GetItemDemandCountForItem(buildingAlliedTradeTerminalContributionRule.itemTypeId, ItemDemandBase.SourceType.Team_Storage);
			Debug.LogFormat("CalculateDemands - demandAmount: {0}", new object[]
			{
				demandAmount
			});
			if (demandAmount > 0)
			{
				spacesAvailable -= demandAmount;
				ItemDemand itemDemand = this.building.ownerData.owner.DemandItem(this.building, buildingAlliedTradeTerminalContributionRule.itemTypeId, demandAmount, ItemDemandBase.SourceType.Team_Storage, demandAmount);
				// A checkTick of -1 means the demand has no scheduled check, so one is booked for
				// the next tick.
				if (itemDemand.checkTick == -1)
				{
					Game.instance.MarkItemDemand(itemDemand, Game.instance.gameTick + 1);
				}
			}
		}
	}

	private void OnShipDeparture()
	{
		// Only the prospective count is reset here. itemsLoadedThisVisit is still read by
		// CheckDeparture's log and is reset in OnTradeShipDeparted.
		this.isVisitTimeUp = false;
		this.prospectiveItemsLoadedThisVisit = 0;
		for (int i = this.contributionRules.Count; i-- > 0; )
		{
			this.contributionRules[i].OnShipVisitComplete();
			if (this.contributionRules[i].type == BuildingAlliedTradeTerminalContributionRule.Type.RECURRING)
			{
				// Recurring rules top their demand back up to the shortfall in incoming storage.
				// For example, a target of 20 with 14 stored adds demand for 6.
				int missingAmount = this.contributionRules[i].recurringTargetAmount - this.building.incomingStorageData.GetAmountOfItem(this.contributionRules[i].itemTypeId);
				if (missingAmount > 0)
				{
					this.building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Team_Storage, this.building, this.contributionRules[i].itemTypeId, missingAmount);
				}
			}
		}
		for (int i = this.withdrawalOrders.Count; i-- > 0; )
		{
			this.withdrawalOrders[i].OnShipVisitComplete();
		}
		// Items waiting in trade sale storage count as loaded onto the ship, so they are removed
		// and consumed for the owner here.
		List<Item> itemList = ReusableData.GetItemList();
		this.building.tradeSaleStorageData.GetAllStoredItems(itemList);
		for (int i = itemList.Count; i-- > 0; )
		{
			this.building.tradeSaleStorageData.RemoveItem(itemList[i]);
			Game.instance.ConsumeItem(this.building.ownerData.owner, itemList[i]);
		}
		ReusableData.Release<Item>(itemList);
		this.SetShipState(BuildingAlliedTradeTerminalData.ShipState.SHIP_DEPARTING);
		this.startShipProcessTick = Game.instance.gameTick;
		this.completionShipProcessTick = this.building.timestampData.ReplaceNextTimestamp(TimestampAction.BUILDING_ALLIED_TRADE_TERMINAL_ACTION, base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipDepartDuration);
		// Demands are recomputed after the rules have had OnShipVisitComplete, so that one-off
		// rules use their updated currentAmount.
		this.CalculateDemands();
		this.building.AddEvent(EntityEvent.Type.SpacePortShipAction, 2);
		this.building.SetDirty(EntityDirtyType.ANIMATION);
		Action action = this.onShipStateChanged;
		if (action == null)
		{
			return;
		}
		action();
	}

	private void OnTradeShipDeparted()
	{
		// The next ship is scheduled first, then this visit's results are handed to the team.
		this.CallNextTradeShip(false);
		this.itemsLoadedThisVisit = 0;
		List<ItemStack> loadedStacks = new List<ItemStack>();
		// Per-type contributed counts become item stacks and are added to the team's shared
		// resources.
		foreach (KeyValuePair<ItemID, int> keyValuePair in this.itemsLoadedThisVisitDict)
		{
			loadedStacks.Add(new ItemStack
			{
				itemTypeId = keyValuePair.Key,
				quantity = keyValuePair.Value
			});
		}
		this.building.ownerData.owner.team.AddSharedResources(this.building.ownerData.owner, loadedStacks);
		this.itemsLoadedThisVisitDict.Clear();
		// Whatever is left in withdrawnItemStacks was never created as items during the visit, so
		// it goes back to the team's shared resources.
		this.building.ownerData.owner.team.AddSharedResources(this.building.ownerData.owner, this.withdrawnItemStacks);
		this.withdrawnItemStacks.Clear();
		this.building.AddEvent(EntityEvent.Type.SpacePortShipAction, 3);
		this.building.UnsetDirty(EntityDirtyType.ANIMATION);
	}

	private float GetTotalShipIntervalTime()
	{
		// This is one full cycle: interval plus dock, departure and landing durations, all taken
		// from the configured values rather than from GetShipInterval.
		return base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipInterval + base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().minShipDockDuration + base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipDepartDuration + base.GetInfo<BuildingAlliedTradeTerminalDataInfo>().shipLandingDuration;
	}

	public bool AddContributionRule(BuildingAlliedTradeTerminalContributionRule.Type type, ItemID itemTypeId, int targetAmount)
	{
		// Only one rule is allowed per item type; a duplicate is refused with false.
		if (this.HasContributionRule(itemTypeId))
		{
			return false;
		}
		BuildingAlliedTradeTerminalContributionRule buildingAlliedTradeTerminalContributionRule = new BuildingAlliedTradeTerminalContributionRule();
		buildingAlliedTradeTerminalContributionRule.OnCreation(type, itemTypeId, targetAmount);
		this.contributionRules.Add(buildingAlliedTradeTerminalContributionRule);
		this.contributionRulesDict.Add(itemTypeId, buildingAlliedTradeTerminalContributionRule);
		float totalShipIntervalTime = this.GetTotalShipIntervalTime();
		ItemConsumptionStat stat = new ItemConsumptionStat();
		stat.sourceType = ItemDemandBase.SourceType.Team_Storage;
		stat.itemTypeId = itemTypeId;
		stat.building = this.building;
		// The rate is cycle seconds per item. For example, a 900-second cycle with a target of 30
		// gives one item per 30 seconds, which is then converted to a game-day rate.
		stat.consumptionRate = NumberExtensions.ToGameDayRateFromSeconds(totalShipIntervalTime / targetAmount);
		stat.amountRequired = targetAmount;
		this.building.OnAddConsumptionStat(stat);
		// Items of this type already in incoming storage are marked as final destination so they
		// are kept for the ship.
		ReusableData.tempItems.Clear();
		this.building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
		foreach (Item item in ReusableData.tempItems)
		{
			if (item.typeId == itemTypeId)
			{
				item.isFinalDestination = true;
			}
		}
		this.CalculateDemands();
		this.building.ForceUtilityIdleCheck();
		Action<BuildingAlliedTradeTerminalContributionRule> action = this.onContributionRulesChanged;
		if (action != null)
		{
			action(buildingAlliedTradeTerminalContributionRule);
		}
		return true;
	}

	public bool RemoveContributionRule(ItemID itemTypeId)
	{
		BuildingAlliedTradeTerminalContributionRule buildingAlliedTradeTerminalContributionRule;
		this.contributionRulesDict.TryGetValue(itemTypeId, out buildingAlliedTradeTerminalContributionRule);
		if (buildingAlliedTradeTerminalContributionRule == null)
		{
			return false;
		}
		// The rule is removed from the list and the dictionary together, then its consumption stat
		// and team demands are dropped.
		this.contributionRules.Remove(buildingAlliedTradeTerminalContributionRule);
		this.contributionRulesDict.Remove(itemTypeId);
		this.building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Team_Storage, itemTypeId);
		this.building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Team_Storage, this.building, itemTypeId);
		List<Item> itemList = ReusableData.GetItemList();
		this.building.incomingStorageData.GetAllStoredItems(itemList);
		// Stored items of this type lose their final-destination mark. They are queued for export
		// if CalculateDestination finds another building, and destroyed otherwise.
		foreach (Item item in itemList)
		{
			if (item.typeId == itemTypeId)
			{
				item.isFinalDestination = false;
				if (item.CalculateDestination(null, this.building, null))
				{
					this.building.AddItemToExportQueue(item);
				}
				else
				{
					Game.instance.DestroyItem(this.building.ownerData.owner, item, false);
				}
			}
		}
		// Demands are recomputed once this rule's items are gone, so the other rules can claim the
		// freed space.
		this.CalculateDemands();
		itemList.Clear();
		// Items still on their way for this type lose their destination and demand source.
		this.building.incomingStorageData.GetAllDestinedItems(itemList);
		foreach (Item destinedItem in itemList)
		{
			if (destinedItem.typeId == itemTypeId)
			{
				destinedItem.demandSourceType = ItemDemandBase.SourceType.None;
				destinedItem.UnsetDestinationBuilding();
			}
		}
		ReusableData.Release<Item>(itemList);
		Action<BuildingAlliedTradeTerminalContributionRule> action = this.onContributionRulesChanged;
		if (action != null)
		{
			action(buildingAlliedTradeTerminalContributionRule);
		}
		return true;
	}

	public bool UpdateContributionRule(ItemID itemTypeId, int changeAmount)
	{
		BuildingAlliedTradeTerminalContributionRule buildingAlliedTradeTerminalContributionRule;
		this.contributionRulesDict.TryGetValue(itemTypeId, out buildingAlliedTradeTerminalContributionRule);
		if (buildingAlliedTradeTerminalContributionRule == null)
		{
			return false;
		}
		buildingAlliedTradeTerminalContributionRule.ChangeTargetAmount(changeAmount);
		// When a recurring target reaches 0, demand is set to the full incoming storage capacity
		// instead of being recomputed.
		if (buildingAlliedTradeTerminalContributionRule.type == BuildingAlliedTradeTerminalContributionRule.Type.RECURRING && buildingAlliedTradeTerminalContributionRule.recurringTargetAmount == 0)
		{
			this.building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Team_Storage, this.building, itemTypeId, this.building.incomingStorageData.capacity);
		}
		else
		{
			int targetAmount = 0;
			if (buildingAlliedTradeTerminalContributionRule.type == BuildingAlliedTradeTerminalContributionRule.Type.RECURRING)
			{
				targetAmount = buildingAlliedTradeTerminalContributionRule.recurringTargetAmount;
			}
			else if (buildingAlliedTradeTerminalContributionRule.type == BuildingAlliedTradeTerminalContributionRule.Type.ONE_OFF)
			{
				targetAmount = buildingAlliedTradeTerminalContributionRule.currentAmount;
			}
			// The stored stat is updated in place to the new target and rate.
			ItemConsumptionStat itemConsumptionStat = this.building.GetItemConsumptionStat(ItemDemandBase.SourceType.Team_Storage, buildingAlliedTradeTerminalContributionRule.itemTypeId);
			itemConsumptionStat.amountRequired = targetAmount;
			itemConsumptionStat.consumptionRate = NumberExtensions.ToGameDayRateFromSeconds(this.GetTotalShipIntervalTime() / targetAmount);
			ItemDemand itemDemand = this.building.GetItemDemand(itemTypeId, ItemDemandBase.SourceType.Team_Storage);
			// For example, a target of 20 with 12 stored sets demand to 8. If stock already meets
			// the target, any existing demand is removed.
			int missingAmount = targetAmount - this.building.incomingStorageData.GetAmountOfItem(itemTypeId);
			if (missingAmount > 0)
			{
				this.building.ownerData.owner.AdjustItemDemand(ItemDemandBase.SourceType.Team_Storage, this.building, itemTypeId, missingAmount);
			}
			else if (itemDemand != null)
			{
				this.building.ownerData.owner.RemoveItemDemand(itemDemand);
			}
		}
		Action<BuildingAlliedTradeTerminalContributionRule> action = this.onContributionRulesChanged;
		if (action != null)
		{
			action(buildingAlliedTradeTerminalContributionRule);
		}
		return true;
	}

	public void RemoveAllSellingRules()
	{
		// The loop counts down because RemoveContributionRule shrinks the list on each pass.
		for (int i = this.contributionRules.Count; i-- > 0; )
		{
			this.RemoveContributionRule(this.contributionRules[i].itemTypeId);
		}
	}

	public bool HasContributionRule(ItemID itemTypeId)
	{
		return this.contributionRulesDict.ContainsKey(itemTypeId);
	}

	public void OnItemContributed(ItemID itemTypeId)
	{
		// Counts are kept even for types without a rule, so OnTradeShipDeparted still gives them
		// to the team.
		this.itemsLoadedThisVisit++;
		int loadedCount;
		this.itemsLoadedThisVisitDict.TryGetValue(itemTypeId, out loadedCount);
		this.itemsLoadedThisVisitDict[itemTypeId] = loadedCount + 1;
		BuildingAlliedTradeTerminalContributionRule buildingAlliedTradeTerminalContributionRule;
		if (this.contributionRulesDict.TryGetValue(itemTypeId, out buildingAlliedTradeTerminalContributionRule))
		{
			buildingAlliedTradeTerminalContributionRule.OnItemContributed();
			if (this.building.ownerData.owner.IsMe())
			{
				// The contributed event is added only when the owner is the local player.
				this.building.AddBuildingItemTradedEvent(EntityEvent.Type.BuildingItemContributed, itemTypeId, 0f);
			}
			// A completed rule removes itself, which also drops its demand and stat.
			if (buildingAlliedTradeTerminalContributionRule.IsComplete())
			{
				this.RemoveContributionRule(itemTypeId);
			}
		}
		Action<ItemID> action = this.onContributeItem;
		if (action != null)
		{
			action(itemTypeId);
		}
	}

	private bool IsAcceptingMoreResourceThisVisit()
	{
		// The prospective count rises when a contribute job starts, so jobs in flight count
		// against the cap as well as finished ones.
		return this.prospectiveItemsLoadedThisVisit < this.maxItemsLoadedThisVisit;
	}

	public int GetAvailableSellingCapacity()
	{
		// Capacity not yet promised to rules. For example, capacity 50 with remaining amounts 20
		// and 15 gives 15. The result is clamped at 0 when rules exceed capacity.
		int availableCapacity = this.building.incomingStorageData.capacity;
		foreach (BuildingAlliedTradeTerminalContributionRule buildingAlliedTradeTerminalContributionRule in this.contributionRules)
		{
			availableCapacity -= buildingAlliedTradeTerminalContributionRule.currentAmount;
		}
		return Mathf.Max(0, availableCapacity);
	}

	/// <summary>
	/// Unlike contribution rules, a duplicate type is not refused. The new order replaces the old
	/// one in both the dictionary and the list.
	/// </summary>
	public bool AddWithdrawalOrder(BuildingAlliedTradeTerminalWithdrawalOrder.Type type, ItemID itemTypeId, int amount)
	{
		BuildingAlliedTradeTerminalWithdrawalOrder buildingAlliedTradeTerminalWithdrawalOrder = new BuildingAlliedTradeTerminalWithdrawalOrder();
		buildingAlliedTradeTerminalWithdrawalOrder.OnCreation(type, itemTypeId, amount);
		BuildingAlliedTradeTerminalWithdrawalOrder existingOrder;
		if (this.withdrawalOrdersDict.TryGetValue(itemTypeId, out existingOrder))
		{
			this.withdrawalOrders.Remove(existingOrder);
		}
		this.withdrawalOrdersDict[itemTypeId] = buildingAlliedTradeTerminalWithdrawalOrder;
		this.withdrawalOrders.Add(buildingAlliedTradeTerminalWithdrawalOrder);
		this.building.ForceUtilityIdleCheck();
		Action<BuildingAlliedTradeTerminalWithdrawalOrder> action = this.onWithdrawalOrdersChanged;
		if (action != null)
		{
			action(buildingAlliedTradeTerminalWithdrawalOrder);
		}
		return true;
	}

	public bool RemoveWithdrawalOrder(ItemID itemTypeId)
	{
		BuildingAlliedTradeTerminalWithdrawalOrder buildingAlliedTradeTerminalWithdrawalOrder;
		this.withdrawalOrdersDict.TryGetValue(itemTypeId, out buildingAlliedTradeTerminalWithdrawalOrder);
		if (buildingAlliedTradeTerminalWithdrawalOrder == null)
		{
			return false;
		}
		// Both collections are updated together to keep them in step.
		this.withdrawalOrdersDict.Remove(itemTypeId);
		this.withdrawalOrders.Remove(buildingAlliedTradeTerminalWithdrawalOrder);
		Action<BuildingAlliedTradeTerminalWithdrawalOrder> action = this.onWithdrawalOrdersChanged;
		if (action != null)
		{
			action(buildingAlliedTradeTerminalWithdrawalOrder);
		}
		return true;
	}

	public bool UpdateWithdrawalOrder(ItemID itemTypeId, int changeAmount)
	{
		BuildingAlliedTradeTerminalWithdrawalOrder buildingAlliedTradeTerminalWithdrawalOrder;
		this.withdrawalOrdersDict.TryGetValue(itemTypeId, out buildingAlliedTradeTerminalWithdrawalOrder);
		if (buildingAlliedTradeTerminalWithdrawalOrder == null)
		{
			return false;
		}
		// Idle units are re-checked because the new amount can create work for them.
		buildingAlliedTradeTerminalWithdrawalOrder.ChangeTargetAmount(changeAmount);
		this.building.ForceUtilityIdleCheck();
		Action<BuildingAlliedTradeTerminalWithdrawalOrder> action = this.onWithdrawalOrdersChanged;
		if (action != null)
		{
			action(buildingAlliedTradeTerminalWithdrawalOrder);
		}
		return true;
	}

	public bool HasWithdrawalOrder(ItemID itemTypeId)
	{
		return this.withdrawalOrdersDict.ContainsKey(itemTypeId);
	}

	public void OnItemWithdrawn(ItemID itemTypeId)
	{
		BuildingAlliedTradeTerminalWithdrawalOrder buildingAlliedTradeTerminalWithdrawalOrder;
		if (this.withdrawalOrdersDict.TryGetValue(itemTypeId, out buildingAlliedTradeTerminalWithdrawalOrder))
		{
			// A completed order removes itself. The event fires even when no order exists for the
			// type.
			buildingAlliedTradeTerminalWithdrawalOrder.OnItemPurchased();
			if (buildingAlliedTradeTerminalWithdrawalOrder.IsComplete())
			{
				this.RemoveWithdrawalOrder(itemTypeId);
			}
		}
		Action<ItemID> action = this.onWithdrawItem;
		if (action == null)
		{
			return;
		}
		action(itemTypeId);
	}

	/// <summary>
	/// Returns true only when the unit is given a job, and only while the ship is landed. Withdraw
	/// is added to the candidates first, and only the first candidate is started, so a pending
	/// withdrawal takes priority over a contribution.
	/// </summary>
	public bool OnIdleUtilityUnit(Unit unit)
	{
		if (this.shipState != BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDED)
		{
			return false;
		}
		if (this.isVisitTimeUp)
		{
			this.CheckDeparture();
			return false;
		}
		this.possibleWorkActions.Clear();
		this.validItemsToLoad.Clear();
		BuildingStorageData tradeSaleStorageData = this.building.tradeSaleStorageData;
		StorageBlock storageBlock = null;
		Debug.LogFormat("building.outgoingStorageData.HasRoom(): {0}, withdrawnItemStacks.Count: {1}", new object[]
		{
			this.building.outgoingStorageData.HasRoom(),
			this.withdrawnItemStacks.Count
		});
		// A withdrawal needs room in outgoing storage and a pending stack. One item is created
		// from the first stack into trade purchase storage, and the worker later carries it to
		// outgoing storage.
		if (this.building.outgoingStorageData.HasRoom() && this.withdrawnItemStacks.Count > 0)
		{
			ItemStack itemStack = this.withdrawnItemStacks[0];
			ItemID itemTypeId = itemStack.itemTypeId;
			Item item = Game.instance.CreateItem(itemTypeId, this.building.ownerData.owner, this.building, null);
			this.building.tradePurchaseStorageData.AutoAddItem(item);
			// The stack is dropped once its last unit has been created, so the next call moves on
			// to the following stack.
			itemStack.quantity--;
			if (itemStack.quantity == 0)
			{
				this.withdrawnItemStacks.RemoveAt(0);
			}
			this.possibleWorkActions.Add(new AlliedTradeTerminalWorkerAction
			{
				type = AlliedTradeTerminalWorkerAction.Type.Withdraw,
				item = item,
				storageBlock = item.currentStorageLocation.storageBlock
			});
		}
		// HasRoom fills storageBlock through ref with the trade sale block the contributed item
		// will be allocated into.
		if (this.validItemsToLoad.Count == 0 && this.IsAcceptingMoreResourceThisVisit() && tradeSaleStorageData.HasRoom(ref storageBlock, ItemID._NONE))
		{
			this.tempItems.Clear();
			this.building.incomingStorageData.GetUnassignedItems(this.tempItems);
			// Only unassigned incoming items whose type has a contribution rule qualify. The loop
			// counts down, so index 0 holds the last qualifying item in tempItems order.
			for (int i = this.tempItems.Count; i-- > 0; )
			{
				Item unassignedItem = this.tempItems[i];
				if (this.HasContributionRule(unassignedItem.typeId))
				{
					this.validItemsToLoad.Add(unassignedItem);
				}
			}
			if (this.validItemsToLoad.Count > 0)
			{
				this.possibleWorkActions.Add(new AlliedTradeTerminalWorkerAction
				{
					type = AlliedTradeTerminalWorkerAction.Type.Contribute,
					item = this.validItemsToLoad[0],
					storageBlock = storageBlock
				});
			}
		}
		Debug.Log("---possibleWorkActions.Count:" + this.possibleWorkActions.Count.ToString());
		// No work is available, which can mean loading has finished, so departure is re-checked.
		if (this.possibleWorkActions.Count == 0)
		{
			this.CheckDeparture();
			return false;
		}
		int j = 0;
		int actionCount = this.possibleWorkActions.Count;
		while (j < actionCount)
		{
			AlliedTradeTerminalWorkerAction alliedTradeTerminalWorkerAction = this.possibleWorkActions[j];
			// Subscribing before the job starts lets ItemOnonDestroyed drop the action if the item
			// disappears while in transit.
			alliedTradeTerminalWorkerAction.item.onDestroyed += this.ItemOnonDestroyed;
			this.activeWorkerActions.Add(alliedTradeTerminalWorkerAction);
			switch (alliedTradeTerminalWorkerAction.type)
			{
			case AlliedTradeTerminalWorkerAction.Type.Contribute:
				this.prospectiveItemsLoadedThisVisit++;
				// The item is reserved in the chosen block before the unit fetches it.
				alliedTradeTerminalWorkerAction.storageBlock.entityStorage.AllocateItem(alliedTradeTerminalWorkerAction.item, false, null, false);
				unit.FetchItem(alliedTradeTerminalWorkerAction.item, null);
				return true;
			case AlliedTradeTerminalWorkerAction.Type.Withdraw:
				this.building.outgoingStorageData.AllocateItem(alliedTradeTerminalWorkerAction.item, false, null, false);
				unit.FetchItem(alliedTradeTerminalWorkerAction.item, null);
				return true;
			}
			j++;
		}
		return false;
	}

	/// <summary>
	/// Removes only the first action whose item matches and stops. Load counters are not changed.
	/// </summary>
	private void ItemOnonDestroyed(Entity obj)
	{
		for (int i = this.activeWorkerActions.Count; i-- > 0; )
		{
			if (this.activeWorkerActions[i].item == obj)
			{
				this.activeWorkerActions.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>
	/// If the item matches no action, nothing happens. Otherwise the contribute or withdraw
	/// bookkeeping runs, then the handler is unsubscribed and the action removed.
	/// </summary>
	public void OnCompleteWorkerAction(Item item)
	{
		int actionCount = this.activeWorkerActions.Count;
		int actionIndex = 0;
		while (actionIndex < actionCount)
		{
			AlliedTradeTerminalWorkerAction alliedTradeTerminalWorkerAction = this.activeWorkerActions[actionIndex];
			if (alliedTradeTerminalWorkerAction.item == item)
			{
				if (alliedTradeTerminalWorkerAction.type == AlliedTradeTerminalWorkerAction.Type.Contribute)
				{
					this.OnItemContributed(item.typeId);
				}
				else if (alliedTradeTerminalWorkerAction.type == AlliedTradeTerminalWorkerAction.Type.Withdraw)
				{
					this.OnItemWithdrawn(item.typeId);
				}
				this.activeWorkerActions[actionIndex].item.onDestroyed -= this.ItemOnonDestroyed;
				this.activeWorkerActions.RemoveAt(actionIndex);
				return;
			}
			actionIndex++;
		}
	}

	public float GetProgress()
	{
		// Fraction of the current phase that has passed. For example, start 100, end 400 and now
		// 250 give 150 / 300 = 0.5.
		return (Game.instance.gameTick - this.startShipProcessTick) / (float)(this.completionShipProcessTick - this.startShipProcessTick);
	}

	/// <summary>
	/// Runs when the scheduled timestamp fires, and each state moves to its next phase. In
	/// SHIP_LANDED this only marks time up, and the ship leaves later through CheckDeparture.
	/// </summary>
	public void OnProcessAction()
	{
		switch (this.shipState)
		{
		case BuildingAlliedTradeTerminalData.ShipState.WAITING_FOR_SHIP:
			this.OnTradeShipLanding();
			return;
		case BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDING:
			this.OnTradeShipLanded();
			return;
		case BuildingAlliedTradeTerminalData.ShipState.SHIP_LANDED:
			this.OnTradeShipVisitTimeUp();
			return;
		case BuildingAlliedTradeTerminalData.ShipState.SHIP_DEPARTING:
			this.OnTradeShipDeparted();
			return;
		default:
			return;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The order must match Deserialise field for field. The dictionaries are not written, and
		// OnPostDeserialise rebuilds them.
		offset = DataEncoder.Encode(this.shipState, buffer, offset);
		offset = DataEncoder.Encode(this.startShipProcessTick, buffer, offset);
		offset = DataEncoder.Encode(this.completionShipProcessTick, buffer, offset);
		offset = DataEncoder.Encode(this.prospectiveItemsLoadedThisVisit, buffer, offset);
		offset = DataEncoder.Encode(this.itemsLoadedThisVisit, buffer, offset);
		offset = DataEncoder.Encode(this.itemsLoadedThisVisitDict, buffer, offset);
		offset = DataEncoder.Encode(this.maxItemsLoadedThisVisit, buffer, offset);
		offset = DataEncoder.Encode(this.isVisitTimeUp, buffer, offset);
		offset = DataEncoder.EncodeList<BuildingAlliedTradeTerminalContributionRule>(this.contributionRules, buffer, offset);
		offset = DataEncoder.EncodeList<BuildingAlliedTradeTerminalWithdrawalOrder>(this.withdrawalOrders, buffer, offset);
		offset = DataEncoder.EncodeList<AlliedTradeTerminalWorkerAction>(this.activeWorkerActions, buffer, offset);
		offset = DataEncoder.EncodeList<ItemStack>(this.withdrawnItemStacks, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// After decoding, the worker actions hold only raw keys until OnPostDeserialise resolves
		// them.
		offset = DataEncoder.Decode(out this.shipState, buffer, offset);
		offset = DataEncoder.Decode(out this.startShipProcessTick, buffer, offset);
		offset = DataEncoder.Decode(out this.completionShipProcessTick, buffer, offset);
		offset = DataEncoder.Decode(out this.prospectiveItemsLoadedThisVisit, buffer, offset);
		offset = DataEncoder.Decode(out this.itemsLoadedThisVisit, buffer, offset);
		offset = DataEncoder.Decode(out this.itemsLoadedThisVisitDict, buffer, offset);
		offset = DataEncoder.Decode(out this.maxItemsLoadedThisVisit, buffer, offset);
		offset = DataEncoder.Decode(out this.isVisitTimeUp, buffer, offset);
		offset = DataEncoder.DecodeList<BuildingAlliedTradeTerminalContributionRule>(out this.contributionRules, buffer, offset);
		offset = DataEncoder.DecodeList<BuildingAlliedTradeTerminalWithdrawalOrder>(out this.withdrawalOrders, buffer, offset);
		offset = DataEncoder.DecodeList<AlliedTradeTerminalWorkerAction>(out this.activeWorkerActions, buffer, offset);
		offset = DataEncoder.DecodeList<ItemStack>(out this.withdrawnItemStacks, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

	public BuildingAlliedTradeTerminalData.ShipState shipState;

	public int startShipProcessTick;

	public int completionShipProcessTick;

	/// <summary>
	/// Contribute jobs started this visit, compared with maxItemsLoadedThisVisit to gate new jobs.
	/// </summary>
	private int prospectiveItemsLoadedThisVisit;

	/// <summary>
	/// Contributions finished this visit, which CheckDeparture compares with the cap.
	/// </summary>
	public int itemsLoadedThisVisit;

	public int maxItemsLoadedThisVisit;

	private bool isVisitTimeUp;

	public List<BuildingAlliedTradeTerminalContributionRule> contributionRules = new List<BuildingAlliedTradeTerminalContributionRule>();

	public Dictionary<ItemID, BuildingAlliedTradeTerminalContributionRule> contributionRulesDict = new Dictionary<ItemID, BuildingAlliedTradeTerminalContributionRule>(ItemIDComparer.instance);

	public List<BuildingAlliedTradeTerminalWithdrawalOrder> withdrawalOrders = new List<BuildingAlliedTradeTerminalWithdrawalOrder>();

	public Dictionary<ItemID, BuildingAlliedTradeTerminalWithdrawalOrder> withdrawalOrdersDict = new Dictionary<ItemID, BuildingAlliedTradeTerminalWithdrawalOrder>(ItemIDComparer.instance);

	/// <summary>
	/// Contributed count per item type, settled with the team when the ship has departed.
	/// </summary>
	public Dictionary<ItemID, int> itemsLoadedThisVisitDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);

	/// <summary>
	/// Items taken from the team at landing that have not yet been created for unloading.
	/// </summary>
	public List<ItemStack> withdrawnItemStacks = new List<ItemStack>();

	/// <summary>
	/// Jobs handed to units and not yet completed; the ship cannot leave while any remain.
	/// </summary>
	private List<AlliedTradeTerminalWorkerAction> activeWorkerActions = new List<AlliedTradeTerminalWorkerAction>();

	/// <summary>
	/// Scratch lists reused on every OnIdleUtilityUnit call, which clears them first.
	/// </summary>
	private List<Item> tempItems = new List<Item>();

	private List<Item> validItemsToLoad = new List<Item>();

	private List<AlliedTradeTerminalWorkerAction> possibleWorkActions = new List<AlliedTradeTerminalWorkerAction>();

	public List<BuildingAlliedTradeTerminalContributionRule> mpPreparedContributionRules = new List<BuildingAlliedTradeTerminalContributionRule>();

	public Dictionary<ItemID, BuildingAlliedTradeTerminalContributionRule> mpPreparedContributionRulesDict = new Dictionary<ItemID, BuildingAlliedTradeTerminalContributionRule>(ItemIDComparer.instance);

	public enum OrderType
	{
		SELL,
		PURCHASE
	}

	/// <summary>
	/// The ship moves through these states in declared order and returns from SHIP_DEPARTING to
	/// WAITING_FOR_SHIP.
	/// </summary>
	public enum ShipState
	{
		WAITING_FOR_SHIP,
		SHIP_LANDING,
		SHIP_LANDED,
		SHIP_DEPARTING
	}

	public enum SubAction
	{
		ShipLandingStarted,
		ShipLandingCompleted,
		ShipDepartureStarted,
		ShipDepartureCompleted
	}
}
