/*
 * Lists the scenarios a host can pick for a new multiplayer game, switching between official
 * presets and Workshop scenarios through the filter toggles. Row objects come from the shared
 * asset pool and go back to it whenever the list is redrawn or the window is destroyed. Any
 * Workshop file without cached metadata is queried first. The query-completed event, subscribed
 * only while the window is enabled, counts those answers down and draws the rows once all have
 * arrived. Picking a Workshop row copies that scenario's settings into the user's multiplayer
 * settings and opens the uploading window.
 */
using MiroRix.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Steamworks;
using Debug = UnityEngine.Debug;

public class HostMultiplayerMenuWindow : ProjectRomeWindow
{
    [Header("Toggles")]
    public Toggle officialTgl;
    public Toggle workshopTgl;

    public TextMeshProUGUI titleLbl;
    public GameObject scrollViewGrp;

    public Transform rowHolderTfm;
    public GameObject workshopLoadingGrp;
    public TextMeshProUGUI workshopLoadingLbl;
    public GameObject moreMapsGrp;

    /// <summary>
    /// Rows currently shown. ClearRows empties both lists, returning their rows to the pool, before
    /// each redraw.
    /// </summary>
    private List<PlayMultiplayerCompetitiveWindowRowUI> competitiveGameRowUIs = new List<PlayMultiplayerCompetitiveWindowRowUI>();
    private List<PlayMultiplayerCustomWindowRowUI> customGameRowUIs = new List<PlayMultiplayerCustomWindowRowUI>();

    /// <summary>
    /// Current filter. Only the Workshop value lets the query-completed handler count answers, so
    /// answers that arrive after switching filters are ignored.
    /// </summary>
    private FilterType filterType;
    /// <summary>
    /// Window parameters from ProcessOpen. isPrivate decides the title, the rows' private flag and
    /// the privacy of the hosted game.
    /// </summary>
    private Params param;
    /// <summary>
    /// Number of Workshop files found in the last Workshop draw, used as the denominator of the
    /// loading percentage.
    /// </summary>
    private int workshopTotalRecordCount;
    /// <summary>
    /// Metadata queries still outstanding. The completed handler counts it down, and the rows are
    /// drawn when it reaches zero.
    /// </summary>
    private int workshopRequiredQueryCount;

    /// <summary>
    /// Redraws at once, even when the same filter is chosen again.
    /// </summary>
    private void ChangeFilter(FilterType filterType)
    {
        this.filterType = filterType;
        DrawRows();
    }

    private void ClearRows()
    {
        // Each row goes back to the pool before its list is cleared, so no row stays active under
        // rowHolderTfm.
        int count = competitiveGameRowUIs.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(competitiveGameRowUIs[count]);
        }
        competitiveGameRowUIs.Clear();

