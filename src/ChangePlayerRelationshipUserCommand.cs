/*
 * Applies a relationship status between two players. Player one's and player two's game ids (one
 * byte each) and the target status are written to a byte buffer and read back by Deserialise.
 * Process runs later: it looks both ids up in the player manager at that moment and changes the
 * status on player one's relationship toward player two.
 */
using UnityEngine;

public class ChangePlayerRelationshipUserCommand : UserCommand
{
    /// <summary>
    /// Holds the game id rather than the Player object, because only the id survives Serialise and
    /// Deserialise; the player is looked up again in Process.
    /// </summary>
    private byte player1GameId;

    private byte player2GameId;

    public PlayerRelationship.Status newRelationshipStatus;

    /// <summary>
    /// Tag 76 identifies this command type, and the getter always returns it. The setter discards
    /// any value, so the tag cannot be changed.
    /// </summary>
    public override byte byteTypeId
    {
        get
        {
            return 76;
        }
        set
        {
        }
    }

    public ChangePlayerRelationshipUserCommand()
    {

    }

    public ChangePlayerRelationshipUserCommand(Player player1, Player player2, PlayerRelationship.Status newRelationshipStatus)
    {
        this.player1GameId = player1.gameId;
        this.player2GameId = player2.gameId;
        this.newRelationshipStatus = newRelationshipStatus;
    }

    public override bool Process()
    {
        Player playerByGameId = Game.instance.playerManager.GetPlayerByGameId(this.player1GameId);
        Player playerByGameId2 = Game.instance.playerManager.GetPlayerByGameId(this.player2GameId);
        // If either id no longer maps to a player, nothing is changed and false is returned.
        if (playerByGameId == null || playerByGameId2 == null)
        {
            return false;
        }
        // The status is set on the relationship object that player one holds for player two.
        // Whatever happens to the reverse direction, and what the true flag does, is up to
        // ChangeStatus.
        playerByGameId.GetRelationship(playerByGameId2).ChangeStatus(this.newRelationshipStatus, true);
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, byte, byte, PlayerRelationship.Status>("{0} - player1GameId: {1}, player2GameId: {2}, newRelationshipStatus: {3}", base.ToString(), this.player1GameId, this.player2GameId, this.newRelationshipStatus);
    }

    /// <summary>
    /// Writes player one, player two, status, then the base fields. Each call returns the next free
    /// offset, which feeds the following call.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.player1GameId, buffer, offset);
        offset = DataEncoder.Encode(this.player2GameId, buffer, offset);
        offset = DataEncoder.Encode(this.newRelationshipStatus, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reads in exactly the order Serialise writes. Swapping any two lines here would make each
    /// field read the other's bytes.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.player1GameId, buffer, offset);
        offset = DataEncoder.Decode(out this.player2GameId, buffer, offset);
        offset = DataEncoder.Decode(out this.newRelationshipStatus, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
