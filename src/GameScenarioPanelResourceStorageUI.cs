/*
 * Gathers resource-storage victory conditions and draws one pooled row per condition under
 * rowHolder. Callers run Init to clear the list, then Add for each condition, then CompleteInit.
 * UnInitGame empties the list and returns the rows to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelResourceStorageUI : BaseMonoBehaviour
{
	private List<ScenarioVictoryResourceStorageInfo> resourceStorageInfos = new List<ScenarioVictoryResourceStorageInfo>();

	public Transform rowHolder;

	public void Init()
	{
		resourceStorageInfos.Clear();
	}

	public void Add(ScenarioVictoryResourceStorageInfo resourceStorageInfo)
	{
		resourceStorageInfos.Add(resourceStorageInfo);
	}

	public void CompleteInit()
	{
		// With nothing added, the panel is neither activated nor drawn.
		if (resourceStorageInfos.Count > 0)
		{
			gameObject.SetActive(true);
			Draw();
		}
	}

	public void UnInitGame()
	{
		resourceStorageInfos.Clear();
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelResourceStorageRowUI>();
	}

	void Draw()
	{
		ClearRows();

		for (int i = 0; i < resourceStorageInfos.Count; i++)
		{
			ScenarioVictoryResourceStorageInfo resourceStorageInfo = resourceStorageInfos[i];
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelResourceStorageRowUI>();
			row.Init(resourceStorageInfo);
			row.Activate(rowHolder, true);
		}
	}
}
