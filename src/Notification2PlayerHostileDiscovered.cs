/// <summary>
/// Reports that a hostile player was discovered. The player is saved as a game id, with 255
/// standing for none, and OnPostDeserialise resolves it back to a Player after loading. The message
/// uses the player's name for &lt;player&gt;, or "unknown player" when nothing was resolved.
/// </summary>
public class Notification2PlayerHostileDiscovered : Notification2 
{
    public Player player;
	/// <summary>
	/// Raw id from Deserialise; the default of 255 keeps player null if nothing is read.
	/// </summary>
	private byte ppPlayerGameId = 255;
	
	#region Overrides

    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.PlayerHostileDiscovered;}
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
	#endregion

    public override string ToString () { return "[Notification2PlayerHostileDiscovered]"; }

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
