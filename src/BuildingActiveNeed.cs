/*
 * Tracks how long one of a building's consumption needs stays supplied, kept as the tick at which
 * its stock runs out. ConsumeItem moves that tick forward by one item's consumption time, adding
 * any time still left. GetAmount turns the remaining ticks into a level, and RefreshState maps
 * that level to a state. RefreshState then refreshes the parent's combined satisfaction and
 * reschedules the building's state-check timestamp for when the level next drops. Init must run
 * before use, including after Deserialise, because the parent building and tick lengths are not
 * saved.
 */
using System.Collections.Generic;

public class BuildingActiveNeed : ISerialisable
{
    public Building parentBuilding { get; private set; }

    public State state;
    public BuildingActiveNeedInfo info;
    public float energyPotential;
    /// <summary>
    /// Game tick at which the supplied stock is used up; every tick before it counts as remaining
    /// supply.
    /// </summary>
    private int emptyTick;
    private int consumptionTicks;
    /// <summary>
    /// Set to 1.5 times consumptionTicks. GetAmount divides by it and multiplies by 3, so the level
    /// equals 2 × remaining ticks / consumptionTicks.
    /// </summary>
    public int fullConsumptionScale;
    /// <summary>
    /// Position in the parent's need list; GetTimestampAction picks this need's state-check action
    /// from it.
    /// </summary>
    public int index;

    public List<ItemCategoryDemand> itemCategoryDemands = new List<ItemCategoryDemand>();
    public List<ItemDemand> itemDemands = new List<ItemDemand>();

    public void Init(int index, Building parentBuilding, BuildingActiveNeedInfo info)
    {
        this.index = index;
        this.parentBuilding = parentBuilding;
        this.info = info;

        consumptionTicks = (int)(this.info.consumptionTime * CoreManager.ticksPerSecond);
        fullConsumptionScale = (int)(consumptionTicks * 1.5f);

        itemConsumptionStat = new ItemConsumptionStat()
        {
            building = parentBuilding,
            consumptionRate = this.info.consumptionTime.ToGameDayRateFromSeconds()
        };
    }

    /// <summary>
    /// Copies supply timing from another need. If that need had a pending timestamp, a new one is
    /// registered for this building and category at the same nextConsumptionTick.
    /// </summary>
    public void CarryOver(BuildingActiveNeed oldNeed)
    {
        state = oldNeed.state;
        emptyTick = oldNeed.GetEmptyTick();
        nextConsumptionTick = oldNeed.nextConsumptionTick;

        if (oldNeed.timestamp != null)
        {
            Game.instance.MarkBuildingActiveNeedTimestamp(
                new BuildingActiveNeedTimestamp
                {
                    building = parentBuilding,
                    category = info.itemCategory
                },
                nextConsumptionTick
            );
        }
    }

    public void OnExpectItemChanged(EntityStorageData.ExpectChangeType expectChangeType)
    {
        switch (expectChangeType)
        {
            case EntityStorageData.ExpectChangeType.EXPECTING:
                itemBufferAmount++;
                break;
            case EntityStorageData.ExpectChangeType.CANCELLED:
                itemBufferAmount--;
                break;
        }
    }

    public bool NeedsItem()
    {
        return Game.instance.gameTick > nextConsumptionTick;
    }

    public void AssignNextItem(Item item)
    {
        nextItem = item;
    }

    public int ConsumeItem(Item item)
    {
        // Leftover supply is clamped at zero, so an already empty need restarts from now. E.g.
        // consumptionTicks 200, gameTick 1000, emptyTick 1050: leftover 50, new emptyTick 1250.
        var emptyTickRecalc = emptyTick - Game.instance.gameTick;

        if(emptyTickRecalc < 0)
        {
            emptyTickRecalc = 0;
        }

        emptyTick = Game.instance.gameTick + consumptionTicks + emptyTickRecalc;
        nextItem = null;
        itemBufferAmount--;

        RefreshState();

        // Returns the last tick that still reads Full. In the example that is 1250 - 100 = 1150,
        // where GetAmount gives 100 / 300 × 3 = 1.0.
        return emptyTick - (consumptionTicks / 2);
    }

