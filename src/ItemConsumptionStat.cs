/*
 * Describes one consumption need: its demand source, item type or category, the amount required,
 * the rate, and whether it is active. building and roadBridge are kept in memory only and are not
 * written to saved data.
 */
using UnityEngine;

public class ItemConsumptionStat : ISerialisable
{
	public ItemDemandBase.SourceType sourceType;

	public ItemID itemTypeId = ItemID._NONE;

	public Item.Category itemCategory;

	public Building building;

	public RoadBridge roadBridge;

	public int amountRequired;

	public float consumptionRate;

	public bool isActive = true;

	public override string ToString()
	{
		return ReusableData.FormatString("ItemConsumptionStat {6} [{0}] {1},{2},isActive:{3},amount:{4},rate:{5}", sourceType.ToString(), itemTypeId.ToString(), itemCategory.ToString(), isActive, amountRequired, consumptionRate, building);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(sourceType, buffer, offset);
		offset = DataEncoder.Encode(itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(itemCategory, buffer, offset);
		offset = DataEncoder.Encode(amountRequired, buffer, offset);
		offset = DataEncoder.Encode(consumptionRate, buffer, offset);
		offset = DataEncoder.Encode(isActive, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		// Reading follows the bundle version, because fields were added over time. The source type
		// is read from version 209, and the item type, category and active flag from version 299.
		// With older data those fields keep their current values; for a new object that means
		// itemTypeId is _NONE and isActive is true.
		if (Game.instance.currentBundleVersion >= 209)
		{
			offset = DataEncoder.Decode(out sourceType, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 299)
		{
			offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
			offset = DataEncoder.Decode(out itemCategory, buffer, offset);
		}
		// Amount and rate exist in every version, so they are always read, in the same order
		// Serialise writes them.
		offset = DataEncoder.Decode(out amountRequired, buffer, offset);
		offset = DataEncoder.Decode(out consumptionRate, buffer, offset);
		if (Game.instance.currentBundleVersion >= 299)
		{
			offset = DataEncoder.Decode(out isActive, buffer, offset);
		}
		return offset;
	}
}
