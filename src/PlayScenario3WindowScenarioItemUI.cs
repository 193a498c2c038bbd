/*
 * Renders one scenario button in a scenario-select grid: Init reads the player's unlock,
 * completion and best-time records and shows the scenario's number, completion background,
 * military markers and a tick or medal. Unlock state lives in two flags: the base value fixed by
 * Init and a current value that OverrideUnlocked may raise and RefreshUnlockedState shows. Turning
 * the toggle on through OnSelect plays a sound and reports the scenario to onSelectScenario.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

[Serializable]
public class PlayScenario3WindowScenarioSpec
{
	public PlayScenario3WindowScenarioItemUI iconUI;
	public ScenarioID scenarioId;
}

public class PlayScenario3WindowScenarioItemUI : BaseMonoBehaviour
{
	[Header("Audio")]
	[SoundGroup] public string selectScenarioSFX;
	
	public Action<ScenarioID> onSelectScenario;

	public GameObject backgroundNormalGrp;
	public GameObject backgroundCompletedGrp;

	public Toggle mainTgl;
	public TextMeshProUGUI mainLbl;

	public GameObject enabledGrp;
	public GameObject lockedGrp;
	public GameObject completedGrp;

	public GameObject militaryEnabledGrp;
	public GameObject militaryLockedGrp;

	//Medal
	public Image medalImg;
	public Image tickImg;
	
	public void Init(ScenarioID scenarioId, bool isPreselected, bool isEnabled)
	{
		this.scenarioId = scenarioId;
		this.isEnabled = isEnabled;

		// Both operands of & are evaluated, and a disabled item always starts locked whatever the
		// player has unlocked.
		isBaseUnlocked = isCurrentlyUnlocked = ProjectRomeUser.me.IsScenarioUnlocked(scenarioId) & isEnabled;
		
		// While the coop preview setting is on, every Coop1 scenario except SCENARIO_MPCOOP1_A is
		// forced locked, even if the player has unlocked it.
		if (ResourceSingleton<ProjectRomeSettings>.Instance.isMPCoop1Preview && scenarioId.GetScenarioGameType() == ScenarioGame.Type.Core_Multiplayer_Coop1 && scenarioId != ScenarioID.SCENARIO_MPCOOP1_A)
		{
			isBaseUnlocked = isCurrentlyUnlocked = false;
		}
		
		bool isCompleted = ProjectRomeUser.me.HasCompletedScenario(scenarioId);

		string xmlName = scenarioId.ToString();

		int idx = ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(scenarioId);

		// When the manager returns -999 instead of a number, the label shows "?".
		mainLbl.text = idx == -999 ? "?" : idx.ToString();

		backgroundNormalGrp.SetActive(!isCompleted);
		backgroundCompletedGrp.SetActive(isCompleted);

		completedGrp.SetActive(isCompleted);
		militaryEnabledGrp.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(scenarioId));
		militaryLockedGrp.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(scenarioId));

		ScenarioGame scenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(scenarioId);

		medalImg.gameObject.SetActive(false);

		tickImg.gameObject.SetActive(isCompleted);

		// A medal replaces the tick only for a completed, non-military scenario other than
		// SCENARIO_A that has a NORMAL best time above zero; otherwise the tick stays as set
		// above.
		if (isCompleted && !scenario.scenarioData.IsMilitary())
		{
			if (scenarioId != ScenarioID.SCENARIO_A)
			{
				var bestTimesDict = ProjectRomeUser.me.GetBestTimesDict(scenarioId);

				if (bestTimesDict != null && bestTimesDict.TryGetValue(ScenarioDifficulty.NORMAL, out int bestTime) && bestTime > 0)
				{
					var type = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(scenarioId).scenarioData.GetVictoryMedalType(ScenarioDifficulty.NORMAL, bestTime);
					
					medalImg.color = ResourceSingleton<GameColours>.Instance.GetMedalColour(type);
					tickImg.gameObject.SetActive(false);
					medalImg.gameObject.SetActive(true);
				}
			}
		}
		
		RefreshUnlockedState();
		
		// The preselection is applied before hasFinishedInit is set, so a selection raised here
		// does not play the select sound.
		mainTgl.isOn = isPreselected;
		hasFinishedInit = true;
	}

	private bool isEnabled;
	private bool isBaseUnlocked;
	private bool isCurrentlyUnlocked;
	private bool hasFinishedInit;
	
	/// <summary>
	/// Can only widen access: with a base of false, true unlocks the item and false returns it to
	/// locked; with a base of true it stays unlocked either way. Disabled items ignore the call.
	/// </summary>
	public void OverrideUnlocked(bool overrideUnlocked)
	{
		if (!isEnabled)
		{
			return;
		}
		
		isCurrentlyUnlocked = overrideUnlocked || isBaseUnlocked;
		
		RefreshUnlockedState();
	}
	
	private void RefreshUnlockedState()
	{
		mainTgl.interactable = isCurrentlyUnlocked;
		
		enabledGrp.SetActive(isCurrentlyUnlocked);
		lockedGrp.SetActive(!isCurrentlyUnlocked);
	}

	private ScenarioID scenarioId;
	public void OnSelect(Boolean isOn)
	{
		if (isOn)
		{
			if (hasFinishedInit)
			{
				MasterAudio.PlaySound(selectScenarioSFX);
			}

			// With dev tools on, holding LeftShift clears the scenario's completion instead of
			// reporting the selection.
			if (ResourceSingleton<DevTools>.Instance.isOn && Input.GetKey(KeyCode.LeftShift))
			{
				ProjectRomeUser.me.UnCompleteScenario(scenarioId);
			}
			else if (onSelectScenario != null)
			{
				onSelectScenario(scenarioId);
			}
		}
	}
}
