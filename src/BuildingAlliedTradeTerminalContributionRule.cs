/*
 * Holds a contribution rule for one item type in one of two modes, which read currentAmount
 * differently. In ONE_OFF mode currentAmount is the number still wanted, counted down per
 * contribution until IsComplete. In RECURRING mode it counts contributions since the last ship
 * visit, is compared against recurringTargetAmount, and is reset by OnShipVisitComplete. Setting
 * changes raise onChanged and count changes raise onCurrentAmountChanged.
 */
using System;

public class BuildingAlliedTradeTerminalContributionRule : ISerialisable
{
    public enum Type
    {
        ONE_OFF,
        RECURRING
    }

    public Type type;
    public ItemID itemTypeId;
    public int recurringTargetAmount;
    public int currentAmount;

    /// <summary>
    /// Only the field for the chosen mode is set; e.g. ONE_OFF with 5 reports IsComplete after five
    /// contributions.
    /// </summary>
    public void OnCreation(Type type, ItemID itemTypeId, int amount)
    {
        this.type = type;
        this.itemTypeId = itemTypeId;

        if (type == Type.ONE_OFF)
        {
            currentAmount = amount;
        }

        if (type == Type.RECURRING)
        {
            recurringTargetAmount = amount;
        }
    }

    public void OnItemContributed()
    {
        if (type == Type.RECURRING)
        {
            currentAmount++;

            if (onCurrentAmountChanged != null)
            {
                onCurrentAmountChanged(this);
            }
        }
        else if (type == Type.ONE_OFF)
        {
            currentAmount--;

            if (onCurrentAmountChanged != null)
            {
                onCurrentAmountChanged(this);
            }
        }
    }

    public bool IsComplete()
    {
        return type == Type.ONE_OFF && currentAmount <= 0;
    }

    public bool IsActivelyRequestingItem()
    {
        // A ONE_OFF rule returns true whatever its count. A RECURRING rule with target 3 stops
        // after the third contribution until a ship visit resets the count.
        return type == Type.ONE_OFF || currentAmount < recurringTargetAmount;
    }

    public void OnShipVisitComplete()
    {
        if (type == Type.RECURRING)
        {
            currentAmount = 0;

            if (onCurrentAmountChanged != null)
            {
                onCurrentAmountChanged(this);
            }
        }
    }

    /// <summary>
    /// Changes the mode only; currentAmount and the target keep their values and are then read
    /// under the new mode's meaning.
    /// </summary>
    public void ChangeType(Type type)
    {
        this.type = type;

        if (onChanged != null)
        {
            onChanged(this);
        }
    }

    public void ChangeTargetAmount(int change)
    {
        // Adjusts the current mode's own amount by change and clamps it at 1, e.g. a ONE_OFF count
        // of 2 changed by -5 becomes 1.
        if (type == Type.RECURRING)
        {
            recurringTargetAmount += change;
            if (recurringTargetAmount < 1)
            {
                recurringTargetAmount = 1;
            }
        }
        else if (type == Type.ONE_OFF)
        {
            currentAmount += change;
            if (currentAmount < 1)
            {
                currentAmount = 1;
            }
        }

        if (onChanged != null)
        {
            onChanged(this);
        }
    }

    public void SetTargetAmount(int newAmount)
    {
        // Sets the recurring target in either mode, without the clamp that ChangeTargetAmount
        // applies.
        recurringTargetAmount = newAmount;

        if (onChanged != null)
        {
            onChanged(this);
        }
    }

    public event Action<BuildingAlliedTradeTerminalContributionRule> onChanged;
    public event Action<BuildingAlliedTradeTerminalContributionRule> onCurrentAmountChanged;

    /// <summary>
    /// Writes the item type, target, count and then mode; Deserialise reads them back in the same
    /// order.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(recurringTargetAmount, buffer, offset);
        offset = DataEncoder.Encode(currentAmount, buffer, offset);
        offset = DataEncoder.Encode(type, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out recurringTargetAmount, buffer, offset);
        offset = DataEncoder.Decode(out currentAmount, buffer, offset);
        offset = DataEncoder.Decode(out type, buffer, offset);

        return offset;
    }
}
