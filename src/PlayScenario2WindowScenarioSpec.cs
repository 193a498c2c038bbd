/*
 * Pairs a scenario id with the icon that shows it in the window.
 */
using System;

[Serializable]
public class PlayScenario2WindowScenarioSpec
{
	public PlayScenario2WindowScenarioItemUI iconUI;
	public ScenarioID scenarioId;
}
