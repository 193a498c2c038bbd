/*
 * Lets the player set up and start a sandbox game. On open it takes the current user's sandbox
 * settings and loads the chosen scenario by its type if none is loaded yet. It then copies every
 * setting into pairs of toggles. Each Click handler writes the chosen value back into that
 * settings object, and some changes spread: an AI choice can lock Territory in a military
 * scenario, Territory OFF forces fog of war off, and Market OFF disables the unlimited space ports
 * toggles. The isSettingToggles flag makes the handlers ignore toggle events raised while the code
 * itself is setting toggles. Play saves the user, registers a close callback that starts the
 * sandbox, and then closes the window.
 */
using System.Collections;
using System.IO;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;
using TMPro;

public class PlaySandboxWindow : ProjectRomeWindow
{
    [Header("Map Selection")]
    public MapTypeIconUI mapTypeIconUI;
    public TextMeshProUGUI scenarioIdLbl;
    public TextMeshProUGUI scenarioMsgLbl;

    [Header("DLC Enabled")]
    public GameObject dlcEnabledGrp;
    public Toggle dlcEnabledOnTgl;
    public GameObject dlcEnabledOnLockedGrp;
    public Toggle dlcEnabledOffTgl;
    public GameObject dlcLockedGrp;

    [Header("Active Mod Selection")]
    public GameObject activeModsGrp;
    public TextMeshProUGUI activeModCountLbl;

    [Header("Player Colour")]
    public GameObject colourGrp;
    public Toggle colourBlueTgl;
    public Toggle colourRedTgl;
    public Toggle colourGreenTgl;
    public Toggle colourPurpleTgl;
    public Toggle colourPinkTgl;
    public Toggle colourYellowTgl;
    public Toggle colourOrangeTgl;
    public Toggle colourBrownTgl;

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

    [Header("Play")]
    public Button playBtn;

    /// <summary>
    /// Label colour for the unlimited space ports texts while the market is off; they are white
    /// while it is on.
    /// </summary>
    public Color disabledLabelCol;

    #region Shared Data

    /// <summary>
    /// The settings being edited, read from the current user in ProcessOpen. Every Change method
    /// writes into it and every Refresh method reads from it; it is also handed to the scenario
    /// chooser and to the game start.
    /// </summary>
    private SandboxGameSettings sandboxGameSettings;

    /// <summary>
    /// Starts true so toggle events raised while the window is built are ignored. Each Refresh
    /// method sets it true around its own toggle writes and false afterwards, so it is already
    /// false after the first refresh in ProcessOpen; OnOpenComplete clears it again.
    /// </summary>
    private bool isSettingToggles = true;

    #endregion


    protected override void Enable()
    {
        base.Enable();
        // Paired with the removal in Disable, so installation changes refresh the DLC groups only
        // while this window is enabled.
        ProjectRomeUser.onInstallationsChanged += ProjectRomeUserOnonInstallationsChanged;
    }

    protected override void Disable()
    {
        base.Disable();
        ProjectRomeUser.onInstallationsChanged -= ProjectRomeUserOnonInstallationsChanged;
    }

    /// <summary>
    /// Updates only the visibility of the DLC groups; the DLC toggles keep their values.
    /// </summary>
    private void ProjectRomeUserOnonInstallationsChanged()
    {
        RefreshDLC1();
    }



    /// <summary>
    /// Shared by the right-click and the close button; it opens the main menu in place of this
    /// window.
    /// </summary>
    void DoBack()
    {
        WindowManager.instance.OpenWindow<MainMenuWindow>();
    }


    protected override void OnRightClick()
    {
        DoBack();
    }



    /// <summary>
    /// This method has no yield, so its whole body runs as soon as it is called, before the base
    /// enumerator it returns is iterated. Every refresh below therefore finishes before the base
    /// opening steps run.
    /// </summary>
    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // Runs before the settings are read, so the mod count shown by RefreshMods reflects the
        // verified selection.
        ProjectRomeUser.me.VerifyLastSelectedMods();

        this.sandboxGameSettings = ProjectRomeUser.me.sandboxGameSettings;

