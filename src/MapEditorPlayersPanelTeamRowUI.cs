/*
 * A team row in the editor's players panel that owns one pooled MapEditorPlayersPanelRowUI for
 * each of its players. Init stores the team and its index, rebuilds the player rows under
 * playerRowHolderTfm, and colours and labels the row from the index. Deactivate returns the player
 * rows to the pool before the team row itself is pooled. Add and remove actions only change the
 * scenario data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorPlayersPanelTeamRowUI : AssetPoolItem
{
	public Image colourInd;
	public TextMeshProUGUI titleLbl;
	public Transform playerRowHolderTfm;
	public GameObject addPlayerGrp;

	ScenarioTeam scenarioTeam;
	int teamIndex;

	/// <summary>
	/// Tracks the child rows this team row took from the pool so ClearPlayers can return exactly
	/// those.
	/// </summary>
	List<MapEditorPlayersPanelRowUI> playerRowUIs = new List<MapEditorPlayersPanelRowUI>();

	public void Init(ScenarioTeam scenarioTeam, int index)
	{
		this.scenarioTeam = scenarioTeam;
		this.teamIndex = index;

		DrawPlayers();
		Refresh();
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		scenarioTeam = null;
		ClearPlayers();
		base.Deactivate();
	}

	private void Refresh()
	{
		Color colour;
		// The team index doubles as a player colour id, and the label is 1-based: index 0 shows
		// "Team 1".
		ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue((PlayerColourId)teamIndex, out colour);
		colourInd.color = colour;
		titleLbl.text = ReusableData.FormatString("Team {0}", teamIndex + 1);
	}

	

	void ClearPlayers()
	{
		int i = playerRowUIs.Count;
		// Walks the list from the end, returning each row to the pool, then empties the list so
		// the rows are not returned twice.
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(playerRowUIs[i]);
		}
		playerRowUIs.Clear();
	}

	void DrawPlayers()
	{
		ClearPlayers();

		for (int i = 0; i < scenarioTeam.players.Count; i++)
		{
			ScenarioPlayer player = scenarioTeam.players[i];
			MapEditorPlayersPanelRowUI itemUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorPlayersPanelRowUI>();
			// Passing the team's player count lets each row disable removal when it is the team's
			// only player.
			itemUI.Init(player, scenarioTeam.players.Count, scenarioTeam);
			itemUI.Activate(playerRowHolderTfm, true);
			playerRowUIs.Add(itemUI);
		}

		// The add-player group is hidden once the team has four players.
		addPlayerGrp.SetActive(scenarioTeam.players.Count < 4);
	}

	void AddPlayer()
	{
		Game.instance.editorCurrentScenarioGame.scenarioData.AddTeamPlayer(scenarioTeam);
	}

	public void ClickRemove()
	{
		Game.instance.editorCurrentScenarioGame.scenarioData.RemoveTeam(scenarioTeam);
	}

	public void ClickAddPlayer()
	{
		AddPlayer();
	}
}
