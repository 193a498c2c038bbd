/*
 * Lists every player with one pooled row each. Activate builds the rows through Draw, and the base
 * panel's CustomRefresh only updates ping and FPS in the rows that already exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerPlayersPanelUI : CorePanelUI
{
	public Transform rowHolderTfm;

	List<MultiplayerPlayersPanelRowUI> rows = new List<MultiplayerPlayersPanelRowUI>();

	public override void Activate(float customRefreshDelay = -1)
	{
		Draw();

		// The caller's delay is replaced by 1, so this panel always refreshes on that interval.
		base.Activate(1f);
	}

	public override void UnInitGame()
	{
		ClearRows();

		base.UnInitGame();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MultiplayerPlayersPanelRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		foreach (Player player in Game.instance.playerManager.players)
		{
			MultiplayerPlayersPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<MultiplayerPlayersPanelRowUI>();
			row.Init(player);
			row.Activate(rowHolderTfm);
			rows.Add(row);
		}
	}

	void Refresh()
	{
		// Only updates figures in existing rows; a player added after Draw gets no row until Draw
		// runs again.
		for (int count = rows.Count, i = 0; i < count; i++)
		{
			rows[i].Refresh();
		}
	}

	protected override void CustomRefresh()
	{
		Refresh();
	}
}
