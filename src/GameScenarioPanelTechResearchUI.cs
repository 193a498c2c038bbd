/*
 * Shows the research victory condition: its description plus one pooled row for the condition's
 * techId. Init stores the condition, fills the description, activates the panel and draws.
 * UnInitGame drops the condition and returns the row to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelTechResearchUI : BaseMonoBehaviour
{
	List<GameScenarioPanelTechResearchRowUI> rows = new List<GameScenarioPanelTechResearchRowUI>();
	GameScenarioPanelTimeLimitRowUI timeLimitRow;

	ScenarioVictoryResearchedTechInfo techResearchInfo;

	public TextMeshProUGUI descriptionLbl;
	public Transform rowHolder;

	public void Init(ScenarioVictoryResearchedTechInfo techResearchInfo)
	{
		this.techResearchInfo = techResearchInfo;
		descriptionLbl.text = techResearchInfo.GetDescription(false, null);
		gameObject.SetActive(true);
		Draw();
	}

	public void UnInitGame()
	{
		techResearchInfo = null;
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelTechResearchRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		// One row is drawn, fed the condition's single techId.
		int rowCount = 1;
		for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
		{
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelTechResearchRowUI>();
			row.Init(techResearchInfo.techId);
			row.Activate(rowHolder, true);

			rows.Add(row);
		}
	}
}
