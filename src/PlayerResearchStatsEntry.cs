/*
 * Holds the game ticks at which research on one tech started and finished, with a log string and a
 * save and load of the three fields in one fixed order.
 */
using UnityEngine;

public class PlayerResearchStatsEntry : ISerialisable {
    public TechID techId;
    public int startResearchTick;
    public int completeResearchTick;

    public override string ToString() {
        string s = "PlayerResearchStat [" + techId.ToString() + "], started:" + startResearchTick.ToString() + ", completeResearchTick:" + completeResearchTick.ToString(); 
        return s;
    }

    #region Serialisation
    /// <summary>
    /// Deserialise reads the same three fields in this order, with no version checks.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(techId, buffer, offset);
        offset = DataEncoder.Encode(startResearchTick, buffer, offset);
        offset = DataEncoder.Encode(completeResearchTick, buffer, offset);

        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out techId, buffer, offset);
        offset = DataEncoder.Decode(out startResearchTick, buffer, offset);
        offset = DataEncoder.Decode(out completeResearchTick, buffer, offset);

        return offset;
    }
    #endregion
}
