/// <summary>
/// Changes the colony colour of the issuing player. With more than one team, it recolours the whole
/// team.
/// </summary>
public class ChangeColonyColourUserCommand : UserCommand
{
	public PlayerColourId playerColourId;

	public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

	public ChangeColonyColourUserCommand()
	{
	}

	public ChangeColonyColourUserCommand(PlayerColourId playerColourId)
	{
		this.playerColourId = playerColourId;
	}

	public override bool Process()
	{
		// playerId comes from the base command, so the colour always applies to whoever sent it.
		Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
		if (player == null)
			return false;

		// With one team or none, only the sender changes colour. With several teams, the team's
		// colour and every member's colour change together.
		if (player.team != null && Game.instance.playerManager.teams.Count > 1)
		{
			player.team.colourId = this.playerColourId;
			foreach (Player teamPlayer in player.team.players)
			{
				teamPlayer.ChangeColour(this.playerColourId);
			}
		}
		else
			player.ChangeColour(this.playerColourId);

		return true;
	}

	public override string ToString()
	{
		return string.Format("{0} - playerColourId: {1}", base.ToString(), playerColourId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Only the colour id is encoded. The player is identified by the base fields.
		offset = DataEncoder.Encode(this.playerColourId, buffer, offset);

		// we need this line to base the serialisation of the base class UserCommand as well
		offset = base.Serialise(buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.playerColourId, buffer, offset);

		// we need this line to base the serialisation of the base class UserCommand as well
		offset = base.Deserialise(buffer, offset);
		return offset;
	}

	public const byte Guid = 143;
}
