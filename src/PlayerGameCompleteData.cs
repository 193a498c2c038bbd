/*
 * Stores a player's finishing position, a final entity uid and the tick when the finish was
 * registered.
 */
using UnityEngine;

public class PlayerGameCompleteData : ISerialisable {
    public int finalPosition;
    public int finalEntityUId;
    public int gameCompleteTick;

    /// <summary>
    /// Position 0 is the unfinished default, so any nonzero position counts as finished, and
    /// position 1 is the winner.
    /// </summary>
    public bool HasFinished() {
        return finalPosition != 0;
    }

    public bool IsWinner() {
        return finalPosition == 1;
    }

    public void RegisterGameComplete(int position, int finalEntityUId) {
        this.finalPosition = position;
        this.finalEntityUId = finalEntityUId;
        gameCompleteTick = Game.instance.gameTick;
    }

    #region Serialisation
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(finalPosition, buffer, offset);
        offset = DataEncoder.Encode(finalEntityUId, buffer, offset);
        offset = DataEncoder.Encode(gameCompleteTick, buffer, offset);

        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out finalPosition, buffer, offset);

        // Saves older than bundle version 314 hold only the position; the uid and tick then stay
        // 0.
        if (Game.instance.currentBundleVersion >= 314) {
            offset = DataEncoder.Decode(out finalEntityUId, buffer, offset);
            offset = DataEncoder.Decode(out gameCompleteTick, buffer, offset);
        }

        return offset;
    }
    #endregion
}
