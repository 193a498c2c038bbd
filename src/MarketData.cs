/*
 * Holds the market state: one price record per item, plus the trade contracts offered to the local
 * player. OnCreation builds one MarketItemData for each codex market entry, OnPostDeserialise adds
 * entries that the loaded dictionary lacks, and ProcessOverrides may replace or extend them.
 * CheckContracts expires active contracts whose expirationTick has passed, tops activeContracts
 * back up with CreateContract, and reschedules the next check on the earliest remaining expiry.
 * Each change to the contract lists emits marketContractsChanged and raises onContractsChanged.
 * MarketItemData keeps each item's prices and a running balance of units sold minus units bought.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using UnityEngine;

public class MarketData : ISerialisable
{
    //---------
    //Serialised fields:
    public Dictionary<ItemID, MarketItemData> itemDict = new Dictionary<ItemID, MarketItemData>(ItemIDComparer.instance);
    /// <summary>
    /// Contracts still open. CheckContracts keeps their number at the codex count for Age.LEVEL_1,
    /// and RedoNextCheck schedules on their earliest expirationTick.
    /// </summary>
    public List<MarketContract> activeContracts = new List<MarketContract>();
    /// <summary>
    /// Completed or expired contracts stay here until RemoveFinishedContract drops them, and
    /// GetContract still finds them by uid.
    /// </summary>
    public List<MarketContract> finishedContracts = new List<MarketContract>();
    /// <summary>
    /// Raised after each change to either contract list, right after the global
    /// marketContractsChanged event.
    /// </summary>
    public event System.Action onContractsChanged;

    /// <summary>
    /// Next uid to hand out. CreateContract uses it and then increments it, so uids rise by one per
    /// contract. The counter is encoded with the active contracts, so numbering carries on after a
    /// load.
    /// </summary>
    private int currentContractUIdCounter = 0;
    //---------

    #region Serialisation
    public void OnCreation()
    {
        // Builds one entry per item listed in the codex market info, keyed by item id.
        // Dictionary.Add throws on a key already present, so this expects an empty itemDict.
        foreach (KeyValuePair<ItemID, MarketItemInfo> item in Game.instance.codex.marketInfo.itemInfoDict)
        {
            var itemData = new MarketItemData();
            itemData.OnCreation(item.Key, item.Value);
            this.itemDict.Add(itemData.itemTypeId, itemData);
        }
    }

    public void OnPostDeserialise()
    {
        foreach (KeyValuePair<ItemID, MarketItemInfo> item in Game.instance.codex.marketInfo.itemInfoDict)
        {
            // Only items missing from the loaded dictionary are added. Saved prices and balances
            // for existing items are kept, and any extra codex items get their starting values.
            if (!itemDict.ContainsKey(item.Key))
            {
                var itemData = new MarketItemData();
                itemData.OnCreation(item.Key, item.Value);
                this.itemDict.Add(itemData.itemTypeId, itemData);
            }
        }
    }

    public void ProcessOverrides(MarketOverrideInfo overrideInfo)
    {
        // An override with no items leaves the dictionary untouched, even when isClear is set.
        if (overrideInfo.overrideItems.Count == 0)
        {
            return;
        }

        // With isClear, the codex-built entries are dropped and only the override items below
        // remain.
        if (overrideInfo.isClear)
        {
            this.itemDict.Clear();
        }

        foreach (MarketOverrideItemInfo overrideItemInfo in overrideInfo.overrideItems)
        {
            // Items with a starting price of zero or less are skipped, so with isClear they end up
            // absent from the market.
            if (overrideItemInfo.startingPrice <= 0)
            {
                continue;
            }

            var itemData = new MarketItemData();
            itemData.OnCreation(overrideItemInfo.itemTypeId, new MarketItemInfo()
            {
                startingPrice = overrideItemInfo.startingPrice,
                availabilityType = overrideItemInfo.availabilityType
            });
            // Add throws on a key already present, so without isClear no override item may already
            // be in the dictionary.
            this.itemDict.Add(itemData.itemTypeId, itemData);
        }
    }
    #endregion

    #region Copied from OLD
    /// <summary>
    /// Builds one contract for Player.me from the settings keyed by the player's trader reputation.
    /// It then adds the contract to activeContracts, reschedules the next check and notifies. The
    /// settings lookup throws if that reputation has no entry.
    /// </summary>
    public void CreateContract()
    {
        MarketContract contract = new MarketContract();

        Player player = Player.me;
        TraderReputationMarketContractInfo contractTraderRepInfo = Game.instance.codex.marketInfo.contractItemsTraderReputationDict[player.traderData.traderReputation];

        // Attempt to find an item to sell that isn't already being sold in an active contract.
        ItemID itemType = ItemID._NONE;
        bool itemOwned = false;
        // Caps the search at 10 picks. If every pick clashes with a running cost of an active
        // contract, the loop ends with the last pick, so two contracts can share an item.
        int attempts = 0;
        do
        {
            itemType = contractTraderRepInfo.itemTypeIds[player.GetRandomRange(0, contractTraderRepInfo.itemTypeIds.Count - 1)];

            itemOwned = false;
            // Check if the player already has this item in an active contract.
            for (int i = activeContracts.Count - 1; i >= 0; i--)
            {
                for (int j = activeContracts[i].runningCosts.Count - 1; j >= 0; j--)
                {
                    if (activeContracts[i].runningCosts[j].cost.itemTypeId == itemType)
                    {
                        itemOwned = true;
                    }
                }
            }

            attempts++;

        } while (itemOwned && attempts < 10);

        // Divides a random difficulty between minDifficulty and maxDifficulty by maxDifficulty,
        // giving a factor of at most 1 that drives both quantity and duration.
        float difficultyFactor = player.GetRandomRange(contractTraderRepInfo.minDifficulty, contractTraderRepInfo.maxDifficulty, 10) / (float)contractTraderRepInfo.maxDifficulty;

        // Example: minAmount 10, maxAmount 30 and factor 0.6 give 10 + floor(20 * 0.6) = 22. The
        // next step adds (5 - 2) % 5 = 3, making 25, while 25 itself would get (5 - 0) % 5 = 0
        // added.
        int itemAmount = contractTraderRepInfo.minAmount + Mathf.FloorToInt((contractTraderRepInfo.maxAmount - contractTraderRepInfo.minAmount) * difficultyFactor);
        // Bump it to the next multiple of 5 if it's not already a multiple of 5.
        itemAmount += (5 - itemAmount % 5) % 5;

        // Each contract asks for a single item type, so the value loop below runs once.
        List<Cost> itemsCost = new List<Cost> { new Cost() { itemTypeId = itemType, quantity = itemAmount } };

        // Calculate the value of the items based off their current market price + 50%
        // Plus a flat 10 gold for the extra distance the Trader has to travel and the threat they must endure.
        float shipValue = 10f;
        float itemValueBonusFactor = 1.5f;
        for (int i = itemsCost.Count - 1; i >= 0; i--)
        {
            // Indexing itemDict throws if the picked item has no market entry. Example: price 4
            // and 25 units give 10 + 4 * 1.5 * 25 = 160.
            shipValue += itemDict[itemsCost[i].itemTypeId].currentPrice * itemValueBonusFactor * itemsCost[i].quantity;
        }

        // The value of the reputation gained is then scaled down by the reputation reward factor.
        int traderReputationReward = Mathf.FloorToInt(shipValue / contractTraderRepInfo.reputationRewardFactor);

        // Modify the expiry time by the difficulty of the trade (minimum minutes plus a variable amount based off difficulty)
        int minutesToExpiry = contractTraderRepInfo.minLength + Mathf.FloorToInt((contractTraderRepInfo.maxLength - contractTraderRepInfo.minLength) * difficultyFactor);
        // Example: minLength 5, maxLength 15 and factor 0.6 give 5 + floor(10 * 0.6) = 11 minutes,
        // so the contract expires 19800 ticks after the current gameTick.
        int contractExpiryTick = Game.instance.gameTick + 1800 * minutesToExpiry;

        string msg = "Contract";

        // Takes the reputation reward and shipValue floored to an int. With shipValue 160 and a
        // reputationRewardFactor of 4, the reward is 40.
        contract.OnCreation(currentContractUIdCounter, msg, itemsCost, traderReputationReward, Mathf.FloorToInt(shipValue), contractExpiryTick);

        currentContractUIdCounter++;

        Debug.Log("#CONTRACTS# - Creation - difficultyFactor:" + difficultyFactor + ", contract:" + contract);

        activeContracts.Add(contract);

        // Rescheduling after each add keeps the next check on the earliest expiry, which may be
        // this new contract.
        RedoNextCheck();

        Player.me.CreateNewTradeContractNotification(contract);
        GameEventAggregator.Emit("marketContractsChanged");
        if (onContractsChanged != null)
        {
            onContractsChanged();
        }
    }

    /// <summary>
    /// Moves the contract from active to finished, then runs CheckContracts. That call also expires
    /// overdue contracts and creates new ones while the active count is below the codex count, all
    /// before the completion notification is raised.
    /// </summary>
    public void CompleteContract(MarketContract contract)
    {
        activeContracts.Remove(contract);

        finishedContracts.Add(contract);

        CheckContracts();

        Player.me.CreateCompletedTradeContractNotification(contract);
        GameEventAggregator.Emit("marketContractsChanged");
        if (onContractsChanged != null)
        {
            onContractsChanged();
        }
    }

    /// <summary>
    /// Does nothing unless the contract's own Expire call returns true. Otherwise every Space_Port
    /// of every player is told first, so terminals handle the expiry before the contract moves to
    /// finishedContracts.
    /// </summary>
    private void ExpireContract(MarketContract expiredContract)
    {
        if (expiredContract.Expire())
        {
            // Reset terminals.
            var playerManager = Game.instance.playerManager;
            foreach (var p in playerManager.players)
            {
                for (int i = p.buildingsDict[BuildingID.Space_Port].Count - 1; i >= 0; i--)
                {
                    p.buildingsDict[BuildingID.Space_Port][i].tradeTerminalData.OnMarketContractExpired(expiredContract);
                }
            }

            activeContracts.Remove(expiredContract);
            finishedContracts.Add(expiredContract);

            GameEventAggregator.Emit("marketContractsChanged");
            if (onContractsChanged != null)
            {
                onContractsChanged();
            }

        }

    }

    /// <summary>
    /// Searches active contracts before finished ones, and returns null when the uid is in neither
    /// list.
    /// </summary>
    public MarketContract GetContract(int uid)
    {
        for (int i = activeContracts.Count - 1; i >= 0; i--)
        {
            if (activeContracts[i].uid == uid)
            {
                return activeContracts[i];
            }
        }

        for (int i = finishedContracts.Count - 1; i >= 0; i--)
        {
            if (finishedContracts[i].uid == uid)
            {
                return finishedContracts[i];
            }
        }

        return null;
    }

    public void CheckContracts()
    {
        // Walks backwards because ExpireContract removes from activeContracts, which would skip
        // the following entry in a forward loop.
        for (int i = activeContracts.Count - 1; i >= 0; i--)
        {
            if (activeContracts[i].expirationTick <= Game.instance.gameTick)
            {
                ExpireContract(activeContracts[i]);
            }
        }

        Player player = Player.me;

        //Decide how many new contracts to make.
        int maxContractsToSpawn = Game.instance.codex.marketInfo.activeContractAmountAgeDict[Age.LEVEL_1] - activeContracts.Count;

        // The spawn count is the codex target minus the active count. At or above the target it is
        // zero or negative and nothing is created. Example: target 3 with 1 active gives 2 new
        // contracts.
        for (int i = maxContractsToSpawn - 1; i >= 0; i--)
        {
            CreateContract();
        }

        // Needed when contracts expired but none were created, since otherwise only CreateContract
        // reschedules.
        RedoNextCheck();
    }

    /// <summary>
    /// Finds the smallest expirationTick among active contracts, or int.MaxValue when there are
    /// none, and hands it to ReplaceNextPlayerTimestamp for Player.me.
    /// </summary>
    private void RedoNextCheck()
    {
        int nextExpiryTick = int.MaxValue;

        for (int i = activeContracts.Count - 1; i >= 0; i--)
        {
            if (activeContracts[i].expirationTick < nextExpiryTick)
            {
                nextExpiryTick = activeContracts[i].expirationTick;
            }
        }

        Game.instance.ReplaceNextPlayerTimestamp(Player.me, nextExpiryTick, 200);
    }

    /// <summary>
    /// Removes a contract by uid only when its status is COMPLETE or EXPIRED and it sits in
    /// finishedContracts. Returns false otherwise, including for uids still in activeContracts.
    /// </summary>
    public bool RemoveFinishedContract(int contractUId)
    {
        MarketContract contract = GetContract(contractUId);
        if (contract != null)
        {
            if (contract.status == MarketContract.Status.COMPLETE || contract.status == MarketContract.Status.EXPIRED)
            {
                if (finishedContracts.Contains(contract))
                {
                    finishedContracts.Remove(contract);

                    GameEventAggregator.Emit("marketContractsChanged");
                    if (onContractsChanged != null)
                    {
                        onContractsChanged();
                    }

                    return true;
                }
            }
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Writes items, active contracts and the uid counter in that order, and Deserialise reads them
    /// back in the same order.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.itemDict, buffer, offset);
        offset = DataEncoder.EncodeList(this.activeContracts, buffer, offset);
        offset = DataEncoder.Encode(this.currentContractUIdCounter, buffer, offset);


        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.itemDict, buffer, offset);

        // Contracts and the counter are read only when currentBundleVersion is at least 213. Below
        // that, the list and counter keep the values they already had.
        if (Game.instance.currentBundleVersion >= 213)
        {
            offset = DataEncoder.DecodeList(out this.activeContracts, buffer, offset);
            offset = DataEncoder.Decode(out this.currentContractUIdCounter, buffer, offset);
        }

        return offset;
    }


}

/// <summary>
/// Per-item market record holding the item id, availability, original price, current price, price
/// change and the running trade balance.
/// </summary>
public class MarketItemData : ISerialisable
{
    //Serialised fields:
    public ItemID itemTypeId;
    public float origPrice, currentPrice, priceChange;
    public MarketItemInfo.AvailabilityType availabilityType;

    /// <summary>
    /// Integer price fields filled only when decoding with currentBundleVersion below 213. In that
    /// case the float price fields stay at zero.
    /// </summary>
    public int zzz_origPrice, zzz_currentPrice, zzz_priceChange;
    public int zzz_origPurchasePrice, zzz_currentPurchasePrice, zzz_purchasePriceChange;

    private int activeItemBalance; // How many of this item we sold to the player minus how many of this item we purchased from the player

    public event System.Action<MarketItemData> onPriceChanged;

    public void OnCreation(ItemID itemTypeId, MarketItemInfo itemInfo)
    {
        this.itemTypeId = itemTypeId;
        // Both original and current price start at the codex starting price, and priceChange stays
        // at its default of zero.
        this.origPrice = this.currentPrice = itemInfo.startingPrice;
        this.availabilityType = itemInfo.availabilityType;
    }

    /// <summary>
    /// Raises the balance by the amount sold to the player. OnItemPurchased lowers it, so the value
    /// can go negative.
    /// </summary>
    public void OnItemSold(int amount)
    {
        this.activeItemBalance += amount;
    }

    public void OnItemPurchased(int amount)
    {
        this.activeItemBalance -= amount;
    }

    /// <summary>
    /// Only broadcasts marketSellPriceChanged with the item id and raises onPriceChanged. No price
    /// field is changed here.
    /// </summary>
    public void ChangePrice()
    {
        GameEventAggregator.Emit<ItemID>("marketSellPriceChanged", this.itemTypeId);
        if (onPriceChanged != null)
        {
            onPriceChanged(this);
        }
    }

    /// <summary>
    /// Field order must match Deserialise: id, the three float prices, the balance, then
    /// availability.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.origPrice, buffer, offset);
        offset = DataEncoder.Encode(this.currentPrice, buffer, offset);
        offset = DataEncoder.Encode(this.priceChange, buffer, offset);

        offset = DataEncoder.Encode(this.activeItemBalance, buffer, offset);
        offset = DataEncoder.Encode(this.availabilityType, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);

        // Below version 213, six integer fields take the place of the three float prices, read in
        // purchase-then-sell order.
        if (Game.instance.currentBundleVersion < 213)
        {
            offset = DataEncoder.Decode(out this.zzz_origPurchasePrice, buffer, offset);
            offset = DataEncoder.Decode(out this.zzz_currentPurchasePrice, buffer, offset);
            offset = DataEncoder.Decode(out this.zzz_purchasePriceChange, buffer, offset);

            offset = DataEncoder.Decode(out this.zzz_origPrice, buffer, offset);
            offset = DataEncoder.Decode(out this.zzz_currentPrice, buffer, offset);
            offset = DataEncoder.Decode(out this.zzz_priceChange, buffer, offset);
        }
        else
        {
            offset = DataEncoder.Decode(out this.origPrice, buffer, offset);
            offset = DataEncoder.Decode(out this.currentPrice, buffer, offset);
            offset = DataEncoder.Decode(out this.priceChange, buffer, offset);
        }

        offset = DataEncoder.Decode(out this.activeItemBalance, buffer, offset);

        // availabilityType is read only from version 1151 on. Before that, it keeps whatever value
        // the object already had.
        if (Game.instance.currentBundleVersion >= 1151)
        {
            offset = DataEncoder.Decode(out this.availabilityType, buffer, offset);
        }

        return offset;
    }
}