        // The scenario is loaded only when none is loaded yet, and the method depends on the type.
        // Any other type, such as a generated map, leaves loadedScenario null, and RefreshScenario
        // then falls back to mapGenerationSettings.
        if (this.sandboxGameSettings.loadedScenario == null && this.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.User)
        {
            this.sandboxGameSettings.scenarioRootDirectory = "";
            this.sandboxGameSettings.loadedScenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(this.sandboxGameSettings.scenarioGameType, this.sandboxGameSettings.scenarioFilename, "");
        }
        else if (this.sandboxGameSettings.loadedScenario == null && this.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Workshop)
        {
            this.sandboxGameSettings.scenarioRootDirectory = "";

            // The workshop file record supplies the root directory passed to the loader; the
            // stored scenarioRootDirectory is reset to empty just above.
            ScenarioFile scenarioFile = ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFile(this.sandboxGameSettings.scenarioFilename);
            this.sandboxGameSettings.loadedScenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(this.sandboxGameSettings.scenarioGameType, this.sandboxGameSettings.scenarioFilename, scenarioFile.rootDirectory);
        }
        else if (this.sandboxGameSettings.loadedScenario == null && this.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core)
        {
            // Core scenarios are loaded by scenarioId, not by file name.
            this.sandboxGameSettings.loadedScenario = ResourceSingleton<ScenarioManager>.Instance.LoadCoreScenarioGame(this.sandboxGameSettings.scenarioId);
        }

        // Group visibility is set before RefreshAll fills the toggles inside those groups.
        RefreshDLC1();
        RefreshAll();

        var res = base.ProcessOpen(parameters);

