/*
 * Holds what a trader reputation level costs, its benefit text, and how much it raises the trade
 * terminal allowance, and writes these fields to and reads them from a byte buffer. Serialise and
 * Deserialise must use the same field order, because each step resumes at the offset the previous
 * step returned.
 */
using UnityEngine;

public class TraderReputationLevelInfo : ISerialisable
{
	public override string ToString()
	{
		return ReusableData.FormatString("TraderReputationLevelInfo - reputation:{0}, amount:{1}, tradeTerminalAllowanceIncrease:{2}", this.reputation, this.amount, this.tradeTerminalAllowanceIncrease);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.reputation, buffer, offset);
		offset = DataEncoder.Encode(this.amount, buffer, offset);
		offset = DataEncoder.Encode(this.benefitDescrStr, buffer, offset);
		offset = DataEncoder.Encode(this.tradeTerminalAllowanceIncrease, buffer, offset);
		return offset;
	}

	/// <summary>
	/// Fields that older bundles lack are skipped and keep their initial values ("" and 0).
	/// Serialise always writes all four fields, so its output reads back fully only when
	/// currentBundleVersion is at least 1020.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.reputation, buffer, offset);
		offset = DataEncoder.Decode(out this.amount, buffer, offset);
		if (Game.instance.currentBundleVersion >= 1020)
		{
			offset = DataEncoder.Decode(out this.benefitDescrStr, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 447)
		{
			offset = DataEncoder.Decode(out this.tradeTerminalAllowanceIncrease, buffer, offset);
		}
		return offset;
	}

	public TraderReputation reputation;

	public int amount;

	public string benefitDescrStr = "";

	public int tradeTerminalAllowanceIncrease;
}