        count = customGameRowUIs.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(customGameRowUIs[count]);
        }
        customGameRowUIs.Clear();
    }

    private void DrawRows()
    {
        ClearRows();

        // Both groups start hidden, and only the Workshop path turns the loading group back on.
        moreMapsGrp.gameObject.SetActive(false);
        workshopLoadingGrp.gameObject.SetActive(false);

        switch (filterType)
        {
            case FilterType.Official:
                foreach (var multiplayerPreset in ResourceSingleton<MultiplayerManager>.Instance.competitiveMultiplayerPresets)
                {
                    var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerCompetitiveWindowRowUI>();
                    // A null param counts as a public game here.
                    rowUI.Init(multiplayerPreset, param?.isPrivate == true);
                    rowUI.Activate(rowHolderTfm);
                    competitiveGameRowUIs.Add(rowUI);
                }
                break;
            case FilterType.Workshop:
                {
                    scrollViewGrp.SetActive(true);
                    var manager = ResourceSingleton<ScenarioManager>.Instance;
                    // Refreshes the Workshop scenario list before copying it.
                    manager.RefreshScenarios(ScenarioGame.Type.Workshop);
                    var files = new List<ScenarioFile>(manager.GetWorkshopScenarioFiles());
                    // Sorts newest first: files stamped 300, 100 and 200 end up in the order 300,
                    // 200, 100. DrawWorkshopRows sorts the same way.
                    files.Sort((file1, file2) => file2.timestamp.CompareTo(file1.timestamp));
                    workshopRequiredQueryCount = 0;
                    workshopTotalRecordCount = 0;
                    // Every file counts toward the total, but only files without cached metadata
                    // start a query. For example, 5 files with 2 cached give a total of 5 and 3
                    // queries.
                    foreach (var file in files)
                    {
                        string metaStr;
                        if (!ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(file.publishedFileId, out metaStr))
                        {
                            ResourceSingleton<WorkshopManager>.Instance.QueryItem(file.publishedFileId);
                            ++workshopRequiredQueryCount;
                        }

                        ++workshopTotalRecordCount;
                    }

                    // With everything cached, the rows are drawn now. Otherwise the loading group
                    // stays up until the completed handler draws them.
                    if (workshopRequiredQueryCount == 0)
                    {
                        DrawWorkshopRows();
                    }
                    else
                    {
                        workshopLoadingGrp.SetActive(true);
                    }
                }
                break;
        }
        // Keeps the more-maps group below every row added in this draw.
        moreMapsGrp.transform.SetAsLastSibling();
    }

    private void DrawWorkshopRows()
    {
        var manager = ResourceSingleton<ScenarioManager>.Instance;
        // Re-reads and re-sorts the list rather than taking one from DrawRows, because the query
        // handler also calls this later.
        var files = new List<ScenarioFile>(manager.GetWorkshopScenarioFiles());
        files.Sort((file1, file2) => file2.timestamp.CompareTo(file1.timestamp));
        foreach (var file in files)
        {
            string metaStr;
            ScenarioGameMetadata metadata = null;
            // Files with no metadata, or empty metadata, still get a row, with null metadata.
            if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(file.publishedFileId, out metaStr) && !string.IsNullOrEmpty(metaStr))
            {
                metadata = new ScenarioGameMetadata();
                metadata.DecodeFromStr(metaStr);
                // Skips scenarios for at most one player with no teams. A scenario with
                // playerCount 1 but two teams still gets a row.
                if (metadata.playerCount <= 1 && metadata.teams.Count == 0) continue;
            }

            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerCustomWindowRowUI>();
            rowUI.Init(file, file.publishedFileId, metadata);
            rowUI.Activate(rowHolderTfm);
            // Selecting this row fills the settings and opens the uploading window.
            rowUI.onSelectWorkshopFile += SelectWorkshopWorkshopScenarioFile;
            customGameRowUIs.Add(rowUI);
        }
    }

    /// <summary>
    /// Fills the user's stored multiplayer settings from the Workshop details and the loaded
    /// scenario, then opens the uploading window with that same settings object. param must be set,
    /// because isPrivate is read from it.
    /// </summary>
    private void SelectWorkshopWorkshopScenarioFile(ulong publishedFileId, string filename)
    {       
        var details = ResourceSingleton<WorkshopManager>.Instance.GetDetails(publishedFileId);
        var settings = ProjectRomeUser.me.multiplayerGameSettings;
        settings.isPrivateGame = param.isPrivate;
        settings.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
        settings.version = ResourceSingleton<ProjectRomeSettings>.Instance.version;
        settings.requiredBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion;
        settings.requiredVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerVersion;
        settings.scenarioGameType = ScenarioGame.Type.Workshop;
        settings.scenarioPublishedFileId = details.m_nPublishedFileId.m_PublishedFileId;

        var folder = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(details.m_nPublishedFileId);
        // Loads the scenario from the item's Workshop folder. Its scenarioData supplies the
        // players, fog of war, time limit and victory conditions below.
        var scenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(ScenarioGame.Type.Workshop, filename, folder);

        settings.scenarioName = details.m_rgchTitle;
        settings.scenarioFilename = filename;


        Debug.LogFormat("param.multiplayerGameSettings.scenarioFilename: {0}", settings.scenarioFilename);
        Debug.LogFormat("scenario: {0}", scenario);
        Debug.LogFormat("scenario.scenarioData: {0}", scenario.scenarioData);
        Debug.LogFormat("scenario.scenarioData.players: {0}", scenario.scenarioData.players.PrintList());

        settings.ProcessScenarioPlayers(scenario.scenarioData);
        // Fog of war follows the scenario's territory flag.
        settings.fogOfWar = scenario.scenarioData.isTerritoryEnabled ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
        settings.timeLimitInMonths = scenario.scenarioData.timeLimitInMonths;
        // Rebuilds the victory groups from scratch. When a CASUAL list exists, it is cloned into
        // one group. Otherwise a positive time limit copies the time-limit groups, and any other
        // case copies the normal groups. Those last two branches add the same condition objects,
        // not clones.
        settings.victoryConditionGroups.Clear();
        if (scenario.scenarioData.victoryConditionsDict.TryGetValue(ScenarioDifficulty.CASUAL, out var victoryConditions))
        {
            settings.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
            foreach (var victoryCondition in victoryConditions)
                settings.victoryConditionGroups[0].victoryConditionInfos.Add(victoryCondition.Clone());
        }
        else if (settings.timeLimitInMonths > 0)
        {
            foreach (var itVictoryConditionGroup in scenario.scenarioData.timeLimitVictoryConditionGroups)
            {
                var newVictoryConditionGroup = new ScenarioVictoryConditionGroup();
                settings.victoryConditionGroups.Add(newVictoryConditionGroup);

                foreach (var victoryCondition in itVictoryConditionGroup.victoryConditionInfos)
                    newVictoryConditionGroup.victoryConditionInfos.Add(victoryCondition);
            }
        }
        else
        {
            foreach (var itVictoryConditionGroup in scenario.scenarioData.victoryConditionGroups)
            {
                var newVictoryConditionGroup = new ScenarioVictoryConditionGroup();
                settings.victoryConditionGroups.Add(newVictoryConditionGroup);

                foreach (var victoryCondition in itVictoryConditionGroup.victoryConditionInfos)
                    newVictoryConditionGroup.victoryConditionInfos.Add(victoryCondition);
            }
        }


        // The settings are saved before Init is called, and the uploading window receives
        // ProjectRomeUser.me's current settings object.
        ProjectRomeUser.me.Save();
        ProjectRomeUser.me.multiplayerGameSettings.Init();
        WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams()
        {
            multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings
        });

    }

    public override void FinaliseDestroy()
    {
        // Returns pooled rows before the base teardown.
        ClearRows();
        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as Params;
        // param is dereferenced directly here, so ProcessOpen needs a Params instance.
        titleLbl.text = param.isPrivate ? LocalizationManager.GetTranslation("MultiplayerHostPrivate") : LocalizationManager.GetTranslation("MultiplayerHostPublic");
        // Rows are drawn before the base open sequence starts, and the base enumerator is returned
        // as it is.
        DrawRows();
        return base.ProcessOpen(parameters);
    }

    protected override void Enable()
    {
        // Subscribed while enabled and removed in Disable, so answers that arrive while the window
        // is disabled are not counted.
        WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
        base.Enable();
    }

    private void WorkshopManagerOnonQueryItemCompleted(ulong obj)
    {
        // For any completed query that has details, the owner's Steam user information is
        // requested, whatever the current filter.
        if(ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(obj, out var details))
            SteamFriends.RequestUserInformation(new CSteamID(details.m_ulSteamIDOwner), true);
        // Counts down only during a Workshop draw that is still waiting. After a filter switch, or
        // with nothing outstanding, the event is ignored.
        if (filterType != FilterType.Workshop || workshopRequiredQueryCount <= 0)
            return;
        workshopRequiredQueryCount--;
        if (workshopRequiredQueryCount==0)
        {
            workshopLoadingGrp.SetActive(false);
            DrawWorkshopRows();
        }
        else
        {
            // Shows the share of files no longer waiting: a total of 4 with 2 outstanding gives
            // floor(2/4*100) = 50%. The total is at least the outstanding count, so it is not zero
            // here.
            workshopLoadingLbl.text = ReusableData.FormatString("{0}%",
                Mathf.FloorToInt(
                    ((workshopTotalRecordCount - workshopRequiredQueryCount) / (float) workshopTotalRecordCount) *
                    100f));
        }


    }

    protected override void Disable()
    {
        // Pairs with the subscription in Enable.
        WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;
        base.Disable();
    }

    protected override void OnRightClick()
    {
        DoBack();
    }

    void DoBack()
    {
        // Both the back click and a right click open the multiplayer window.
        WindowManager.instance.OpenWindow<PlayMultiplayerWindow>();
    }

    public void ClickBack()
    {
        DoBack();
    }



    /// <summary>
    /// Only the toggle being switched on changes the filter; the switched-off callback does
    /// nothing.
    /// </summary>
    public void OnToggleFilterOfficial(bool isOn)
    {
        if (isOn)
        {
            ChangeFilter(FilterType.Official);
        }
    }

    public void OnToggleFilterWorkshop(bool isOn)
    {
        if (isOn)
        {
            ChangeFilter(FilterType.Workshop);
        }
    }

    public void OnToggleFilterUser(bool isOn)
    {
        if (isOn)
        {
            ChangeFilter(FilterType.User);
        }
    }

    public void ClickHostCustomGame()
    {
        // Carries the privacy choice over to the custom host window.
        WindowManager.instance.OpenWindow<HostMultiplayerWindow>(new HostMultiplayerWindow.Param()
        {
            isPrivate = param.isPrivate
        });
    }

    private enum FilterType
    {
        Official,
        Campaign,
        User,
        Workshop,
        Random
    }

    public class Params : WindowParams
    {
        public bool isPrivate;
    }
}
