/*
 * An entry window for a new game, offering core scenarios, user scenarios or a random game; close
 * and right-click both return to the main menu. The two section labels are set to fixed English
 * text on every open.
 */
using System.Collections;
using MiroRix.UI;
using TMPro;
using UnityEngine;

public class NewGameWindow : ProjectRomeWindow
{
	public TextMeshProUGUI mainScenariosLbl;
	public TextMeshProUGUI myScenariosLbl;

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		mainScenariosLbl.text = "Main Scenarios";
		myScenariosLbl.text = "My Scenarios";
		
		return base.ProcessOpen(parameters);
	}

	private void DoClose()
	{
		WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	protected override void OnRightClick()
	{
		DoClose();
	}

	public void ClickClose()
	{
		DoClose();
	}

	public void ClickCoreScenarios()
	{
		// Both scenario buttons open the same PlayScenarioWindow and differ only in the scenario
		// Type they pass.
		WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams()
		{
			type = ScenarioGame.Type.Core,
		});
	}

	public void ClickUserScenarios()
	{
		WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams()
		{
			type = ScenarioGame.Type.User,
		});
	}
		
	public void ClickRandom()
	{
		WindowManager.instance.OpenWindow<NewRandomGameWindow>();
	}
}
