/// <summary>
/// Tracks one withdrawal order for a single item type, in one of two modes. A one-off order keeps
/// the number of items still owed in currentAmount, which drops by one per purchase until the order
/// is complete at zero. A recurring order instead counts items bought during the current ship visit
/// up to recurringTargetAmount, and the count is reset to zero when the visit ends. Purchases and
/// resets raise onCurrentAmountChanged, while edits to type or target raise onChanged. Serialise
/// and Deserialise handle the four fields in the same fixed order.
/// </summary>
public class BuildingAlliedTradeTerminalWithdrawalOrder : ISerialisable
{
	public enum Type
	{
		ONE_OFF,
		RECURRING
	}

	public Type type;

	public ItemID itemTypeId;

	public int currentAmount;

	public int recurringTargetAmount;

	public event System.Action<BuildingAlliedTradeTerminalWithdrawalOrder> onChanged;

	public event System.Action<BuildingAlliedTradeTerminalWithdrawalOrder> onCurrentAmountChanged;

	/// <summary>
	/// The single amount goes to a different field per mode: currentAmount for one-off,
	/// recurringTargetAmount for recurring. The other field keeps its current value.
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

	public void OnItemPurchased()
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

	/// <summary>
	/// Gives the figure shown as the order size. For a one-off order that is the items still owed;
	/// for a recurring order it is the target, not the progress.
	/// </summary>
	public int GetAmount()
	{
		return type == Type.ONE_OFF ? currentAmount : recurringTargetAmount;
	}

	public bool IsComplete()
	{
		return type == Type.ONE_OFF && currentAmount <= 0;
	}

	/// <summary>
	/// One-off orders always request. A recurring order with target 5 and 3 bought requests; once 5
	/// are bought it stops until OnShipVisitComplete resets the count.
	/// </summary>
	public bool IsActivelyRequestingItem()
	{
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
	/// Only the mode changes; both counters keep their values, so the counter that was not in use
	/// takes effect as is.
	/// </summary>
	public void ChangeType(Type type)
	{
		this.type = type;

		if (onChanged != null)
		{
			onChanged(this);
		}
	}

	/// <summary>
	/// Edits whichever counter the mode uses and clamps it to at least 1. For example, a one-off
	/// currentAmount of 2 with change -5 becomes 1.
	/// </summary>
	public void ChangeTargetAmount(int change)
	{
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

	/// <summary>
	/// Writes the recurring target whatever the mode, with no lower clamp.
	/// </summary>
	public void SetTargetAmount(int newAmount)
	{
		recurringTargetAmount = newAmount;

		if (onChanged != null)
		{
			onChanged(this);
		}
	}

	/// <summary>
	/// Field order here must match Deserialise exactly.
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
