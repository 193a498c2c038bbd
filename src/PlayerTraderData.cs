/*
 * Tracks a player's market commission and trader reputation level. GainReputation adds points and
 * then checks whether the next level's target is reached. On a level-up it raises the Space Port
 * building limit, moves the target to the following level, sends a notification and rechecks
 * victory. Progress getters measure reputation from the current level's threshold to the next. The
 * player reference is not saved, so OnCreation or OnPostDeserialise must set it before
 * GainReputation runs.
 */
using UnityEngine;
using System;

public class PlayerTraderData : ISerialisable {
    public float currentMarketCommissionPercent;
    public TraderReputation traderReputation;
    /// <summary>
    /// Total reputation gained; achievedReputationAmount is the threshold of the current level and
    /// nextLevelTargetReputationAmount the threshold of the next.
    /// </summary>
    public float reputationAmount;
    public float achievedReputationAmount;
    public float nextLevelTargetReputationAmount;

    [NonSerialized] private Player player;

    #region Loading
    public void OnCreation(Player player) {
        this.player = player;
        CreateData();
    }

    public void OnPostDeserialise(Player player) {
        this.player = player;
    }
    #endregion

    /// <summary>
    /// Sets the target to the first level amount above the current reputation, scanning
    /// reputationLevels in list order: with reputation 0 and levels at 0, 100 and 250, the target
    /// is 100.
    /// </summary>
    public void CreateData() {
        currentMarketCommissionPercent = Game.instance.codex.marketInfo.defaultCommissionPercent;

        foreach (TraderReputationLevelInfo reputationInfo in Game.instance.codex.marketInfo.reputationLevels) {
            if (reputationAmount < reputationInfo.amount) {
                nextLevelTargetReputationAmount = reputationInfo.amount;
                break;
            }
        }
    }



    /// <summary>
    /// Subtracts percentage points directly, so 5 with an amount of 1.5 gives 3.5.
    /// </summary>
    public void ReduceCommission(float amount) {
        currentMarketCommissionPercent -= amount;
    }

    public bool HasReachedReputation(TraderReputation checkTraderReputation) {
        return (traderReputation >= checkTraderReputation);
    }

    public float GetCurrentAmount() {
        return reputationAmount;
    }

    public float GetCurrentTargetProgressAmount() {
        return (reputationAmount - achievedReputationAmount);
    }

    public float GetCurrentTargetAmount() {
        return (nextLevelTargetReputationAmount - achievedReputationAmount);
    }

    /// <summary>
    /// Fraction of the way from the current level to the next: achieved 100, target 250 and
    /// reputation 175 give 75 / 150 = 0.5.
    /// </summary>
    public float GetProgressToNextAmount() {
        float result = (reputationAmount - achievedReputationAmount) / GetCurrentTargetAmount();
        return result;
    }

    public TraderReputationLevelInfo GetNextTraderReputationLevelInfo() {
        // The reputation enum's integer value is used as the index of the current level; at the
        // last index there is no next level and null is returned.
        int nextLevelIndex = (int)traderReputation;
        
        if (nextLevelIndex < (Game.instance.codex.marketInfo.reputationLevels.Count - 1)) {
            return Game.instance.codex.marketInfo.reputationLevels[nextLevelIndex + 1];
        }

        return null;
    }

    public void GainReputation(float amount) {
        reputationAmount += amount;

        if (player.IsMe()) {
            GameEventAggregator.Emit("meTraderAmountChanged");
        }
        
        CheckNextTraderReputationLevel();
    }

    private void CheckNextTraderReputationLevel() {
        TraderReputationLevelInfo nextReputationInfo = GetNextTraderReputationLevelInfo();

        if (nextReputationInfo == null) {
            return;
        }

        // At most one level is gained per call; reputation beyond the new target is only checked
        // again on the next GainReputation call.
        if (reputationAmount >= nextLevelTargetReputationAmount) {
            achievedReputationAmount = nextLevelTargetReputationAmount;
            traderReputation = nextReputationInfo.reputation;

            // The limit is raised only if the player already has a Space Port entry; no entry is
            // created here.
            if (player.buildingCountLimitDict.ContainsKey(BuildingID.Space_Port)) {
                player.buildingCountLimitDict[BuildingID.Space_Port] += nextReputationInfo.tradeTerminalAllowanceIncrease;
            }

            TraderReputationLevelInfo nextNextReputationInfo = GetNextTraderReputationLevelInfo();

            // At the top level the target keeps its old value, and later calls return early
            // because there is no next level.
            if (nextNextReputationInfo != null) {
                nextLevelTargetReputationAmount = nextNextReputationInfo.amount;
            }

            player.CreateTraderReputationIncreasedNotification(traderReputation);

            if (player.IsMe()) {
                GameEventAggregator.Emit("meTraderReputationChanged");
            }

            Game.instance.victoryData.RecheckVictoryConditions(player, ScenarioVictoryID.Trader_Reputation);
        }
    }

    #region Serialisation
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(currentMarketCommissionPercent, buffer, offset);
        offset = DataEncoder.Encode(traderReputation, buffer, offset);
        offset = DataEncoder.Encode(reputationAmount, buffer, offset);
        offset = DataEncoder.Encode(achievedReputationAmount, buffer, offset);
        offset = DataEncoder.Encode(nextLevelTargetReputationAmount, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out currentMarketCommissionPercent, buffer, offset);
        offset = DataEncoder.Decode(out traderReputation, buffer, offset);
        offset = DataEncoder.Decode(out reputationAmount, buffer, offset);
        offset = DataEncoder.Decode(out achievedReputationAmount, buffer, offset);
        offset = DataEncoder.Decode(out nextLevelTargetReputationAmount, buffer, offset);

        return offset;
    }
    #endregion
}
