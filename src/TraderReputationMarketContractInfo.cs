using System.Collections.Generic;

/// <summary>
/// What market contracts offered at one trader reputation level look like: the items asked for,
/// the difficulty, amount and length (in minutes) ranges, and the reputation reward divisor.
/// </summary>
public class TraderReputationMarketContractInfo : ISerialisable
{
	public List<ItemID> itemTypeIds = new List<ItemID>();

	public int minDifficulty;

	public int maxDifficulty;

	public int minAmount;

	public int maxAmount;

	public int minLength = 8;

	public int maxLength = 16;

	/// <summary>
	/// The reputation reward is the shipment value divided by this.
	/// </summary>
	public int reputationRewardFactor = 1;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(itemTypeIds, buffer, offset);
		offset = DataEncoder.Encode(minDifficulty, buffer, offset);
		offset = DataEncoder.Encode(maxDifficulty, buffer, offset);
		offset = DataEncoder.Encode(minAmount, buffer, offset);
		offset = DataEncoder.Encode(maxAmount, buffer, offset);
		offset = DataEncoder.Encode(minLength, buffer, offset);
		offset = DataEncoder.Encode(maxLength, buffer, offset);
		offset = DataEncoder.Encode(reputationRewardFactor, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out itemTypeIds, buffer, offset);
		offset = DataEncoder.Decode(out minDifficulty, buffer, offset);
		offset = DataEncoder.Decode(out maxDifficulty, buffer, offset);
		offset = DataEncoder.Decode(out minAmount, buffer, offset);
		offset = DataEncoder.Decode(out maxAmount, buffer, offset);
		offset = DataEncoder.Decode(out minLength, buffer, offset);
		offset = DataEncoder.Decode(out maxLength, buffer, offset);
		offset = DataEncoder.Decode(out reputationRewardFactor, buffer, offset);
		return offset;
	}
}
