/// <summary>
/// Makes the game check again whether the issuing player has won because no other player is still
/// playing.
/// </summary>
public class ForceVictoryRecheckUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Force_Victory_Recheck; } set { } }

    public ForceVictoryRecheckUserCommand() { }

    public override bool Process()
    {
        Player player = GetPlayer();
        if (player == null || Game.instance.victoryData == null)
        {
            return false;
        }

        Game.instance.victoryData.RecheckDefaultVictory(player);
        return true;
    }
}
