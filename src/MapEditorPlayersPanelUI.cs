using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map editor panel listing the scenario's teams, each with its players; teams can be added and
/// the list redraws whenever the scenario's teams or players change.
/// </summary>
public class MapEditorPlayersPanelUI : BaseMonoBehaviour
{
	public Transform teamRowHolderTfm;
	public GameObject addTeamGrp;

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
		ClearTeams();
	}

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

	private void ClearTeams()
	{
		int i = teamRowUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(teamRowUIs[i]);
		}
		teamRowUIs.Clear();
	}

	private void Draw()
	{
		ClearTeams();

		if (scenarioData == null)
		{
			return;
		}

		for (int i = 0; i < scenarioData.teams.Count; i++)
		{
			MapEditorPlayersPanelTeamRowUI teamRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorPlayersPanelTeamRowUI>();
			teamRowUI.Init(scenarioData.teams[i], i);
			teamRowUI.Activate(teamRowHolderTfm, true);
			teamRowUIs.Add(teamRowUI);
		}

		addTeamGrp.SetActive(scenarioData.teams.Count < 8);
	}

	public void ClickAddTeam()
	{
		scenarioData.AddTeam();
	}
}
