/*
 * A victory condition that is met once the player's tutorial-completed flag is set. It has no
 * fields of its own, so its description is fixed text and serialisation only passes through to the
 * base class.
 */
using System.Collections.Generic;

public class ScenarioVictoryTutorialCompleteInfo : ScenarioVictoryConditionInfo
{
	// External constructor

	// Create

	// Update

	// Interface

	// State

	public override bool HasMet(Player player)
	{
		return player.hasCompletedTutorial;
	}

	// Description

	public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
	{
		return "Complete tutorial";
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
