/*
 * Reports a new trade contract. It carries a whole MarketContract, written with EncodeObj ahead of
 * the base fields and read back with DecodeObj. The message lists the contract's running costs as
 * totals, and GoToTarget opens the market panel.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Trade contract notifications for Traders
/// </summary>
public class Notification2TradeContractNew : Notification2
{
    public MarketContract marketContract;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte)NotificationTypeId.TradeContractNew; }
        set { }
    }
    /// <summary>
    /// RunningCost.GetTextForTotals turns the contract's running costs into the text that replaces
    /// &lt;req&gt;.
    /// </summary>
    public override string GetMessage() { return base.GetMessage().Replace("<req>", RunningCost.GetTextForTotals(marketContract.runningCosts)); }
    public override void GoToTarget() { GameUI.instance.ClickOpenMarketPanel(); }
    #endregion

    public override string ToString () { return "[Notification2TradeContractNew]"; }
			
    #region Serialisation
    public override int Serialise(byte[] buffer, int offset)
    {
        // The contract object is encoded before the base data, so DecodeObj must come first in
        // Deserialise too.
        offset = DataEncoder.EncodeObj(marketContract, buffer, offset);

		return base.Serialise (buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeObj(out marketContract, buffer, offset);

		return base.Deserialise (buffer, offset);
    }
    #endregion
}
