/*
 * Reports that peace was declared with another player. Only that player's game id is stored,
 * written as 255 when player is null. After Deserialise, OnPostDeserialise looks the id up, and
 * GetMessage puts the name, or "unknown player", in place of <player>.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2PlayerPeaceDeclared : Notification2 
{
    public Player player;
	/// <summary>
	/// Filled by Deserialise and consumed by OnPostDeserialise; 255 is the no-player marker.
	/// </summary>
	private byte ppPlayerGameId = 255;
	
	#region Overrides
	
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.PlayerPeaceDeclared;}
        set { }
    }
	
	/// <summary>
	/// The lookup is skipped for 255, so player stays null and GetMessage falls back to "unknown
	/// player".
	/// </summary>
	public override void OnPostDeserialise ()
	{
		base.OnPostDeserialise ();

		if (ppPlayerGameId != 255) {
			player = Game.instance.playerManager.GetPlayerByGameId (ppPlayerGameId);
		}
	}

    public override string GetMessage() 
    {
		return base.GetMessage().Replace("<player>", player != null ? player.name : "unknown player");
	}
	#endregion
	
    public override string ToString () { return "[Notification2PlayerPeaceDeclared]"; }
	
	#region Serialisation
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (player != null ? player.gameId : (byte) 255, buffer, offset);

		return base.Serialise (buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out ppPlayerGameId, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
