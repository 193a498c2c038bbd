/*
 * Tracks the diplomatic status between two players and keeps both sides' copies in step.
 * ChangeStatus sets this side, emits an event, notifies the main player, and on the first call
 * mirrors the change onto the other player's relationship. Saves store player game ids, and
 * OnPostDeserialise turns them back into Player objects, so it must run after the players are
 * loaded.
 */
using UnityEngine;

public class PlayerRelationship : ISerialisable {
    public Status status = Status.UNKNOWN;

    //  Not Serialised
    public Player mainPlayer;
    /// <summary>
    /// Game id read by Deserialise, which OnPostDeserialise resolves into mainPlayer.
    /// </summary>
    private byte ppMainPlayerGameId;

    public Player otherPlayer;
    private byte ppOtherPlayerGameId;


    public void OnCreate(Player mainPlayer, Player otherPlayer, Status initStatus = Status.UNKNOWN) {
        this.mainPlayer = mainPlayer;
        this.otherPlayer = otherPlayer;
        this.status = initStatus;
    }

    public void OnPostDeserialise() {
        this.mainPlayer = Game.instance.playerManager.GetPlayerByGameId(ppMainPlayerGameId);
        this.otherPlayer = Game.instance.playerManager.GetPlayerByGameId(ppOtherPlayerGameId);
    }


    /// <summary>
    /// The mirrored call passes isInitial as false so the other side does not call back; the
    /// equal-status check also stops a repeated change.
    /// </summary>
    public void ChangeStatus(Status newStatus, bool isInitial = true) {
        
        Debug.Log("Relationship[" + mainPlayer?.ToString() + ":" + otherPlayer?.ToString() + "] - newStatus:" + newStatus.ToString() + ", status:" + status.ToString() + ", isInitial:" +  isInitial.ToString());
        if (status == newStatus) {
            return;
        }

        var oldStatus = status;
        status = newStatus;

        GameEventAggregator.Emit<PlayerRelationship>("playerRelationshipChanged", this);
        mainPlayer.OnRelationshipChanged(this, oldStatus);

        if (isInitial) {
            otherPlayer.GetRelationship(mainPlayer).ChangeStatus(newStatus, false);
        }
    }

    /// <summary>
    /// Returns true only when this call settles an unknown relationship to war or peace; team-mates
    /// are set to peace but the call returns false.
    /// </summary>
    public bool Reveal() {
        if (this.status != Status.UNKNOWN) {
            return false;
        }

        if (Game.instance.playerManager.isTeamMode && mainPlayer.team.id == otherPlayer.team.id) {
            ChangeStatus(Status.PEACE);
            return false;
        }

        bool hasWar = false;

        // War if either side is an AI with belligerence exactly 100; the main player is checked
        // first, and with no AI on either side the result is peace.
        if ((mainPlayer.ai != null) && (mainPlayer.ai.belligerence == 100)) {
            hasWar = true;
        }

        else if ((otherPlayer.ai != null) && (otherPlayer.ai.belligerence == 100)) {
            hasWar = true;
        }

        ChangeStatus(hasWar ? Status.WAR : Status.PEACE);
        return true;
    }

    public bool IsKnown() {
        return status != Status.UNKNOWN;
    }

    public override string ToString() {
        string s = "PlayerRelationship [" + status.ToString() + "] - " + mainPlayer.name + ":" + otherPlayer.name;
        return s;
    }

    #region Serialisation
    /// <summary>
    /// Writes only the two player game ids and the status; the Player objects come back through
    /// OnPostDeserialise.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(mainPlayer.gameId, buffer, offset);
        offset = DataEncoder.Encode(otherPlayer.gameId, buffer, offset);
        offset = DataEncoder.Encode(status, buffer, offset);
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out ppMainPlayerGameId, buffer, offset);
        offset = DataEncoder.Decode(out ppOtherPlayerGameId, buffer, offset);
        offset = DataEncoder.Decode(out status, buffer, offset);
        return offset;
    }
    #endregion

    public enum Status {
        PEACE,
        ALLIES,
        WAR,
        UNKNOWN,
    }
}
