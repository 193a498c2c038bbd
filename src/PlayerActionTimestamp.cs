
/// <summary>
/// A pooled record pairing a player with an int action, saved as the player's game id followed by
/// the action, so Serialise needs a non-null player. OnPostDeserialise maps game id 254 to
/// Player.noone, looks up any other id through the player manager, then registers the object with
/// ReusableData's pool.
/// </summary>
public class PlayerActionTimestamp : ObjectCacheItem, ISerialisable
{
	public Player player;

	public int action;

	public byte ppPlayerGameId = 254;

	public void OnPostDeserialise()
	{
		player = ((ppPlayerGameId == 254) ? Player.noone : Game.instance.playerManager.GetPlayerByGameId(ppPlayerGameId));
		ReusableData.SetPlayerActionTimestampPool(this);
	}

	public override void Release()
	{
		player = null;
		base.Release();
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(player.gameId, buffer, offset);
		offset = DataEncoder.Encode(action, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out ppPlayerGameId, buffer, offset);
		offset = DataEncoder.Decode(out action, buffer, offset);
		return offset;
	}
}
