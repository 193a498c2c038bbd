/// <summary>
/// Reports that a friendly player was discovered. Only the player's game id is saved, with 255
/// standing for no player, and after loading OnPostDeserialise turns the id back into a Player
/// through the player manager. The message fills &lt;player&gt; with that name, or "unknown player"
/// when no player is set.
/// </summary>
public class Notification2PlayerFriendlyDiscovered : Notification2 
{
    public Player player;
	/// <summary>
	/// Holds the id from Deserialise until OnPostDeserialise resolves it; 255 means no player.
	/// </summary>
	private byte ppPlayerGameId = 255;
	
	public override byte byteTypeId 
    {
        get { return (byte) NotificationTypeId.PlayerFriendlyDiscovered;}
        set { }
    }
	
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

    public override string ToString () { return "[Notification2PlayerFriendlyDiscovered]"; }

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