    public float GetUseableAmount()
    {
        var amount = GetAmount();

        // Caps the level at 1, so a stocked-up need contributes at most its full energy potential.
        if (amount > 1)
        {
            return 1;
        }

        return amount;
    }

    public float GetAmount()
    {
        // Levels below 1 are zeroed, so the result is either 0 or at least 1. With
        // consumptionTicks 200, 99 remaining ticks give 0.99, which reads as 0.
        var amount = (float)(emptyTick - Game.instance.gameTick) / fullConsumptionScale * 3f;

        if (amount < 0)
        {
            amount = 0;
        }

        if (amount < 1)
        {
            amount = 0;
        }

        return amount;
    }

    public int GetEmptyTick()
    {
        return emptyTick;
    }

    public TimestampAction GetTimestampAction()
    {
        switch (index)
        {
            case 0:
                return TimestampAction.BUILDING_ACTIVE_NEED_1_STATE_CHECK;
            case 1:
                return TimestampAction.BUILDING_ACTIVE_NEED_2_STATE_CHECK;
            case 2:
                return TimestampAction.BUILDING_ACTIVE_NEED_3_STATE_CHECK;
            case 3:
                return TimestampAction.BUILDING_ACTIVE_NEED_4_STATE_CHECK;
        }

        // Indexes outside 0 to 3 fall back to the first need's action.
        return TimestampAction.BUILDING_ACTIVE_NEED_1_STATE_CHECK;
    }

    public void RefreshState()
    {
        var amount = GetAmount();

        if (amount >= 1f)
        {
            state = State.Full;
        }
        else if (amount <= 0f)
        {
            state = State.Empty;
        }
        else
        {
            state = State.Partial;
        }

        // Recomputes the building-wide satisfaction from every need, including the state just set.
        parentBuilding.activeNeedsData.RefreshActiveNeedsData();

        if (state == State.Full)
        {
            // Schedules the next check one tick after the last Full tick, which is 1151 in the
            // ConsumeItem example: the first tick at which the level falls below 1.
            parentBuilding.timestampData.ReplaceNextTimestampDirect(
                GetTimestampAction(),
                GetEmptyTick() - (consumptionTicks / 2) + 1
            );
        }
        else if (state == State.Partial)
        {
            parentBuilding.timestampData.ReplaceNextTimestampDirect(
                GetTimestampAction(),
                GetEmptyTick() + 1
            );
        }
    }

    public enum State
    {
        None,
        Empty,
        Partial,
        Full
    }

    /// <summary>
    /// NeedsItem is true only once the game tick is strictly greater than this value.
    /// </summary>
    public int nextConsumptionTick;
    public Item nextItem;

    public ItemConsumptionStat itemConsumptionStat;
    /// <summary>
    /// Counts items on their way to this need: raised when one is expected, lowered when that is
    /// cancelled, and lowered again in ConsumeItem when one arrives.
    /// </summary>
    public int itemBufferAmount;

    public BuildingActiveNeedTimestamp timestamp;

    /// <summary>
    /// Writes info, state, emptyTick and nextConsumptionTick; Deserialise must read them back in
    /// this same order.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = info.Serialise(buffer, offset);
        offset = DataEncoder.Encode(state, buffer, offset);
        offset = DataEncoder.Encode(emptyTick, buffer, offset);
        offset = DataEncoder.Encode(nextConsumptionTick, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        info = new BuildingActiveNeedInfo();

        offset = info.Deserialise(buffer, offset);

        offset = DataEncoder.Decode(out state, buffer, offset);
        offset = DataEncoder.Decode(out emptyTick, buffer, offset);

        // Bundles older than version 73 do not store nextConsumptionTick, so it keeps its default
        // of 0.
        if (Game.instance.currentBundleVersion >= 73)
        {
            offset = DataEncoder.Decode(out nextConsumptionTick, buffer, offset);
        }

        return offset;
    }
}
