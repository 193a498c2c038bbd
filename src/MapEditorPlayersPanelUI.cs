/*
 * Lists the editor scenario's players and teams as pooled row objects and keeps them in step with
 * the scenario. Activate subscribes to the scenario's team and player change events and then
 * draws. Any change event rebuilds every row from scratch. Disabling the panel unsubscribes and
 * returns all rows to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map editor panel listing the scenario's players outside teams and its teams, each with its players;
/// players and teams can be added and the list redraws whenever the scenario's teams or players change.
/// </summary>
public class MapEditorPlayersPanelUI : BaseMonoBehaviour
{
	public Transform teamRowHolderTfm;
	public GameObject addTeamGrp;
	public Transform playerRowHolderTfm;
	public GameObject addPlayerGrp;

	/// <summary>
	/// Rows borrowed from the asset pool. Each one goes back through ClearRows before the lists are
	/// cleared.
	/// </summary>
	private List<MapEditorPlayersPanelRowUI> playerRowUIs = new List<MapEditorPlayersPanelRowUI>();
	private List<MapEditorPlayersPanelTeamRowUI> teamRowUIs = new List<MapEditorPlayersPanelTeamRowUI>();
	private ScenarioData scenarioData;

	public void Activate()
	{
		gameObject.SetActive(true);

		Listen(Game.instance.editorCurrentScenarioGame.scenarioData);
		Draw();
	}

	private void OnDisable()
	{
		Listen(null);
		ClearRows();
	}

	/// <summary>
	/// Unhooks the old scenario before hooking the new one, so no handler stays on a scenario this
	/// panel no longer shows; passing null only unhooks.
	/// </summary>
	private void Listen(ScenarioData newScenarioData)
	{
		if (scenarioData != null)
		{
			scenarioData.onTeamsChanged -= ScenarioData_onTeamsChanged;
			scenarioData.onPlayersChanged -= ScenarioData_onPlayersChanged;
		}

		scenarioData = newScenarioData;

		if (scenarioData != null)
		{
			scenarioData.onTeamsChanged += ScenarioData_onTeamsChanged;
			scenarioData.onPlayersChanged += ScenarioData_onPlayersChanged;
		}
	}

	private void ScenarioData_onTeamsChanged(ScenarioTeam team)
	{
		Draw();
	}

	private void ScenarioData_onPlayersChanged(ScenarioPlayer player)
	{
		Draw();
	}

	private void ClearRows()
	{
		// The test runs before the decrement, so with 3 rows the body sees indices 2, 1, 0.
		int i = teamRowUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(teamRowUIs[i]);
		}
		teamRowUIs.Clear();

		i = playerRowUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(playerRowUIs[i]);
		}
		playerRowUIs.Clear();
	}

	private void Draw()
	{
		ClearRows();

		if (scenarioData == null)
		{
			return;
		}

		for (int i = 0; i < scenarioData.players.Count; i++)
		{
			MapEditorPlayersPanelRowUI playerRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorPlayersPanelRowUI>();
			// Every player row receives the total player count along with its player.
			playerRowUI.Init(scenarioData.players[i], scenarioData.players.Count, null);
			playerRowUI.Activate(playerRowHolderTfm, true);
			playerRowUIs.Add(playerRowUI);
		}

		for (int i = 0; i < scenarioData.teams.Count; i++)
		{
			MapEditorPlayersPanelTeamRowUI teamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorPlayersPanelTeamRowUI>();
			// Team rows receive their index in the scenario's team list.
			teamRowUI.Init(scenarioData.teams[i], i);
			teamRowUI.Activate(teamRowHolderTfm, true);
			teamRowUIs.Add(teamRowUI);
		}

		// The add groups hide once there are 8 teams or 8 players; at 7 they stay visible.
		addTeamGrp.SetActive(scenarioData.teams.Count < 8);
		addPlayerGrp.SetActive(scenarioData.players.Count < 8);
	}

	/// <summary>
	/// Depends on scenarioData, which is null before Activate and after OnDisable.
	/// </summary>
	public void ClickAddPlayer()
	{
		scenarioData.AddPlayer();
	}

	public void ClickAddTeam()
	{
		scenarioData.AddTeam();
	}
}
