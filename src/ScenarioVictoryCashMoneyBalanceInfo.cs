/*
 * Victory condition met when a player's cash balance, or the sum of balances across a team,
 * reaches targetAmount (1000 by default). It serialises that float before the base class fields.
 */
using System.Collections.Generic;

public class ScenarioVictoryCashMoneyBalanceInfo : ScenarioVictoryConditionInfo
{
    public float targetAmount = 1000;

    public ScenarioVictoryCashMoneyBalanceInfo()
	{
        typeId = ScenarioVictoryID.Cash_Money_Balance;
    }

    public override ScenarioVictoryConditionInfo Clone()
    {
        return new ScenarioVictoryCashMoneyBalanceInfo() { targetAmount = targetAmount, timeLimitTicks = timeLimitTicks };
    }

    public override bool HasMet(Player player)
    {
        return player.cashMoneyData.GetAmount() >= targetAmount;
    }

    public override bool HasMet(Team team)
    {
        float sum = 0;
        foreach (Player player in team.players)
        {
            // Balances are summed, so one player can cover the team; e.g. 600 plus 500 meets a
            // target of 1000.
            sum += player.cashMoneyData.GetAmount();
        }
        return sum >= targetAmount;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        // Replaces the <amount> placeholder with the target in cash display format.
        return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", targetAmount.ToCashMoneyDisplay());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(targetAmount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out targetAmount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
