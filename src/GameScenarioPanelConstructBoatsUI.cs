/*
 * Gathers boat-construction victory conditions and draws one pooled row per condition under
 * rowHolder. Callers run Init to clear the list, then Add for each condition, then CompleteInit.
 * UnInitGame empties the list and hands the rows back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelConstructBoatsUI : BaseMonoBehaviour
{
	private List<ScenarioVictoryConstructBoatsInfo> constructBoatsInfos = new List<ScenarioVictoryConstructBoatsInfo>();

	public TextMeshProUGUI descriptionLbl;
	public Transform rowHolder;

	public void Init()
	{
		constructBoatsInfos.Clear();
	}

	public void Add(ScenarioVictoryConstructBoatsInfo constructBoatsInfo)
	{
		constructBoatsInfos.Add(constructBoatsInfo);
	}

	public void CompleteInit()
	{
		if (constructBoatsInfos.Count > 0)
		{
			gameObject.SetActive(true);
			Draw();
		}
	}

	public void UnInitGame()
	{
		constructBoatsInfos.Clear();
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelConstructBoatsRowUI>();
	}

	void Draw()
	{
		// Every pooled row of this type is returned first, so a second Draw does not stack
		// duplicate rows.
		ClearRows();

		for (int i = 0; i < constructBoatsInfos.Count; i++)
		{
			ScenarioVictoryConstructBoatsInfo constructBoatInfo = constructBoatsInfos[i];
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelConstructBoatsRowUI>();
			row.Init(constructBoatInfo);
			row.Activate(rowHolder, true);
		}
	}
}
