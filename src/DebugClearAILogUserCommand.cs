/// <summary>
/// Debug command that clears the process log of a player's ai2 object. The target player is stored
/// by game id as one byte and looked up again in Process, which fails only when no player has that
/// id.
/// </summary>
public class DebugClearAILogUserCommand : UserCommand {
    private byte targetPlayerUId;

    public override byte byteTypeId { get { return 209; } set { } }

    public DebugClearAILogUserCommand() { }
    public DebugClearAILogUserCommand(Player player) {
        this.targetPlayerUId = player.gameId;
    }

    public override bool Process()
    {
        var player = Game.instance.playerManager.GetPlayerByGameId(this.targetPlayerUId);
        if(player == null) {
            return false;
        }
        player.ai2.ClearProcessLog();
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - targetPlayerUId: {1}", base.ToString(), targetPlayerUId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.targetPlayerUId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.targetPlayerUId, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
