/*
 * Shows a selectable list of scenarios for one view type and runs the play, edit and delete
 * actions chosen in the detail panel. The list is rebuilt by DrawMaps once opening has finished,
 * and again whenever the view type changes. DrawMaps fills scenarioGames from the ScenarioManager
 * singleton, sorts it, and takes one pooled row per entry from AssetPoolManager. The rows list
 * tracks those pooled rows so they can be handed back. Picking a row fills scenarioPanel. The
 * panel's events and the WorkshopManager publish events are subscribed only between Enable and
 * Disable. Play and edit store a close callback and then close the window, so the follow-up runs
 * after the close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json;
using TMPro;
using System;
using MiroRix.UI;
using DarkTonic.MasterAudio;

public class ScenarioManagerWindow : ProjectRomeWindow {
    public GameObject viewTypeFilterGrp;
    public TextMeshProUGUI viewTypeFilterLbl;
    public Transform contents;
    public ToggleGroup toggleGrp;
    public TextMeshProUGUI emptyLbl;

    public GameObject loadingGrp;
    public RawImage thumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;

    public GameObject publishGrp;

    public ScenarioManagerPanel scenarioPanel;
    /// <summary>
    /// Pooled row views currently on screen, in the same order as scenarioGames when drawn.
    /// ClearMaps and ScenarioPanel_onDelete keep this list in step with what has been handed back
    /// to the pool.
    /// </summary>
    private List<ScenarioManagerRowUI> rows = new List<ScenarioManagerRowUI>();

    private List<ScenarioFile> scenarioFiles = new List<ScenarioFile>();
    private List<ScenarioGame> scenarioGames = new List<ScenarioGame>();

    private List<string> currentSubFolders = new List<string>();

    /// <summary>
    /// Picks which branch of DrawMaps builds the list. It is changed only through ChangeViewType,
    /// which also updates the label and redraws.
    /// </summary>
    private ScenarioManager.ViewType currentViewType;

    [MasterAudio.SoundGroupAttribute]
    public string deleteGameButtonSFX;

    /// <summary>
    /// Each subscription here is removed in Disable. The WorkshopManager events are static, so an
    /// unmatched += would keep calling this window after it is hidden, and a repeated one would
    /// call the handler twice.
    /// </summary>
    protected override void Enable() {

        base.Enable();

        scenarioPanel.onPlayScenario += ScenarioPanel_onPlay;
        scenarioPanel.onEditScenario += ScenarioPanel_onEdit;
        scenarioPanel.onDeleteScenario += ScenarioPanel_onDelete;

        WorkshopManager.onScenarioPublishComplete += WorkshopManagerOnScenarioPublishComplete;
        WorkshopManager.onScenarioUnpublishComplete += WorkshopManagerOnScenarioUnpublishComplete;
    }

    protected override void Disable() {

        base.Disable();

        scenarioPanel.onPlayScenario -= ScenarioPanel_onPlay;
        scenarioPanel.onEditScenario -= ScenarioPanel_onEdit;
        scenarioPanel.onDeleteScenario -= ScenarioPanel_onDelete;

        WorkshopManager.onScenarioPublishComplete -= WorkshopManagerOnScenarioPublishComplete;
        WorkshopManager.onScenarioUnpublishComplete -= WorkshopManagerOnScenarioUnpublishComplete;
    }

    /// <summary>
    /// Returns the row views to AssetPoolManager and forgets them, so DrawMaps and FinaliseDestroy
    /// start from an empty list.
    /// </summary>
    private void ClearMaps() {

        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ScenarioManagerRowUI>();

        rows.Clear();
    }

    /// <summary>
    /// Rebuilds the whole list from scratch: it clears the old rows, collects and sorts the
    /// scenarios for currentViewType, then draws one row per scenario. Because everything is
    /// rebuilt, the selected row is lost, which is why the detail panel is hidden at the end.
    /// </summary>
    private void DrawMaps() {

        ClearMaps();

        scenarioGames.Clear();
        scenarioFiles.Clear();

        if (currentViewType == ScenarioManager.ViewType.User) {

            // Refreshes the user scenarios before GetUserScenarios reads them, so files added or
            // removed since the last draw are reflected.
            ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);

            foreach (var scenario in ResourceSingleton<ScenarioManager>.Instance.GetUserScenarios()) {
                if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam) {
                    if (scenario.workshopPublishedFileId != 0) {
                        if (!ResourceSingleton<WorkshopManager>.Instance.publishedFieldHash.Contains((Steamworks.PublishedFileId_t)scenario.workshopPublishedFileId)) {
                            // this case is user unsubscribe workshop scenario...
                            Debug.Log("#CLEARUP# - should remove!!:" + scenario.filename);
                            // The full game is loaded from its file so that the cleared id is
                            // written back into the save. The listed copy is cleared too, so the
                            // row drawn below already shows the scenario as not published.
                            var loadedGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenario.scenarioFile);
                            loadedGame.workshopPublishedFileId = 0;

                            ResourceSingleton<ScenarioManager>.Instance.WriteSave(loadedGame);
                            scenario.workshopPublishedFileId = 0;
                        }
                    }
                }

                scenarioGames.Add(scenario);
            }

            // Sorts user scenarios newest first by comparing the second argument to the first. For
            // example, timestamps 100, 300 and 200 come out as 300, 200, 100.
            scenarioGames.Sort((ScenarioGame scenario1, ScenarioGame scenario2) => {
                return scenario2.modifiedTimestamp.CompareTo(scenario1.modifiedTimestamp);
            });

        } else if (currentViewType == ScenarioManager.ViewType.Core) {

            // Each core branch takes GetCoreScenarios, keeps only the entries whose type matches
            // the view, and sorts them by ascending scenarioId. For example, ids 3, 1 and 2 become
            // 1, 2, 3.
            foreach (var scenario in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios()) {
                if (scenario.type == ScenarioGame.Type.Core) {
                    scenarioGames.Add(scenario);
                }
            }

            scenarioGames.Sort((ScenarioGame scenario1, ScenarioGame scenario2) => {
                return scenario1.scenarioData.scenarioId.CompareTo(scenario2.scenarioData.scenarioId);
            });
        } else if (currentViewType == ScenarioManager.ViewType.Core_DLC1) {

            foreach (var scenario in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios()) {
                if (scenario.type == ScenarioGame.Type.Core_DLC1) {
                    scenarioGames.Add(scenario);
                }
            }

            scenarioGames.Sort((ScenarioGame scenario1, ScenarioGame scenario2) => {
                return scenario1.scenarioData.scenarioId.CompareTo(scenario2.scenarioData.scenarioId);
            });
        } else if (currentViewType == ScenarioManager.ViewType.Core_Multiplayer_Coop1) {

            foreach (var scenario in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios()) {
                if (scenario.type == ScenarioGame.Type.Core_Multiplayer_Coop1) {
                    scenarioGames.Add(scenario);
                }
            }

            scenarioGames.Sort((ScenarioGame scenario1, ScenarioGame scenario2) => {
                return scenario1.scenarioData.scenarioId.CompareTo(scenario2.scenarioData.scenarioId);
            });
        } else if (currentViewType == ScenarioManager.ViewType.Core_Multiplayer) {

            foreach (var scenario in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios()) {
                if (scenario.type == ScenarioGame.Type.Core_Multiplayer) {
                    scenarioGames.Add(scenario);
                }
            }

            scenarioGames.Sort((ScenarioGame scenario1, ScenarioGame scenario2) => {
                return scenario1.scenarioData.scenarioId.CompareTo(scenario2.scenarioData.scenarioId);
            });
        } else if (currentViewType == ScenarioManager.ViewType.Core_Multiplayer_DLC1) {

            foreach (var scenario in ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios()) {
                if (scenario.type == ScenarioGame.Type.Core_Multiplayer_DLC1) {
                    scenarioGames.Add(scenario);
                }
            }

            scenarioGames.Sort((ScenarioGame scenario1, ScenarioGame scenario2) => {
                return scenario1.scenarioData.scenarioId.CompareTo(scenario2.scenarioData.scenarioId);
            });
        }

        // The empty label is shown only when the chosen view yields no scenarios. Rows are still
        // drawn afterwards, and with zero entries the loop simply adds none.
        emptyLbl.gameObject.SetActive(scenarioGames.Count == 0);

        int index = 0;
        foreach (var scenarioGame in scenarioGames) {
            // The index passed to Init is the scenario's position in the sorted list. Rows removed
            // later by delete do not renumber the ones that remain.
            ScenarioManagerRowUI scenarioManagerRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerRowUI>();
            scenarioManagerRowUI.Init(index, scenarioGame);
            scenarioManagerRowUI.onSelect += ScenarioButton_onClick;
            scenarioManagerRowUI.Activate(contents, true);
            // Joining the shared ToggleGroup means that selecting one row turns off the previously
            // selected one.
            scenarioManagerRowUI.toggle.group = toggleGrp;
            // Moving each row to the end of contents makes the on-screen order match the sorted
            // order, whatever order the pool returns its objects in.
            scenarioManagerRowUI.transform.SetAsLastSibling();
            rows.Add(scenarioManagerRowUI);

            index++;
        }

        scenarioPanel.gameObject.SetActive(false);
        loadingGrp.gameObject.SetActive(false);
    }

    private void FolderRowUIOnonSelect(string folder) {
        Debug.LogFormat("change to folder: {0}", folder);
    }

    /// <summary>
    /// Shows the detail panel for the clicked row. The panel's play, edit and delete events then
    /// route back to the handlers below.
    /// </summary>
    private void ScenarioButton_onClick(ScenarioGame scenarioGame) {
        scenarioPanel.gameObject.SetActive(true);
        scenarioPanel.InitScenarioGame(scenarioGame);
    }

    /// <summary>
    /// Hands the rows back to the pool before the base teardown, so pooled objects under contents
    /// are not destroyed along with the window.
    /// </summary>
    public override void FinaliseDestroy() {

        ClearMaps();

        base.FinaliseDestroy();
    }

    /// <summary>
    /// Hides the empty label and the panel until OnOpenComplete runs DrawMaps, so stale content
    /// from the last opening is not shown.
    /// </summary>
    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        emptyLbl.gameObject.SetActive(false);
        scenarioPanel.gameObject.SetActive(false);

        // The publish controls appear only on a Steam platform with an Editor build type. The
        // view-type switcher appears only when running inside the Unity editor.
        publishGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam
            && ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.Editor);

        viewTypeFilterGrp.SetActive(Application.isEditor);

        RefreshViewType();

        return base.ProcessOpen(parameters);
    }

    /// <summary>
    /// Drawing waits until the open sequence has finished, and only then does the base completion
    /// run.
    /// </summary>
    protected override void OnOpenComplete() {

        DrawMaps();

        base.OnOpenComplete();
    }

    #region Actions

    /// <summary>
    /// Goes back to the menu that fits the current mode: the scenario menu in scenario editor mode,
    /// and the map editor menu otherwise.
    /// </summary>
    private void DoClose() {
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR) {
            WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
        } else {
            WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
        }
    }
    #endregion

    #region Scenario Panel Callbacks

    /// <summary>
    /// An unverified scenario only raises an alert and leaves this window open. Otherwise the
    /// launch is stored as the close callback and run after CloseSelf, choosing a multiplayer play
    /// test or the single-player sandbox by the scenario's isDesignedForMultiplayer flag.
    /// </summary>
    private void ScenarioPanel_onPlay() {

        if (scenarioPanel.scenarioGame.isVerifiedPlayable == false) {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams {
                message = I2.Loc.LocalizationManager.GetTranslation("MapCantPlayVer"),
                showBackgroundFade = true,
            });

            return;
        }

        SetCloseFunc(() => {
            if (scenarioPanel.scenarioGame.scenarioData.isDesignedForMultiplayer) {
                MultiplayerGameSettings multiplayerGameSettings = new MultiplayerGameSettings();

                multiplayerGameSettings.isPrivateGame = true;
                multiplayerGameSettings.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
                multiplayerGameSettings.hostUId = ProjectRomeUser.me.GetUniqueId();

                // One generated value serves as both the game id and the private password.
                multiplayerGameSettings.gameId = multiplayerGameSettings.privateGamePassword = ResourceSingleton<MultiplayerManager>.Instance.GeneratePrivatePassword();
                multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.User;
                multiplayerGameSettings.scenarioFilename = scenarioPanel.scenarioGame.scenarioFile.filename;

                // The scenario is loaded in full from its file so that its title, fog setting,
                // players and victory conditions can be copied into the multiplayer settings.
                // Players are processed before victory conditions.
                ScenarioGame loadScenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioPanel.scenarioGame.scenarioFile);

                multiplayerGameSettings.scenarioName = loadScenarioGame.title;
                Debug.LogFormat("%%% param.multiplayerGameSettings.scenarioName: {0}", multiplayerGameSettings.scenarioName);

                multiplayerGameSettings.fogOfWar = loadScenarioGame.scenarioData.isFogOfWarEnabled == true ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
                multiplayerGameSettings.ProcessScenarioPlayers(loadScenarioGame.scenarioData);

                Debug.LogFormat("%%% param.multiplayerGameSettings.teamSpecs: {0}", multiplayerGameSettings.teamSpecs.Count);
                Debug.LogFormat("%%% param.multiplayerGameSettings.playerSpecs: {0}", multiplayerGameSettings.playerSpecs.Count);

                multiplayerGameSettings.ProcessScenarioVictoryConditions(loadScenarioGame.scenarioData);

                CoreManager.instance.PlayTestMultiplayer(multiplayerGameSettings);

            } else {

                // Single-player scenarios open in the sandbox test window by filename, in MainMenu
                // mode.
                WindowManager.instance.OpenWindow<TestScenarioSandboxWindow>(new TestScenarioSandboxWindow.Param {
                    scenarioFilename = scenarioPanel.scenarioGame.scenarioFile.filename,
                    mode = TestScenarioSandboxWindow.Mode.MainMenu
                });
            }
        });

        CloseSelf();
    }

    /// <summary>
    /// In scenario editor mode the chosen file is passed to QuitGame. In any other mode it is
    /// passed to LoadScenario. Either call runs only after this window has closed.
    /// </summary>
    private void ScenarioPanel_onEdit(ScenarioFile scenarioFile) {

        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR) {
            SetCloseFunc(() => {
                CoreManager.instance.QuitGame(scenarioFile);
            });
        } else {
            SetCloseFunc(() => {
                CoreManager.instance.LoadScenario(scenarioFile);
            });
        }

        CloseSelf();
    }

    /// <summary>
    /// Deletes the scenario through ScenarioManager and plays the delete sound. It then removes
    /// only the matching row, without redrawing the list. The match is by reference to the same
    /// ScenarioGame object that DrawMaps gave the row.
    /// </summary>
    private void ScenarioPanel_onDelete(ScenarioGame doomedScenarioGame) {

        Debug.Log("ScenarioPanel_onDelete - doomedScenarioGame:" + doomedScenarioGame);

        ResourceSingleton<ScenarioManager>.Instance.DeleteScenario(doomedScenarioGame);

        MasterAudio.PlaySoundAndForget(deleteGameButtonSFX);

        // The loop walks backwards from the end so that RemoveAt does not shift rows that are
        // still to be checked. It stops at the first match.
        int dex = rows.Count;
        while (dex-- > 0) {
            var scenarioManagerRow = rows[dex];
            if (scenarioManagerRow.scenarioGame == doomedScenarioGame) {
                
                scenarioPanel.gameObject.SetActive(false);

                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<ScenarioManagerRowUI>(scenarioManagerRow);
                rows.RemoveAt(dex);
                break;
            }
        }
    }

    #endregion
    protected override void OnRightClick() {
        DoClose();
    }

    /// <summary>
    /// Both workshop handlers find the row by filename, refresh only the first match, and then
    /// always reload the detail panel with the updated game.
    /// </summary>
    private void WorkshopManagerOnScenarioPublishComplete(ScenarioFile scenarioFile, ScenarioGame scenarioGame, ulong publishedId, Steamworks.EResult result, bool doesNeedAgreement) {
        foreach (var row in rows) {
            if (row.scenarioGame.filename.Equals(scenarioGame.filename)) {
                row.UpdateScenarioGame(scenarioGame);
                break;
            }
        }

        scenarioPanel.InitScenarioGame(scenarioGame);
    }

    private void WorkshopManagerOnScenarioUnpublishComplete(ScenarioFile scenarioFile, ScenarioGame scenarioGame, ulong publishedId, Steamworks.EResult result) {
        foreach (var row in rows) {
            if (row.scenarioGame.filename.Equals(scenarioGame.filename)) {
                row.UpdateScenarioGame(scenarioGame);
                break;
            }
        }
        scenarioPanel.InitScenarioGame(scenarioGame);
    }

    private void WorkshopManager_onSceneriosUpdated() {
        DrawMaps();
    }

    /// <summary>
    /// Steps the view type by the given offset through EnumUtil, then updates the label and redraws
    /// the list for the new type.
    /// </summary>
    private void ChangeViewType(int change) {
        currentViewType = EnumUtil.Change(currentViewType, change);

        RefreshViewType();
        DrawMaps();
    }

    private void RefreshViewType() {
        viewTypeFilterLbl.text = currentViewType.ToString();
    }
    #region UI Callbacks

    /// <summary>
    /// Bound to the view-type arrows: up steps by +1 and down steps by −1.
    /// </summary>
    public void ClickChangeViewTypeUp() {
        ChangeViewType(1);
    }

    public void ClickChangeViewTypeDown() {
        ChangeViewType(-1);
    }
    public void ClickClose() {
        DoClose();
    }

    public void ClickCreateNewMap() {
        WindowManager.instance.OpenWindow<NewScenarioWindow>();
    }

    #endregion
}
