/*
 * Gathers hold-entity-in-territory victory conditions and draws one pooled row per condition under
 * rowHolder. Callers run Init to clear the list, then Add for each condition, then CompleteInit.
 * UnInitGame empties the list and returns the rows to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelObjectInTerritoryUI : BaseMonoBehaviour
{
	private List<ScenarioVictoryHoldEntityInTerritoryInfo> objectInTerritoryInfos = new List<ScenarioVictoryHoldEntityInTerritoryInfo>();

	public TextMeshProUGUI descriptionLbl;
	public Transform rowHolder;

	public void Init()
	{
		objectInTerritoryInfos.Clear();
	}

	public void Add(ScenarioVictoryHoldEntityInTerritoryInfo holdEntityInTerritoryInfo)
	{
		objectInTerritoryInfos.Add(holdEntityInTerritoryInfo);
	}

	public void CompleteInit()
	{
		// With nothing added, the panel is neither activated nor drawn and keeps its current
		// active state.
		if (objectInTerritoryInfos.Count > 0)
		{
			gameObject.SetActive(true);
			Draw();
		}
	}

	public void UnInitGame()
	{
		objectInTerritoryInfos.Clear();
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelObjectInTerritoryRowUI>();
	}

	void Draw()
	{
		ClearRows();

		for (int i = 0; i < objectInTerritoryInfos.Count; i++)
		{
			ScenarioVictoryHoldEntityInTerritoryInfo constructBuildingInfo = objectInTerritoryInfos[i];
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelObjectInTerritoryRowUI>();
			row.Init(constructBuildingInfo);
			row.Activate(rowHolder, true);
		}
	}
}
