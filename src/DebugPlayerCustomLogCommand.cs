/// <summary>
/// Debug command that records a player's custom log message. During replay the message is added to
/// the player's logs again, so a replay can be compared against the recording.
/// </summary>
public class DebugPlayerCustomLogCommand : UserCommand {
    private string message;

    public override byte byteTypeId { get { return (byte)UserCommand.Type.Debug_Player_Custom_LOG; } set { } }

    public DebugPlayerCustomLogCommand() { }
    public DebugPlayerCustomLogCommand(string message) {
        this.message = message;
    }

    public override bool Process()
    {
        return true;
    }

    public override void ProcessReplay() {
        Player player = GetPlayer();
        if (player != null) {
            player.AddCustomLog(message);
        }
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - message: {1}", base.ToString(), message);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(message, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out message, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}
}
