/*
 * A victory condition met once the player's trader reputation is at least the configured level,
 * using the enum's >= ordering. Its description is fixed English text with the reputation name.
 * Only traderReputation is serialised, ahead of the base data.
 */
using System.Collections.Generic;

public class ScenarioVictoryTraderReputationInfo : ScenarioVictoryConditionInfo
{
	public TraderReputation traderReputation;

	// External constructor

	// Create

	// Update

	// Interface

	// State

	public override bool HasMet(Player player)
	{
		return player.traderData.traderReputation >= traderReputation;
	}

	// Description

	public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
	{
		return $"Trader reputation: {traderReputation.ToName()}";
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(traderReputation, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out traderReputation, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
