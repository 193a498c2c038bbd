/*
 * Keeps a player's victory point total, the runestones counted as active for them, and a per-type
 * count of those runestones. GainRunestone and LoseRunestone keep the list and the counts in step.
 * EarnPoints adds points, logs the event on the source runestone and rechecks victory. Saves store
 * runestone uids, which OnPostDeserialise turns back into entities and recounts.
 */
using System.Collections.Generic;
using System;

public class PlayerVictoryPointData : ISerialisable {
    private int amount;
    public List<Runestone> activeRunestones = new List<Runestone>();
    public Dictionary<FloraID, int> activeRunestoneDict = new Dictionary<FloraID, int>(FloraIDComparer.instance);     // Count by type

    [NonSerialized] private Player player;
    /// <summary>
    /// Uids read by Deserialise; null until a load, and resolved into activeRunestones by
    /// OnPostDeserialise.
    /// </summary>
    private int[] ppActiveRunestoneUIds;

    //  Score
    private int lastEarnedTick;

    public void OnCreation(Player player) {
        this.player = player;
    }

    public void OnPostDeserialise(Player player) {
        this.player = player;

        // Uids with no matching entity are skipped, so neither the list nor the counts include
        // them.
        if (ppActiveRunestoneUIds != null) {
            foreach (int uid in ppActiveRunestoneUIds) {
                Runestone runestone = Game.instance.GetEntityByUId<Runestone>(uid);

                if (runestone != null) {
                    activeRunestones.Add(runestone);

                    // TryGetValue leaves the count at 0 for a new type, so the first runestone of
                    // a type stores 1.
                    activeRunestoneDict.TryGetValue(runestone.typeId, out int activeRunestoneCount);
                    activeRunestoneDict[runestone.typeId] = (activeRunestoneCount + 1);
                }
            }
        }
    }

    public void GainRunestone(Runestone runestone) {
        activeRunestones.Add(runestone);

        activeRunestoneDict.TryGetValue(runestone.typeId, out int activeRunestoneCount);
        activeRunestoneDict[runestone.typeId] = (activeRunestoneCount + 1);
    }

    public void LoseRunestone(Runestone runestone) {
        activeRunestones.Remove(runestone);

        activeRunestoneDict.TryGetValue(runestone.typeId, out int activeRunestoneCount);
        activeRunestoneDict[runestone.typeId] = (activeRunestoneCount - 1);

        // A type whose count reaches zero is removed from the dictionary, so a later lookup for it
        // takes the missing-key path.
        if (activeRunestoneDict[runestone.typeId] == 0) {
            activeRunestoneDict.Remove(runestone.typeId);
        }
    }

    public void EarnPoints(int gainAmount, Runestone sourceRunestone) {
        amount += gainAmount;

        sourceRunestone.AddVictoryPointScoredEvent(EntityEvent.Type.VictoryPointScored, player, gainAmount);

        lastEarnedTick = Game.instance.gameTick;

        GameEventAggregator.Emit<Player>("meVictoryPointsChanged", player);

        Game.instance.victoryData.RecheckVictoryConditions(player, ScenarioVictoryID.Most_Cash_Money);
    }

    /// <summary>
    /// Returns the int total as a float.
    /// </summary>
    public float GetAmount() {
        return amount;
    }

    #region Serialisation
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(amount, buffer, offset);
        offset = DataEncoder.Encode(lastEarnedTick, buffer, offset);
        // Runestones are written as entity references; Deserialise reads them back as uids, not
        // objects.
        offset = DataEncoder.EncodeEntities(activeRunestones, buffer, offset);

        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out amount, buffer, offset);
        offset = DataEncoder.Decode(out lastEarnedTick, buffer, offset);
        offset = DataEncoder.DecodeEntities(out ppActiveRunestoneUIds, buffer, offset);

        return offset;
    }
    #endregion
}
