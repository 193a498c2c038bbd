/*
 * Describes one item rule, giving the item type, a maximum amount and the rule type. Each change
 * method updates its value before raising onChanged, so listeners read the new state.
 * Serialisation writes a fixed order, and the rule type is read back only from bundle 515 onward.
 */
using UnityEngine;
using System;

public class TransportConnectionRule : ISerialisable
{
	public int uid;
	
	public event Action<TransportConnectionRule> onChanged;
	
	public ItemID itemTypeId;
	public int maxAmount;
	public TransportRuleType type;
	
	public void ChangeItemType(ItemID itemTypeId)
	{
		this.itemTypeId = itemTypeId;
		
		// With no subscribers the event is null and the call is skipped.
		this.onChanged?.Invoke(this);
	}
	
	public void ChangeMaxAmount(int newMaxAmount)
	{
		this.maxAmount = newMaxAmount;
		
		this.onChanged?.Invoke(this);
	}
	
	public override string ToString()
	{
		return ReusableData.FormatString($"TransportConnectionRule, uid:{{0}}, itemTypeId:{{1}}, maxAmount:{{2}}",
			this.uid,
			this.itemTypeId.ToString(),
			this.maxAmount
			);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.uid, buffer, offset);
		
		offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.maxAmount, buffer, offset);
		offset = DataEncoder.Encode(this.type, buffer, offset);
		
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.uid, buffer, offset);
		
		offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.maxAmount, buffer, offset);
		// Older bundles have no stored rule type, so the field keeps its default value.
		if (Game.instance.currentBundleVersion >= 515)
		{
			offset = DataEncoder.Decode(out this.type, buffer, offset);
		}
		
		return offset;
	}
}
