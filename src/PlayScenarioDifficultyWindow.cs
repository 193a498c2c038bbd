/*
 * Shows, for one scenario, the victory conditions and the player's best time for each of the
 * casual, normal and hard difficulties, and starts the scenario at the difficulty the player
 * picks. ProcessOpen stores the passed parameters, syncs the debug panel to the dev-tools state
 * and fills the labels through Refresh. The dev-tools debug dropdowns write design mode, fog of
 * war and fixed path lengths into CoreManager or PlayerPrefs. Going back reopens the scenario list
 * for the stored scenario type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;
using static Game;

public class PlayScenarioDifficultyWindowParams : WindowParams
{
	public ScenarioGame.Type scenarioType;
	public ScenarioGame scenarioGame;
}

public class PlayScenarioDifficultyWindow : ProjectRomeWindow
{
	public TextMeshProUGUI titleLbl;

	/// <summary>
	/// The three label and group lists are indexed by difficulty position, 0 casual, 1 normal, 2
	/// hard, so each needs at least three entries.
	/// </summary>
	public List<GameObject> groups;
	public List<TextMeshProUGUI> descriptionLabels;
	public List<TextMeshProUGUI> bestTimeLabels;

	[Header("Debug Roads")]
	public GameObject debugRoadsGrp;

	private List<DesignMode> modes;
	/// <summary>
	/// Fog-of-war choices listed in dropdown order; OnChangeFogOfWar maps a dropdown index back to
	/// one of these values.
	/// </summary>
	private List<int> fogOfWarOptions = new List<int>(){-1, 5, 10, 15, 20, 30};
	private List<int> fixedPathLengthOptions = new List<int>(){3, 4, 5, 6, 7};

	[Header("Debug")]
	public GameObject debugGrp;
	public Dropdown modeDrp;
	public Dropdown fogOfWarDrp;
	public Dropdown minFixedPathLengthDrp;
	public Dropdown maxFixedPathLengthDrp;
	private string MIN_PATH_KEY = "PP3_minPathLength";
	private string MAX_PATH_KEY = "PP3_maxPathLength";
	
	private PlayScenarioDifficultyWindowParams param;

	private void Refresh()
	{
		titleLbl.text = Lexicon.GetName(param.scenarioGame.scenarioData.scenarioId);

		var allDifficulties = new List<ScenarioDifficulty>(){ScenarioDifficulty.CASUAL, ScenarioDifficulty.NORMAL, ScenarioDifficulty.HARD};

		for (int i = 0; i < allDifficulties.Count; i++)
		{
			var difficulty = allDifficulties[i];

			// A difficulty's group is shown only when the scenario defines at least one victory
			// condition for it; otherwise it is hidden and its labels keep their old text.
			if (param.scenarioGame.scenarioData.victoryConditionsDict.ContainsKey(difficulty) && param.scenarioGame.scenarioData.victoryConditionsDict[difficulty].Count > 0)
			{
				groups[i].SetActive(true);

				var descriptionSb = new StringBuilder();
				foreach (var victoryConditionInfo in param.scenarioGame.scenarioData.victoryConditionsDict[difficulty])
				{
					descriptionSb.Append(victoryConditionInfo.GetDescription());
					descriptionSb.AppendLine();
				}

				descriptionLabels[i].text = descriptionSb.ToString();

				// A difficulty with no stored best time shows "-".
				var bestTimesDict = ProjectRomeUser.me.GetBestTimesDict(param.scenarioGame.scenarioData.scenarioId);
				if (bestTimesDict != null && bestTimesDict.ContainsKey(difficulty))
				{
					bestTimeLabels[i].text = bestTimesDict[difficulty].FormatGameTimeRoundedWordy();
				}
				else
				{
					bestTimeLabels[i].text = "-";
				}
			}
			else
			{
				groups[i].SetActive(false);
			}
		}

		modeDrp.ClearOptions();
		// The mode list is rebuilt from the enum on each refresh, so OnChangeMode's index lines up
		// with the dropdown order.
		modes = EnumUtil.GetValueList<DesignMode>();
		
		for (int i = 0; i < modes.Count; i++)
		{
			modeDrp.options.Add(new Dropdown.OptionData(modes[i].ToString()));
		}
		
		// Preselects the fourth enum value and, for fog of war, the fourth option, which is 15.
		modeDrp.value = 3;
		//=================================================================
		fogOfWarDrp.ClearOptions();
		
		for (int i = 0; i < fogOfWarOptions.Count; i++)
		{
			fogOfWarDrp.options.Add(new Dropdown.OptionData(fogOfWarOptions[i].ToString()));
		}

		fogOfWarDrp.value = 3;
		//=================================================================

		CoreManager.instance.tempMinFixedPathLength = 4;
		CoreManager.instance.tempMaxFixedPathLength = 6;
	}

	protected override void Enable()
	{
		base.Enable();

		// The handler is on a static event, so it is removed in Disable to keep a disabled window
		// from receiving toggles.
		DevTools.onToggled += DevTools_onToggled;
	}

	protected override void Disable()
	{
		base.Disable();

		DevTools.onToggled -= DevTools_onToggled;
	}

	private void DevTools_onToggled(bool isOn)
	{
		debugGrp.SetActive(isOn);
	}

	public override void FinaliseDestroy()
	{
		base.FinaliseDestroy();
	}

	protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
	{
		// A parameter object of any other type leaves param null, and Refresh then fails on it.
		param = parameters as PlayScenarioDifficultyWindowParams;
		
		DevTools_onToggled(ResourceSingleton<DevTools>.Instance.isOn);
		
		Refresh();

		return base.ProcessOpen(parameters);
	}

	private void DoBack()
	{
		WindowManager.instance.OpenWindow<PlayScenarioWindow>(new PlayScenarioWindowParams(){type = param.scenarioType});
	}

	protected override void OnRightClick()
	{
		DoBack();
	}

	public void ClickPlayCasual()
	{
		// Each play button passes the scenario given at open plus its own difficulty into the
		// close function, then closes the window.
		SetCloseFunc(() => CoreManager.instance.PlayScenario(param.scenarioGame, ScenarioDifficulty.CASUAL, false));
		CloseSelf();
	}

	public void ClickPlayNormal()
	{
		SetCloseFunc(() => CoreManager.instance.PlayScenario(param.scenarioGame, ScenarioDifficulty.NORMAL, false));
		CloseSelf();
	}
	
	public void ClickPlayHard()
	{
		SetCloseFunc(() => CoreManager.instance.PlayScenario(param.scenarioGame, ScenarioDifficulty.HARD, false));
		CloseSelf();
	}

	public void ClickBack()
	{
		DoBack();
	}

	//=====================================================================================
	
	public void OnChangeMode(int value)
	{
		CoreManager.instance.tempDesignMode = modes[value];
	}
	
	//=====================================================================================

	public void OnChangeFogOfWar(int value)
	{
		CoreManager.instance.tempFogOfWar = fogOfWarOptions[value];
	}
	
	/// <summary>
	/// Stores the chosen option under the PlayerPrefs key; index 2, for example, saves 5.
	/// </summary>
	public void OnChangeMinFixedPathLength(int value)
	{
		PlayerPrefs.SetInt(MIN_PATH_KEY, fixedPathLengthOptions[value]);
	}

	public void OnChangeMaxFixedPathLength(int value)
	{
		PlayerPrefs.SetInt(MAX_PATH_KEY, fixedPathLengthOptions[value]);
	}
	
	//=====================================================================================

	public void ClickToggleDebugRoads()
	{
		debugRoadsGrp.SetActive(!debugRoadsGrp.activeSelf);
	}
}
