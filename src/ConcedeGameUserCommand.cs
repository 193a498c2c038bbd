/// <summary>
/// Lets the issuing player concede the game. There is no payload of its own: Serialise and
/// Deserialise only pass through to the base fields. Process finds the player through the base
/// GetPlayer.
/// </summary>
public class ConcedeGameUserCommand : UserCommand
{
    public override byte byteTypeId
    {
        get
        {
            return 146;
        }
        set
        {
        }
    }

    public ConcedeGameUserCommand()
    {
    }

    public override bool Process()
    {
        // The player comes from the base command's data. If that yields no player, false is
        // returned and nothing happens.
        Player player = base.GetPlayer();
        if (player == null)
        {
            return false;
        }
        player.ConcedeDefeat();
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string>("{0}", base.ToString());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
