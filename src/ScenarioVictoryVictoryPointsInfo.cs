/*
 * A victory condition with a numeric threshold, targetAmount, which defaults to 1000. For a single
 * player it compares that player's cash amount with the target; for a team it first sums every
 * player's cash amount. Clone copies the threshold and time limit. Only targetAmount is
 * serialised, before the base data.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioVictoryVictoryPointsInfo : ScenarioVictoryConditionInfo
{
	public float targetAmount = 1000;

	// External constructor

	public ScenarioVictoryVictoryPointsInfo()
	{
		typeId = ScenarioVictoryID.Victory_Points;
	}

	// Create

	public override ScenarioVictoryConditionInfo Clone()
	{
		return new ScenarioVictoryVictoryPointsInfo()
		{
			targetAmount = targetAmount,
			timeLimitTicks = timeLimitTicks,
		};
	}

	// Update

	// Interface

	// State

	public override bool HasMet(Player player)
	{
        return player.cashMoneyData.GetAmount() >= targetAmount;
    }

	public override bool HasMet(Team team)
	{
		// Players with 400 and 700 give 1100. That meets a target of 1000, though neither player
		// does alone.
		float totalCashMoneyAmount = 0;

		foreach (var player in team.players)
		{
			totalCashMoneyAmount += player.cashMoneyData.GetAmount();
		}

		return totalCashMoneyAmount >= targetAmount;
    }


    // Description

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        // The lexicon text carries an <amount> placeholder, which is replaced by the target
        // formatted as cash.
        return Lexicon.GetDescription(typeId, useEnglishOverride).Replace("<amount>", targetAmount.ToCashMoneyDisplay());
    }

    // Serialise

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
