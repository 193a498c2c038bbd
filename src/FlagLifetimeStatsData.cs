/*
 * Counts, per item type, how many items have been registered with a flag. The counts are saved
 * ahead of the base lifetime-stats data.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlagLifetimeStatsData : EntityLifetimeStatsData
{
	public Dictionary<ItemID, int> itemStats = new Dictionary<ItemID, int>(new ItemIDComparer());

	public FlagLifetimeStatsData()
	{
		typeId = EntityDataComponent.TypeID.Flag_Lifetime_Stats;
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
	}

	public void RegisterItem(Item item)
	{
		// A type seen for the first time starts at 1, and an existing type goes up by one. For
		// example, registering two logs gives that type a count of 2.
		int count = 0;
		if (itemStats.TryGetValue(item.typeId, out count))
		{
			itemStats[item.typeId] = count + 1;
		}
		else
		{
			itemStats.Add(item.typeId, 1);
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(itemStats, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out itemStats, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
