/// <summary>
/// Debug command that schedules a timestamp action on any entity a given number of ticks ahead.
/// Process creates the entity's timestamp data on demand before marking the next timestamp, so
/// entities without that data are handled too. The entity uid, action and tick count are serialised
/// in that order, before the base fields.
/// </summary>
public class DebugAddTimestampUserCommand : UserCommand
{
    private int entityUId;
    private TimestampAction timestampAction;
    private int ticksInFuture;

    public override byte byteTypeId { get { return 202; } set { } }

    public DebugAddTimestampUserCommand() { }
	public DebugAddTimestampUserCommand(Entity entity, TimestampAction timestampAction, int ticksInFuture) {
        this.entityUId = entity.uid;
        this.timestampAction = timestampAction;
        this.ticksInFuture = ticksInFuture;
    }

    public override bool Process()
    {
		Entity entity = Game.instance.GetEntityByUId<Entity>(entityUId);
		if(entity == null) {
			return false;
        }

        // Timestamp data is created only when missing, so existing data is reused rather than
        // replaced.
        if(entity.timestampData == null) {
            entity.CreateTimestampData();
        }
        entity.timestampData.MarkNextTimestamp(timestampAction, ticksInFuture);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Returns null when the entity no longer exists.
        return Game.instance.GetEntityByUId<Entity>(entityUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - entityUId: {1}, timestampAction: {2}, ticksInFuture: {3}", base.ToString(), entityUId, timestampAction, ticksInFuture);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(entityUId, buffer, offset);
        offset = DataEncoder.Encode(timestampAction, buffer, offset);
        offset = DataEncoder.Encode(ticksInFuture, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out entityUId, buffer, offset);
        offset = DataEncoder.Decode(out timestampAction, buffer, offset);
        offset = DataEncoder.Decode(out ticksInFuture, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
