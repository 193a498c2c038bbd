/*
 * Gathers building-construction victory conditions and draws one pooled row per condition under
 * rowHolder. Callers run Init to clear the list, then Add for each condition, then CompleteInit.
 * UnInitGame empties the list and returns the rows to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelConstructBuildingsUI : BaseMonoBehaviour
{
	private List<ScenarioVictoryConstructBuildingsInfo> constructBuildingsInfos = new List<ScenarioVictoryConstructBuildingsInfo>();

	public TextMeshProUGUI descriptionLbl;
	public Transform rowHolder;

	public void Init()
	{
		constructBuildingsInfos.Clear();
	}

	public void Add(ScenarioVictoryConstructBuildingsInfo constructBuildingsInfo)
	{
		constructBuildingsInfos.Add(constructBuildingsInfo);
	}

	public void CompleteInit()
	{
		// With no conditions added, the panel is neither activated nor drawn and keeps whatever
		// active state it already had.
		if (constructBuildingsInfos.Count > 0)
		{
			gameObject.SetActive(true);
			Draw();
		}
	}

	public void UnInitGame()
	{
		constructBuildingsInfos.Clear();
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelConstructBuildingsRowUI>();
	}

	void Draw()
	{
		ClearRows();

		for (int i = 0; i < constructBuildingsInfos.Count; i++)
		{
			ScenarioVictoryConstructBuildingsInfo constructBuildingInfo = constructBuildingsInfos[i];
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelConstructBuildingsRowUI>();
			row.Init(constructBuildingInfo);
			row.Activate(rowHolder, true);
		}
	}
}
