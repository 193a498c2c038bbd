/*
 * Shows the domination condition: its description plus one pooled row for each player that
 * GetOtherPlayers returns. Init stores the condition, fills the description, activates the panel
 * and draws. UnInitGame forgets the condition and returns the rows to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameScenarioPanelDominationUI : BaseMonoBehaviour
{
	List<GameScenarioPanelDominationRowUI> rows = new List<GameScenarioPanelDominationRowUI>();
	GameScenarioPanelTimeLimitRowUI timeLimitRow;

	ScenarioVictoryDominationInfo victoryDominationInfo;

	public TextMeshProUGUI descriptionLbl;
	public Transform rowHolder;

	public void Init(ScenarioVictoryDominationInfo victoryDominationInfo)
	{
		this.victoryDominationInfo = victoryDominationInfo;
		descriptionLbl.text = victoryDominationInfo.GetDescription(false, null);
		gameObject.SetActive(true);
		Draw();
	}

	public void UnInitGame()
	{
		victoryDominationInfo = null;
		ClearRows();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<GameScenarioPanelDominationRowUI>();
		// rows is cleared together with the pool reset, so it only holds the rows from the current
		// draw.
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		List<Player> otherPlayerList = Game.instance.playerManager.GetOtherPlayers();

		int otherPlayerListLen = otherPlayerList.Count;
		for (int otherPlayerIndex = 0; otherPlayerIndex < otherPlayerListLen; otherPlayerIndex++)
		{
			Player otherPlayer = otherPlayerList[otherPlayerIndex];

			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioPanelDominationRowUI>();
			// Each row keeps its own player reference and redraws itself from that player's state.
			row.Init(otherPlayer);
			row.Activate(rowHolder, true);

			rows.Add(row);
		}
	}

}
