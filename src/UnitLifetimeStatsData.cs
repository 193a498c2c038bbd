/*
 * Records when a unit was created and how many items of each type it has registered. It writes the
 * item counts, then the birth tick, then the base type id.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitLifetimeStatsData : EntityDataComponent
{
	public int birthTick;

	public Dictionary<ItemID, int> itemStatDict = new Dictionary<ItemID, int>(new ItemIDComparer());

	public UnitLifetimeStatsData()
	{
		typeId = TypeID.Unit_Lifetime_Stats;
	}

	public override void OnCreation(Entity entity)
	{
		// The birth tick is set only on creation. A loaded unit instead keeps the tick read by
		// Deserialise.
		birthTick = Game.instance.gameTick;
		base.OnCreation(entity);
	}

	public void RegisterItem(Item item)
	{
		// Adds one to the count for the item's type, starting at 1 the first time that type is
		// seen.
		int value = 0;
		if (itemStatDict.TryGetValue(item.typeId, out value))
		{
			itemStatDict[item.typeId] = value + 1;
		}
		else
		{
			itemStatDict.Add(item.typeId, 1);
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(itemStatDict, buffer, offset);
		offset = DataEncoder.Encode(birthTick, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out itemStatDict, buffer, offset);
		offset = DataEncoder.Decode(out birthTick, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
