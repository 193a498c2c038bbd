/// <summary>
/// Asks the player manager to add a new AI player when processed; the command has no fields of its
/// own, so only base data is encoded.
/// </summary>
public class AddPlayerUserCommand : UserCommand
{
	public override byte byteTypeId
	{
		get
		{
			return 49;
		}
		set
		{
		}
	}

	public AddPlayerUserCommand()
	{
	}

	public override bool Process()
	{
		Game.instance.playerManager.AddNewAIPlayer();
		return true;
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
