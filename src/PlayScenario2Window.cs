/*
 * Drives the scenario selection window. On open it restores the last chosen scenario from
 * PlayerPrefs, or switches to the lowest unlocked uncompleted base scenario if the saved one is
 * completed, then initialises each icon listed in scenarioSpecs. SelectScenario stores the choice
 * and calls RefreshPanel, which fills the text, completion and military markers, the
 * per-difficulty toggles, best times and medals, and then always selects NORMAL through
 * SelectDifficulty. SelectDifficulty sets the play label, the difficulty note and the medal
 * targets. ClickPlayScenario hands the start of the chosen scenario and difficulty to SetCloseFunc
 * before closing the window.
 */
using MiroRix.UI;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayScenario2Window : ProjectRomeWindow 
{
	/// <summary>
	/// PlayerPrefs key under which SelectScenario saves the chosen ScenarioID as an int, read back
	/// when the window opens.
	/// </summary>
	private string ppLastSelectedKey = "PP_lastSelectedScenarioId";

	/// <summary>
	/// Each entry pairs an icon with a scenario id; an icon whose id has no core scenario in
	/// ScenarioManager is initialised as disabled.
	/// </summary>
	public List<PlayScenario2WindowScenarioSpec> scenarioSpecs;

	[Header("Panel")]
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI bodyLbl;
	public GameObject militaryInfoGrp;
	public GameObject difficultyInfoGrp;
	public TextMeshProUGUI difficultyInfoLbl;
	public GameObject completedGrp;
	public GameObject difficultiesGrp;
	public Toggle[] difficultyTgls;
	public TextMeshProUGUI[] bestTimeLbls;
	public GameObject[] medalGoldIcons;
	public GameObject[] medalSilverIcons;
	public GameObject[] medalBronzeIcons;
	public TextMeshProUGUI playButtonLbl;

	public GameObject medalGrp;
	public TextMeshProUGUI medalGoldTargetLbl;
	public TextMeshProUGUI medalSilverTargetLbl;
	public TextMeshProUGUI medalBronzeTargetLbl;

	[Header("Debug")]
	public Button unlockAllBtn;
	public int debugbestTime;

	private ScenarioID selectedScenarioId;
	private ScenarioGame selectedScenarioGame;

	private ScenarioDifficulty currentScenarioDifficulty;
	/// <summary>
	/// Number of difficulties with at least one victory condition in the last RefreshPanel pass;
	/// above one, the play button names the difficulty.
	/// </summary>
	private int currentDifficultyCount;

	/// <summary>
	/// Debug override flipped by ToggleDebug and passed to every icon.
	/// </summary>
	private bool isUnlockAll;

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		// The debug unlock button is shown in every build type except Release.
		unlockAllBtn.gameObject.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.buildType != ProjectRomeSettings.BuildType.Release);

		// With no saved value, the default 0 is cast to ScenarioID.
		selectedScenarioId = (ScenarioID)PlayerPrefs.GetInt(ppLastSelectedKey, 0);
		// A completed saved scenario is replaced before the icons are initialised, so the
		// preselected icon matches the new id.
		if (ProjectRomeUser.me.HasCompletedScenario(selectedScenarioId))	
		{
			SelectScenario(ProjectRomeUser.me.GetLowestUnlockedUncompletedBaseScenarioId());
		}

		foreach (var scenarioSpec in scenarioSpecs)
		{
			var scenarioPrefab = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(scenarioSpec.scenarioId);
			// A spec whose id has no core scenario still gets an icon, but it is initialised as
			// disabled.
			bool isEnabled = scenarioPrefab != null;

			// Only the icon whose id equals selectedScenarioId is passed as preselected.
			scenarioSpec.iconUI.Init(this, scenarioSpec.scenarioId, selectedScenarioId == scenarioSpec.scenarioId, isEnabled);
		}

		return base.ProcessOpen(parameters);		
	}

	private void DoClose()
	{
		MiroRix.UI.WindowManager.instance.OpenWindow<MainMenuWindow>();
	}

	protected override void OnRightClick()
	{
		this.DoClose();
	}

	public void SelectScenario(ScenarioID scenarioId)
	{
		Debug.Log("SelectScenario - scenrarioId:" + scenarioId);
		selectedScenarioId = scenarioId;
		// RefreshPanel and the later play call both read selectedScenarioGame, so it is set before
		// the refresh.
		selectedScenarioGame = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(selectedScenarioId);
		PlayerPrefs.SetInt(ppLastSelectedKey, (int)scenarioId);
		RefreshPanel();
	}

	private void RefreshPanel()
	{
		titleLbl.text = Lexicon.GetName(selectedScenarioGame.scenarioData.scenarioId);
		bodyLbl.text = Lexicon.GetDescription(selectedScenarioGame.scenarioData.scenarioId);

		completedGrp.SetActive(ProjectRomeUser.me.HasCompletedScenario(selectedScenarioGame.scenarioData.scenarioId));
		militaryInfoGrp.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(selectedScenarioGame.scenarioData.scenarioId));

		// Mission 1 hides the difficulty toggles, yet still passes through the NORMAL
		// selection below.
		if (selectedScenarioGame.scenarioData.scenarioId == ScenarioID.SCENARIO_A)
		{
			difficultiesGrp.SetActive(false);
		}
		else
		{
			difficultiesGrp.SetActive(true);

			currentDifficultyCount = 0;

			// The list order fixes the index into the parallel UI arrays: 0 is CASUAL, 1 is NORMAL
			// and 2 is HARD, so each array needs at least three elements.
			var difficulties = new List<ScenarioDifficulty> { ScenarioDifficulty.CASUAL, ScenarioDifficulty.NORMAL, ScenarioDifficulty.HARD };
			for (int i = 0; i < difficulties.Count; i++)	
			{
				var difficulty = difficulties[i];

				// All medal icons in this row are cleared first, so at most one shows once a best
				// time is matched.
				medalGoldIcons[i].SetActive(false);
				medalSilverIcons[i].SetActive(false);
				medalBronzeIcons[i].SetActive(false);

				// A difficulty gets a visible toggle only when its victory condition list exists
				// and is non-empty; a scenario with conditions only for NORMAL and HARD hides the
				// CASUAL toggle and ends with a count of 2.
				if (selectedScenarioGame.scenarioData.victoryConditionsDict.ContainsKey(difficulty) && 
					selectedScenarioGame.scenarioData.victoryConditionsDict[difficulty].Count > 0)
				{
					difficultyTgls[i].gameObject.SetActive(true);
					difficultyTgls[i].isOn = false;

					currentDifficultyCount++;

					var playerBestTimesDict = ProjectRomeUser.me.GetBestTimesDict(selectedScenarioGame.scenarioData.scenarioId);
					// If no best time is recorded, or it is zero or less, the row shows a dash and
					// no medal.
					if (playerBestTimesDict != null && playerBestTimesDict.ContainsKey(difficulty) && playerBestTimesDict[difficulty] > 0)
					{
						var bestTime = playerBestTimesDict[difficulty];
						bestTimeLbls[i].text = bestTime.FormatGameTimeRoundedWordy();
						// The medal comes from comparing the best time with this difficulty's
						// boundaries in the scenario data.
						var playerEarnedMedal = selectedScenarioGame.scenarioData.GetVictoryMedalType(difficulty, bestTime);
						if (playerEarnedMedal == VictoryMedalType.GOLD)
						{
							medalGoldIcons[i].gameObject.SetActive(true);
						}
						else if (playerEarnedMedal == VictoryMedalType.SILVER)
						{
							medalSilverIcons[i].gameObject.SetActive(true);
						}
						else if (playerEarnedMedal == VictoryMedalType.BRONZE)
						{
							medalBronzeIcons[i].gameObject.SetActive(true);
						}
					}
					else
					{
						bestTimeLbls[i].text = "-";
					}
				}
				else
				{
					difficultyTgls[i].gameObject.SetActive(false);
				}
			}

		}

		// Index 1 is the NORMAL toggle; SelectDifficulty is still called directly so the panel
		// state is set whether or not a toggle callback runs.
		difficultyTgls[1].isOn = true;
		SelectDifficulty(ScenarioDifficulty.NORMAL);
	}

	private void SelectDifficulty(ScenarioDifficulty scenarioDifficulty)
	{
		currentScenarioDifficulty = scenarioDifficulty;
		// With one counted difficulty or none, the label is plain "Play".
		if (currentDifficultyCount > 1)
		{
			playButtonLbl.text = "Play " + Lexicon.GetName(currentScenarioDifficulty);
		}
		else
		{
			playButtonLbl.text = "Play";
		}

		// NORMAL, and any other value, hides the info group.
		if (scenarioDifficulty == ScenarioDifficulty.CASUAL)
		{
			difficultyInfoGrp.SetActive(true);
			difficultyInfoLbl.text = "Casual - AI is less expansionist and generally more chilled out.";
		}
		else if (scenarioDifficulty == ScenarioDifficulty.HARD)
		{
			// HARD shows the info group with the difficulty's name.
			difficultyInfoGrp.SetActive(true);
			difficultyInfoLbl.text = Lexicon.GetName(scenarioDifficulty);
		}
		else
		{
			difficultyInfoGrp.SetActive(false);
		}

		// Medal targets are hidden for military scenarios and for difficulties that have no
		// boundaries.
		var medalBoundariesDict = selectedScenarioGame.scenarioData.GetVictoryMedalBoundaries(currentScenarioDifficulty);
		var hasMedalBoundaries =
			medalBoundariesDict != null &&
			medalBoundariesDict.Count > 0 &&
			!ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(selectedScenarioGame.scenarioData.scenarioId);
		
		medalGrp.SetActive(hasMedalBoundaries);
		if (hasMedalBoundaries)
		{
			// When the medal group is shown, the dictionary must hold GOLD, SILVER and BRONZE
			// keys, because each one is read through the indexer.
			medalGoldTargetLbl.text = medalBoundariesDict[VictoryMedalType.GOLD].FormatGameTime();
			medalSilverTargetLbl.text = medalBoundariesDict[VictoryMedalType.SILVER].FormatGameTime();
			medalBronzeTargetLbl.text = medalBoundariesDict[VictoryMedalType.BRONZE].FormatGameTime();
		}
	}

	private void ToggleDebug()
	{
		isUnlockAll = !isUnlockAll;

		// Icons for disabled scenarios ignore the override; turning the override off returns each
		// icon to its own unlock state.
		foreach (var scenarioSpec in scenarioSpecs)
		{
			scenarioSpec.iconUI.OverrideUnlocked(isUnlockAll);
		}
	}

	#region Callbacks

	public void ClickClose()
	{
		DoClose();
	}

	/// <summary>
	/// The three toggle callbacks act only when a toggle turns on, so the toggle that turns off
	/// during a switch does not change the difficulty.
	/// </summary>
	public void ClickTogglePlayCasual(bool isOn)
	{
		if (isOn)	
		{
			SelectDifficulty(ScenarioDifficulty.CASUAL);
		}
	}

	public void ClickTogglePlayNormal(bool isOn)
	{
		if (isOn)	
		{
			SelectDifficulty(ScenarioDifficulty.NORMAL);
		}
	}

	public void ClickTogglePlayHard(bool isOn)
	{
		if (isOn)	
		{
			SelectDifficulty(ScenarioDifficulty.HARD);
		}
	}

	public void ClickPlayScenario()
	{		
		// The lambda reads selectedScenarioGame and currentScenarioDifficulty when it runs, not
		// when it is created.
		SetCloseFunc(() => CoreManager.instance.PlayScenario(selectedScenarioGame, currentScenarioDifficulty, false, "", 0ul));
		CloseSelf();
	}

	public void ClickUnlockAll()
	{
		ToggleDebug();
	}

	#endregion
}
