/// <summary>
/// Debug command that removes an entity's pending timestamp action.
/// </summary>
public class DebugRemoveTimestampUserCommand : UserCommand
{
    /// <summary>
    /// Stores only the uid; Process looks the entity up again, so a command whose entity is gone by
    /// then does nothing and fails.
    /// </summary>
    private int entityUId;
    private TimestampAction timestampAction;

    /// <summary>
    /// The setter discards any value, so the id written for this command always matches its class.
    /// </summary>
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Debug_Remove_Timestamp; } set { } }

    /// <summary>
    /// Leaves the fields at their defaults; Deserialise fills them.
    /// </summary>
    public DebugRemoveTimestampUserCommand() { }
	public DebugRemoveTimestampUserCommand(Entity entity, TimestampAction timestampAction) {
        this.entityUId = entity.uid;
        this.timestampAction = timestampAction;
    }

    public override bool Process()
    {
		Entity entity = Game.instance.GetEntityByUId<Entity>(entityUId);
		// Fails without touching anything when the entity no longer exists or has no timestamp
		// data.
		if(entity == null || entity.timestampData == null) {
			return false;
        }

        entity.timestampData.RemoveNextTimestamp(timestampAction);
        // Reports success whenever the removal is requested, without checking any result of it.
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Entity>(entityUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - entityUId: {1}, timestampAction: {2}", base.ToString(), entityUId, timestampAction);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(entityUId, buffer, offset);
        offset = DataEncoder.Encode(timestampAction, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out entityUId, buffer, offset);
        offset = DataEncoder.Decode(out timestampAction, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}
}
