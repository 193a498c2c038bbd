/*
 * Shows the scenario's victory goals. On each activation it hides every goal panel, then sends
 * each victory condition from the game's victory data to the panel that matches its type. The
 * buildings panel works differently from the rest: it is prepared with Init, gets one Add per
 * building condition and is finished with CompleteInit, so that order must hold. UnInitGame tears
 * down each child panel before the base class.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameScenarioPanelUI : CorePanelUI
{
	[Header("Header")]
	public TextMeshProUGUI titleLbl;
	
	[Header("Type Panels")]
	public GameScenarioPanelDominationUI dominationPanel;
	public GameScenarioPanelCashMoneyBalanceUI cashMoneyBalancePanel;
	public GameScenarioPanelConstructBuildingsUI constructBuildingsPanel;
	public GameScenarioPanelTechResearchUI techResearchPanel;
	public GameScenarioPanelTraderReputationUI traderReputationPanel;

	[Header("Task List")]
	public GameScenarioTaskListPanelUI taskListPanel;
	
	/// <summary>
	/// The customRefreshDelay argument is ignored, and base always gets 1 second.
	/// </summary>
	public override void Activate(float customRefreshDelay = -1f)
	{
		base.Activate(1f); // @NOTE: Set to refresh this every second because it's the most lowest common denominator for updating its state.

		this.Redraw();
	}

	public override void UnInitGame()
	{
		this.dominationPanel.UnInitGame();
		this.cashMoneyBalancePanel.UnInitGame();
		this.constructBuildingsPanel.UnInitGame();
		this.techResearchPanel.UnInitGame();
		this.traderReputationPanel.UnInitGame();
		this.taskListPanel.UnInitGame();
		
		base.UnInitGame();
	}
	
	private void Redraw()
	{
		// Every panel is hidden first, so a panel shows only if a condition in the current data
		// sets it up again.
		this.dominationPanel.gameObject.SetActive(false);
		this.cashMoneyBalancePanel.gameObject.SetActive(false);
		this.constructBuildingsPanel.gameObject.SetActive(false);
		this.techResearchPanel.gameObject.SetActive(false);
		this.traderReputationPanel.gameObject.SetActive(false);
		// Init has to come before the Add calls in the loop, and CompleteInit comes after all of
		// them.
		this.constructBuildingsPanel.Init();

		var gameScenarioVictoryConditionInfos = Game.instance.victoryData.victoryConditions;
		foreach (var victoryConditionInfo in gameScenarioVictoryConditionInfos)
		{
			// Type ids with no case here are skipped. A second condition of a non-building type
			// calls Init again on the same panel, while building conditions build up through Add.
			switch (victoryConditionInfo.typeId)
			{
				case ScenarioVictoryID.Domination:
					this.dominationPanel.Init(victoryConditionInfo as ScenarioVictoryDominationInfo);
				break;
				case ScenarioVictoryID.Cash_Money_Balance:
					this.cashMoneyBalancePanel.Init(victoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo);
				break;
				case ScenarioVictoryID.Construct_Building:
					this.constructBuildingsPanel.Add(victoryConditionInfo as ScenarioVictoryConstructBuildingsInfo);
				break;
				case ScenarioVictoryID.Researched_Tech:
					this.techResearchPanel.Init(victoryConditionInfo as ScenarioVictoryResearchedTechInfo);
				break;
				case ScenarioVictoryID.Trader_Reputation:
					this.traderReputationPanel.Init(victoryConditionInfo as ScenarioVictoryTraderReputationInfo);
				break;
			}
		}
		this.constructBuildingsPanel.CompleteInit();


		// The task list is hidden at the end of every redraw, whatever the conditions were.
		this.taskListPanel.gameObject.SetActive(false);
		
	}
	
}
