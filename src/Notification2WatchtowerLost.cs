/*
 * Reports that a watchtower was lost to another player. It stores that player's game id and a
 * building name, both serialised ahead of the base fields. The message resolves the player's name
 * by id, and the icon is the general territory sprite.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2WatchtowerLost : Notification2 
{
    public byte otherPlayerGameId;
    /// <summary>
    /// Written as a string right after the player id.
    /// </summary>
    public string buildingName;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.WatchtowerLost; }
        set { }
    }
    public override Sprite GetIcon() { return IconManager.instance.generalTerritorySpr; }
    public override string GetMessage() { return base.GetMessage().Replace("<player>", Game.instance.playerManager.GetPlayerByGameId(otherPlayerGameId).name);}
    #endregion
		
    public override string ToString () { return "[Notification2WatchtowerCaptured]"; }

    #region Serialisation
	/// <summary>
	/// Order is player id, then building name, then base fields, and Deserialise reads the same
	/// order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (otherPlayerGameId, buffer, offset);
		offset = DataEncoder.Encode (buildingName, buffer, offset);

		return base.Serialise (buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out otherPlayerGameId, buffer, offset);
		offset = DataEncoder.Decode (out buildingName, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
