/*
 * Builds the host-game setup screen from the local user's multiplayer settings and lets the host
 * change scenario, mods, fog of war, time limit, victory conditions and privacy before uploading
 * the game. ProcessOpen first makes the stored scenario usable: it remaps one id, loads the
 * scenario and falls back to a core multiplayer scenario when needed. It then calls RefreshAll,
 * which draws every section. Each change handler writes to multiplayerGameSettings and then
 * redraws only the section it touched. Pooled row widgets are kept in three lists, and they are
 * returned to the pool on each redraw and when the window is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HostMultiplayerWindow : ProjectRomeWindow
{
    /// <summary>
    /// Optional open parameter. When it is supplied, isPrivate overwrites the settings' private
    /// flag on every open. When it is absent, the stored flag is kept.
    /// </summary>
    public class Param : WindowParams
    {
        public bool isPrivate;
    }

    [Header("Map Selection")]
    public MapTypeIconUI mapTypeIconUI;
    public TextMeshProUGUI scenarioIdLbl;
    public TextMeshProUGUI playerCountLbl;

    [Header("Mods")]
    public TextMeshProUGUI activeModCountLbl;
    public Transform activeModRowHolderTfm;

    [Header("Fog of War")]
    public Toggle fogOfWarOnTgl;
    public Toggle fogOfWarOffTgl;

    [Header("Time Limit")]
    public TextMeshProUGUI currentTimeLimitLbl;
    public Button decreaseTimeLimitBtn;
    public Button increaseTimeLimitBtn;

    [Header("Victory Conditions")]
    public Transform victoryConditionRowHolderTfm;
    public GameObject emptyVictoryConditionsGrp;

    [Header("Private Game")]
    public GameObject privatePrivateGrp;
    public GameObject privatePublicGrp;
    public Toggle privateOnTgl;
    public Toggle privateOffTgl;
    public GameObject privatePasswordGrp;
    public TextMeshProUGUI privatePasswordValueLbl;

    [Header("Buttons")]
    public Button hostBtn;
    public GameObject hostGameErrorGrp;
    public TextMeshProUGUI hostGameErrorLbl;
    public Color disabledLabelCol;


    /// <summary>
    /// Set to true only while RefreshFogOfWar or RefreshPrivate pushes values into toggles. Every
    /// change and click handler returns early while it is set, so these programmatic updates are
    /// not read back as user choices.
    /// </summary>
    private bool isSettingToggles = false;
    /// <summary>
    /// Fetched from the user in ProcessOpen before RefreshAll runs. Every Refresh, Draw and Change
    /// method reads or writes it, so none of them may run before the window opens.
    /// </summary>
    private MultiplayerGameSettings multiplayerGameSettings;
    /// <summary>
    /// Pooled rows currently shown. ClearVictoryConditions and ClearMods hand them back to
    /// AssetPoolManager, and nothing else removes them, so every Draw method must clear first.
    /// </summary>
    private List<HostMultiplayerVictoryConditionGroupRowUI> victoryConditionGroupRows = new List<HostMultiplayerVictoryConditionGroupRowUI>();
    private List<HostMultiplayerVictoryConditionGroupSepRowUI> victoryConditionGroupSepRows = new List<HostMultiplayerVictoryConditionGroupSepRowUI>();
    private List<HostMultiplayerActiveModRowUI> activeModRowUIs = new List<HostMultiplayerActiveModRowUI>();

    private void DoBack()
    {
        WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
    }

    protected override void OnRightClick()
    {
        DoBack();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        Param param = parameters as Param;

        // Mod ids are checked before the settings are read, so RefreshMods below counts the
        // checked list.
        ProjectRomeUser.me.VerifyLastSelectedMultiplayerMods();
        multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings;

        // A fresh password is generated on every open, so a password shown on an earlier visit is
        // replaced even if the game stays private.
        multiplayerGameSettings.privateGamePassword = MultiplayerManager.Instance.GeneratePrivatePassword();

        // A plain open passes no Param, and the private choice from the last session is kept.
        if (param != null)
        {
            multiplayerGameSettings.isPrivateGame = param.isPrivate;
        }

        // --- directly enfore core multiplayep BB scenario        
        if (multiplayerGameSettings.scenarioId == ScenarioID.SCENARIO_B)
        {
            // Type and id are changed together, so the switch below takes the core branch and
            // looks up the multiplayer variant.
            multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.Core_Multiplayer;
            multiplayerGameSettings.scenarioId = ScenarioID.SCENARIO_MP_B;
        }
        Debug.LogFormat("multiplayerGameSettings.scenarioId: {0}", multiplayerGameSettings.scenarioId);
        Debug.LogFormat("multiplayerGameSettings.scenarioGameType: {0}", multiplayerGameSettings.scenarioGameType);
        Debug.LogFormat("multiplayerGameSettings.scenarioName: {0}", multiplayerGameSettings.scenarioName);

        // Random scenarios are not loaded here, so they skip the fallback and
        // ProcessScenarioPlayers.
        if (multiplayerGameSettings.scenarioGameType != ScenarioGame.Type.Random)
        {
            ScenarioGame scenarioGame = null;
            // Any type not listed leaves scenarioGame null, which sends it to the fallback below.
            switch (multiplayerGameSettings.scenarioGameType)
            {
                case ScenarioGame.Type.Core:
                case ScenarioGame.Type.Core_Multiplayer_Coop1:
                case ScenarioGame.Type.Core_Multiplayer:
                case ScenarioGame.Type.Core_Multiplayer_DLC1:
                    scenarioGame = ScenarioManager.Instance.GetCoreScenario(multiplayerGameSettings.scenarioId);
                    break;
                case ScenarioGame.Type.User:
                    scenarioGame = ScenarioManager.Instance.LoadScenarioGame(ScenarioGame.Type.User, multiplayerGameSettings.scenarioFilename, "");
                    break;
                case ScenarioGame.Type.Workshop:
                    scenarioGame = ScenarioManager.Instance.LoadScenarioGame(ScenarioGame.Type.Workshop, multiplayerGameSettings.scenarioFilename, WorkshopManager.Instance.GetWorkshopFolder(multiplayerGameSettings.scenarioPublishedFileId));
                    break;
            }

            // The fallback runs when the scenario failed to load, or when its id is neither a core
            // multiplayer scenario nor a military one. For example, a user scenario whose file is
            // missing becomes SCENARIO_MP_B.
            if (scenarioGame == null || (!ScenarioManager.Instance.IsCoreMultiplayerScenario(multiplayerGameSettings.scenarioId) && !ScenarioManager.Instance.IsMilitaryScenario(multiplayerGameSettings.scenarioId)))
            {
                multiplayerGameSettings.scenarioId = ScenarioID.SCENARIO_MP_B;
                multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.Core_Multiplayer;
                multiplayerGameSettings.scenarioName = Lexicon.GetName(multiplayerGameSettings.scenarioId);

                // load a new scenario

                scenarioGame = ScenarioManager.Instance.GetCoreScenario(multiplayerGameSettings.scenarioId);
                // Only the plain victory list is rebuilt, as a single group holding cloned copies
                // of the scenario's NORMAL-difficulty conditions. timeLimitVictoryConditionGroups
                // is left unchanged.
                multiplayerGameSettings.victoryConditionGroups.Clear();
                multiplayerGameSettings.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
                foreach (var vc in scenarioGame.scenarioData.GetVictoryConditions(ScenarioDifficulty.NORMAL))
                {
                    multiplayerGameSettings.victoryConditionGroups[0].victoryConditionInfos.Add(vc.Clone());
                }
            }

            // scenarioGame is non-null here, either from the switch or from GetCoreScenario in the
            // fallback. The player and team specs it produces drive the player count label in
            // RefreshScenario.
            multiplayerGameSettings.ProcessScenarioPlayers(scenarioGame.scenarioData);
        }

        // Every section is drawn before the base open runs, so the window opens already filled.
        RefreshAll();

        yield return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        // Pooled rows are returned before the base teardown, so they are not destroyed along with
        // the window.
        ClearVictoryConditions();
        ClearMods();

        base.FinaliseDestroy();
    }

    #region Draw
    /// <summary>
    /// DrawVictoryConditions also sets whether the host button can be used, so every full refresh
    /// re-validates the victory conditions.
    /// </summary>
    private void RefreshAll()
    {
        RefreshScenario();
        RefreshMods();
        RefreshFogOfWar();
        DrawVictoryConditions();
        RefreshPrivate();
        RefreshTimeLimit();
    }

    private void RefreshScenario()
    {
        Debug.LogFormat("* multiplayerGameSettings.scenarioGameType: {0}", multiplayerGameSettings.scenarioGameType);
        Debug.LogFormat("* multiplayerGameSettings.scenarioId: {0}", multiplayerGameSettings.scenarioId);

        mapTypeIconUI.Init(multiplayerGameSettings.scenarioGameType);

        scenarioIdLbl.text = multiplayerGameSettings.GetScenarioName();

        // Team specs take priority over the flat player list. One team uses the solo text with
        // that team's player count. Several teams with 2 and 3 players give "2P", the localized
        // versus word, then "3P", placed into the team text. With no teams, the flat playerSpecs
        // count is used.
        if (multiplayerGameSettings.teamSpecs.Count > 0)
        {
            if (multiplayerGameSettings.teamSpecs.Count == 1)
            {
                playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), multiplayerGameSettings.teamSpecs[0].playerSpecs.Count);
            }
            else
            {
                StringBuilder playerCountSb = new StringBuilder();
                for (int i = 0; i < multiplayerGameSettings.teamSpecs.Count; i++)
                {
                    // The separator goes only between entries, because the builder is empty before
                    // the first team.
                    if (playerCountSb.Length > 0)
                    {
                        playerCountSb.AppendFormat(" {0} ", LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                    }

                    playerCountSb.AppendFormat("{0}P", multiplayerGameSettings.teamSpecs[i].playerSpecs.Count.ToString());
                }

                playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), playerCountSb.ToString());
            }
        }
        else
        {
            playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), multiplayerGameSettings.playerSpecs.Count.ToString());
        }
    }

    private void RefreshMods()
    {
        // The count comes from the id list, while DrawMods skips ids that ModManager cannot find,
        // so the number in the label can be higher than the number of rows shown.
        activeModCountLbl.text = ReusableData.FormatString("[{0}]", ProjectRomeUser.me.GetLastSelectedMultiplayerModIds().Count.ToString());
        DrawMods();
    }

    private void ClearMods()
    {
        // Walks the list backwards and releases each row, then empties the list once at the end.
        int total = activeModRowUIs.Count;
        while (total-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(activeModRowUIs[total]);
        }

        activeModRowUIs.Clear();
    }

    private void DrawMods()
    {
        ClearMods();
        List<string> modsIds = ProjectRomeUser.me.GetLastSelectedMultiplayerModIds();

        foreach (var modId in modsIds)
        {
            ModEntry modEntry = ModManager.Instance.GetMod(modId);
            if (modEntry != null)
            {
                // The entry is refreshed before a row is built from it, so the row's Init reads
                // current values.
                modEntry.RefreshAll();

                HostMultiplayerActiveModRowUI hostMultiplayerActiveModRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerActiveModRowUI>();
                hostMultiplayerActiveModRowUI.Init(modEntry, modEntry.type);
                hostMultiplayerActiveModRowUI.Activate(activeModRowHolderTfm);
                activeModRowUIs.Add(hostMultiplayerActiveModRowUI);
            }
        }
    }

    private void ClearVictoryConditions()
    {
        int total = victoryConditionGroupRows.Count;
        while (total-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupRows[total]);
        }

        victoryConditionGroupRows.Clear();

        total = victoryConditionGroupSepRows.Count;
        while (total-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupSepRows[total]);
        }

        victoryConditionGroupSepRows.Clear();
    }

    private void DrawVictoryConditions()
    {
        ClearVictoryConditions();

        // A positive time limit switches the whole section to the time-limit groups.
        // RowUIOnonRemove and RefreshHostInteractable pick a list by the same test, so all three
        // always agree on which list is shown.
        List<ScenarioVictoryConditionGroup> victoryGroups;
        if (multiplayerGameSettings.timeLimitInMonths > 0)
        {
            victoryGroups = multiplayerGameSettings.timeLimitVictoryConditionGroups;
        }
        else
        {
            victoryGroups = multiplayerGameSettings.victoryConditionGroups;
        }

        int index = 0;
        foreach (var victoryConditionGroup in victoryGroups)
        {
            // A separator goes before every group except the first, so N groups give N rows and
            // N-1 separators.
            if (index > 0)
            {
                var victoryConditionGroupSepUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                victoryConditionGroupSepUI.Activate(victoryConditionRowHolderTfm);
                victoryConditionGroupSepRows.Add(victoryConditionGroupSepUI);
            }

            var victoryConditionGroupUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
            victoryConditionGroupUI.Init(victoryGroups.Count, multiplayerGameSettings.victoryConditionGroups, victoryConditionGroup, multiplayerGameSettings.timeLimitInMonths > 0, false, false);
            victoryConditionGroupUI.Activate(victoryConditionRowHolderTfm);
            // The row reports its own removal. The handler edits the settings and redraws, and
            // that redraw returns this row to the pool.
            victoryConditionGroupUI.onRemove += RowUIOnonRemove;
            victoryConditionGroupRows.Add(victoryConditionGroupUI);
            index++;
        }

        // The empty-state group is shown only when the selected list has no groups.
        emptyVictoryConditionsGrp.SetActive(index == 0);

        RefreshHostInteractable();
    }

    /// <summary>
    /// Removes the row's group from whichever list is active right now, then redraws everything,
    /// which also re-validates the host button.
    /// </summary>
    private void RowUIOnonRemove(HostMultiplayerVictoryConditionGroupRowUI obj)
    {
        if (multiplayerGameSettings.timeLimitInMonths > 0)
        {
            multiplayerGameSettings.timeLimitVictoryConditionGroups.Remove(obj.victoryConditionGroup);
        }
        else
        {
            multiplayerGameSettings.victoryConditionGroups.Remove(obj.victoryConditionGroup);
        }
        DrawVictoryConditions();
    }

    private void RefreshHostInteractable()
    {
        // refresh host interactable state
        List<ScenarioVictoryConditionGroup> victoryGroups;
        if (multiplayerGameSettings.timeLimitInMonths > 0)
        {
            victoryGroups = multiplayerGameSettings.timeLimitVictoryConditionGroups;
        }
        else
        {
            victoryGroups = multiplayerGameSettings.victoryConditionGroups;
        }
        // The game can be hosted only if every group in the active list has at least one condition
        // and none of those conditions is of type None.
        bool isValidVictoryConditionGroups = true;
        foreach (var victoryConditionGroup in victoryGroups)
        {
            if (victoryConditionGroup.victoryConditionInfos.Count == 0)
            {
                isValidVictoryConditionGroups = false;
                break;
            }

            foreach (var victoryInfo in victoryConditionGroup.victoryConditionInfos)
            {
                if (victoryInfo.typeId == ScenarioVictoryID.None)
                {
                    isValidVictoryConditionGroups = false;
                    break;
                }
            }
        }

        // An empty list counts as valid because the loop never runs, so hosting stays enabled even
        // when the empty-state group is shown.
        hostBtn.interactable = isValidVictoryConditionGroups;
        hostGameErrorGrp.gameObject.SetActive(!isValidVictoryConditionGroups);
        // The error text is set on every call, including when its group is hidden.
        hostGameErrorLbl.text = LocalizationManager.GetTranslation("InvalidVictoryCondition");
    }

    private void ChangeFogOfWar(bool isOn)
    {
        // Returns early during a refresh, so pushing state into the toggles cannot write back into
        // the settings.
        if (isSettingToggles)
        {
            return;
        }
        multiplayerGameSettings.fogOfWar = isOn ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
        RefreshFogOfWar();
    }

    private void RefreshFogOfWar()
    {
        Debug.LogFormat("!!! multiplayerGameSettings.fogOfWar: {0}", multiplayerGameSettings.fogOfWar);

        // SetIsOnWithoutNotify already suppresses toggle events. The flag also stops any handler
        // that runs while the pair is being set.
        isSettingToggles = true;
        fogOfWarOnTgl.SetIsOnWithoutNotify(multiplayerGameSettings.fogOfWar == GameSettingFogOfWar.ON);
        fogOfWarOffTgl.SetIsOnWithoutNotify(multiplayerGameSettings.fogOfWar == GameSettingFogOfWar.OFF);
        isSettingToggles = false;
    }

    private void ChangePrivate(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        // The private flag is the only thing changed here. The password generated on open is kept,
        // and RefreshPrivate shows it again.
        multiplayerGameSettings.isPrivateGame = isOn;
        RefreshPrivate();
    }

    private void RefreshPrivate()
    {
        isSettingToggles = true;
        // Each pair of groups is driven by the one flag, so exactly one group of each pair is
        // shown.
        privatePrivateGrp.SetActive(multiplayerGameSettings.isPrivateGame);
        privatePublicGrp.SetActive(!multiplayerGameSettings.isPrivateGame);
        privateOnTgl.SetIsOnWithoutNotify(multiplayerGameSettings.isPrivateGame);
        privateOffTgl.SetIsOnWithoutNotify(!multiplayerGameSettings.isPrivateGame);
        privatePasswordGrp.SetActive(multiplayerGameSettings.isPrivateGame);
        privatePasswordValueLbl.text = multiplayerGameSettings.privateGamePassword;
        isSettingToggles = false;
    }

    private void ChangeTimeLimit(int changeAmount)
    {
        // The limit is clamped to 0 through 120 months. At 120, adding 1 gives 121, which is
        // clamped back to 120. At 0, subtracting 1 gives -1, which becomes 0.
        multiplayerGameSettings.timeLimitInMonths += changeAmount;

        if (multiplayerGameSettings.timeLimitInMonths < 0)
        {
            multiplayerGameSettings.timeLimitInMonths = 0;
        }
        else if (multiplayerGameSettings.timeLimitInMonths > 120)
        {
            multiplayerGameSettings.timeLimitInMonths = 120;
        }

        if (multiplayerGameSettings.timeLimitInMonths > 0)
        {
            // When a limit first becomes positive and no time-limit groups exist, one group
            // holding a most-cash-money condition is added, so the section is not empty.
            if (multiplayerGameSettings.timeLimitVictoryConditionGroups.Count == 0)
            {
                multiplayerGameSettings.timeLimitVictoryConditionGroups.Add(new ScenarioVictoryConditionGroup() { victoryConditionInfos = new List<ScenarioVictoryConditionInfo>() { new ScenarioVictoryMostCashMoneyInfo() } });
            }
        }

        // A full redraw is needed because crossing zero switches which group list is shown.
        DrawVictoryConditions();
        RefreshTimeLimit();
    }

    private void RefreshTimeLimit()
    {
        if (multiplayerGameSettings.timeLimitInMonths <= 0)
        {
            currentTimeLimitLbl.text = LocalizationManager.GetTranslation("MultiplayerSettingsNoTimeLimit");
        }
        else
        {
            // A limit of 1 uses the singular word, and for example 3 gives "3" followed by the
            // plural word.
            currentTimeLimitLbl.text = ReusableData.FormatString("{0} {1}", multiplayerGameSettings.timeLimitInMonths, multiplayerGameSettings.timeLimitInMonths == 1 ? LocalizationManager.GetTranslation("Month") : LocalizationManager.GetTranslation("Months") );
        }
    }

    private void DoChooseScenario()
    {
        WindowManager.instance.OpenWindow<HostMultiplayerChooseScenarioWindow>(new HostMultiplayerChooseScenarioWindowParams()
        {
            multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings,
        });
    }

    private void DoHostGame()
    {
        // Hosting is ignored while toggles are being set or while the network manager reports it
        // is busy.
        if (isSettingToggles)
        {
            return;
        }

        if (GameNetworkManager.instance.IsBusy())
        {
            return;
        }

        // The user is saved before Init is called on the settings, and Init runs before the
        // settings are passed to the upload window.
        ProjectRomeUser.me.Save();
        ProjectRomeUser.me.multiplayerGameSettings.Init();
        WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams()
        {
            multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings,
        });
    }
    #endregion

    #region UI Events

    public void ClickClose()
    {
        DoBack();
    }

    public void ClickChooseScenario()
    {
        DoChooseScenario();
    }

    public void ClickActiveMods()
    {
        // The mod browser opens as an overlay with RefreshMods as its close callback, so the mod
        // count and rows redraw after the active mods are chosen.
        WindowManager.instance.OpenWindowOverlay<ModBrowserWindow>(new ModBrowserWindow.ModBrowserWindowParams()
        {
            sourceType = ModBrowserWindow.SourceType.Multiplayer,
            pageMode = ModBrowserWindow.PageMode.ChooseActive,
            closeFunc = RefreshMods,
        });
    }

    public void ClickFogOfWarOn(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        // On and off form a pair, and switching one fires an event on both. Only the toggle that
        // turns on acts, so each click changes fog of war once.
        if (isOn)
        {
            ChangeFogOfWar(true);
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
            ChangeFogOfWar(false);
        }
    }

    public void ClickIncreaseTimeLimit()
    {
        ChangeTimeLimit(1);
    }

    public void ClickDecreaseTimeLimit()
    {
        ChangeTimeLimit(-1);
    }

    public void ClickChangeVictoryConditions()
    {
        // The current time limit and both group lists are passed, so the victory-condition editor
        // can work on whichever list applies.
        WindowManager.instance.OpenWindow<ManageVictoryConditionsWindow>(new ManageVictoryConditionsWindowParams() {
            timeLimitInMonths = ProjectRomeUser.me.multiplayerGameSettings.timeLimitInMonths,
            victoryConditionGroups = ProjectRomeUser.me.multiplayerGameSettings.victoryConditionGroups,
            timeLimitVictoryConditionGroups = ProjectRomeUser.me.multiplayerGameSettings.timeLimitVictoryConditionGroups,
        });
    }

    public void ClickPrivateOn(bool isOn)
    {
        Debug.Log("CLICK PRIVATE ON, toggle: " + isOn);

        if (isSettingToggles)
        {
            return;
        }

        // As with fog of war, only the toggle that becomes on changes the setting, so the matching
        // off event is ignored.
        if (isOn)
        {
            ChangePrivate(true);
        }
    }

    public void ClickPrivateOff(bool isOn)
    {
        if (isSettingToggles)
        {
            return;
        }

        if (isOn)
        {
            ChangePrivate(false);
        }
    }

    public void ClickHostGame()
    {
        DoHostGame();
    }
    #endregion
}
