using System.Collections.Generic;
using MiroRix.UI;

/// <summary>
/// The scenario's current victory settings, passed to the window that adds a condition to them.
/// </summary>
public class CreateVictoryConditionWindowParams : WindowParams
{
	public bool isTimeLimit;
	public int timeLimitInMonths;
	public List<ScenarioVictoryConditionGroup> victoryConditionGroups;
	public List<ScenarioVictoryConditionGroup> timeLimitVictoryConditionGroups;
	public ScenarioVictoryConstructBuildingsInfo presetConstructBuildingsInfo;
}
