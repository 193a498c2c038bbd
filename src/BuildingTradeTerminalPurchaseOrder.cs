/// <summary>
/// Tracks one purchase order for a single item type, either one-off or recurring. For ONE_OFF,
/// currentAmount counts down the items still owed as OnItemPurchased runs, and IsComplete turns
/// true at zero or below. For RECURRING, currentAmount counts up from zero toward
/// recurringTargetAmount, and OnShipVisitComplete sets it back to zero. Fulfilment changes raise
/// onCurrentAmountChanged, while edits to the type or the target raise onChanged. Serialise and
/// Deserialise handle the same four fields in the same order.
/// </summary>
public class BuildingTradeTerminalPurchaseOrder : ISerialisable
{
	public enum Type
	{
		ONE_OFF,
		RECURRING
	}

	public event System.Action<BuildingTradeTerminalPurchaseOrder> onChanged;
	public event System.Action<BuildingTradeTerminalPurchaseOrder> onCurrentAmountChanged;

	public BuildingTradeTerminalPurchaseOrder.Type type;
	public ItemID itemTypeId;
	public int amount;
	public int currentAmount;
	public int recurringTargetAmount;

	public void OnCreation(BuildingTradeTerminalPurchaseOrder.Type type, ItemID itemTypeId, int amount)
	{
		this.type = type;
		this.itemTypeId = itemTypeId;

		// ONE_OFF stores amount as currentAmount, the count still owed. RECURRING stores it as
		// recurringTargetAmount and leaves currentAmount as it was, so RECURRING with 5 gives a
		// target of 5.
		if (type == Type.ONE_OFF)
			this.currentAmount = amount;
		
		if (type == Type.RECURRING)
			this.recurringTargetAmount = amount;
	}


	public void OnItemPurchased()
	{
		// If it's a recurring order, it will always be existing, so we increment the current ordered quantity.
		if (type == Type.RECURRING)
		{
			currentAmount++;
			if (onCurrentAmountChanged != null)
				onCurrentAmountChanged(this);
		}
		// If it's a one-off, we decrement the quantity that is being fulfilled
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
		// Always true for a one-off order. A recurring order with target 4 requests while
		// currentAmount is 0 to 3, stops at 4, and starts again once OnShipVisitComplete sets it
		// back to 0.
		return (type == Type.ONE_OFF
		        || currentAmount < recurringTargetAmount);
	}


	public void OnShipVisitComplete()
	{
		// If it's a recurring order, it'll be replenishable, so keep it, but wipe the current quantity
		// so that it can re-request.
		if (type == Type.RECURRING)
		{
			currentAmount = 0;

			if (onCurrentAmountChanged != null)
				onCurrentAmountChanged(this);
		}
	}


	public void ChangeType(BuildingTradeTerminalPurchaseOrder.Type type)
	{
		this.type = type;

		if (this.onChanged != null)
			this.onChanged(this);
	}


	/// <summary>
	/// Moves whichever value acts as the goal for the current type and clamps it to at least 1. For
	/// example, a one-off with 2 owed and change -5 ends at 1.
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
