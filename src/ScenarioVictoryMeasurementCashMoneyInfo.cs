/*
 * A victory measurement that scores a player by their cash amount, rounded down with FloorToInt,
 * so 1250.9 gives 1250 and -0.5 gives -1. It holds no data of its own, so serialisation only
 * defers to the base class.
 */
using UnityEngine;

public class ScenarioVictoryMeasurementCashMoneyInfo : ScenarioVictoryMeasurementInfo
{
    public ScenarioVictoryMeasurementCashMoneyInfo()
    {
        typeId = ScenarioVictoryMeasurementId.CashMoney;
    }

    public override string GetDescription()
    {
        return Lexicon.GetDescription(typeId);
    }

    public override int GetScore(Player player)
    {
        return Mathf.FloorToInt(player.cashMoneyData.GetAmount());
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
