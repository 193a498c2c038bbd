/*
 * Reports that a watchtower was attacked. The attacking player is saved as a game id, with 255
 * meaning none, and OnPostDeserialise turns that id back into a Player. The message names the
 * building through GetEntityName and the player, or "unknown player", and the icon is the general
 * territory sprite.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2WatchtowerAttacked : Notification2
{
	public Player player;
	/// <summary>
	/// Id between Deserialise and OnPostDeserialise; the 255 default leaves player null.
	/// </summary>
	private byte ppPlayerGameId = 255;
	
	#region Overrides
	
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.WatchtowerAttacked;}
        set { }
    }
	
	public override void OnPostDeserialise ()
	{
		base.OnPostDeserialise ();

		if (ppPlayerGameId != 255) {
			player = Game.instance.playerManager.GetPlayerByGameId (ppPlayerGameId);
		}
	}

    public override Sprite GetIcon() { return IconManager.instance.generalTerritorySpr; }

    /// <summary>
    /// Both substitutions run on the base message, &lt;building&gt; first and then &lt;player&gt;.
    /// </summary>
    public override string GetMessage()
    {
    	return base.GetMessage()
			.Replace("<building>", GetEntityName())
			.Replace("<player>", player != null ? player.name : "unknown player");
    }
	#endregion
	
    public override string ToString () { return "[Notification2WatchtowerAttacked]"; }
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
