/// <summary>
/// Tracks one supply rule for a single item type, either one-off or recurring. A one-off rule keeps
/// in currentAmount the supplies still owed; each OnItemSupplied lowers it, and IsComplete turns
/// true at zero or below. A recurring rule counts supplies up from zero toward
/// recurringTargetAmount until OnShipVisitComplete resets the count. Fulfilment raises
/// onCurrentAmountChanged, while type and target edits raise onChanged. Saving and loading use the
/// same four fields in the same order.
/// </summary>
public class BuildingTradeTerminalSupplyRule : ISerialisable
{
	public enum Type
	{
		ONE_OFF,
		RECURRING
	}

	public event System.Action<BuildingTradeTerminalSupplyRule> onChanged;
	public event System.Action<BuildingTradeTerminalSupplyRule> onCurrentAmountChanged;

	public BuildingTradeTerminalSupplyRule.Type type;
	public ItemID itemTypeId;
	public int currentAmount;
	public int recurringTargetAmount;

	public void OnCreation(BuildingTradeTerminalSupplyRule.Type type, ItemID itemTypeId, int amount)
	{
		this.type = type;
		this.itemTypeId = itemTypeId;

		// ONE_OFF keeps amount as the count still owed in currentAmount. RECURRING keeps it as
		// recurringTargetAmount and leaves currentAmount untouched.
		if (type == Type.ONE_OFF)
			this.currentAmount = amount;

		if (type == Type.RECURRING)
			this.recurringTargetAmount = amount;
	}


	public void OnItemSupplied()
	{
		// If it's a recurring supply, it will always be existing, so we increment the current supply quantity.
		if (type == Type.RECURRING)
		{
			currentAmount++;
			if (onCurrentAmountChanged != null)
				onCurrentAmountChanged(this);
		}
		// If it's a one-off supply, we decrement the quantity that is being fulfilled
		else if (type == Type.ONE_OFF)
		{
			currentAmount--;
			if (onCurrentAmountChanged != null)
				onCurrentAmountChanged(this);
		}
	}


	public bool IsComplete()
	{
		return (type == Type.ONE_OFF && currentAmount <= 0);
	}


	public bool IsActivelyRequestingItem()
	{
		// Always true for a one-off rule. A recurring rule with target 2 asks for items at counts
		// 0 and 1, then stops until the ship visit ends.
		return (type == Type.ONE_OFF
			|| currentAmount < recurringTargetAmount);
	}


	public void OnShipVisitComplete()
	{
		// If it's a recurring supply, it'll be replenishable, so keep it, but wipe the current quantity
		// so that it can re-request.
		if (type == Type.RECURRING)
		{
			currentAmount = 0;

			if (onCurrentAmountChanged != null)
				onCurrentAmountChanged(this);
		}
	}


	public void ChangeType(BuildingTradeTerminalSupplyRule.Type type)
	{
		this.type = type;

		if (this.onChanged != null)
			this.onChanged(this);
	}


	/// <summary>
	/// Clamps the adjusted goal to at least 1. For example, a recurring target of 3 with change -10
	/// becomes 1, not -7.
	/// </summary>
	public void ChangeTargetAmount(int change)
	{
		if (type == Type.RECURRING)
		{
			recurringTargetAmount += change;

			if (recurringTargetAmount < 1)
				recurringTargetAmount = 1;
		}
		else if (type == Type.ONE_OFF)
		{
			currentAmount += change;

			if (currentAmount < 1)
				currentAmount = 1;
		}

		if (this.onChanged != null)
			this.onChanged(this);
	}


	public void SetTargetAmount(int newAmount)
	{
		recurringTargetAmount = newAmount;

		if (this.onChanged != null)
			this.onChanged(this);
	}


	/// <summary>
	/// The field order here must match Deserialise exactly, because each call continues from the
	/// offset the previous one returned.
	/// </summary>
	public int Serialise (byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (itemTypeId, buffer, offset);
		offset = DataEncoder.Encode (recurringTargetAmount, buffer, offset);
		offset = DataEncoder.Encode (currentAmount, buffer, offset);
		offset = DataEncoder.Encode (type, buffer, offset);
		return offset;
	}


	public int Deserialise (byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out itemTypeId, buffer, offset);
		offset = DataEncoder.Decode (out recurringTargetAmount, buffer, offset);
		offset = DataEncoder.Decode (out currentAmount, buffer, offset);
		offset = DataEncoder.Decode (out type, buffer, offset);
		return offset;
	}
}
