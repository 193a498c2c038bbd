/*
 * Lets the host pick the scenario for a multiplayer game, writes the choice into the settings
 * carried by the window parameters, and then returns to HostMultiplayerWindow. A filter chooses
 * one source at a time: core multiplayer maps, core campaign maps, the user's own files, Workshop
 * files or a random map. DrawScenarioRows fills a scroll list with pooled row objects, and each
 * row's selection event leads to one of the Select methods, which fill in name, type, players, fog
 * and victory conditions before saving the user. Workshop rows can wait on metadata queries, whose
 * completion events count down before the list is drawn. ProcessOpen must run first because every
 * path reads or writes param.multiplayerGameSettings.
 */
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HostMultiplayerChooseScenarioWindow : ProjectRomeWindow
{
  [Header("Toggles")]
  public Toggle officialTgl;
  public Toggle campaignTgl;
  public Toggle userMapsTgl;
  public Toggle workshopTgl;
  public Toggle randomTgl;

  [Header("Rows")]
  public Transform resolutionRowHolder;
  public GameObject togglesGrp;
  public GameObject scrollViewGrp;
  public GameObject workshopLoadingGrp;
  public TextMeshProUGUI workshopLoadingTxt;
  
  [Header("Random")]
  public GameObject randomTeamCountGrp;
  public TextMeshProUGUI randomTeamCountLbl;
  public Button randomIncreaseTeamCountBtn;
  public Button randomDecreaseTeamCountBtn;
  public GameObject randomTeamPlayerCountGrp;
  public TextMeshProUGUI randomTeamPlayerCountLbl;
  public Button randomIncreaseTeamPlayerCountBtn;
  public Button randomDecreaseTeamPlayerCountBtn;
  public GameObject randomPvPPlayerCountGrp;
  public TextMeshProUGUI randomPvpPlayerCountLbl;
  public Button randomIncreasePvPPlayerCountBtn;
  public Button randomDecreasePvPPlayerCountBtn;
  public GameObject randomGameGrp;
  public Toggle randomTeamTgl;
  public Toggle randomPvPTgl;
  public RandomGamePanelUI randomGamePanelUI;

  /// <summary>
  /// Chooses the branch of DrawScenarioRows; the Workshop query and search handlers act only while
  /// it is Workshop.
  /// </summary>
  private FilterType filterType;
  /// <summary>
  /// Set in ProcessOpen and read or written by every filter, selection and counter method, so none
  /// of them may run before the window opens.
  /// </summary>
  private HostMultiplayerChooseScenarioWindowParams param;
  private bool randomIsTeamMode;
  
  /// <summary>
  /// These bounds only enable or disable the counter buttons in RefreshTeamInfo and give
  /// ProcessOpen its defaults; the click handlers do not clamp.
  /// </summary>
  private const int MIN_TEAM_COUNT = 1;
  private const int MAX_TEAM_COUNT = 4;
  private const int MIN_TEAM_PLAYER_COUNT = 2;
  private const int MAX_TEAM_PLAYER_COUNT = 4;
  private const int MIN_PVP_PLAYER_COUNT = 2;
  private const int MAX_PVP_PLAYER_COUNT = 8;

  /// <summary>
  /// Set while the Workshop filter scans files: the total file count and the number of files whose
  /// metadata had to be queried; they drive the loading percentage.
  /// </summary>
  private int workshopTotalRecordCount;
  private int workshopRequiredQueryCount;

  /// <summary>
  /// Random-map counters that RefreshMultiplayerPlayerSpecs turns into team or player specs.
  /// </summary>
  private int currentTeamCount = 1;
  private int currentTeamPlayerCount = 2;
  private int currentPvPPlayerCount = 2;

  /// <summary>
  /// Both pools are reset because Campaign and User rows use PlaySandboxChooseScenarioRowUI, while
  /// Official and Workshop rows use PlayMultiplayerCustomWindowRowUI.
  /// </summary>
  private void ClearScenarioRows()
  {
    ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlaySandboxChooseScenarioRowUI>();
    ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayMultiplayerCustomWindowRowUI>();
  }

  /// <summary>
  /// Every panel is hidden first, so exactly the one the chosen filter turns back on is visible;
  /// the Workshop loading panel shows only while queries are pending.
  /// </summary>
  private void DrawScenarioRows()
  {
    ClearScenarioRows();
    scrollViewGrp.SetActive(false);
    randomGameGrp.SetActive(false);
    workshopLoadingGrp.SetActive(false);

    switch (filterType)
    {
      case FilterType.Campaign:
      {
        scrollViewGrp.SetActive(true);
        var coreMapsCampaign = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios();
        foreach (var coreMapCampaign in coreMapsCampaign)
        {
          // Campaign keeps plain Core scenarios with at least two players; teams are not
          // considered here.
          if (coreMapCampaign.type == ScenarioGame.Type.Core && coreMapCampaign.scenarioData.players.Count >= 2)
          {
            var playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaySandboxChooseScenarioRowUI>();
            playSandboxChooseScenarioRowUI.Init(coreMapCampaign);
            playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
            playSandboxChooseScenarioRowUI.onSelectCoreScenario += SelectCoreScenario;
          }
        }
        break;
      }
      case FilterType.Official:
      {
        scrollViewGrp.SetActive(true);
        var coreMaps = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenarios();
        foreach (var coreMap in coreMaps)
        {
          if (coreMap.type != ScenarioGame.Type.Core_Multiplayer) continue;
          // A map is skipped only when it has fewer than two players and no teams, so one with at
          // least two players or at least one team is listed.
          if (coreMap.scenarioData.players.Count < 2 && coreMap.scenarioData.teams.Count < 1) continue;
          
          var playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerCustomWindowRowUI>();
          playSandboxChooseScenarioRowUI.Init(coreMap);
          playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
          playSandboxChooseScenarioRowUI.onSelectCoreScenario += SelectCoreScenario;
        }
        break;
      }
      case FilterType.User:
      {
        scrollViewGrp.SetActive(true);
        ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);
        var files = ResourceSingleton<ScenarioManager>.Instance.GetUserScenarioFiles();
        // The comparer takes the second item against the first, so the newest file comes first.
        files.Sort((game1, game2) => game2.timestamp.CompareTo(game1.timestamp));
        foreach (var file in files)
        {
          var game = ResourceSingleton<ScenarioManager>.Instance.GetScenarioGameMeta(file);
          var playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaySandboxChooseScenarioRowUI>();
          playSandboxChooseScenarioRowUI.Init(game);
          playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
          playSandboxChooseScenarioRowUI.onSelectFile += SelectScenarioFile;
        }
        break;
      }
      case FilterType.Workshop:
      {
        scrollViewGrp.SetActive(true);
        ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.Workshop);
        List<ScenarioFile> files = new List<ScenarioFile>(ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFiles());
        files.Sort((file1, file2) => file2.timestamp.CompareTo(file1.timestamp));
        // Both counters restart on each scan. Files whose metadata is already held count toward
        // the total but not toward the pending queries, so progress can start above zero.
        workshopRequiredQueryCount = 0;
        workshopTotalRecordCount = 0;
        foreach (ScenarioFile file in files)
        {
          if (!ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(file.publishedFileId, out string metadataStr))
          {
            ResourceSingleton<WorkshopManager>.Instance.QueryItem(file.publishedFileId);
            workshopRequiredQueryCount++;
          }
          workshopTotalRecordCount++;
        }

        // If nothing had to be queried, the rows are drawn at once; otherwise drawing waits for
        // WorkshopManagerOnonQueryItemCompleted to bring the pending count to zero.
        if (workshopRequiredQueryCount == 0)
        {
          DrawWorkshopRows();
        }
        else
        {
          workshopLoadingGrp.SetActive(true);
        }
        break;
      }
      case FilterType.Random:
      {
        randomGameGrp.SetActive(true);
        // Team mode follows whether the current settings have any team specs. SetIsOnWithoutNotify
        // keeps the team and free-for-all toggle handlers from firing and rebuilding the specs
        // while the panel is only being shown.
        randomIsTeamMode = param.multiplayerGameSettings.teamSpecs.Count > 0;
        randomTeamTgl.SetIsOnWithoutNotify(randomIsTeamMode);
        randomPvPTgl.SetIsOnWithoutNotify(!randomIsTeamMode);
        
        RefreshTeamInfo();
        randomGamePanelUI.Init(ProjectRomeUser.me.mapGenerationSettings, true);
        break;
      }
      default:
        return;
    }
  }

  /// <summary>
  /// Rebuilds the file list and its newest-first order from the manager rather than reusing the
  /// earlier scan, so it also serves as the deferred drawing step after the queries finish.
  /// </summary>
  private void DrawWorkshopRows()
  {
    List<ScenarioFile> files = new List<ScenarioFile>(ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFiles());
    files.Sort((file1, file2) => file2.timestamp.CompareTo(file1.timestamp));
    foreach (ScenarioFile file in files)
    {
      ScenarioGameMetadata scenarioGameMeta = null;
      // A file with no metadata, or with empty metadata, is still listed with null metadata. It is
      // skipped only when decoded metadata shows at most one player and no teams.
      if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(file.publishedFileId, out string metadataStr))
      {
        if (!string.IsNullOrEmpty(metadataStr))
        {
          scenarioGameMeta = new ScenarioGameMetadata();
          scenarioGameMeta.DecodeFromStr(metadataStr);
          if (scenarioGameMeta.playerCount <= 1 && scenarioGameMeta.teams.Count == 0)
          {
            continue;
          }
        }
      }

      var playSandboxChooseScenarioRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayMultiplayerCustomWindowRowUI>();
      playSandboxChooseScenarioRowUI.Init(file, file.publishedFileId, scenarioGameMeta);
      playSandboxChooseScenarioRowUI.Activate(resolutionRowHolder);
      playSandboxChooseScenarioRowUI.onSelectWorkshopFile += SelectWorkshopWorkshopScenarioFile;
    }
  }

  /// <summary>
  /// Core maps always get fog of war on, unlike user and Workshop maps, where it follows the
  /// territory setting.
  /// </summary>
  private void SelectCoreScenario(ScenarioID scenarioId)
  {
    var coreScenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(scenarioId);
    param.multiplayerGameSettings.scenarioId = scenarioId;
    param.multiplayerGameSettings.scenarioGameType = scenarioId.GetScenarioGameType();
    param.multiplayerGameSettings.scenarioName = Lexicon.GetName(scenarioId);
    param.multiplayerGameSettings.ProcessScenarioPlayers(coreScenario.scenarioData);
    param.multiplayerGameSettings.fogOfWar = GameSettingFogOfWar.ON;
    
    // Clearing first and adding one new group makes index 0 that group, so all victory conditions
    // for normal difficulty are cloned into a single group.
    param.multiplayerGameSettings.victoryConditionGroups.Clear();
    param.multiplayerGameSettings.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
    foreach (var victoryCondition in coreScenario.scenarioData.GetVictoryConditions(ScenarioDifficulty.NORMAL))
    {
      param.multiplayerGameSettings.victoryConditionGroups[0].victoryConditionInfos.Add(victoryCondition.Clone());
    }
    
    ProjectRomeUser.me.Save();
    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
  }
  
  /// <summary>
  /// Identifies the scenario by type User plus file name, and takes the title from the loaded
  /// scenario.
  /// </summary>
  private void SelectScenarioFile(ScenarioFile scenarioFile)
  {
    param.multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.User;
    param.multiplayerGameSettings.scenarioFilename = scenarioFile.filename;
    var scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);
    param.multiplayerGameSettings.scenarioName = scenarioGame.title;
    Debug.LogFormat("%%% param.multiplayerGameSettings.scenarioName: {0}", param.multiplayerGameSettings.scenarioName);
    param.multiplayerGameSettings.fogOfWar = scenarioGame.scenarioData.isTerritoryEnabled ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
    param.multiplayerGameSettings.ProcessScenarioPlayers(scenarioGame.scenarioData);
    Debug.LogFormat("%%% param.multiplayerGameSettings.teamSpecs: {0}", param.multiplayerGameSettings.teamSpecs.Count);
    Debug.LogFormat("%%% param.multiplayerGameSettings.playerSpecs: {0}", param.multiplayerGameSettings.playerSpecs.Count);
    param.multiplayerGameSettings.victoryConditionGroups.Clear();
    param.multiplayerGameSettings.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
    foreach (var victoryCondition in scenarioGame.scenarioData.GetVictoryConditions(ScenarioDifficulty.NORMAL))
    {
      param.multiplayerGameSettings.victoryConditionGroups[0].victoryConditionInfos.Add(victoryCondition.Clone());
    }
      
    ProjectRomeUser.me.Save();
    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
  }
  
  /// <summary>
  /// The row supplies the file name, while the title and the stored published id come from the
  /// Workshop details for that id; the scenario data is loaded from the item's Workshop folder.
  /// </summary>
  private void SelectWorkshopWorkshopScenarioFile(ulong publishedFileId, string filename)
  {
    var details = ResourceSingleton<WorkshopManager>.Instance.GetDetails(publishedFileId);
    param.multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.Workshop;
    param.multiplayerGameSettings.scenarioPublishedFileId = details.m_nPublishedFileId.m_PublishedFileId;
    string workshopFolder = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(details.m_nPublishedFileId);
    var scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(ScenarioGame.Type.Workshop, filename, workshopFolder);
    param.multiplayerGameSettings.scenarioName = details.m_rgchTitle;
    param.multiplayerGameSettings.scenarioFilename = filename;
    Debug.LogFormat("param.multiplayerGameSettings.scenarioFilename: {0}", param.multiplayerGameSettings.scenarioFilename);
    Debug.LogFormat("scenario: {0}", scenarioGame);
    Debug.LogFormat("scenario.scenarioData: {0}", scenarioGame.scenarioData);
    Debug.LogFormat("scenario.scenarioData.players: {0}", scenarioGame.scenarioData.players.PrintList());
    param.multiplayerGameSettings.ProcessScenarioPlayers(scenarioGame.scenarioData);
    param.multiplayerGameSettings.fogOfWar = scenarioGame.scenarioData.isTerritoryEnabled ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
    param.multiplayerGameSettings.victoryConditionGroups.Clear();
    param.multiplayerGameSettings.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
    foreach (var victoryCondition in scenarioGame.scenarioData.GetVictoryConditions(ScenarioDifficulty.NORMAL))
    {
      param.multiplayerGameSettings.victoryConditionGroups[0].victoryConditionInfos.Add(victoryCondition.Clone());
    }
      
    ProjectRomeUser.me.Save();
    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
  }

  /// <summary>
  /// The pooled rows are returned before the base teardown runs.
  /// </summary>
  public override void FinaliseDestroy()
  {
    ClearScenarioRows();
    base.FinaliseDestroy();
  }
  
  protected override void Enable()
  {
    // Subscribed here and removed in Disable, so the subscriptions stay paired; a second Enable
    // without a Disable would register each handler twice.
    randomGamePanelUI.onConfirm += RandomGamePanelUI_onConfirm;
    // Static events: they are unsubscribed in Disable so a closed window does not keep receiving
    // query and search results.
    WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
    WorkshopManager.onSearchCompleted += WorkshopManagerOnonSearchCompleted;
    base.Enable();
  }

  private void WorkshopManagerOnonQueryItemCompleted(ulong obj)
  {
    // The owner's user information is requested for every completed query that has details,
    // whatever filter is showing.
    if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(obj, out var details))
    {
      Steamworks.SteamFriends.RequestUserInformation(new Steamworks.CSteamID(details.m_ulSteamIDOwner), true);
    }
    // While the Workshop filter awaits queries, each completed query lowers the pending count. When
    // it reaches zero the loading panel hides and the rows are drawn once, with all metadata the
    // manager now holds.
    if (filterType != FilterType.Workshop || workshopRequiredQueryCount <= 0) return;
    // The count is not matched to item ids, so any completed query lowers it while the Workshop
    // filter waits.
    workshopRequiredQueryCount--;
    if (workshopRequiredQueryCount == 0)
    {
      workshopLoadingGrp.SetActive(false);
      DrawWorkshopRows();
    }
    else
    {
      // Progress is the share of files already resolved, floored: with 5 files and 2 still
      // pending, (5 - 2) / 5 * 100 gives "60%".
      workshopLoadingTxt.text = "{0}%".FormatString(Mathf.FloorToInt(((float)workshopTotalRecordCount - workshopRequiredQueryCount) / workshopTotalRecordCount * 100));
    }
  }

  protected override void Disable()
  {
    randomGamePanelUI.onConfirm -= RandomGamePanelUI_onConfirm;
    WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;
    WorkshopManager.onSearchCompleted -= WorkshopManagerOnonSearchCompleted;
    base.Disable();
  }

  /// <summary>
  /// Reached when the random map panel confirms. The user's map settings, with terrainGenVersion
  /// reset to 0, become the game's map settings, and the game type is set to Random.
  /// </summary>
  private void RandomGamePanelUI_onConfirm()
  {
    ProjectRomeUser.me.mapGenerationSettings.terrainGenVersion = 0;
    param.multiplayerGameSettings.mapGenerationSettings = ProjectRomeUser.me.mapGenerationSettings;
    param.multiplayerGameSettings.scenarioGameType = ScenarioGame.Type.Random;
    // One generation player entry is added for each player spec in the settings. In team mode as
    // built by RefreshMultiplayerPlayerSpecs that list is empty, so nothing is added.
    foreach (var playerSpecs in param.multiplayerGameSettings.playerSpecs)
    {
      ProjectRomeUser.me.mapGenerationSettings.playerSpecs.Add(new MapGenerationSettings.PlayerSpec());
    }
    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
  }

  /// <summary>
  /// Ignored unless the Workshop filter is showing. The rows are cleared, the scenario list
  /// rescanned and the rows drawn again.
  /// </summary>
  private void WorkshopManagerOnonSearchCompleted()
  {
    if (filterType != FilterType.Workshop) return;
    ClearScenarioRows();
    ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.Workshop);
    DrawScenarioRows();
  }

  protected override IEnumerator ProcessOpen(WindowParams parameters)
  {
    // The parameters must be of this window's type, or the cast throws.
    param = (HostMultiplayerChooseScenarioWindowParams) parameters;
    togglesGrp.SetActive(true);

    // The Workshop filter is offered only on the Steam platform.
    if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType != ProjectRomeSettings.PlatformType.Steam)
    {
      workshopTgl.gameObject.SetActive(false);
    }

    randomTgl.gameObject.SetActive(false);
    // Counters are seeded from the incoming settings. With no teams they fall back to 1 team of 2
    // players; with teams the free-for-all count falls back to 2, and otherwise it is taken as is,
    // even if it lies outside 2..8.
    currentTeamCount = param.multiplayerGameSettings.teamSpecs.Count;
    randomIsTeamMode = currentTeamCount > 0;
    if (currentTeamCount > 0)
    {
      currentTeamPlayerCount = param.multiplayerGameSettings.teamSpecs[0].playerSpecs.Count;
    }
    else
    {
      currentTeamCount = MIN_TEAM_COUNT;
      currentTeamPlayerCount = MIN_TEAM_PLAYER_COUNT;
    }
    currentPvPPlayerCount = randomIsTeamMode ? MIN_PVP_PLAYER_COUNT : param.multiplayerGameSettings.playerSpecs.Count;

    // Picks the starting filter from the incoming settings. Existing map settings mean Random,
    // then Workshop, then User; everything else opens on Official. ChangeFilter is called directly
    // because setting a toggle that is already on does not raise its change event.
    if (param.multiplayerGameSettings.mapGenerationSettings != null)
    {
      randomTgl.isOn = true;
      ChangeFilter(FilterType.Random);
    }
    else if (param.multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Workshop)
    {
      workshopTgl.isOn = true;
      ChangeFilter(FilterType.Workshop);
    }
    else if (param.multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.User)
    {
      userMapsTgl.isOn = true;
      ChangeFilter(FilterType.User);
    }
    else
    {
      officialTgl.isOn = true;
      ChangeFilter(FilterType.Official);
    }
    // This method contains no yield, so its body runs as soon as it is called, and only the base
    // coroutine is handed back.
    return base.ProcessOpen(parameters);
  }

  protected override void OnRightClick()
  {
    DoBack();
  }

  /// <summary>
  /// Changes already written to param, such as cleared map settings or rebuilt specs, are not
  /// undone when going back.
  /// </summary>
  private void DoBack()
  {
    WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
  }

  /// <summary>
  /// Map settings are cleared on every filter change, so a random setup reaches the host window
  /// only when RandomGamePanelUI_onConfirm sets them again.
  /// </summary>
  private void ChangeFilter(FilterType filterType)
  {
    this.filterType = filterType;
    param.multiplayerGameSettings.mapGenerationSettings = null;
    DrawScenarioRows();
  }

  private void ChangeTeamMode(bool isOn)
  {
    randomIsTeamMode = isOn;
    RefreshMultiplayerPlayerSpecs();
  }

  /// <summary>
  /// Only one list is filled. With team mode, 2 teams and 3 players each, it builds 2 team specs of
  /// 3 player specs and leaves playerSpecs empty; in free-for-all mode with 4 players it builds 4
  /// player specs and no teams.
  /// </summary>
  private void RefreshMultiplayerPlayerSpecs()
  {
    param.multiplayerGameSettings.teamSpecs.Clear();
    param.multiplayerGameSettings.playerSpecs.Clear();
    
    if (randomIsTeamMode)
    {
      for (int i = 0; i < currentTeamCount; i++)
      {
        MultiplayerTeamSpec multiplayerTeamSpec = new MultiplayerTeamSpec();
        for (int j = 0; j < currentTeamPlayerCount; j++)
        {
          multiplayerTeamSpec.playerSpecs.Add(new MultiplayerPlayerSpec());
        }
        param.multiplayerGameSettings.teamSpecs.Add(multiplayerTeamSpec);
      }
    }
    else
    {
      for (int i = 0; i < currentPvPPlayerCount; i++)
      {
        param.multiplayerGameSettings.playerSpecs.Add(new MultiplayerPlayerSpec());
      }
    }

    RefreshTeamInfo();
  }

  /// <summary>
  /// The counter buttons are disabled at their bounds; for example, a team count of 4 disables the
  /// increase button and 1 disables the decrease button. This is what keeps the counters within
  /// range.
  /// </summary>
  private void RefreshTeamInfo()
  {
    randomTeamCountGrp.SetActive(randomIsTeamMode);
    randomTeamPlayerCountGrp.SetActive(randomIsTeamMode);
    randomPvPPlayerCountGrp.SetActive(!randomIsTeamMode);

    randomTeamCountLbl.text = currentTeamCount.ToString();
    randomTeamPlayerCountLbl.text = currentTeamPlayerCount.ToString();
    randomPvpPlayerCountLbl.text = currentPvPPlayerCount.ToString();

    randomIncreaseTeamCountBtn.interactable = currentTeamCount < MAX_TEAM_COUNT;
    randomDecreaseTeamCountBtn.interactable = currentTeamCount > MIN_TEAM_COUNT;

    randomIncreaseTeamPlayerCountBtn.interactable = currentTeamPlayerCount < MAX_TEAM_PLAYER_COUNT;
    randomDecreaseTeamPlayerCountBtn.interactable = currentTeamPlayerCount > MIN_TEAM_PLAYER_COUNT;

    randomIncreasePvPPlayerCountBtn.interactable = currentPvPPlayerCount < MAX_PVP_PLAYER_COUNT;
    randomDecreasePvPPlayerCountBtn.interactable = currentPvPPlayerCount > MIN_PVP_PLAYER_COUNT;
  }

  public void ClickBack()
  {
    DoBack();
  }

  /// <summary>
  /// Each filter handler reacts only when its toggle turns on, so the toggle being switched off in
  /// a group does not redraw a second time.
  /// </summary>
  public void OnToggleFilterOfficial(bool isOn)
  {
    if (isOn)
    {
      ChangeFilter(FilterType.Official);
    }
  }

  public void OnToggleFilterCampaign(bool isOn)
  {
    if (isOn)
    {
      ChangeFilter(FilterType.Campaign);
    }
  }

  public void OnToggleFilterUser(bool isOn)
  {
    if (isOn)
    {
      ChangeFilter(FilterType.User);
    }
  }

  public void OnToggleFilterWorkshop(bool isOn)
  {
    if (isOn)
    {
      ChangeFilter(FilterType.Workshop);
    }
  }

  public void OnToggleFilterRandom(bool isOn)
  {
    if (isOn)
    {
      ChangeFilter(FilterType.Random);
    }
  }

  /// <summary>
  /// Both team mode handlers ignore the toggle turning off, so switching modes rebuilds the specs
  /// once.
  /// </summary>
  public void OnToggleTeamModeTeam(bool isOn)
  {
    if (!isOn) return;
    ChangeTeamMode(true);
  }

  public void OnToggleTeamModePvP(bool isOn)
  {
    if (!isOn) return;
    ChangeTeamMode(false);
  }

  /// <summary>
  /// Each counter click moves one step and rebuilds the specs; the step stays in range only because
  /// RefreshTeamInfo disables the button at the bound.
  /// </summary>
  public void ClickIncreaseTeamCount()
  {
    currentTeamCount++;
    RefreshMultiplayerPlayerSpecs();
  }

  public void ClickDecreaseTeamCount()
  {
    currentTeamCount--;
    RefreshMultiplayerPlayerSpecs();
  }

  public void ClickIncreaseTeamPlayerCount()
  {
    currentTeamPlayerCount++;
    RefreshMultiplayerPlayerSpecs();
  }

  public void ClickDecreaseTeamPlayerCount()
  {
    currentTeamPlayerCount--;
    RefreshMultiplayerPlayerSpecs();
  }

  public void ClickIncreasePvPPlayerCount()
  {
    currentPvPPlayerCount++;
    RefreshMultiplayerPlayerSpecs();
  }

  public void ClickDecreasePvPPlayerCount()
  {
    currentPvPPlayerCount--;
    RefreshMultiplayerPlayerSpecs();
  }

  /// <summary>
  /// Every value has a case in DrawScenarioRows, so its default branch draws nothing only for
  /// values outside this list.
  /// </summary>
  private enum FilterType
  {
    Official,
    Campaign,
    User,
    Workshop,
    Random
  }
}
