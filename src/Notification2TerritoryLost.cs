/*
 * Reports that territory was lost to another player, whose game id is the only serialised field
 * besides the base data. The icon is the general territory sprite.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2TerritoryLost : Notification2
{
    /// <summary>
    /// Game id of the other player, looked up again on every GetMessage call.
    /// </summary>
    public byte otherPlayerId;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.TerritoryLost; }
        set { }
    }
    public override Sprite GetIcon() { return IconManager.instance.generalTerritorySpr; }
    /// <summary>
    /// Replaces &lt;player&gt; with the name from the player manager, using the stored id.
    /// </summary>
    public override string GetMessage() { return base.GetMessage().Replace("<player>", Game.instance.playerManager.GetPlayerByGameId(otherPlayerId).name);}
    #endregion
		
    public override string ToString () { return "[Notification2TerritoryLost]"; }

    #region Serialisation
    public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (otherPlayerId, buffer, offset);

		return base.Serialise (buffer, offset);
	}

    public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out otherPlayerId, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
    #endregion
}
