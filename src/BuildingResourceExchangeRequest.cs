/*
 * Holds one exchange request for an item type. A ONE_OFF request counts currentAmount down by one
 * for each exchanged item. A RECURRING request keeps recurringTargetAmount fixed and only reports
 * the exchange. GetAmount and IsComplete read whichever field belongs to the type.
 */
using System;

public class BuildingResourceExchangeRequest : ISerialisable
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

	public event Action<BuildingResourceExchangeRequest> onChanged;

	public event Action<BuildingResourceExchangeRequest> onCurrentAmountChanged;

	public void OnCreation(Type type, ItemID itemTypeId, int amount)
	{
		this.type = type;
		this.itemTypeId = itemTypeId;
		// Only the field for the given type is set; the other keeps its earlier value, which is 0
		// for a new request.
		if (type == Type.ONE_OFF)
		{
			currentAmount = amount;
		}
		if (type == Type.RECURRING)
		{
			recurringTargetAmount = amount;
		}
	}

	public void OnItemExchanged()
	{
		if (type == Type.RECURRING)
		{
			if (this.onCurrentAmountChanged != null)
			{
				this.onCurrentAmountChanged(this);
			}
		}
		else if (type == Type.ONE_OFF)
		{
			currentAmount--;
			if (this.onCurrentAmountChanged != null)
			{
				this.onCurrentAmountChanged(this);
			}
		}
	}

	public int GetAmount()
	{
		switch (type)
		{
		case Type.ONE_OFF:
			return currentAmount;
		default:
			return recurringTargetAmount;
		}
	}

	public bool IsComplete()
	{
		if (type == Type.ONE_OFF && currentAmount <= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both amounts are clamped to at least 1: a current amount of 3 with a change of -5 gives -2,
	/// which is stored as 1.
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
		if (this.onChanged != null)
		{
			this.onChanged(this);
		}
	}

	/// <summary>
	/// Writes recurringTargetAmount whatever the type, then fires onChanged.
	/// </summary>
	public void SetTargetAmount(int newAmount)
	{
		recurringTargetAmount = newAmount;
		if (this.onChanged != null)
		{
			this.onChanged(this);
		}
	}

	/// <summary>
	/// Fields are written as item type, recurring amount, current amount and type, and Deserialise
	/// must read them in this same order.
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
