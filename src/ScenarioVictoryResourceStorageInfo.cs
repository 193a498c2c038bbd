/*
 * A victory condition met when a player's building storages together hold at least amount of one
 * item. HasMet and GetFinalEntity walk the player's storage list in the same order, summing stored
 * amounts. GetFinalEntity returns the building whose storage first lifts the running total to the
 * target. GetDescription builds its text from a lexicon template.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ScenarioVictoryResourceStorageInfo : ScenarioVictoryConditionInfo
{
	public ItemID itemTypeId;

	public int amount = 1;

	// External constructor

	public ScenarioVictoryResourceStorageInfo()
	{
		typeId = ScenarioVictoryID.Resource_Storage;
	}

	// Create

	// Update

	// Interface

	// State

	public override ScenarioVictoryConditionInfo Clone()
	{
		// Copies timeLimitTicks along with this type's own two fields.
		return new ScenarioVictoryResourceStorageInfo() { itemTypeId = itemTypeId, amount = amount, timeLimitTicks = timeLimitTicks };
	}

	public override bool HasMet(Player player)
	{
		int totalAmount = 0;

		foreach (BuildingStorageData buildingStorageData in player.buildingStorageDatas)
		{
			totalAmount += buildingStorageData.GetStoredAmountOfItem(itemTypeId);
			// Stops at the first storage that brings the running total to the target. With amount
			// 10 and storages holding 4, 3 and 5, the totals run 4, 7, 12, and the third storage
			// returns true. With no storages the result is false, even when amount is 0 or less.
			if (totalAmount >= amount)
			{
				return true;
			}
		}

		return false;
	}

	public override Entity GetFinalEntity(Player player)
	{
		if (HasMet(player))
		{
			int totalAmount = 0;

			foreach (BuildingStorageData buildingStorageData in player.buildingStorageDatas)
			{
				totalAmount += buildingStorageData.GetStoredAmountOfItem(itemTypeId);
				if (totalAmount >= amount)
				{
					// Same walk as HasMet. The building returned is the one whose storage pushed
					// the total over, the third in the example above.
					return buildingStorageData.building;
				}
			}
		}

		return null;
	}

	// Description

	public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
	{
		// Builds the amount and item name text. It then swaps each !SomethingName token for the
		// fallback dictionary entry keyed by the word after the '!'. Tokens with no entry stay as
		// written.
		string tag1 = Regex.Replace(string.Format("{0} {1}", amount, itemTypeId.ToName()), @"!(\w+Name)",
			m =>
			{
				if (fallbackCustomEntityNameDict != null && fallbackCustomEntityNameDict.TryGetValue(m.Groups[1].Value, out var customEntityName))
				{
					return customEntityName;
				}
				return m.Value;
			}
		);

		return string.Format(Lexicon.GetDescription(typeId, useEnglishOverride), tag1);
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(amount, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out amount, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
