/*
 * Reports that a player placed a shared storage building next to this territory. The player is
 * saved as a game id and the building through EncodeEntity. After loading, OnPostDeserialise looks
 * both up again. The icon is taken from the building, and the player's name replaces {0} in the
 * title and message.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2SharedStoragePlacedNextToTerritory : Notification2
{
	public Player player;
	/// <summary>
	/// Set by Deserialise; OnPostDeserialise uses it to find the Player.
	/// </summary>
	private byte ppPlayerGameId;

	public Building resourceExchange;
	private int ppResourceExchangeUId;

    #region Overrides
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.SharedStoragePlacedNextToTerritory; }
        set { }
    }
	
	/// <summary>
	/// Rebuilds the player and building references from the saved ids before any text or icon is
	/// requested.
	/// </summary>
	public override void OnPostDeserialise ()
	{
		base.OnPostDeserialise ();

		player = Game.instance.playerManager.GetPlayerByGameId (ppPlayerGameId);
		resourceExchange = Game.instance.GetEntityByUId<Building> (ppResourceExchangeUId);
	}

    public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon (resourceExchange); }
    public override string GetTitle() { return base.GetTitle().Replace("{0}", player.name); }
    public override string GetMessage () { return base.GetMessage().Replace("{0}", player.name);}
    #endregion
		
    public override string ToString () { return "[Notification2PlayerResourceExchangePlacedNextToTerritory]"; }

    #region Serialisation
	/// <summary>
	/// The player id comes before the entity id, and Deserialise reads them in that order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (player.gameId, buffer, offset);
		offset = DataEncoder.EncodeEntity (resourceExchange, buffer, offset);
		
	    return base.Serialise(buffer, offset);
	}
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out ppPlayerGameId, buffer, offset);
		offset = DataEncoder.DecodeEntity (out ppResourceExchangeUId, buffer, offset);
		
	    return base.Deserialise(buffer, offset);
	}
    #endregion
}
