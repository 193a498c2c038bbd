/*
 * Top-level map editor UI. It maps input-mode toggle icons to input modes: a toggle click calls
 * OnMenuChanged, which switches the InputManager mode; the resulting onInputModeUpdated event
 * reaches onInputModeChanged, which hides every mode panel, activates the one for the new mode and
 * syncs the toggles. Scenario panels are shown one at a time through the toggle handlers near the
 * end. The class also keeps pooled in-world overlays keyed by floor coordinate, drives per-frame
 * tooltip and scenario updates, and starts play-tests either as a private multiplayer game or in a
 * sandbox window.
 */
using System.Collections.Generic;
using I2.Loc;
using System;
using TMPro;
using MiroRix.UI;
using UnityEngine.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorUI : BaseMonoBehaviour
{
	//Declarations
	public static MapEditorUI instance;

	//General
	[HideInInspector] public Dictionary<FloorIntVector2, InWorldCoordOverlayUI> fixedCoordOverlayDict = new Dictionary<FloorIntVector2, InWorldCoordOverlayUI>(FloorIntVector2IDComparer.instance);
	public RectTransform inWorldOverlayHolder;
	public GameObject debugGrp;
	public Text debugBarBRLbl;
	public ToggleGroup menuIconsTglGrp;
	/// <summary>
	/// Main toggles in the order GetComponentsInChildren returns them; index 0 is the fallback in
	/// OnMenuChanged, and SetMenuIndex counts in this order.
	/// </summary>
	private List<Toggle> toggles = new List<Toggle>();
	/// <summary>
	/// Keyed by each icon's input mode; if two icons share a mode, the later one in hierarchy order
	/// wins.
	/// </summary>
	private Dictionary<InputManager.InputMode, MapEditorInputModeIcon> toggleDict = new Dictionary<InputManager.InputMode, MapEditorInputModeIcon>();
	/// <summary>
	/// Set while OnMenuChanged calls SwitchInputMode; if the switch raises onInputModeUpdated
	/// during that call, onInputModeChanged leaves the toggles as the user set them.
	/// </summary>
	private bool isToggleClicking;

	//Main Panel
	[Header("Main Panel")]
	public TextMeshProUGUI headerLbl;

	//Info Panel
	[Header("Info Panel")]
	public GameObject infoPanel;
	public TextMeshProUGUI infoLbl;

	//Land Panels
	[Header("Land Panels")]
	public MapEditorGodSelectPanelUI godSelectPanelUI;
	public MapEditorGodSculptPanelUI godSculptPanelUI;
	public MapEditorTerrainPanelUI terrainPanelUI;
	public MapEditorFloraPanelUI floraPanelUI;
	public MapEditorNaturalResourcesPanelUI naturalResourcesPanelUI;
	public MapEditorMountainMinesPanelUI mountainMinesPanelUI;
	[FormerlySerializedAs("fishPanelUI")] public MapEditorWaterContentPanelUI waterContentPanelUI;
	public MapEditorRemoveBrushPanelUI removeBrushUI;
	public MapEditorRunestonePanelUI runestonePanelUI;

	//Scenario Panels
	[Header("Scenario Panel Toggles")]
	public GameObject runestonesTgl;
	public GameObject marketSettingsTgl;

	//Scenario panels
	[Header("Scenario Panels")]
	public MapEditorPlayersPanelUI playersPanelUI;
	public MapEditorInfoPanelUI infoPanelUI;
	public MapEditorSettingsPanelUI settingsPanelUI;
	public MapEditorMapOverviewPanelUI mapPanelUI;
	public MapEditorMarketPanelUI marketPanelUI;
	public MapEditorVerificationPanelUI verificationPanelUI;
	public MapEditorVictoryConditionsPanelUI victoryConditionsPanelUI;

	//Visual options
	[Header("Visual Options")]
	public MapEditorVisualOptionsPanelUI visualOptionsPanelUI;

	//Menu buttons
	[Header("Menu Buttons")]
	public Button menuButton;

	//Properties...
	public bool isAutoTerrain
	{
		get; private set;
	}

	//Methods
	private void Awake()
	{
		MapEditorInputModeIcon[] menuIcons = menuIconsTglGrp.GetComponentsInChildren<MapEditorInputModeIcon>();
		for (int i = 0; i < menuIcons.Length; i++)
		{
			MapEditorInputModeIcon menuIcon = menuIcons[i];
			// menuIcon is declared inside the loop, so each lambda captures its own icon. The
			// listener runs on both on and off changes.
			menuIcon.mainTgl.onValueChanged.AddListener((a)=> {OnMenuChanged(menuIcon);});
			toggles.Add(menuIcon.mainTgl);
			toggleDict[menuIcon.inputMode] = menuIcon;
		}

		// All mode panels start hidden until an input mode change activates one.
		HideInputModePanels();
	}

	private void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// OnMenuChanged ignores toggle changes made before Start has run.
	/// </summary>
	private bool hasStarted;

	private void Start()
	{
		hasStarted = true;
		// The onToggled subscription only catches later changes, so the current dev-mode state is
		// applied once here.
		onDevModeToggled(ResourceSingleton<DevTools>.Instance.isOn);
	}

	private void OnEnable()
	{
		DevTools.onToggled += onDevModeToggled;
		InputManager.onInputModeUpdated += onInputModeChanged;
	}

	private void OnDisable()
	{
		DevTools.onToggled -= onDevModeToggled;
		InputManager.onInputModeUpdated -= onInputModeChanged;
	}

	public void InitGame()
	{
		InitAutoTerrain();
		// Passing false hides the scenario panels without reverting the input state to select
		// mode.
		HideScenarioPanels(false);

		RefreshTopMenu();

		RefreshScenarioPanelToggles();

		mapPanelUI.InitGame();

		visualOptionsPanelUI.InitMapEditor();

		// Overlay loading runs last, after the panels are set up.
		Game.instance.editorCurrentScenarioGame.scenarioData.LoadCoordOverlays();
	}

	public void UnInitGame()
	{
		victoryConditionsPanelUI.Close();
		// Returns every coordinate overlay to the pool.
		ClearCoordOverlays();
	}

	private void DoOpenMenu()
	{
		WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
	}

	private void onDevModeToggled(bool isOn)
	{
		debugGrp.SetActive(isOn);
		RefreshTopMenu();
	}

	public void RefreshScenarioPanelToggles()
	{
	}

	public void RefreshTopMenu()
	{
		for (int i = 0; i < toggles.Count; i++)
		{
			MapEditorInputModeIcon menuIcon = toggles[i].GetComponent<MapEditorInputModeIcon>();
			bool isActive = true;
			// isActive is always true here; only the dev-mode flag varies between calls.
			menuIcon.Refresh(isActive, ResourceSingleton<DevTools>.Instance.isOn);
		}
	}

	public void SetMenuIndex(int id)
	{
		for (int i = 0; i < toggles.Count; i++)
		{
			MapEditorInputModeIcon menuIcon = toggles[i].GetComponent<MapEditorInputModeIcon>();
			// Only the toggle at index id is turned on; an id outside the list changes nothing.
			if (id == i)
				menuIcon.mainTgl.isOn = true;
		}
	}

	private void onInputModeChanged(InputManager.InputMode mode, InputManager.InputMode prevMode)
	{
		// Every mode panel is hidden first, so modes without a case below end with no panel shown.
		HideInputModePanels();
		headerLbl.text = Lexicon.GetName(mode);
		infoLbl.text = Lexicon.GetDescription(mode);
		InputManager.InputMode inputMode = InputManager.instance.currentInputState.inputMode;
		// The panel is chosen from the InputManager's current state, while the header text above
		// comes from the event's mode argument.
		switch (inputMode)
		{
			case InputManager.InputMode.GOD_SELECT:
				godSelectPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_SCULPT:
				godSculptPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_PAINT_TERRAIN:
				terrainPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_PAINT_FLORA:
				floraPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_PAINT_MOUNTAIN_MINES:
				mountainMinesPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_PAINT_NATURAL_RESOURCES:
				naturalResourcesPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_PAINT_FISH:
				waterContentPanelUI.Activate();
				break;
			case InputManager.InputMode.GOD_CLEAR_ENTITIES:
				removeBrushUI.Activate();
				break;
			case InputManager.InputMode.GOD_PAINT_RUNESTONES:
				runestonePanelUI.Activate();
				break;
			case InputManager.InputMode.SCENARIO_PLAYER_START_POSITION:
				break;
            case InputManager.InputMode.GOD_PAINT_CLIFFS:
                break;
            case InputManager.InputMode.GOD_BLOCK_SCULPT:
                break;
            case InputManager.InputMode.GOD_PAINT_WATER:
                break;
            case InputManager.InputMode.BUILDING_LAYER_PRIORITY:
                break;
            case InputManager.InputMode.PATH:
                break;
            case InputManager.InputMode.GOD_PAINT_ICE:
                break;
            case InputManager.InputMode.SCOUT:
                break;
            case InputManager.InputMode.SCULPT_RESET:
                break;
            case InputManager.InputMode.GOD_PAINT_DETAIL:
                break;
        }

		// Skipped when the change came from a toggle click, since that toggle is already on.
		if (isToggleClicking)
			return;

		//Update toggle
		for (int i = 0; i < toggles.Count; i++)
		{
			MapEditorInputModeIcon icon = toggles[i].GetComponent<MapEditorInputModeIcon>();
			if (icon.inputMode == mode)
				icon.mainTgl.isOn = true;
		}
	}

	public void ReceiveHotkey(HotKeyID hotKeyID)
	{
		// Setting isOn fires the toggle's change event, which goes through OnMenuChanged to switch
		// the mode. If the toggle is already on, Unity raises no event and nothing happens.
		// Hotkeys not listed here are ignored, and toggleDict must hold an icon for each listed
		// mode or the indexer throws.
		switch (hotKeyID)
		{
			case HotKeyID.MapEditorSelectGodSculpt:
				toggleDict[InputManager.InputMode.GOD_SCULPT].mainTgl.isOn = true;
				break;
			case HotKeyID.MapEditorSelectPaintTerrain:
				toggleDict[InputManager.InputMode.GOD_PAINT_TERRAIN].mainTgl.isOn = true;
				break;
            case HotKeyID.MapEditorSelectPaintFlora:
                toggleDict[InputManager.InputMode.GOD_PAINT_FLORA].mainTgl.isOn = true;
                break;
            case HotKeyID.MapEditorSelectPaintMoutainMines:
                toggleDict[InputManager.InputMode.GOD_PAINT_MOUNTAIN_MINES].mainTgl.isOn = true;
                break;
            case HotKeyID.MapEditorSelectPaintNaturalResources:
                toggleDict[InputManager.InputMode.GOD_PAINT_NATURAL_RESOURCES].mainTgl.isOn = true;
                break;
            case HotKeyID.MapEditorSelectFish:
                toggleDict[InputManager.InputMode.GOD_PAINT_FISH].mainTgl.isOn = true;
                break;
            case HotKeyID.MapEditorSelectRemoveBrush:
                toggleDict[InputManager.InputMode.GOD_CLEAR_ENTITIES].mainTgl.isOn = true;
                break;
        }
	}

	private void OnMenuChanged(MapEditorInputModeIcon menuIcon)
	{
		if (!hasStarted)
			return;

		//Clicking back on the highlighted mode returns to god selection mode
		if (menuIcon.mainTgl.isOn && InputManager.instance.currentInputState.inputMode == menuIcon.inputMode)
		{
			// Turning on the first toggle raises its own change event, which switches to that
			// toggle's mode.
			toggles[0].isOn = true;
			return;
		}
		// A toggle turning off does nothing by itself; only the toggle turning on triggers the
		// switch.
		isToggleClicking = true;
		if (menuIcon.mainTgl.isOn)
			InputManager.instance.SwitchInputMode(menuIcon.inputMode);
		isToggleClicking = false;
	}

	private void HideScenarioPanels(bool isSettingToggle = true)
	{
		//Deselects all toggles
		if (isSettingToggle)
		{
			// Default path for the scenario toggle handlers. The map and visual option panels are
			// not touched here.
			InputManager.instance.RevertToSelectMode();
		}
		playersPanelUI.gameObject.SetActive(false);
		infoPanelUI.gameObject.SetActive(false);
		settingsPanelUI.gameObject.SetActive(false);
		marketPanelUI.gameObject.SetActive(false);
		verificationPanelUI.gameObject.SetActive(false);
		victoryConditionsPanelUI.gameObject.SetActive(false);
	}

	private void HideInputModePanels()
	{
		godSelectPanelUI.gameObject.SetActive(false);
		godSculptPanelUI.gameObject.SetActive(false);
		terrainPanelUI.gameObject.SetActive(false);
		floraPanelUI.gameObject.SetActive(false);
		mountainMinesPanelUI.gameObject.SetActive(false);
		naturalResourcesPanelUI.gameObject.SetActive(false);
		waterContentPanelUI.gameObject.SetActive(false);
		removeBrushUI.gameObject.SetActive(false);
		runestonePanelUI.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (Game.instance == null)
			return;

		//Debug bar
		debugBarBRLbl.text = InputManager.instance.currentHighlightFloorTileLayer != null ? InputManager.instance.currentHighlightFloorTileLayer.ToString() : "-";

		// The tooltip and the scenario data are advanced from this Update rather than their own.
		Tooltip2UI.instance.CustomUpdate();

		Game.instance.editorCurrentScenarioGame.scenarioData.CustomUpdate();
	}

	private void InitAutoTerrain()
	{
		// The preference defaults to 1, so auto terrain is on when nothing has been saved.
		this.isAutoTerrain = PlayerPrefs.GetInt(ProjectRomeUser.PP_AUTO_TERRAIN, 1) == 1;
	}

	//Events
	public void ToggleAutoTerrain(bool isOn)
	{
		// The preference is written only when the value actually changes.
		if (isAutoTerrain == isOn)
			return;
		isAutoTerrain = isOn;
		PlayerPrefs.SetInt(ProjectRomeUser.PP_AUTO_TERRAIN, isAutoTerrain ? 1 : 0);
	}

	public void TestScenario()
	{
		// Verification is refreshed first so the error list below is current.
		Game.instance.RefreshScenarioEditorMapVerification();
		if (!Game.instance.editorCurrentScenarioGame.isVerifiedPlayable)
		{
			//Don't test if there are any blocking errors
			bool isError = false;
			foreach (ScenarioGameVerificationError error in Game.instance.editorCurrentScenarioGame.tempVerificationErrors)
			{
				// Missing title, missing thumbnail and an active local mod do not block a test.
				// For example, a list holding only No_Title leaves isError false and the test goes
				// ahead.
				if (error.type == ScenarioGameVerificationError.Type.No_Title || error.type == ScenarioGameVerificationError.Type.No_Thumbnail || 
					error.type == ScenarioGameVerificationError.Type.Local_Mod_Activated)
					continue;
				isError = true;
				break;
			}

			if (isError)
			{
				WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
				{
					message = I2.Loc.LocalizationManager.GetTranslation("MapEditorTestVerificationFailed")
				});

				return;
			}
		}

		// Multiplayer scenarios are saved as the user scenario "_last_tested"; the delegate passed
		// as closeFunc then builds the game settings from that file.
		if (Game.instance.editorCurrentScenarioGame.scenarioData.isDesignedForMultiplayer)
		{
            //Save scenario
            WindowManager.instance.OpenWindow<SavingScenarioWindow>(new SavingScenarioWindowParams
            {
                scenarioType = ScenarioGame.Type.User,
                scenarioFilename = "_last_tested",
                closeFunc = delegate
                {
                    ScenarioFile scenarioFile = new ScenarioFile
                    {
                        type = ScenarioGame.Type.User,
                        filename = "_last_tested"
                    };

                    MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();
                    multiplayerGameSettings.isPrivateGame = true;
                    //Network version to be sure it matches the version which loads this _last_tested.wcf
                    multiplayerGameSettings.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
                    multiplayerGameSettings.hostUId = ProjectRomeUser.me.GetUniqueId();
                    // The game id and the private-game password are the same generated value.
                    multiplayerGameSettings.gameId = multiplayerGameSettings.privateGamePassword = ResourceSingleton<MultiplayerManager>.Instance.GeneratePrivatePassword();

                    multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.User;
                    multiplayerGameSettings.scenarioFilename = scenarioFile.filename;
                    // The settings come from the scenario reloaded from the saved file, not from
                    // the in-editor copy.
                    ScenarioGame scenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);
                    multiplayerGameSettings.scenarioName = scenario.title;
                    Debug.LogFormat("%%% param.multiplayerGameSettings.scenarioName: {0}", multiplayerGameSettings.scenarioName);
                    multiplayerGameSettings.fogOfWar = scenario.scenarioData.isFogOfWarEnabled ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
                    multiplayerGameSettings.ProcessScenarioPlayers(scenario.scenarioData);
                    Debug.LogFormat("%%% param.multiplayerGameSettings.teamSpecs: {0}", multiplayerGameSettings.teamSpecs.Count);
                    Debug.LogFormat("%%% param.multiplayerGameSettings.playerSpecs: {0}", multiplayerGameSettings.playerSpecs.Count);
                    multiplayerGameSettings.ProcessScenarioVictoryConditions(scenario.scenarioData);
                    CoreManager.instance.PlayTestMultiplayer(multiplayerGameSettings);
				}
			});
		}
		else
		{
			// Non-multiplayer scenarios open the sandbox window on the same "_last_tested"
			// filename in map editor mode.
			WindowManager.instance.OpenWindow<TestScenarioSandboxWindow>(new TestScenarioSandboxWindow.Param()
			{
				scenarioFilename = "_last_tested",
                mode = TestScenarioSandboxWindow.Mode.MapEditor
            });
		}
	}

	public void AddCoordOverlay(PlayerFixedOverlayCoordEntry entry)
	{
		Debug.LogFormat("AddCoordOverlay: {0}", entry);
		InWorldCoordOverlayUI overlayUI = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldCoordOverlayUI>();
		overlayUI.Init(entry);
		overlayUI.Activate(inWorldOverlayHolder);
		fixedCoordOverlayDict[entry.coord] = overlayUI;
	}

	public void UpdateFixedCoordOverlay(PlayerFixedOverlayCoordEntry entry)
	{
		InWorldCoordOverlayUI overlayUI;
		// Unknown coordinates are ignored silently, as in RemoveCoordOverlay and
		// RefreshCoordOverlay.
		if (!fixedCoordOverlayDict.TryGetValue(entry.coord, out overlayUI))
			return;
		overlayUI.UpdateDisplayProperties();
	}

	public void RemoveCoordOverlay(FloorIntVector2 coord)
	{
		InWorldCoordOverlayUI overlayUI;
		if (!fixedCoordOverlayDict.TryGetValue(coord, out overlayUI))
			return;

		// The overlay goes back to the pool before its key is removed.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItem(overlayUI);
		fixedCoordOverlayDict.Remove(coord);
	}

	public void RefreshCoordOverlay(FloorIntVector2 coord)
	{
		InWorldCoordOverlayUI overlayUI;
		if (!fixedCoordOverlayDict.TryGetValue(coord, out overlayUI))
			return;
		overlayUI.RefreshPosition();
	}

	public void ClearCoordOverlays()
	{
		foreach (KeyValuePair<FloorIntVector2, InWorldCoordOverlayUI> pair in fixedCoordOverlayDict)
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(pair.Value);
		// The dictionary is cleared after the loop, because changing it during enumeration would
		// throw.
		fixedCoordOverlayDict.Clear();
	}

	//========================================
	//SIGNALS
	//========================================
	public void ClickMenu()
	{
		DoOpenMenu();
	}

	public void OnTogglePlayersPanel(bool isOn)
	{
		// Each scenario toggle first hides all scenario panels and reverts to select mode, so
		// toggling one off leaves none shown.
		HideScenarioPanels();
		if (isOn)
			playersPanelUI.Activate();
	}

	public void OnToggleInfoPanel(bool isOn)
	{
		HideScenarioPanels();
		if (isOn)
			infoPanelUI.Activate();
	}

	public void OnToggleSettingsPanel(bool isOn)
	{
		HideScenarioPanels();
		if (isOn)
			settingsPanelUI.Activate();
	}

	public void ClickMap()
	{
		// Opens the map panel without hiding the other scenario panels.
		mapPanelUI.Activate();
	}

	public void OnToggleMarketSettingsPanel(bool isOn)
	{
		HideScenarioPanels();
		if (isOn)
			marketPanelUI.Activate();
	}

	public void OnToggleVerificationPanel(bool isOn)
	{
		HideScenarioPanels();
		if (isOn)
			verificationPanelUI.Activate();
	}

	public void OnToggleVictoryConditionsPanel(bool isOn)
	{
		HideScenarioPanels();
		if (isOn)
			victoryConditionsPanelUI.Activate();
	}
}
