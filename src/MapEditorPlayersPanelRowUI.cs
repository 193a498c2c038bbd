/*
 * One row per scenario player in the editor's players panel, showing colour, name and the
 * Player/AI mode, and offering set, cancel and go-to actions for the player's start marker plus
 * removal. Init binds the player and an optional team. Activate subscribes to dev-tools toggles,
 * input-mode changes and the player-location event. Deactivate unsubscribes and drops both
 * references before the row returns to the pool. A start marker's existence decides whether the
 * already-set or not-set group shows. Being in start-position mode for this same player decides
 * whether each group shows Set or Cancel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorPlayersPanelRowUI : AssetPoolItem
{
	public Image colourInd;
	public TextMeshProUGUI titleLbl;
	public Button goToBtn;
	public Button removeBtn;
	
	public GameObject modeGrp;
	public Toggle modePlayerTgl;
	public Toggle modeAITgl;

	public GameObject startingLocationNotSetGrp;

	public GameObject startingLocationNotSetGrpSetBtn;
	public GameObject startingLocationNotSetGrpCancelBtn;

	public GameObject startingLocationAlreadySetGrp;

	public GameObject startingLocationAlreadySetGrpSetBtn;
	public GameObject startingLocationAlreadySetGrpCancelBtn;

	ScenarioPlayer scenarioPlayer;
	bool isDebugOpen = false;
	bool isExternalSet = false;

	/// <summary>
	/// Null when the row belongs to no team; ClickRemove uses this to choose team or scenario
	/// removal.
	/// </summary>
	ScenarioTeam scenarioTeam;

	public void Init(ScenarioPlayer player, int total, ScenarioTeam scenarioTeam)
	{
		scenarioPlayer = player;
		this.scenarioTeam = scenarioTeam;
		// total is the player count of the list this row belongs to, so the last remaining player
		// cannot be removed; for example, total 1 disables the button.
		removeBtn.interactable = (total > 1);
		modeGrp.SetActive(true);
		RefreshStartingLocationStatus();
		RefreshActiveSettingStartingLocation();
		Refresh();
	}

	public override void Activate()
	{
		DevTools.onToggled += DevTools_onToggled;
		InputManager.onInputModeUpdated += InputManager_onInputModeUpdated;
		GameEventAggregator.Listen(this, "MAP_EDITOR_START_SETTING_PLAYER_LOCATION", Handler);
		base.Activate();
	}

	public override void Deactivate()
	{
		DevTools.onToggled -= DevTools_onToggled;
		InputManager.onInputModeUpdated -= InputManager_onInputModeUpdated;
		GameEventAggregator.StopListening(this, "MAP_EDITOR_START_SETTING_PLAYER_LOCATION");
		scenarioPlayer = null;
		this.scenarioTeam = null;
		base.Deactivate();
	}

	private void DevTools_onToggled(bool isOn)
	{
		Refresh();
	}

	void InputManager_onInputModeUpdated(InputManager.InputMode mode, InputManager.InputMode prevMode)
	{
		RefreshStartingLocationStatus();
		RefreshActiveSettingStartingLocation();
	}

	void Handler()
	{
		RefreshStartingLocationStatus();
		RefreshActiveSettingStartingLocation();
	}

	public void Refresh()
	{
		Color colour;
		// When the colour id is missing, colour keeps its default value (all components zero).
		ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(scenarioPlayer.colourId, out colour);
		colourInd.color = colour;
		titleLbl.text = scenarioPlayer.name;
		// Sets the toggles without notification, so a refresh does not call ClickTogglePlayerType
		// handlers and write the value back into the scenario.
		modePlayerTgl.SetIsOnWithoutNotify(scenarioPlayer.isPlayer);
		modeAITgl.SetIsOnWithoutNotify(!scenarioPlayer.isPlayer);

		if (isDebugOpen)
		{
			RefreshDebug();			
		}
	}

	private void Update()
	{
		if (isDebugOpen)
		{
			RefreshDebug();
		}
	}

	void RefreshDebug()
	{
		
	}

	void GoToMarker()
	{
		ScenarioPlayerStartMarker startMarker = scenarioPlayer.GetStartMarker();

		if(startMarker != null)
		{
			// Centres the camera on the marker's main base coordinate; does nothing when the
			// player has no marker.
			CameraManager.instance.CentreOnFloorPosition(startMarker.occupierData.mainBaseLayer.coord);
		}
	}

	void RefreshStartingLocationStatus()
	{	
		// Go-to only works when a marker exists, and exactly one of the two location groups is
		// shown.
		goToBtn.interactable = scenarioPlayer.GetStartMarker() != null;
		startingLocationAlreadySetGrp.SetActive(scenarioPlayer.GetStartMarker() != null);

		startingLocationNotSetGrp.SetActive(scenarioPlayer.GetStartMarker() == null);
	}

	void RefreshActiveSettingStartingLocation()
	{
		// The && short-circuits, so the cast is only evaluated once the mode check has confirmed
		// the state is the start-position state; the row counts as active only if that state
		// targets this player.
		bool isSettingStartingLocation = InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SCENARIO_PLAYER_START_POSITION && (InputManager.instance.currentInputState as InputScenarioPlayerStartPositionState).scenarioPlayer == scenarioPlayer;

		startingLocationAlreadySetGrpSetBtn.gameObject.SetActive(!isSettingStartingLocation);
		startingLocationAlreadySetGrpCancelBtn.gameObject.SetActive(isSettingStartingLocation);
		startingLocationNotSetGrpSetBtn.gameObject.SetActive(!isSettingStartingLocation);
		startingLocationNotSetGrpCancelBtn.gameObject.SetActive(isSettingStartingLocation);
	}

	public void ClickTogglePlayerTypePlayer(bool isOn)
	{
		// Only the toggle being switched on writes the type; a call with isOn false does nothing.
		if (!isOn)
		{
			return;
		}
		Game.instance.editorCurrentScenarioGame.scenarioData.SetPlayerType(scenarioPlayer, true);
	}

	public void ClickTogglePlayerTypeAI(bool isOn)
	{
		if (!isOn)
		{
			return;
		}

		Game.instance.editorCurrentScenarioGame.scenarioData.SetPlayerType(scenarioPlayer, false);
	}

	public void ClickSetStartingLocation()
	{
		// The mode is switched first so currentInputState is the start-position state before the
		// cast; the buttons are refreshed at once to show Cancel.
		InputManager.instance.SwitchInputMode(InputManager.InputMode.SCENARIO_PLAYER_START_POSITION);
		(InputManager.instance.currentInputState as InputScenarioPlayerStartPositionState).SetPlayer(scenarioPlayer);
		RefreshActiveSettingStartingLocation();
	}

	public void ClickCancelStartingLocation()
	{
		InputManager.instance.RevertToSelectMode();
	}

	public void ClickGoTo()
	{
		GoToMarker();
	}

	public void ClickRemove()
	{
		// Team rows remove the player through its team; rows without a team remove from the
		// scenario's player list.
		if(scenarioTeam != null)
		{
			Game.instance.editorCurrentScenarioGame.scenarioData.RemoveTeamPlayer(scenarioTeam, scenarioPlayer);
		}
		else
		{
			Game.instance.editorCurrentScenarioGame.scenarioData.RemovePlayer(scenarioPlayer);
		}		
	}
}
