/// <summary>
/// Debug command that carries an entity uid and a message through serialisation; Process itself
/// only checks that the entity still exists. In DEFAULT playback mode each Process call also
/// advances the command's timestamp by one.
/// </summary>
public class DebugCustomLogCommand : UserCommand {
    private int entityUId;
    private string message;

    public override byte byteTypeId { get { return 204; } set { } }

    public DebugCustomLogCommand() { }
    public DebugCustomLogCommand(Entity entity, string message) {
        this.entityUId = entity.uid;
        this.message = message;
    }

    public override bool Process()
    {
        if(Game.instance.playbackMode == Game.PlaybackMode.DEFAULT) {
            this.timestamp++; // Increment the timestamp only when recording
        }
        // Returns false when the entity has been removed; the message plays no part in the result.
        return Game.instance.GetEntityByUId<Entity>(entityUId) != null;
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(entityUId, buffer, offset);
        offset = DataEncoder.Encode(message, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out entityUId, buffer, offset);
        offset = DataEncoder.Decode(out message, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
