/*
 * Lists one pooled row per competitive multiplayer preset from MultiplayerManager, each set up as
 * a non-private game under rowHolderTfm. ClearRows resets the pooled row items before each draw
 * and again when the window is destroyed. Both back and right-click return to the multiplayer
 * menu.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiroRix.UI;
public class PlayMultiplayerCompetitiveWindow : ProjectRomeWindow {
	[UnityEngine.HeaderAttribute("Rows")]
	public Transform rowHolderTfm;
	void ClearRows() {
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayMultiplayerCompetitiveWindowRowUI>();
	}
	void DrawRows() {
		// Clearing first means each open starts drawing from a reset pool of rows.
		ClearRows();
		foreach (MultiplayerGameSettings gameSettings in ResourceSingleton<MultiplayerManager>.Instance.competitiveMultiplayerPresets) {
			PlayMultiplayerCompetitiveWindowRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerCompetitiveWindowRowUI>();
			rowUI.Init(gameSettings, isPrivate: false);
			rowUI.Activate(rowHolderTfm, true);
		}
	}
	/// <summary>
	/// Resets the pooled rows before the base teardown runs.
	/// </summary>
	public override void FinaliseDestroy() {
		ClearRows();
		base.FinaliseDestroy();
	}
	protected override IEnumerator ProcessOpen (WindowParams parameters) {
		DrawRows();
		return base.ProcessOpen(parameters);
	}
	protected override void OnRightClick() {
		DoBack();
	}
	void DoBack() {
		WindowManager.instance.OpenWindow<MultiplayerMenuWindow>();
	}
	public void ClickBack() {
		DoBack();
	}
}
