/*
 * Reports that a trader's reputation rose. It stores only the new TraderReputation value, written
 * before the base fields. The reputation's name fills <rep>, the icon is the general trader
 * sprite, and going to the target opens the market panel.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Trader Reputation notifications for Traders
/// </summary>
public class Notification2TraderReputationIncreased : Notification2
{
    /// <summary>
    /// New reputation level; its ToName result is the text shown in the message.
    /// </summary>
    public TraderReputation traderReputation;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte)NotificationTypeId.TraderReputationIncreased; }
        set { }
    }
    /// <summary>
    /// Only &lt;rep&gt; is substituted; every other part of the base template is returned
    /// unchanged.
    /// </summary>
    public override string GetMessage() { return base.GetMessage().Replace("<rep>", traderReputation.ToName()); }
    public override void GoToTarget() { GameUI.instance.ClickOpenMarketPanel(); }
    public override Sprite GetIcon() { return IconManager.instance.generalTraderSpr; }
    #endregion

    public override string ToString () { return "[Notification2TraderReputationIncreased]"; }
			
    #region Serialisation
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(traderReputation, buffer, offset);

		return base.Serialise (buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out traderReputation, buffer, offset);

		return base.Deserialise (buffer, offset);
    }
    #endregion
}
