/*
 * Lets the player choose sandbox settings before test-playing a user scenario, reached from either
 * the main menu or the map editor. The settings come from
 * ProjectRomeUser.me.testScenarioSandboxGameSettings. Each Click handler passes its value to a
 * Change method that writes the setting, and each Refresh method writes a setting back into its
 * On/Off toggles under the isSettingToggles guard. Some settings limit others: active AI in a
 * military scenario locks territory on, territory off forces fog of war off, and market off
 * disables the unlimited space ports toggles. PlayGame starts the test game when this window or
 * the saving window closes.
 */
using MiroRix.UI;
using DarkTonic.MasterAudio;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class TestScenarioSandboxWindow : ProjectRomeWindow {
    /// <summary>
    /// Open parameters. mode chooses the back target and how play starts, and scenarioFilename
    /// names the user scenario used in main-menu mode.
    /// </summary>
    public class Param : WindowParams {
        public Mode mode;
        public string scenarioFilename;
    }

    public enum Mode {
        MainMenu,
        MapEditor,
    }


    [Header("AI Players")]
    public GameObject aiGrp;
    public Toggle aiOffTgl;
    public Toggle aiCasualTgl;
    public Toggle aiNormalTgl;
    public Toggle aiHardTgl;
    [Header("Fog Of War")]
    public Toggle fogOfWarOnTgl;
    public Toggle fogOfWarOffTgl;
    [Header("Territory")]
    public Toggle territoryOnTgl;
    public Toggle territoryOffTgl;
    [Header("Market")]
    public Toggle marketOnTgl;
    public Toggle marketOffTgl;
    [Header("Tech Research")]
    public Toggle techResearchNoneTgl;
    public Toggle techResearchAllTgl;
    [Header("Free Construction")]
    public Toggle freeConstructionOnTgl;
    public Toggle freeConstructionOffTgl;
    [Header("Free Land Routes")]
    public Toggle freeLandRoutesOnTgl;
    public Toggle freeLandRoutesOffTgl;
    [Header("Unlimited Space Ports")]
    public TextMeshProUGUI unlimitedSpacePortsLbl;
    public TextMeshProUGUI unlimitedSpacePortsToggleOnLbl;
    public TextMeshProUGUI unlimitedSpacePortsToggleOffLbl;
    public Toggle unlimitedSpacePortsOnTgl;
    public Toggle unlimitedSpacePortsOffTgl;
    [Header("Unlimited Monuments")]
    public Toggle unlimitedMonumentsOnTgl;
    public Toggle unlimitedMonumentsOffTgl;
    [Header("Unrestricted Elevated Rail")]
    public Toggle unrestrictedElevatedRailOnTgl;
    public Toggle unrestrictedElevatedRailOffTgl;
    [Header("Free Resource Creation")]
    public Toggle freeResourceCreationOnTgl;
    public Toggle freeResourceCreationOffTgl;
    /// <summary>
    /// Colour for the three unlimited space ports labels while the market is off; white is used
    /// while it is on.
    /// </summary>
    public Color disabledLabelCol;


    private SandboxGameSettings sandboxGameSettings;
    private Param param;


    /// <summary>
    /// Setting Toggle.isOn from code raises its value-changed event, so every Refresh method sets
    /// this flag around its writes and every Click handler returns at once while it is true. It
    /// starts true so callbacks raised before the first refresh are ignored, and OnOpenComplete
    /// clears it.
    /// </summary>
    private bool isSettingToggles = true;


    /// <summary>
    /// Back goes to the scenario manager in main-menu mode and to the scenario menu in editor mode.
    /// Close and right click both use it.
    /// </summary>
    private void DoBack() {
        switch (param.mode) {
            case Mode.MainMenu:
                WindowManager.instance.OpenWindow<ScenarioManagerWindow>();
                break;

            case Mode.MapEditor:
                WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
                break;
        }
    }

    protected override void OnRightClick() {
        DoBack();
    }


    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        // This is a direct cast, so opening the window with any other parameter type throws
        // InvalidCastException.
        param = (Param)parameters;

        ProjectRomeUser.me.VerifyLastSelectedMods();
        sandboxGameSettings = ProjectRomeUser.me.testScenarioSandboxGameSettings;
        // Elevated rail and unlimited monuments are reset to OFF on every open, before RefreshAll
        // runs, so their toggles always open showing OFF whatever was picked last time.
        sandboxGameSettings.unrestrictedElevatedRail = GameSettingUnrestrictedElevatedRail.OFF;
        sandboxGameSettings.unlimitedMonumentsSetting = GameSettingUnlimitedMonuments.OFF;

        RefreshAll();

        return base.ProcessOpen(parameters);
    }

    /// <summary>
    /// RefreshAll has already left the guard false by this point. Clearing it again here makes user
    /// clicks count from the end of the open animation onward.
    /// </summary>
    protected override void OnOpenComplete() {
        base.OnOpenComplete();

        isSettingToggles = false;
    }


    /// <summary>
    /// Flushes PlayerPrefs to disk before the window is destroyed.
    /// </summary>
    public override void FinaliseDestroy() {
        PlayerPrefs.Save();
        base.FinaliseDestroy();
    }


    private void PlayGame() {
        ProjectRomeUser.me.Save();
        // The settings are marked as a User game. Both play paths below also pass
        // ScenarioGame.Type.User and the AI difficulty derived from aiSetting to PlayTestSandbox.
        sandboxGameSettings.scenarioGameType = ScenarioGame.Type.User;

        switch (param.mode) {
            case Mode.MainMenu:
                // In main-menu mode the game is started from the close callback, after this window
                // closes. An exception while starting is logged and not rethrown.
                SetCloseFunc(delegate {
                    try {
                        CoreManager.instance.PlayTestSandbox(param.scenarioFilename, ScenarioGame.Type.User, sandboxGameSettings.aiSetting.ToDifficulty(), sandboxGameSettings);
                    } catch (System.Exception e) {
                        Debug.LogException(e);
                    }
                });
                CloseSelf();
                break;

            case Mode.MapEditor:
                // In editor mode the scenario is saved as "_last_tested" through
                // SavingScenarioWindow, and that window's close callback loads and plays the same
                // name. Errors are logged the same way.
                WindowManager.instance.OpenWindow<SavingScenarioWindow>(new SavingScenarioWindowParams() {
                    scenarioType = ScenarioGame.Type.User,
                    scenarioFilename = "_last_tested",
                    closeFunc = delegate {
                        try {
                            CoreManager.instance.PlayTestSandbox("_last_tested", ScenarioGame.Type.User, sandboxGameSettings.aiSetting.ToDifficulty(), sandboxGameSettings);
                        } catch (System.Exception e) {
                            Debug.LogException(e);
                        }
                    }
                });
                break;
        }
    }


    /// <summary>
    /// RefreshTerritory runs after RefreshFogOfWar and resets the fog-on toggle's interactable
    /// state from the territory setting. RefreshMarket also refreshes the space ports toggles, so
    /// the later RefreshUnlimitedSpacePorts call only repeats that work when the market is on.
    /// </summary>
    private void RefreshAll() {
        RefreshAI();
        RefreshTechResearch();
        RefreshFogOfWar();
        RefreshTerritory();
        RefreshMarket();
        RefreshFreeConstruction();
        RefreshFreeLandRoutes();
        RefreshUnlimitedSpacePorts();
        RefreshUnlimitedMonuments();
        RefreshUnrestrictedElevatedRail();
        RefreshFreeResourceCreation();
    }

    /// <summary>
    /// Changing the AI can lock or unlock the territory toggles, because the territory rule depends
    /// on whether AI is off.
    /// </summary>
    private void ChangeAI(GameSettingAI gameSettingAI) {
        sandboxGameSettings.aiSetting = gameSettingAI;

        RefreshTerritoryEnabled();
    }

    private void RefreshAI() {
        // The AI options are shown only for scenarios with more than one player. Main-menu mode
        // looks the user scenario up by filename, while editor mode uses the scenario being
        // edited.
        switch (param.mode) {
            case Mode.MainMenu: {
                ScenarioGame scenario = ResourceSingleton<ScenarioManager>.Instance.GetUserScenario(param.scenarioFilename);
                aiGrp.SetActive(scenario.scenarioData.players.Count > 1);
            }
            break;

            case Mode.MapEditor:
                aiGrp.SetActive(Game.instance.editorCurrentScenarioGame.scenarioData.players.Count > 1);
                break;
        }

        isSettingToggles = true;
        // Exactly one of the four AI toggles ends up on, matching the stored setting.
        aiOffTgl.isOn = sandboxGameSettings.aiSetting == GameSettingAI.OFF;
        aiCasualTgl.isOn = sandboxGameSettings.aiSetting == GameSettingAI.CASUAL;
        aiNormalTgl.isOn = sandboxGameSettings.aiSetting == GameSettingAI.NORMAL;
        aiHardTgl.isOn = sandboxGameSettings.aiSetting == GameSettingAI.HARD;
        isSettingToggles = false;
    }

    private void ChangeTechResearch(GameSettingTechResearch gameSettingTechResearch) {
        sandboxGameSettings.techResearchSetting = gameSettingTechResearch;
    }

    private void RefreshTechResearch() {
        isSettingToggles = true;
        techResearchNoneTgl.isOn = sandboxGameSettings.techResearchSetting == GameSettingTechResearch.NONE;
        techResearchAllTgl.isOn = sandboxGameSettings.techResearchSetting == GameSettingTechResearch.ALL;
        isSettingToggles = false;
    }

    private void ChangeFogOfWar(GameSettingFogOfWar newFogOfWarSetting) {
        sandboxGameSettings.fogOfWarSetting = newFogOfWarSetting;
    }

    private void RefreshFogOfWar() {
        isSettingToggles = true;
        fogOfWarOnTgl.isOn = sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.ON;
        fogOfWarOffTgl.isOn = sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.OFF;
        isSettingToggles = false;
    }

    /// <summary>
    /// Core scenarios ask the scenario manager by id. Any other type counts as military when its
    /// loaded scenario has more than one player.
    /// </summary>
    private bool IsMilitary() {
        if (sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core) {
            return ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(sandboxGameSettings.scenarioId);
        } else {
            return sandboxGameSettings.loadedScenario.scenarioData.players.Count > 1;
        }
    }

    private void RefreshTerritoryEnabled() {
        // Example: NORMAL AI in a two-player user scenario forces territory to DEFAULT, shows that
        // on the toggles, and makes both territory toggles non-interactable. Switching AI back to
        // OFF makes them interactable again and leaves territory at DEFAULT.
        if (IsMilitary() && sandboxGameSettings.aiSetting != GameSettingAI.OFF) {
            ChangeTerritory(GameSettingTerritory.DEFAULT);
            RefreshTerritory();
            territoryOnTgl.interactable = territoryOffTgl.interactable = false;
        } else {
            territoryOnTgl.interactable = territoryOffTgl.interactable = true;
        }
    }

    private void ChangeTerritory(GameSettingTerritory newTerritorySetting) {
        sandboxGameSettings.territorySetting = newTerritorySetting;
        if (newTerritorySetting == GameSettingTerritory.OFF) {
            // Only the fog-off toggle is set here, outside the guard. This method does not write
            // fogOfWarSetting, so the fog setting changes through that toggle's value-changed
            // callback.
            fogOfWarOffTgl.isOn = true;
        }

        // Fog of war can be switched on only while territory is DEFAULT; with territory OFF the
        // fog-on toggle is disabled.
        fogOfWarOnTgl.interactable = sandboxGameSettings.territorySetting == GameSettingTerritory.DEFAULT;
    }

    private void RefreshTerritory() {
        isSettingToggles = true;
        territoryOnTgl.isOn = sandboxGameSettings.territorySetting == GameSettingTerritory.DEFAULT;
        territoryOffTgl.isOn = sandboxGameSettings.territorySetting == GameSettingTerritory.OFF;
        isSettingToggles = false;

        // Applies the same fog-on rule as ChangeTerritory when the toggles are rebuilt from the
        // stored settings.
        fogOfWarOnTgl.interactable = sandboxGameSettings.territorySetting == GameSettingTerritory.DEFAULT;
    }

    private void ChangeMarket(GameSettingMarket newMarketSetting) {
        sandboxGameSettings.marketSetting = newMarketSetting;
        // Whenever the market changes, this works out again whether the unlimited space ports
        // toggles can be used.
        RefreshUnlimitedSpacePortsAvailable();
    }

    private void RefreshMarket() {
        isSettingToggles = true;
        marketOnTgl.isOn = sandboxGameSettings.marketSetting == GameSettingMarket.ON;
        marketOffTgl.isOn = sandboxGameSettings.marketSetting == GameSettingMarket.OFF;
        isSettingToggles = false;

        RefreshUnlimitedSpacePortsAvailable();
    }

    private void RefreshUnlimitedSpacePortsAvailable() {
        // The two space ports toggles and their three labels are usable and white only with the
        // market ON. Otherwise they are disabled and drawn in disabledLabelCol.
        unlimitedSpacePortsOnTgl.interactable = unlimitedSpacePortsOffTgl.interactable = sandboxGameSettings.marketSetting == GameSettingMarket.ON;
        unlimitedSpacePortsLbl.color = unlimitedSpacePortsToggleOnLbl.color = unlimitedSpacePortsToggleOffLbl.color = sandboxGameSettings.marketSetting == GameSettingMarket.ON ? Color.white : disabledLabelCol;
        // With the market off, both toggles are cleared without the guard. The callbacks this
        // raises carry false, which the Click handlers ignore, so unlimitedSpacePortsSetting keeps
        // its value. When the market is switched back on, RefreshUnlimitedSpacePorts shows that
        // kept value again.
        if (sandboxGameSettings.marketSetting == GameSettingMarket.OFF) {
            unlimitedSpacePortsOnTgl.isOn = false;
            unlimitedSpacePortsOffTgl.isOn = false;
        } else {
            RefreshUnlimitedSpacePorts();
        }
    }

    private void ChangeFreeConstruction(GameSettingFreeConstruction newFreeConstructionSetting) {
        sandboxGameSettings.freeConstructionSetting = newFreeConstructionSetting;
    }

    private void RefreshFreeConstruction() {
        isSettingToggles = true;
        freeConstructionOnTgl.isOn = sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.ON;
        freeConstructionOffTgl.isOn = sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.OFF;
        isSettingToggles = false;
    }

    private void ChangeFreeLandRoutes(GameSettingFreeLandRoutes newFreeLandRoutesSetting) {
        sandboxGameSettings.freeLandRoutesSetting = newFreeLandRoutesSetting;
    }

    private void RefreshFreeLandRoutes() {
        isSettingToggles = true;
        freeLandRoutesOnTgl.isOn = sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.ON;
        freeLandRoutesOffTgl.isOn = sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.OFF;
        isSettingToggles = false;
    }

    private void ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts newUnlimitedSpacePortsSetting) {
        sandboxGameSettings.unlimitedSpacePortsSetting = newUnlimitedSpacePortsSetting;
    }

    private void RefreshUnlimitedSpacePorts() {
        // Returns early while the market is off, so the cleared and disabled toggles are not
        // turned back on.
        if (sandboxGameSettings.marketSetting == GameSettingMarket.OFF) {
            return;
        }

        isSettingToggles = true;
        unlimitedSpacePortsOnTgl.isOn = sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.ON;
        unlimitedSpacePortsOffTgl.isOn = sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.OFF;
        isSettingToggles = false;
    }

    private void ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments newUnlimitedMonumentsSetting) {
        sandboxGameSettings.unlimitedMonumentsSetting = newUnlimitedMonumentsSetting;
    }

    private void RefreshUnlimitedMonuments() {
        isSettingToggles = true;
        unlimitedMonumentsOnTgl.isOn = sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.ON;
        unlimitedMonumentsOffTgl.isOn = sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.OFF;
        isSettingToggles = false;
    }

    private void ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail newUnrestrictedElevatedRailSetting) {
        sandboxGameSettings.unrestrictedElevatedRail = newUnrestrictedElevatedRailSetting;
    }

    private void RefreshUnrestrictedElevatedRail() {
        isSettingToggles = true;
        unrestrictedElevatedRailOnTgl.isOn = sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.ON;
        unrestrictedElevatedRailOffTgl.isOn = sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.OFF;
        isSettingToggles = false;
    }

    private void ChangeFreeResourceCreation(GameSettingFreeResourceCreation newFreeResourceCreationSetting) {
        sandboxGameSettings.freeResourceCreation = newFreeResourceCreationSetting;
    }

    private void RefreshFreeResourceCreation() {
        isSettingToggles = true;
        freeResourceCreationOnTgl.isOn = sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.ON;
        freeResourceCreationOffTgl.isOn = sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.OFF;
        isSettingToggles = false;
    }


    public void ClickClose() {
        DoBack();
    }

    /// <summary>
    /// Every Click handler follows this pattern: ignore calls raised while a Refresh method runs,
    /// and act only when the toggle turns on, so a toggle being switched off changes nothing.
    /// </summary>
    public void ClickAIOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeAI(GameSettingAI.OFF);
        }
    }

    public void ClickAICasual(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeAI(GameSettingAI.CASUAL);
        }
    }

    public void ClickAINormal(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeAI(GameSettingAI.NORMAL);
        }
    }

    public void ClickAIHard(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeAI(GameSettingAI.HARD);
        }
    }

    public void ClickTechResearchNone(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeTechResearch(GameSettingTechResearch.NONE);
        }
    }

    public void ClickTechResearchAll(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeTechResearch(GameSettingTechResearch.ALL);
        }
    }

    public void ClickFogOfWarOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFogOfWar(GameSettingFogOfWar.ON);
        }
    }

    public void ClickFogOfWarOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFogOfWar(GameSettingFogOfWar.OFF);
        }
    }

    /// <summary>
    /// Choosing territory through its toggles also updates the fog-on rule, and choosing OFF forces
    /// fog of war off.
    /// </summary>
    public void ClickTerritoryOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeTerritory(GameSettingTerritory.DEFAULT);
        }
    }

    public void ClickTerritoryOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeTerritory(GameSettingTerritory.OFF);
        }
    }

    /// <summary>
    /// Choosing a market value also updates whether the space ports toggles are usable.
    /// </summary>
    public void ClickMarketOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeMarket(GameSettingMarket.ON);
        }
    }

    public void ClickMarketOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeMarket(GameSettingMarket.OFF);
        }
    }

    public void ClickFreeConstructionOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFreeConstruction(GameSettingFreeConstruction.ON);
        }
    }

    public void ClickFreeConstructionOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFreeConstruction(GameSettingFreeConstruction.OFF);
        }
    }

    public void ClickFreeLandRoutesOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFreeLandRoutes(GameSettingFreeLandRoutes.ON);
        }
    }

    public void ClickFreeLandRoutesOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFreeLandRoutes(GameSettingFreeLandRoutes.OFF);
        }
    }

    public void ClickUnlimitedSpacePortsOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts.ON);
        }
    }

    public void ClickUnlimitedSpacePortsOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts.OFF);
        }
    }

    public void ClickUnlimitedMonumentsOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments.ON);
        }
    }

    public void ClickUnlimitedMonumentsOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments.OFF);
        }
    }

    public void ClickUnrestrictedElevatedRailOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail.ON);
        }
    }

    public void ClickUnrestrictedElevatedRailOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail.OFF);
        }
    }

    public void ClickFreeResourceCreationOn(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFreeResourceCreation(GameSettingFreeResourceCreation.ON);
        }
    }

    public void ClickFreeResourceCreationOff(bool isOn) {
        if (isSettingToggles) {
            return;
        }

        if (isOn) {
            ChangeFreeResourceCreation(GameSettingFreeResourceCreation.OFF);
        }
    }

    public void ClickPlay() {
        PlayGame();
    }

    /// <summary>
    /// Opens the DLC window as an overlay on top of this one.
    /// </summary>
    public void ClickDLC1StoreLink() {
        WindowManager.instance.OpenWindowOverlay<DLC1Window>();
    }
}
