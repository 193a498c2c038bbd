/*
 * Reports that a player gained a runestone. The player is saved as its game id and the runestone
 * through EncodeEntity. Deserialise keeps both as raw ids until OnPostDeserialise looks them up in
 * the player manager and the game's entity table. The icon comes from the runestone, and the
 * message puts the player's name in place of {0}.
 */
using UnityEngine;

public class Notification2PlayerGainedRunestone : Notification2
{
	public Player player;
	private byte ppPlayerGameId;

	public Runestone runestone;
	private int ppRunestoneUId;

	public override byte byteTypeId
	{
		get { return (byte) NotificationTypeId.PlayerGainedRunestone; }
		set { }
	}

	/// <summary>
	/// Turns the ids stored by Deserialise into live objects, so GetIcon and GetMessage work on a
	/// loaded notification.
	/// </summary>
	public override void OnPostDeserialise ()
	{
		base.OnPostDeserialise ();

		player = Game.instance.playerManager.GetPlayerByGameId (ppPlayerGameId);
		runestone = Game.instance.GetEntityByUId<Runestone> (ppRunestoneUId);
	}

	#region Overrides

	public override Sprite GetIcon() { return IconManager.instance.GetSpriteIcon (runestone); }

	public override string GetMessage() { return base.GetMessage().Replace("{0}", player.name); }

	#endregion

	public override string ToString () { return "[Notification2GainedRunestone]"; }
	#region Serialisation
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (player.gameId, buffer, offset);
		offset = DataEncoder.EncodeEntity (runestone, buffer, offset);

		return base.Serialise (buffer, offset);
	}
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out ppPlayerGameId, buffer, offset);
		offset = DataEncoder.DecodeEntity (out ppRunestoneUId, buffer, offset);

		return base.Deserialise (buffer, offset);
	}
	#endregion
}
