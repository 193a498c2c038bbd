/*
 * Shows one scenario icon in the selection window. Init records the parent window and id, works
 * out whether the scenario is enabled, unlocked and completed, and sets the backgrounds, markers
 * and label. Unlock state is held in two flags, so the debug override can be switched on and off
 * without losing the user's own state. Turning the toggle on reports the id back through
 * SelectScenario.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayScenario2WindowScenarioItemUI : BaseMonoBehaviour, IPointerEnterHandler
{
	public GameObject backgroundNormalGrp;
	public GameObject backgroundCompletedGrp;
	public Toggle mainTgl;
	public TextMeshProUGUI mainLbl;
	public GameObject enabledGrp;
	public GameObject lockedGrp;
	public GameObject completedGrp;

	public GameObject militaryEnabledGrp;
	public GameObject militaryLockedGrp;

	[Header("Audio")]
	[SoundGroup]
	public string selectScenarioSFX;

	private PlayScenario2Window parentWindow;
	private ScenarioID scenarioId;
	private bool isEnabled;
	/// <summary>
	/// The user's own unlock combined with isEnabled; this is the fallback when the debug override
	/// is off.
	/// </summary>
	private bool isBaseUnlocked;
	private bool isCurrentlyUnlocked;

	/// <summary>
	/// Stays false while Init sets the toggle, so a preselection does its selection without playing
	/// the sound.
	/// </summary>
	private bool hasFinishedInit;

	public void Init(PlayScenario2Window parentWindow, ScenarioID scenarioId, bool isPreselected, bool isEnabled)
	{
		this.parentWindow = parentWindow;
		this.scenarioId = scenarioId;
		this.isEnabled = isEnabled;

		isBaseUnlocked = isCurrentlyUnlocked = ProjectRomeUser.me.IsScenarioUnlocked(scenarioId) && isEnabled;

		var isCompletedScenario = ProjectRomeUser.me.HasCompletedScenario(scenarioId);

		// The shown number is one above the enum value: id 0 shows "1".
		mainLbl.text = ((int)scenarioId + 1).ToString();		

		backgroundNormalGrp.SetActive(!isCompletedScenario);
		backgroundCompletedGrp.SetActive(isCompletedScenario);

		completedGrp.SetActive(isCompletedScenario);
		militaryEnabledGrp.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(scenarioId));
		militaryLockedGrp.SetActive(ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(scenarioId));

		RefreshUnlockedState();

		mainTgl.isOn = isPreselected;
		hasFinishedInit = true;
	}

	public void OverrideUnlocked(bool overrideUnlocked)
	{
		// Disabled icons stay locked whatever the override.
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

	#region Callbacks

	public void OnSelect(bool isOn)
	{
		if (isOn)	
		{
			if (hasFinishedInit)
			{
				MasterAudio.PlaySound(selectScenarioSFX);
			}
			parentWindow.SelectScenario(scenarioId);
		}
	}

	#endregion

	public void OnPointerEnter(PointerEventData eventData)
	{
	}
	
}
