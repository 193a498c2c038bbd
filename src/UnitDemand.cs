/// <summary>
/// A request for a unit of a given type, tied to a sourcing entity and a player, with a check tick
/// and a building unit id. Serialise writes the entity and the player as ids. Deserialise stores
/// those ids in private fields, and OnPostDeserialise must run afterwards, once entities and
/// players can be looked up, to turn the ids back into references. Both directions use the same
/// field order: type, source uid, player id, check tick, building unit id.
/// </summary>
public class UnitDemand : ISerialisable
{
	public UnitID unitTypeId;

	public Entity sourcingEntity;

	/// <summary>
	/// Holds the source uid read from the buffer until OnPostDeserialise resolves it. The default
	/// is -1.
	/// </summary>
	private int ppSourceUId = -1;

	public int buildingUnitId = -1;

	public Player player;

	/// <summary>
	/// Holds the player game id read from the buffer until OnPostDeserialise resolves it.
	/// </summary>
	private byte ppPlayerId = byte.MaxValue;

	public int checkTick = -1;

	public void OnPostDeserialise()
	{
		this.sourcingEntity = Game.instance.GetEntityByUId<Entity>(this.ppSourceUId);
		if (this.sourcingEntity == null)
		{
			// A failed lookup is only logged, and sourcingEntity is left null.
			UnityEngine.Debug.LogError("---sourcingEntity null, ppSourceUId:" + this.ppSourceUId.ToString() + ", unitTypeId:" + this.unitTypeId.ToString());
		}
		this.player = Game.instance.playerManager.GetPlayerByGameId(this.ppPlayerId);
		// A stored check tick of 0 is normalised to -1, the same value a new demand starts with.
		if (this.checkTick == 0)
		{
			this.checkTick = -1;
		}
	}

	public override string ToString()
	{
		return "[UD" + ((this.sourcingEntity == null) ? "-" : this.sourcingEntity.uid.ToString()) + ":" + this.unitTypeId.ToString() + "]";
	}

	public string GetDescription()
	{
		// Dereferences sourcingEntity, so it needs a resolved source.
		return "[" + this.checkTick.ToString() + "] " + this.sourcingEntity.GetName() + " wants a unit";
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.unitTypeId, buffer, offset);
		// Writes -1 when there is no sourcing entity, matching the ppSourceUId default.
		offset = DataEncoder.Encode((this.sourcingEntity != null) ? this.sourcingEntity.uid : -1, buffer, offset);
		// Dereferences player, so a player must be set before saving.
		offset = DataEncoder.Encode(this.player.gameId, buffer, offset);
		offset = DataEncoder.Encode(this.checkTick, buffer, offset);
		offset = DataEncoder.Encode(this.buildingUnitId, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.unitTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppSourceUId, buffer, offset);
		offset = DataEncoder.Decode(out this.ppPlayerId, buffer, offset);
		offset = DataEncoder.Decode(out this.checkTick, buffer, offset);
		offset = DataEncoder.Decode(out this.buildingUnitId, buffer, offset);
		return offset;
	}
}
