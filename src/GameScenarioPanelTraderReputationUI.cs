/*
 * Shows the trader-reputation victory condition: its description plus one pooled row for the
 * condition's reputation level. Init stores the condition, fills the description, activates the
 * panel and draws. UnInitGame drops the condition and returns the row to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelTraderReputationUI : BaseMonoBehaviour
{
	List<GameScenarioPanelTraderReputationRowUI> rows = new List<GameScenarioPanelTraderReputationRowUI>();
	GameScenarioPanelTimeLimitRowUI timeLimitRow;

	ScenarioVictoryTraderReputationInfo traderReputationInfo;

	public TextMeshProUGUI descriptionLbl;
	public Transform rowHolder;

	public void Init(ScenarioVictoryTraderReputationInfo traderReputationInfo)
	{
		this.traderReputationInfo = traderReputationInfo;
		descriptionLbl.text = traderReputationInfo.GetDescription(false, null);
		gameObject.SetActive(true);
		Draw();
	}

	public void UnInitGame()
	{
		traderReputationInfo = null;
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelTraderReputationRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		// One row is drawn, fed the condition's single traderReputation.
		int rowCount = 1;
		for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
		{
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelTraderReputationRowUI>();
			row.Init(traderReputationInfo.traderReputation);
			row.Activate(rowHolder, true);

			rows.Add(row);
		}
	}

}