        return res;
    }


    /// <summary>
    /// Clears the flag after the base open finishes, so from here on the player's toggle clicks
    /// write into the settings.
    /// </summary>
    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();

        isSettingToggles = false;
    }

    public override void FinaliseDestroy()
    {
        // Writes PlayerPrefs to disk before the window is torn down.
        PlayerPrefs.Save();

        base.FinaliseDestroy();
    }

    /// <summary>
    /// When DLC1 is not active in the project settings, both groups are hidden. Otherwise exactly
    /// one is shown: the enable group if the user owns the DLC, or the locked group if not.
    /// </summary>
    void RefreshDLC1()
    {
        dlcEnabledGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && ProjectRomeUser.me.HasDLC1());
        dlcLockedGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.IsDLC1Active() && !ProjectRomeUser.me.HasDLC1());
    }


    /// <summary>
    /// The user is saved first. The game itself starts in the close callback, which runs when
    /// CloseSelf finishes closing the window, not at the moment Play is clicked.
    /// </summary>
    void PlayGame()
    {
        ProjectRomeUser.me.Save();

        Debug.LogFormat("   ProjectRomeUser.me.sandboxGameSettings.territorySetting: {0}", ProjectRomeUser.me.sandboxGameSettings.territorySetting);

        SetCloseFunc
        (
            delegate
            {
                // A loaded scenario starts from its file name, root directory, type and workshop
                // id. Otherwise, including the case where only map generation settings exist, the
                // game starts from scenarioId as a Core type with 0 as the last argument.
                if (this.sandboxGameSettings.loadedScenario != null)
                {
                    CoreManager.instance.PlaySandbox
                    (
                        this.sandboxGameSettings.loadedScenario.scenarioFile.filename,
                        this.sandboxGameSettings.loadedScenario.scenarioFile.rootDirectory,
                        this.sandboxGameSettings.loadedScenario.type,
                        this.sandboxGameSettings,
                        this.sandboxGameSettings.loadedScenario.workshopPublishedFileId
                    );
                }
                else
                {
                    CoreManager.instance.PlaySandbox
                    (
                        this.sandboxGameSettings.scenarioId,
                        ScenarioGame.Type.Core,
                        this.sandboxGameSettings,
                        0
                    );
                }
            }
        );

        CloseSelf();
    }


    /// <summary>
    /// OnScenarioChanged runs first because it may force Territory to DEFAULT and set the toggles'
    /// interactable states before the later refreshes. RefreshMarket already refreshes the
    /// unlimited space ports when the market is on. The explicit RefreshUnlimitedSpacePorts call
    /// after it returns early when the market is off, so both toggles stay cleared.
    /// </summary>
    void RefreshAll()
    {
        OnScenarioChanged();

        RefreshDLC1Enabled();
        RefreshMods();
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
    /// Hides the scenario message label and shows the AI group only for military scenarios. It then
    /// re-applies the Territory lock, which depends on both the scenario and the AI setting.
    /// </summary>
    void OnScenarioChanged()
    {
        RefreshScenario();

        scenarioMsgLbl.gameObject.SetActive(false);

        // AI
        if (IsMilitary())
        {
            this.aiGrp.SetActive(true);
        }
        else
        {
            this.aiGrp.SetActive(false);
        }

        RefreshTerritoryEnabled();
    }


    /// <summary>
    /// A Core scenario asks the scenario manager by id. Any other type counts the players in the
    /// loaded data: 2 or more gives true and 1 gives false. With nothing loaded, for example a
    /// generated map, the result is false.
    /// </summary>
    bool IsMilitary()
    {
        if (this.sandboxGameSettings.scenarioGameType == ScenarioGame.Type.Core)
        {
            return ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(this.sandboxGameSettings.scenarioId);
        }
        else
        {
            return this.sandboxGameSettings.loadedScenario != null && this.sandboxGameSettings.loadedScenario.scenarioData.players.Count > 1;
        }
    }


    void RefreshScenario()
    {
        // When there is neither a loaded scenario nor map generation settings, the icon and the
        // label keep their previous contents.
        if (this.sandboxGameSettings.loadedScenario != null)
        {
            mapTypeIconUI.Init(this.sandboxGameSettings.loadedScenario.type);

            if (this.sandboxGameSettings.loadedScenario.type.IsCore())
            {
                mapTypeIconUI.Init(this.sandboxGameSettings.loadedScenario.type);
                // Builds the translated word for the "Mission" key, the scenario's number and its
                // lexicon name, for example "Mission 3 - " followed by the name.
                scenarioIdLbl.text = ReusableData.FormatString("{0} {1} - {2}", LocalizationManager.GetTranslation("Mission"), ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(this.sandboxGameSettings.scenarioId), Lexicon.GetName(this.sandboxGameSettings.scenarioId));
            }
            else
            {
                // Other types show the bare file name, so "maps/harbour.scn" is shown as
                // "harbour".
                scenarioIdLbl.text = Path.GetFileNameWithoutExtension(this.sandboxGameSettings.scenarioFilename);
            }
        }
        else if (this.sandboxGameSettings.mapGenerationSettings != null)
        {
            mapTypeIconUI.Init(ScenarioGame.Type.Random);
            this.scenarioIdLbl.text = LocalizationManager.GetTranslation("RandomMap");
        }
    }


    /// <summary>
    /// Only stores the value; the DLC toggles are not refreshed here.
    /// </summary>
    void ChangeDLC1Enabled(GameSettingDLC1Enabled newDlc1EnabledSetting)
    {
        this.sandboxGameSettings.dlc1EnabledSetting = newDlc1EnabledSetting;
    }

    /// <summary>
    /// If the loaded scenario has DLC1 enabled, the toggles are forced to on and locked, and the
    /// lock group is shown. The stored dlc1EnabledSetting is left unchanged in that case. With no
    /// scenario, or with DLC1 off in the scenario, both toggles are interactive and mirror the
    /// stored setting.
    /// </summary>
    void RefreshDLC1Enabled()
    {
        isSettingToggles = true;

        bool isOn = false;
        if (this.sandboxGameSettings.loadedScenario != null)
        {
            isOn = this.sandboxGameSettings.loadedScenario.scenarioData.isDLC1Enabled;
        }

        this.dlcEnabledOnLockedGrp.SetActive(isOn);

        this.dlcEnabledOnTgl.interactable = !isOn;
        this.dlcEnabledOffTgl.interactable = !isOn;
        if (isOn)
        {
            // SetIsOnWithoutNotify changes the toggle without raising its change event, so no
            // Click handler runs even apart from the flag.
            this.dlcEnabledOnTgl.SetIsOnWithoutNotify(isOn);
            this.dlcEnabledOffTgl.SetIsOnWithoutNotify(!isOn);
        }
        else
        {
            this.dlcEnabledOnTgl.SetIsOnWithoutNotify(this.sandboxGameSettings.dlc1EnabledSetting == GameSettingDLC1Enabled.ON);
            this.dlcEnabledOffTgl.SetIsOnWithoutNotify(this.sandboxGameSettings.dlc1EnabledSetting == GameSettingDLC1Enabled.OFF);
        }

        isSettingToggles = false;
    }

    /// <summary>
    /// The AI choice is stored first, because RefreshTerritoryEnabled reads it to decide whether
    /// Territory must be locked.
    /// </summary>
    void ChangeAI(GameSettingAI gameSettingAI)
    {
        this.sandboxGameSettings.aiSetting = gameSettingAI;

        RefreshTerritoryEnabled();
    }

    /// <summary>
    /// Each toggle is on only when it matches the stored value, so a valid value turns on exactly
    /// one of the four. Assigning isOn raises change events, which is why the flag is set around
    /// these writes.
    /// </summary>
    void RefreshAI()
    {
        isSettingToggles = true;

        aiOffTgl.isOn = this.sandboxGameSettings.aiSetting == GameSettingAI.OFF;
        aiCasualTgl.isOn = this.sandboxGameSettings.aiSetting == GameSettingAI.CASUAL;
        aiNormalTgl.isOn = this.sandboxGameSettings.aiSetting == GameSettingAI.NORMAL;
        aiHardTgl.isOn = this.sandboxGameSettings.aiSetting == GameSettingAI.HARD;

        isSettingToggles = false;
    }

    void RefreshMods()
    {
        // Shows the number of selected mods in brackets; three selected mod ids give "(3)".
        this.activeModCountLbl.text = ReusableData.FormatString("({0})", ProjectRomeUser.me.GetLastSelectedModIds().Count.ToString());
    }

    void ChangeTechResearch(GameSettingTechResearch gameSettingTechResearch)
    {
        this.sandboxGameSettings.techResearchSetting = gameSettingTechResearch;
    }

    void RefreshTechResearch()
    {
        isSettingToggles = true;

        techResearchNoneTgl.isOn = this.sandboxGameSettings.techResearchSetting == GameSettingTechResearch.NONE;
        techResearchAllTgl.isOn = this.sandboxGameSettings.techResearchSetting == GameSettingTechResearch.ALL;

        isSettingToggles = false;
    }


    void ChangeFogOfWar(GameSettingFogOfWar newFogOfWarSetting)
    {
        this.sandboxGameSettings.fogOfWarSetting = newFogOfWarSetting;
    }

    void RefreshFogOfWar()
    {
        isSettingToggles = true;

        fogOfWarOnTgl.isOn = this.sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.ON;
        fogOfWarOffTgl.isOn = this.sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.OFF;

        isSettingToggles = false;
    }


    /// <summary>
    /// Military scenarios with AI disable the Territory setting.
    /// </summary>
    void RefreshTerritoryEnabled()
    {
        if (IsMilitary())
        {
            // With AI on in a military scenario, Territory is forced back to DEFAULT, its toggles
            // are re-synced and both are disabled. Turning AI off only re-enables them; the
            // earlier Territory choice is not restored.
            if (this.sandboxGameSettings.aiSetting != GameSettingAI.OFF)
            {
                ChangeTerritory(GameSettingTerritory.DEFAULT);
                RefreshTerritory();

                this.territoryOnTgl.interactable = this.territoryOffTgl.interactable = false;
            }
            else
            {
                this.territoryOnTgl.interactable = this.territoryOffTgl.interactable = true;
            }
        }
        else
        {
            this.territoryOnTgl.interactable = this.territoryOffTgl.interactable = true;
        }
    }

    /// <summary>
    /// Stores the value and keeps fog of war consistent with it. Fog-on can be chosen only while
    /// Territory is DEFAULT.
    /// </summary>
    void ChangeTerritory(GameSettingTerritory newTerritorySetting)
    {
        this.sandboxGameSettings.territorySetting = newTerritorySetting;

        if (newTerritorySetting == GameSettingTerritory.OFF)
        {
            // This is a plain isOn assignment, so it raises the fog-off toggle's change event.
            // Switching Territory back to DEFAULT re-enables fog-on but leaves fog off selected.
            fogOfWarOffTgl.isOn = true;
        }

        this.fogOfWarOnTgl.interactable = this.sandboxGameSettings.territorySetting == GameSettingTerritory.DEFAULT;
    }

    void RefreshTerritory()
    {
        isSettingToggles = true;

        territoryOnTgl.isOn = this.sandboxGameSettings.territorySetting == GameSettingTerritory.DEFAULT;
        territoryOffTgl.isOn = this.sandboxGameSettings.territorySetting == GameSettingTerritory.OFF;

        isSettingToggles = false;

        // Placed after the flag is cleared because it only changes interactability, not toggle
        // values. It repeats the rule from ChangeTerritory for values that were loaded rather than
        // clicked.
        this.fogOfWarOnTgl.interactable = this.sandboxGameSettings.territorySetting == GameSettingTerritory.DEFAULT;
    }


    void ChangeMarket(GameSettingMarket newMarketSetting)
    {
        // Stores the value before RefreshUnlimitedSpacePortsAvailable reads it to enable or
        // disable the space port controls.
        this.sandboxGameSettings.marketSetting = newMarketSetting;

        RefreshUnlimitedSpacePortsAvailable();
    }

    void RefreshMarket()
    {
        isSettingToggles = true;

        marketOnTgl.isOn = this.sandboxGameSettings.marketSetting == GameSettingMarket.ON;
        marketOffTgl.isOn = this.sandboxGameSettings.marketSetting == GameSettingMarket.OFF;

        isSettingToggles = false;

        RefreshUnlimitedSpacePortsAvailable();
    }

    /// <summary>
    /// With the market ON, the space port toggles are interactive and their three labels are white,
    /// and the toggles are re-synced from the stored value. With the market OFF, the toggles are
    /// disabled, the labels take disabledLabelCol, and both toggles are cleared.
    /// </summary>
    void RefreshUnlimitedSpacePortsAvailable()
    {
        unlimitedSpacePortsOnTgl.interactable = unlimitedSpacePortsOffTgl.interactable = this.sandboxGameSettings.marketSetting == GameSettingMarket.ON;
        this.unlimitedSpacePortsLbl.color = unlimitedSpacePortsToggleOnLbl.color = unlimitedSpacePortsToggleOffLbl.color = this.sandboxGameSettings.marketSetting == GameSettingMarket.ON ? Color.white : this.disabledLabelCol;

        if (this.sandboxGameSettings.marketSetting == GameSettingMarket.OFF)
        {
            // Only the toggles are cleared; unlimitedSpacePortsSetting is kept, so turning the
            // market back on restores the earlier choice. The events these writes raise carry
            // false, which every Click handler ignores.
            unlimitedSpacePortsOnTgl.isOn = false;
            unlimitedSpacePortsOffTgl.isOn = false;
        }
        else
        {
            RefreshUnlimitedSpacePorts();
        }
    }


    void ChangeFreeConstruction(GameSettingFreeConstruction newFreeConstructionSetting)
    {
        this.sandboxGameSettings.freeConstructionSetting = newFreeConstructionSetting;
    }

    void RefreshFreeConstruction()
    {
        isSettingToggles = true;

        freeConstructionOnTgl.isOn = this.sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.ON;
        freeConstructionOffTgl.isOn = this.sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.OFF;

        isSettingToggles = false;
    }


    void ChangeFreeLandRoutes(GameSettingFreeLandRoutes newFreeLandRoutesSetting)
    {
        this.sandboxGameSettings.freeLandRoutesSetting = newFreeLandRoutesSetting;
    }

    void RefreshFreeLandRoutes()
    {
        isSettingToggles = true;

        freeLandRoutesOnTgl.isOn = this.sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.ON;
        freeLandRoutesOffTgl.isOn = this.sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.OFF;

        isSettingToggles = false;
    }


    void ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts newUnlimitedSpacePortsSetting)
    {
        this.sandboxGameSettings.unlimitedSpacePortsSetting = newUnlimitedSpacePortsSetting;
    }

    void RefreshUnlimitedSpacePorts()
    {
        // While the market is off, this keeps both toggles cleared as set by
        // RefreshUnlimitedSpacePortsAvailable, instead of showing the stored value.
        if (this.sandboxGameSettings.marketSetting == GameSettingMarket.OFF)
        {
            return;
        }

        isSettingToggles = true;

        unlimitedSpacePortsOnTgl.isOn = this.sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.ON;
        unlimitedSpacePortsOffTgl.isOn = this.sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.OFF;

        isSettingToggles = false;
    }


    void ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments newUnlimitedMonumentsSetting)
    {
        this.sandboxGameSettings.unlimitedMonumentsSetting = newUnlimitedMonumentsSetting;
    }

    void RefreshUnlimitedMonuments()
    {
        isSettingToggles = true;

        unlimitedMonumentsOnTgl.isOn = this.sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.ON;
        unlimitedMonumentsOffTgl.isOn = this.sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.OFF;

        isSettingToggles = false;
    }


    void ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail newUnrestrictedElevatedRailSetting)
    {
        this.sandboxGameSettings.unrestrictedElevatedRail = newUnrestrictedElevatedRailSetting;
    }

    void RefreshUnrestrictedElevatedRail()
    {
        isSettingToggles = true;

        unrestrictedElevatedRailOnTgl.isOn = this.sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.ON;
        unrestrictedElevatedRailOffTgl.isOn = this.sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.OFF;

        isSettingToggles = false;
    }


    void ChangeFreeResourceCreation(GameSettingFreeResourceCreation newFreeResourceCreationSetting)
    {
        this.sandboxGameSettings.freeResourceCreation = newFreeResourceCreationSetting;
    }

    void RefreshFreeResourceCreation()
    {
        isSettingToggles = true;

        freeResourceCreationOnTgl.isOn = this.sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.ON;
        freeResourceCreationOffTgl.isOn = this.sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.OFF;

        isSettingToggles = false;
    }


    /// <summary>
    /// The chooser receives this window's settings object, so the scenario it picks is written into
    /// the same settings this window edits.
    /// </summary>
    void DoChooseScenario()
    {
        WindowManager.instance.OpenWindow<PlaySandboxChooseScenarioWindow>
        (
            new PlaySandboxChooseScenarioWindowParams()
            {
                sandboxGameSettings = this.sandboxGameSettings
            }
        );
    }


    #region Button Handlers
    /// <summary>
    /// Does the same as a right-click: it returns to the main menu.
    /// </summary>
    public void ClickClose()
    {
        DoBack();
    }

    public void ClickChooseScenario()
    {
        DoChooseScenario();
    }


    /// <summary>
    /// Every Click handler below follows the same pattern. It returns while the code itself is
    /// setting toggles, and it acts only on true. A toggle being switched off therefore never
    /// writes a value; the toggle being switched on does.
    /// </summary>
    public void ClickDLCEnabledOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeDLC1Enabled(GameSettingDLC1Enabled.ON);
        }
    }

    public void ClickDLCEnabledOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeDLC1Enabled(GameSettingDLC1Enabled.OFF);
        }
    }


    /// <summary>
    /// Opens the mod browser as an overlay on top of this window. Its close callback refreshes only
    /// the mod count label.
    /// </summary>
    public void ClickChooseMods()
    {
        WindowManager.instance.OpenWindowOverlay<ModBrowserWindow>
        (
            new ModBrowserWindow.ModBrowserWindowParams()
            {
                sourceType = ModBrowserWindow.SourceType.Sandbox,
                pageMode = ModBrowserWindow.PageMode.ChooseActive,

                closeFunc = delegate
                {
                    RefreshMods();
                }
            }
        );
    }


    /// <summary>
    /// Going through ChangeAI also re-checks the Territory lock, so choosing any AI level in a
    /// military scenario can force Territory to DEFAULT.
    /// </summary>
    public void ClickAIOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeAI(GameSettingAI.OFF);
        }
    }

    public void ClickAICasual(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeAI(GameSettingAI.CASUAL);
        }
    }

    public void ClickAINormal(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeAI(GameSettingAI.NORMAL);
        }
    }

    public void ClickAIHard(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeAI(GameSettingAI.HARD);
        }
    }


    public void ClickTechResearchNone(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeTechResearch(GameSettingTechResearch.NONE);
        }
    }

    public void ClickTechResearchAll(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeTechResearch(GameSettingTechResearch.ALL);
        }
    }

    public void ClickFogOfWarOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFogOfWar(GameSettingFogOfWar.ON);
        }
    }

    public void ClickFogOfWarOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFogOfWar(GameSettingFogOfWar.OFF);
        }
    }

    public void ClickTerritoryOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        // Through ChangeTerritory, choosing DEFAULT makes the fog-on toggle interactive again.
        if (isOn)
        {
            ChangeTerritory(GameSettingTerritory.DEFAULT);
        }
    }

    public void ClickTerritoryOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        // Through ChangeTerritory, choosing OFF also switches fog of war to off and disables
        // fog-on.
        if (isOn)
        {
            ChangeTerritory(GameSettingTerritory.OFF);
        }
    }

    public void ClickMarketOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        // Through ChangeMarket, this enables the space port toggles and restores their stored
        // value.
        if (isOn)
        {
            ChangeMarket(GameSettingMarket.ON);
        }
    }

    public void ClickMarketOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        // Through ChangeMarket, this disables and clears the space port toggles but keeps their
        // stored value.
        if (isOn)
        {
            ChangeMarket(GameSettingMarket.OFF);
        }
    }


    public void ClickFreeConstructionOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFreeConstruction(GameSettingFreeConstruction.ON);
        }
    }

    public void ClickFreeConstructionOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFreeConstruction(GameSettingFreeConstruction.OFF);
        }
    }


    public void ClickFreeLandRoutesOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFreeLandRoutes(GameSettingFreeLandRoutes.ON);
        }
    }

    public void ClickFreeLandRoutesOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFreeLandRoutes(GameSettingFreeLandRoutes.OFF);
        }
    }


    public void ClickUnlimitedSpacePortsOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts.ON);
        }
    }

    public void ClickUnlimitedSpacePortsOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeUnlimitedSpacePorts(GameSettingUnlimitedSpacePorts.OFF);
        }
    }


    public void ClickUnlimitedMonumentsOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments.ON);
        }
    }

    public void ClickUnlimitedMonumentsOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeUnlimitedMonuments(GameSettingUnlimitedMonuments.OFF);
        }
    }


    public void ClickUnrestrictedElevatedRailOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail.ON);
        }
    }

    public void ClickUnrestrictedElevatedRailOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeUnrestrictedElevatedRail(GameSettingUnrestrictedElevatedRail.OFF);
        }
    }


    public void ClickFreeResourceCreationOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFreeResourceCreation(GameSettingFreeResourceCreation.ON);
        }
    }

    public void ClickFreeResourceCreationOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangeFreeResourceCreation(GameSettingFreeResourceCreation.OFF);
        }
    }


    /// <summary>
    /// Saves, registers the start of the game as the close callback, and closes this window.
    /// </summary>
    public void ClickPlay()
    {
        PlayGame();
    }

    /// <summary>
    /// Opens the DLC1 window as an overlay without closing this one.
    /// </summary>
    public void ClickDLC1StoreLink()
    {
        WindowManager.instance.OpenWindowOverlay<DLC1Window>();
    }
    #endregion
}
