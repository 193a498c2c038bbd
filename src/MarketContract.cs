/*
 * A market contract asks for amounts of item types, tracked as running costs. Deliveries arrive
 * through OnItemFulfilled. Once no running cost has anything left needed, CheckComplete pays the
 * cash and reputation rewards to the delivering player and reports the contract to the game's
 * market data. OnCreation sets status to ACTIVE, and Complete and Expire move it away from ACTIVE.
 * IsFinished is true for either end state. Serialise and Deserialise handle the fields in matching
 * order, with completedPlayerId last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MarketContract : ISerialisable
{
    public enum Status
    {
        ACTIVE, COMPLETE, EXPIRED,
    }

    public int uid;
    public string title;
    public Status status;
    public int reputationReward;
    public int cashMoneyReward;
    public int expirationTick;
    /// <summary>
    /// Holds 255 until Complete stores the completing player's gameId.
    /// </summary>
    public byte completedPlayerId = 255;
    public List<RunningCost> runningCosts;
    public event Action<MarketContract> onAmountChanged;

    public void OnCreation(int uid, string title, List<Cost> costs, int reputationReward, int cashMoneyReward, int expirationTick)
    {
        this.uid = uid;
        this.status = Status.ACTIVE;
        this.title = title;
        // The supplied costs become running costs, each with an amount needed and a current
        // amount, which CheckComplete and the delivery methods read.
        this.runningCosts = Cost.CreateRunningCosts(costs);
        this.reputationReward = reputationReward;
        this.cashMoneyReward = cashMoneyReward;
        this.expirationTick = expirationTick;
    }

    /// <summary>
    /// Complete does not look at the current status. CheckComplete is the caller that only reaches
    /// it while the contract is ACTIVE.
    /// </summary>
    public void Complete(Player player)
    {
        this.status = Status.COMPLETE;
        this.completedPlayerId = player.gameId;
        player.cashMoneyData.EarnCash(this.cashMoneyReward, ItemID._NONE);
        player.traderData.GainReputation(this.reputationReward);
    }

    public bool IsActive()
    {
        return this.status == Status.ACTIVE;
    }

    public bool IsFinished()
    {
        return this.status != Status.ACTIVE;
    }

    public bool WasCompleted()
    {
        return this.status == Status.COMPLETE;
    }

    /// <summary>
    /// Only an active contract is changed, and true is returned only then, so the caller can tell
    /// whether this call did the expiring.
    /// </summary>
    public bool Expire()
    {
        if (this.status == Status.ACTIVE)
        {
            this.status = Status.EXPIRED;
            return true;
        }
        return false;
    }

    private void CheckComplete(Player player)
    {
        if (!IsActive())
        {
            return;
        }
        // The list is scanned from the last entry down, and any cost with amountNeeded above zero
        // stops completion. With an empty list the loop never runs and the contract completes at
        // once.
        int c = this.runningCosts.Count;
        while (c-- > 0)
        {
            if (this.runningCosts[c].amountNeeded > 0)
            {
                return;
            }
        }

        Complete(player);
        Game.instance.marketData.CompleteContract(this);
    }

    public bool IsActivelyRequestingItem(ItemID itemTypeId)
    {
        // The answer comes from the last matching entry in the list. When no cost has this item
        // type, the result is false.
        int c = this.runningCosts.Count;
        while (c-- > 0)
        {
            if (this.runningCosts[c].cost.itemTypeId == itemTypeId)
            {
                return this.runningCosts[c].amountNeeded > 0;
            }
        }
        return false;
    }

    public void OnItemFulfilled(Player player, ItemID itemTypeId)
    {
        int c = this.runningCosts.Count;
        while (c-- > 0)
        {
            // Every running cost for this item type with amountNeeded above zero gets one added to
            // currentAmount. amountNeeded itself is only read here.
            if (this.runningCosts[c].cost.itemTypeId == itemTypeId)
            {
                if (this.runningCosts[c].amountNeeded > 0)
                {
                    this.runningCosts[c].currentAmount++;
                }
            }
        }
        // CheckComplete runs even when nothing was incremented. onAmountChanged fires after it, so
        // listeners see the status after any completion.
        CheckComplete(player);
        if (onAmountChanged != null)
        {
            onAmountChanged(this);
        }
    }

    public override string ToString()
    {
        return "[MarketContract(" + status + "):" + ArrayExtensions.PrintInlineList(runningCosts) + ", endTick:" + expirationTick + ", rep:" + reputationReward + ", cash:" + cashMoneyReward + "]";
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.uid, buffer, offset);
        offset = DataEncoder.Encode(this.status, buffer, offset);
        offset = DataEncoder.Encode(title, buffer, offset);
        offset = DataEncoder.Encode(this.reputationReward, buffer, offset);
        offset = DataEncoder.Encode(this.cashMoneyReward, buffer, offset);
        offset = DataEncoder.Encode(this.expirationTick, buffer, offset);
        offset = DataEncoder.EncodeList<RunningCost>(runningCosts, buffer, offset);
        offset = DataEncoder.Encode(this.completedPlayerId, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Must mirror Serialise exactly, since each field starts where the previous decode ended.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.uid, buffer, offset);
        offset = DataEncoder.Decode(out this.status, buffer, offset);
        offset = DataEncoder.Decode(out this.title, buffer, offset);
        offset = DataEncoder.Decode(out this.reputationReward, buffer, offset);
        offset = DataEncoder.Decode(out this.cashMoneyReward, buffer, offset);
        offset = DataEncoder.Decode(out this.expirationTick, buffer, offset);
        offset = DataEncoder.DecodeList<RunningCost>(out runningCosts, buffer, offset);
        offset = DataEncoder.Decode(out this.completedPlayerId, buffer, offset);
        return offset;
    }
}
