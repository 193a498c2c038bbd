/// <summary>
/// Renames the issuing player's colony. The name is passed on as it is, null included.
/// </summary>
public class ChangeColonyNameUserCommand : UserCommand
{
    public string name = null;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeColonyNameUserCommand()
    {
    }

    public ChangeColonyNameUserCommand(string name)
    {
        this.name = name;
    }

    public override bool Process()
    {
        // A missing player makes the command fail, which leaves the name unchanged on every
        // client.
        Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
        if (player == null)
            return false;

        player.ChangeColonyName(name);

        return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - name: {1}", base.ToString(), name);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The string is encoded before the base fields, and Deserialise reads it back in the same
        // position.
        offset = DataEncoder.Encode(name, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out name, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 97;
}
