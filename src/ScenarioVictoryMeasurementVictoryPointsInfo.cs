/*
 * A victory measurement that scores a player by their victory point amount, rounded down with
 * FloorToInt, so 87.6 gives 87. It stores nothing extra, so its serialisation only passes through
 * to the base class.
 */
using UnityEngine;

public class ScenarioVictoryMeasurementVictoryPointsInfo : ScenarioVictoryMeasurementInfo
{
    public ScenarioVictoryMeasurementVictoryPointsInfo()
    {
        typeId = ScenarioVictoryMeasurementId.VictoryPoints;
    }

    public override string GetDescription()
    {
        return Lexicon.GetDescription(typeId);
    }

    public override int GetScore(Player player)
    {
        return Mathf.FloorToInt(player.victoryPointData.GetAmount());
    }

    // Serialise

    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise(buffer, offset);
    }
}
