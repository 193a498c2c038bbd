/*
 * Lists either the core scenarios or the player's own scenario files as pooled rows, newest first,
 * and starts the chosen one at NORMAL difficulty. ProcessOpen sets the title from the parameter
 * type and, for user scenarios, asks the manager to rescan before RefreshScenarios rebuilds the
 * rows. Closing goes to the new-game window when dev tools are on, else to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MiroRix.UI;

public class PlayScenarioWindowParams : WindowParams
{
	public ScenarioGame.Type type;
}

public class PlayScenarioWindow : ProjectRomeWindow
{
	public TextMeshProUGUI titleLbl;
	
	public Transform holder;

	public TextMeshProUGUI emptyLbl;

	private List<ScenarioFile> scenarioGames = new List<ScenarioFile>();

	private PlayScenarioWindowParams param;
	
	#region Actions

	private void DoRandomGame()
	{		
		WindowManager.instance.OpenWindow<NewRandomGameWindow>();
	}

	private void ClearScenarios()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayScenarioGameRowUI>();
	}

	private void RefreshScenarios()
	{
		// Pooled rows from an earlier fill are returned first so no stale rows remain.
		ClearScenarios();
		Debug.Log("----param.type:" + param.type);
		scenarioGames.Clear();
		// A type other than Core or User leaves the list empty, so only the empty label shows.
		if (param.type == ScenarioGame.Type.Core) //just one category to Core_Civil
		{
			scenarioGames = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarioFiles();
			scenarioGames.Sort((ScenarioFile game1, ScenarioFile game2) => {
				// Arguments are swapped so larger timestamps sort first.
				return game2.timestamp.CompareTo(game1.timestamp); // compare game1 with game2 in reverse order
			});
		}	
		else if (param.type == ScenarioGame.Type.User)
		{
			scenarioGames = ResourceSingleton<ScenarioManager>.Instance.GetUserScenarioFiles();
			scenarioGames.Sort((ScenarioFile game1, ScenarioFile game2) => {
				return game2.timestamp.CompareTo(game1.timestamp); // compare game1 with game2 in reverse order
			});
		}

		emptyLbl.gameObject.SetActive(scenarioGames.Count == 0);

		for (var i = 0; i < scenarioGames.Count; i++)
		{
			var fileDetails = scenarioGames[i];
			
			var row = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayScenarioGameRowUI>();

			row.Init(fileDetails, true);
			row.onSelect += ScenarioButton_onClick;
			
			row.Activate(holder, true);
			// Moving each row last keeps on-screen order equal to the sorted order.
			row.transform.SetAsLastSibling();
		}
	}
	
	private void ScenarioButton_onClick(ScenarioFile scenarioFile)
	{
		// Starts the file straight away at NORMAL, with no difficulty choice.
		CoreManager.instance.PlayScenario(ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile), ScenarioDifficulty.NORMAL, false);
	}

	public override void FinaliseDestroy()
	{
		// Rows go back to the pool before the window is torn down.
		ClearScenarios();
		
		base.FinaliseDestroy();
	}

	protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as PlayScenarioWindowParams;

		if (param.type == ScenarioGame.Type.Core) //just one category to Core_Civil
		{
			titleLbl.text = "Main Scenarios";
		}
		else if (param.type == ScenarioGame.Type.User)
		{
			titleLbl.text = "My Scenarios";
			ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);
		}
		
		RefreshScenarios();

		return base.ProcessOpen(parameters);
	}

	private void DoClose()
	{
		if (ResourceSingleton<DevTools>.Instance.isOn)
		{
			WindowManager.instance.OpenWindow<NewGameWindow>();
		}
		else
		{
			WindowManager.instance.OpenWindow<MainMenuWindow>();
		}
	}
	
	protected override void OnRightClick()
	{
		DoClose();
	}

	public void ClickClose()
	{
		DoClose();
	}
	
	#endregion
}
