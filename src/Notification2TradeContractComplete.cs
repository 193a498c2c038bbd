using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Trade contract complete notifications for Traders.
/// </summary>
public class Notification2TradeContractComplete : Notification2
{
	/// <summary>
	/// Filled in by the server before sending, so clients can show the reward without working it
	/// out themselves.
	/// </summary>
	public int rewardReputation; // These are sent to the client from the server so that the players see how
	public int rewardCashMoney; // much their reputation/cash will increase by.

	#region Overrides

    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.TradeContractComplete; }
        set { }
    }
    /// <summary>
    /// Both placeholders are replaced with plain integer text.
    /// </summary>
    public override string GetMessage() { return base.GetMessage ().Replace ("<reputation_amount>", rewardReputation.ToString ()).Replace ("<cashmoney_amount>", rewardCashMoney.ToString ()); }
    #endregion

    public override string ToString () { return "[Notification2TradeContractComplete]"; }
	
    #region Serialisation
	public override int Serialise(byte[] buffer, int offset)
	{
		// Reputation comes before cash, and Deserialise must keep the same order.
		offset = DataEncoder.Encode (rewardReputation, buffer, offset);
		offset = DataEncoder.Encode (rewardCashMoney, buffer, offset);

		return base.Serialise (buffer, offset);
	}
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out rewardReputation, buffer, offset);
		offset = DataEncoder.Decode (out rewardCashMoney, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
