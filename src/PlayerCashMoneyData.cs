/*
 * Keeps a player's cash balance rounded to cents, records which item types were sold or bought,
 * and builds rolling income histories. EarnCash and SpendCash change the balance, add to a running
 * net figure and emit "meCashMoneyChanged". RecordIncomeRate then pushes that net figure into the
 * day history, averages it and resets it to zero. Selling also checks a scenario challenge and
 * rechecks victory conditions. The player reference is not saved, so OnCreation or
 * OnPostDeserialise must set it before EarnCash runs, because EarnCash passes it to the victory
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using MiroRix.UI;

public class PlayerCashMoneyData : ISerialisable {
    //  Data
    private float amount;

    public Queue<float> incomeRateDayHistories = new Queue<float>();        //  Last 28 days of income snapshots (roughly a month)
    public Queue<float> incomeRateYearHistory = new Queue<float>();         //  Last 48 year snapshots
    /// <summary>
    /// Net money made between consecutive RecordIncomeRate calls, capped at 28 entries;
    /// currentIncomeRateOverLastMonth is their mean.
    /// </summary>
    public Queue<float> dayAmountHistories = new Queue<float>();

    [NonSerialized] private Player player;
    public float currentIncomeRateOverLastMonth;

    /// <summary>
    /// Earnings minus spending since the last RecordIncomeRate call, which reads this value and
    /// then sets it back to zero.
    /// </summary>
    private float moneyMadeSinceLastRecord;
    /// <summary>
    /// Counts RecordIncomeRate calls up to checksPersYearRecord, and goes back to 0 each time a
    /// year entry is pushed.
    /// </summary>
    private int checksSinceLastYearRecord;
    private const int checksPersYearRecord = 7;       //  Roughly a (week / 28 days) since the day income rates are recorded

    //  Other
    private HashSet<ItemID> soldItemHash = new HashSet<ItemID>(ItemIDComparer.instance);                     //  Items sold  
    
    private HashSet<ItemID> purchasedItemHash = new HashSet<ItemID>(ItemIDComparer.instance);                //  Items purchased
    private Dictionary<ItemID, int> soldItemDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);     //  Items sold with count
    private Dictionary<ItemID, int> purchasedItemDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);   //  Items purchased with count


    //  Score
    private int lastEarnedTick;

    public void OnCreation(Player player, float startingAmount) {
        this.player = player;
        this.amount = startingAmount;
    }

    public void OnPostDeserialise(Player player) {
        this.player = player;
    }

    /// <summary>
    /// Compares against the rounded balance, so an exact match is affordable: a target of 5.00
    /// against a balance of 5.00 returns true.
    /// </summary>
    public bool CanAfford(float targetAmount) {
        return targetAmount <= GetAmount();
    }

    public int GetSoldCount(ItemID itemTypeId) {
        return soldItemDict.GetValueOrDefault(itemTypeId, 0);
    }

    /// <summary>
    /// Adds to the balance and rounds to two decimals: 12.34 + 0.006 = 12.346, times 100 is 1234.6,
    /// which rounds to 1235, giving 12.35.
    /// </summary>
    public void EarnCash(float amount, ItemID itemTypeId) {
        this.amount = Mathf.Round((this.amount + amount) * 100) * 0.01f;

        // ItemID._NONE marks income that is not tied to an item; it changes the balance but not
        // the sale records.
        if (itemTypeId != ItemID._NONE) {
            soldItemHash.Add(itemTypeId);

            // A missing key leaves soldItemCount at 0, so the first sale stores 1 and each later
            // sale stores the previous count plus one.
            if (soldItemDict.TryGetValue(itemTypeId, out int soldItemCount)) {
                soldItemDict[itemTypeId] = 0;
            }

            soldItemDict[itemTypeId] = soldItemCount + 1;
        }

        // Challenge check, evaluated on every call: nothing has ever been bought, the number of
        // distinct item types sold equals the market's item count, challenges are on, and the
        // scenario is SCENARIO_K.
        if ((purchasedItemHash.Count == 0) && 
            (soldItemHash.Count == Game.instance.marketData.itemDict.Count) &&
            Game.instance.isChallengeEnabled &&
            (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_K)) {
            // Each of the three tiers is granted on its own when the current tick is below that
            // tier's limit, so an early finish can earn all three.
            if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M8_SELL_1]) {
                ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M8_SELL_1, Game.instance.gameTick);
            }

            if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M8_SELL_2]) {
                ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M8_SELL_2, Game.instance.gameTick);
            }

            if (Game.instance.gameTick < AchievementTimeLimits.timeLimitDict[AchievementID.CHALLENGE_M8_SELL_3]) {
                ProjectRomeUser.me.RegisterAchievement(AchievementID.CHALLENGE_M8_SELL_3, Game.instance.gameTick);
            }

            if (!Game.instance.hasShownChallengeCompleteScreen) {
                WindowManager.instance.OpenWindowOverlay<ChallengeCompleteWindow>();
            }
        }

        // Uses the parameter rather than the field, so the unrounded earned amount feeds the
        // income history.
        moneyMadeSinceLastRecord += amount;
        lastEarnedTick = Game.instance.gameTick;

        GameEventAggregator.Emit("meCashMoneyChanged");

        Game.instance.victoryData.RecheckVictoryConditions(player, ScenarioVictoryID.Cash_Money_Balance);
    }

    public void SpendCash(float amount, ItemID itemTypeId) {
        // Rounds to two decimals as EarnCash does. Adding any item to purchasedItemHash makes it
        // non-empty, which rules out the selling challenge in EarnCash from then on.
        this.amount = Mathf.Round((this.amount - amount) * 100) * 0.01f;

        if (itemTypeId != ItemID._NONE) {
            purchasedItemHash.Add(itemTypeId);
        }

        // Spending lowers the net figure, so a period with more spent than earned records a
        // negative day amount.
        moneyMadeSinceLastRecord -= amount;

        GameEventAggregator.Emit("meCashMoneyChanged");
    }

    public float GetAmount() {
        return Mathf.Round(amount * 100) * 0.01f;
    }

    public int GetLastEarnedTick() {
        return lastEarnedTick;
    }

    public void RecordIncomeRate() {
        //  1.  record day amount data
        if (dayAmountHistories.Count >= 28) {
            dayAmountHistories.Dequeue();
        }
        dayAmountHistories.Enqueue(moneyMadeSinceLastRecord);
        
        // Mean of the stored day amounts: entries 10, -4 and 30 sum to 36, which over 3 entries
        // gives 12. The count is at least 1 because an entry was just enqueued.
        float total = 0;
        foreach (float f in dayAmountHistories) {
            total += f;
        }

        //  calculate average income rate
        currentIncomeRateOverLastMonth = (float)total / dayAmountHistories.Count;

        if (incomeRateDayHistories.Count >= 28) {
            incomeRateDayHistories.Dequeue();
        }
        incomeRateDayHistories.Enqueue(currentIncomeRateOverLastMonth);

        // Resets the net figure so the next call covers only the following period.
        moneyMadeSinceLastRecord = 0;

        //  2.  record year data
        checksSinceLastYearRecord++;

        // Every 7th call pushes the current month average into the year history, which is capped
        // at 48 entries.
        if (checksSinceLastYearRecord >= checksPersYearRecord) {
            checksSinceLastYearRecord = 0;

            if (incomeRateYearHistory.Count >= 48) {
                incomeRateYearHistory.Dequeue();
            }
            incomeRateYearHistory.Enqueue(currentIncomeRateOverLastMonth);
        }  
    }

    #region Serialisation
    /// <summary>
    /// The field order here must match Deserialise exactly, where later fields are read only behind
    /// version checks.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(amount, buffer, offset);
        offset = DataEncoder.Encode(dayAmountHistories, buffer, offset);
        offset = DataEncoder.Encode(currentIncomeRateOverLastMonth, buffer, offset);
        offset = DataEncoder.Encode(moneyMadeSinceLastRecord, buffer, offset);
        offset = DataEncoder.Encode(incomeRateDayHistories, buffer, offset);
        offset = DataEncoder.Encode(incomeRateYearHistory, buffer, offset);
        offset = DataEncoder.Encode(checksSinceLastYearRecord, buffer, offset);
        offset = DataEncoder.Encode(soldItemHash, buffer, offset);
        offset = DataEncoder.Encode(purchasedItemHash, buffer, offset);
        offset = DataEncoder.Encode(soldItemDict, buffer, offset);
        offset = DataEncoder.Encode(purchasedItemDict, buffer, offset);
        offset = DataEncoder.Encode(lastEarnedTick, buffer, offset);
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        // Later groups of fields are read only when the save's bundle version reaches each
        // threshold; older saves leave them at their initial values, such as empty collections or
        // 0.
        offset = DataEncoder.Decode(out amount, buffer, offset);

        if (Game.instance.currentBundleVersion >= 469) {
            offset = DataEncoder.Decode(out dayAmountHistories, buffer, offset);
            offset = DataEncoder.Decode(out currentIncomeRateOverLastMonth, buffer, offset);
            offset = DataEncoder.Decode(out moneyMadeSinceLastRecord, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 470) {
            offset = DataEncoder.Decode(out incomeRateDayHistories, buffer, offset);
            offset = DataEncoder.Decode(out incomeRateYearHistory, buffer, offset);
            offset = DataEncoder.Decode(out checksSinceLastYearRecord, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 782) {
            offset = DataEncoder.Decode(out soldItemHash, buffer, offset);
            offset = DataEncoder.Decode(out purchasedItemHash, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 883) {
            offset = DataEncoder.Decode(out soldItemDict, buffer, offset);
            offset = DataEncoder.Decode(out purchasedItemDict, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 1471) {
            offset = DataEncoder.Decode(out lastEarnedTick, buffer, offset);
        }

        return offset;
    }
    #endregion
}
