/*
 * Browses Steam Workshop scenarios and starts them in single-player or as a hosted multiplayer
 * game. Opening resets the filters and shows the Featured view. Switching the search type, text,
 * author, player filter, sort order or page goes through DoSearch, which builds tag lists and asks
 * WorkshopManager for one page. When WorkshopManager raises onSearchCompleted, DrawMaps rebuilds
 * the rows from pooled UI objects and reselects the last chosen item. Playing first checks that
 * the scenario's child items are downloaded and current, then closes this window with a close
 * callback that loads the game. Enable and Disable attach and detach every event handler, so they
 * must stay paired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using Steamworks;
using I2.Loc;

public class ScenarioBrowserWindow : ProjectRomeWindow
{
  /// <summary>
  /// Parent transform that the pooled result rows are placed under, in result order.
  /// </summary>
  public  UnityEngine.Transform  contents;
  public  TMPro.TextMeshProUGUI  emptyLbl;
  public  TMPro.TextMeshProUGUI  loadingLbl;

  [Space()]
  public  GameObject                       featuredGrp;
  public  ScenarioBrowserFeaturedItemUI[]  featuredItemUIs;
  public  ToggleGroup                      featuredToggleGroup;
  
  [Space()]
  public  GameObject  scrollListGrp;
  
  [Space()]
  public  GameObject  headerGrp;

  public  Toggle  allTagTgl;

  [Header("Search")]
  public  GameObject       filterNoAuthorPaddingGrp;
  public  GameObject       creatorFilterGrp;
  public  TextMeshProUGUI  creatorFilterNameTxt;

  [Header("Player Count")]
  public  TextMeshProUGUI  playerCountLbl;
  public  GameObject       playerCountCombatIconImg;

  [Header("Sort Type")]
  public  TextMeshProUGUI  sortTypeLbl;
  
  [Header("Footer")]
  public  GameObject       footerGrp;
  public  GameObject       footerPageInfoGrp;
  public  TextMeshProUGUI  pageStartCountLbl;
  public  TextMeshProUGUI  pageEndCountLbl;
  public  TextMeshProUGUI  pageTotalCountLbl;
  public  Button           prevBtn;
  public  Button           nextBtn;

  [Space()]
  public  ScenarioBrowserPanel  scenarioBrowserPanel;

  /// <summary>
  /// Rows drawn for the current page; a row's position here equals the index passed to its Init,
  /// which ScenarioButton_onClick uses to deselect the other rows.
  /// </summary>
  private  List<ScenarioBrowserRowUI>  rows  = new List<ScenarioBrowserRowUI>();

  /// <summary>
  /// Published file id of the last scenario opened in the details panel, or 0 when none; DrawMaps
  /// uses it to reselect that row after a redraw.
  /// </summary>
  private  ulong  lastPublishedFileId;

  /// <summary>
  /// Returns every pooled row and forgets them. It runs before each redraw and on destroy so that
  /// rows do not pile up under contents.
  /// </summary>
  private  void ClearMaps()
  {
    ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ScenarioBrowserRowUI>();
    rows.Clear();
  }

  /// <summary>
  /// Rebuilds the result list from WorkshopManager's cached results for the last query without
  /// issuing a new query. resultsCount and isNextPageEnabled are set before RefreshPage so the
  /// footer shows the new page's numbers.
  /// </summary>
  private  void DrawMaps()
  {
    ClearMaps();

    List<SteamUGCDetails_t> searchResults = ResourceSingleton<WorkshopManager>.Instance.GetSearchResults();
    resultsCount = searchResults.Count;
    isNextPageEnabled = ResourceSingleton<WorkshopManager>.Instance.HasNextPage();
    RefreshPage();

    // This runs after RefreshPage, which always turns the page info on, so an empty result set
    // ends with it hidden.
    footerPageInfoGrp.SetActive(searchResults.Count != 0);
    emptyLbl.gameObject.SetActive(searchResults.Count == 0);
    loadingLbl.gameObject.SetActive(false);

    // Counts only the rows actually drawn. Skipped scenarios leave no gaps, which keeps row
    // indexes aligned with rows.
    int rowIndex = 0;
    foreach (SteamUGCDetails_t scenarioDetails in searchResults)
    {
      ScenarioGameMetadata metadata = GetMetadata(scenarioDetails.m_nPublishedFileId.m_PublishedFileId);

      // Scenarios built for a newer bundle version than this build are skipped.
      if (metadata == null || metadata.bundleVersion <= ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion)
      {
        ScenarioBrowserRowUI scenario = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioBrowserRowUI>();
        scenario.Init(rowIndex, scenarioDetails, metadata);
        scenario.onSelect += ScenarioButton_onClick;
        scenario.Activate(contents);

        scenario.transform.SetAsLastSibling();

        rows.Add(scenario);
        rowIndex++;
      }
    }

    Debug.Log("DrawMaps");
    // A redraw closes the details panel. Only the row highlight is restored, not the panel.
    scenarioBrowserPanel.gameObject.SetActive(false);

    foreach (ScenarioBrowserRowUI row in rows)
    {
      if (row.scenarioDetails.m_nPublishedFileId.m_PublishedFileId == lastPublishedFileId)
      {
        row.Set(true);
      }
    }
  }

  /// <summary>
  /// Returns decoded metadata for a workshop id, or null when WorkshopManager has none or the
  /// string is empty. DrawMaps still draws a row when this returns null.
  /// </summary>
  private  ScenarioGameMetadata  GetMetadata(ulong id)
  {
    ScenarioGameMetadata metadata = null;

    string metadataStr = "";
    if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(id, out metadataStr) && !string.IsNullOrEmpty(metadataStr))
    {
      metadata = new ScenarioGameMetadata();
      metadata.DecodeFromStr(metadataStr);
    }

    return metadata;
  }

  /// <summary>
  /// Subscribes to workshop search and subscription events and to the panel and featured-item
  /// callbacks. Disable removes each of these, apart from the featured onClick handlers.
  /// </summary>
  protected override void Enable()
  {
    base.Enable();

    WorkshopManager.onSearchCompleted += OnSearchCompleted;
    WorkshopManager.onSubscribeEvent += OnSubscribeEvent;
    WorkshopManager.onUnsubscribeEvent += OnSubscribeEvent;

    scenarioBrowserPanel.onClickAuthor += ScenarioBrowserPanelOnonClickAuthor;
    scenarioBrowserPanel.onPlayScenario += ScenarioPanel_onPlay;
    scenarioBrowserPanel.onPlayMultiplayerScenario += ScenarioPanel_onPlayMultiplayer;
    
    foreach (ScenarioBrowserFeaturedItemUI featuredItemUI in featuredItemUIs)
    {
      featuredItemUI.Enable();
      featuredItemUI.onClick += FeaturedItemUIOnonClick;
    }
    
    scenarioBrowserPanel.Enable();
  }

  protected override void Disable()
  {
    base.Disable();

    WorkshopManager.onSearchCompleted -= OnSearchCompleted;
    WorkshopManager.onSubscribeEvent -= OnSubscribeEvent;
    WorkshopManager.onUnsubscribeEvent -= OnSubscribeEvent;

    scenarioBrowserPanel.onClickAuthor -= ScenarioBrowserPanelOnonClickAuthor;
    scenarioBrowserPanel.onPlayScenario -= ScenarioPanel_onPlay;
    scenarioBrowserPanel.onPlayMultiplayerScenario -= ScenarioPanel_onPlayMultiplayer;

    foreach (ScenarioBrowserFeaturedItemUI featuredItemUI in featuredItemUIs)
    {
      featuredItemUI.Disable();
    }
    
    scenarioBrowserPanel.Disable();
  }
  
  /// <summary>
  /// Shows a featured item in the details panel and remembers its id, the same way a list row does.
  /// </summary>
  private  void FeaturedItemUIOnonClick(SteamUGCDetails_t scenarioDetails)
  {
    scenarioBrowserPanel.gameObject.SetActive(true);
    scenarioBrowserPanel.SetupForScenarioDetails(scenarioDetails);

    lastPublishedFileId = scenarioDetails.m_nPublishedFileId.m_PublishedFileId;
  }

  /// <summary>
  /// Performs a redraw requested by OnSubscribeEvent once, on the next Update, and then clears the
  /// flag.
  /// </summary>
  protected override void Update()
  {
    base.Update();

    if (refreshNextFrame)
    {
      DrawMaps();
      refreshNextFrame = false;
    }
  }

  /// <summary>
  /// Set when a subscribe or unsubscribe event arrives while the list is visible. It is consumed by
  /// Update.
  /// </summary>
  private  bool  refreshNextFrame;

  /// <summary>
  /// Called when a workshop query finishes; draws its results at once.
  /// </summary>
  private  void OnSearchCompleted()
  {
    Debug.Log("OnSearchCompleted - currentPageIndex: " +  currentPageIndex +  ", isNextPageEnabled: " +  isNextPageEnabled);
    
    DrawMaps();
  }

  /// <summary>
  /// Subscribe and unsubscribe events share this handler. In the Featured view the list is hidden,
  /// so no redraw is queued. Otherwise the redraw is deferred to Update through refreshNextFrame.
  /// </summary>
  private  void OnSubscribeEvent(ulong id)
  {
    if (currentSearchType == SearchType.Featured)
    {
      return;
    }

    refreshNextFrame = true;
  }
  
  /// <summary>
  /// Returns the pooled rows and clears the panel before the base teardown runs.
  /// </summary>
  public override void FinaliseDestroy()
  {
    ClearMaps();
    scenarioBrowserPanel.Clear();

    base.FinaliseDestroy();
  }

  /// <summary>
  /// Which source DoSearch queries. Featured has no query; it is filled from the configured
  /// featured ids instead.
  /// </summary>
  public  enum  SearchType
  {
    All,
    Favourites,
    Subscribed,
    Featured,
  }

  /// <summary>
  /// Player filter values in the order the player-count arrows cycle through them. BuildSearchTags
  /// maps each value to Workshop tags.
  /// </summary>
  public  enum  PlayerFilterType
  {
    All,
    SinglePlayerPeaceful,
    SinglePlayerMilitary,
    MultiplayerPvp,
    MultiplayerCoopPeaceful,
    MultiplayerCoopMilitary,
  }

  private  string  currentSearchText                     = "";
  private  ulong  currentCreatorSearchUserId              = 0;
  private  string  currentCreatorSearchText               = "";
  private  List<string>  currentSearchRequiredTags        = new();
  private  List<string>  currentSearchExcludedTags        = new();
  private  SearchType  currentSearchType                  = SearchType.All;
  private  PlayerFilterType  currentPlayerFilterType      = PlayerFilterType.All;
  /// <summary>
  /// One-based page number sent with each query. RefreshPage computes the first result number from
  /// it.
  /// </summary>
  private  uint  currentPageIndex                         = 1;
  private  bool  isNextPageEnabled;
  /// <summary>
  /// Number of results on the current page, taken from the last DrawMaps.
  /// </summary>
  private  int  resultsCount;

  /// <summary>
  /// Sort choices cycled by ChangeSortType. currentSortTypeIndex indexes into this list.
  /// </summary>
  private  List<EUGCQuery>  sortTypes = new ()
  {
    EUGCQuery.k_EUGCQuery_RankedByPublicationDate,
    EUGCQuery.k_EUGCQuery_RankedByTotalUniqueSubscriptions,
    EUGCQuery.k_EUGCQuery_RankedByVote,
  };

  private  int  currentSortTypeIndex;

  /// <summary>
  /// Resets the search text, the selection and the filter visuals, then switches to Featured. In
  /// that view UpdateSearchType issues no query. The loading label is shown until results are
  /// drawn. Workshop scenarios are refreshed before the base open runs.
  /// </summary>
  protected override IEnumerator ProcessOpen(WindowParams parameters)
  {
    currentSearchText = "";

    RefreshPlayerCount();
    RefreshSortType();

    UpdateSearchType(SearchType.Featured);
    
    RefreshPage();

    emptyLbl.gameObject.SetActive(false);
    loadingLbl.gameObject.SetActive(true);
    scenarioBrowserPanel.gameObject.SetActive(false);
    
    RefreshSearchFilterVisuals();

    lastPublishedFileId = 0;

    ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.Workshop);

    return base.ProcessOpen(parameters);
  }

  /// <summary>
  /// Runs the first search once the open animation is done. In the Featured view with no author
  /// filter, this issues no query.
  /// </summary>
  protected override void OnOpenComplete()
  {
    base.OnOpenComplete();

    DoSearch();
  }

  /// <summary>
  /// Clears the drawn rows, shows the loading label and sends one query. The rows are redrawn only
  /// later, when onSearchCompleted fires. pageIndex defaults to 1, so any filter change goes back
  /// to the first page. RefreshPage runs here with the previous resultsCount until new results
  /// arrive.
  /// </summary>
  private  void DoSearch(uint pageIndex = 1, bool shouldClearFooter = false)
  {
    currentPageIndex = pageIndex;
    
    RefreshPage();

    if (shouldClearFooter)
    {
      ClearFooter();
    }

    emptyLbl.gameObject.SetActive(false);
    loadingLbl.gameObject.SetActive(true);

    BuildSearchTags();
    ClearMaps();
    
    // -- Author Filter --
    if (currentCreatorSearchUserId > 0)
    {
      // The creator query has its own ordering. Publication date maps to newest created first, and
      // subscriptions or votes map to vote score. The default covers any other sort type.
      EUserUGCListSortOrder searchOrder = EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc;
      EUGCQuery sortType = sortTypes[currentSortTypeIndex];
      if (sortType == EUGCQuery.k_EUGCQuery_RankedByPublicationDate)
      {
        searchOrder = EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc;
      }
      else if (sortType == EUGCQuery.k_EUGCQuery_RankedByTotalUniqueSubscriptions || sortType == EUGCQuery.k_EUGCQuery_RankedByVote)
      {
        searchOrder = EUserUGCListSortOrder.k_EUserUGCListSortOrder_VoteScoreDesc;
      }

      if (currentSearchType == SearchType.All)
      {
        ResourceSingleton<WorkshopManager>.Instance.QueryCreatorItems(EUserUGCList.k_EUserUGCList_Published, searchOrder, new CSteamID(currentCreatorSearchUserId), pageIndex, currentSearchText, currentSearchRequiredTags, currentSearchExcludedTags);
      }
    }
    // -- Main search --
    else
    {
      // Favourites and Subscribed ignore the search text and sort order and send only the tags.
      // Featured has no case here, so nothing is queried.
      switch (currentSearchType)
      {
        case SearchType.All:
          ResourceSingleton<WorkshopManager>.Instance.QueryAllItems(sortTypes[currentSortTypeIndex], pageIndex, currentSearchText, currentSearchRequiredTags, currentSearchExcludedTags);
          break;
        case SearchType.Favourites:
          ResourceSingleton<WorkshopManager>.Instance.QueryUserListType(EUserUGCList.k_EUserUGCList_Favorited, pageIndex, currentSearchRequiredTags, currentSearchExcludedTags);
          break;
        case SearchType.Subscribed:
          ResourceSingleton<WorkshopManager>.Instance.QueryUserListType(EUserUGCList.k_EUserUGCList_Subscribed, pageIndex, currentSearchRequiredTags, currentSearchExcludedTags);
          break;
      }
    }
  }

  /// <summary>
  /// Rebuilds both tag lists from scratch on every search. "Map" is always required. For example,
  /// MultiplayerCoopPeaceful requires Map, Multiplayer and Co-op and excludes Military. All adds
  /// nothing beyond Map.
  /// </summary>
  private  void BuildSearchTags()
  {
    currentSearchRequiredTags.Clear();
    currentSearchRequiredTags.Add("Map");

    currentSearchExcludedTags.Clear();
      
    switch (currentPlayerFilterType)
    {
      case PlayerFilterType.SinglePlayerPeaceful:
        currentSearchRequiredTags.Add("Peaceful");
        currentSearchExcludedTags.Add("Multiplayer");
        break;
      case PlayerFilterType.SinglePlayerMilitary:
        currentSearchRequiredTags.Add("Military");
        currentSearchExcludedTags.Add("Multiplayer");
        break;
      case PlayerFilterType.MultiplayerPvp:
        currentSearchRequiredTags.Add("Multiplayer");
        currentSearchExcludedTags.Add("Co-op");
        break;
      case PlayerFilterType.MultiplayerCoopPeaceful:
        currentSearchRequiredTags.Add("Multiplayer");
        currentSearchRequiredTags.Add("Co-op");
        currentSearchExcludedTags.Add("Military");
        break;
      case PlayerFilterType.MultiplayerCoopMilitary:
        currentSearchRequiredTags.Add("Multiplayer");
        currentSearchRequiredTags.Add("Co-op");
        currentSearchRequiredTags.Add("Military");
        break;
    }
  }

  /// <summary>
  /// Leaving the browser opens the main menu window.
  /// </summary>
  private  void DoClose()
  {
    WindowManager.instance.OpenWindow<MainMenuWindow>();
  }
  
  protected override void OnRightClick()
  {
    DoClose();
  }

  /// <summary>
  /// Deselects every other row, shows the chosen scenario in the panel and remembers its id for
  /// reselection after a redraw.
  /// </summary>
  private  void ScenarioButton_onClick(int index, SteamUGCDetails_t scenarioDetails)
  {
    for (int i = 0; i < rows.Count; i++)
    {
      if (i != index)
      {
        rows[i].Set(false);
      }
    }

    scenarioBrowserPanel.gameObject.SetActive(true);
    scenarioBrowserPanel.SetupForScenarioDetails(scenarioDetails);

    lastPublishedFileId = scenarioDetails.m_nPublishedFileId.m_PublishedFileId;
  }

  /// <summary>
  /// Sets the author filter from the panel. Outside the All view, it turns the All toggle on
  /// instead of searching here, because DoSearch only queries creator items for All.
  /// </summary>
  private  void ScenarioBrowserPanelOnonClickAuthor(ulong userId, string username)
  {
    currentCreatorSearchUserId  = userId;
    currentCreatorSearchText    = username;
    RefreshSearchFilterVisuals();

    if (currentSearchType != SearchType.All)
    {
      allTagTgl.isOn = true;
    }
    else
    {
      DoSearch();
    }
  }

  /// <summary>
  /// Clears the author filter. UpdateSearchType passes false because it runs its own search right
  /// after.
  /// </summary>
  private  void ClearAuthorFilter(bool shouldDoSearch = true)
  {
    currentCreatorSearchUserId  = 0;
    currentCreatorSearchText    = "";
    RefreshSearchFilterVisuals();
    
    if (shouldDoSearch)
    {
      DoSearch();
    }
  }

  /// <summary>
  /// Shows either the creator filter chip or the padding used when no author is set, never both.
  /// </summary>
  private  void RefreshSearchFilterVisuals()
  {
    creatorFilterGrp.SetActive(currentCreatorSearchUserId != 0);
    creatorFilterNameTxt.text = currentCreatorSearchText;

    filterNoAuthorPaddingGrp.SetActive(currentCreatorSearchUserId == 0);
  }
  
  /// <summary>
  /// Finds the local workshop scenario file with the panel's published id. If none matches, nothing
  /// happens. Only the first match is handled, because of the return.
  /// </summary>
  private  void ScenarioPanel_onPlay(SteamUGCDetails_t scenarioDetails, ScenarioDifficulty scenarioDifficulty)
  {
    foreach (var scenarioFile in ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFiles())
    {
      if (scenarioFile.publishedFileId == scenarioDetails.m_nPublishedFileId.m_PublishedFileId)
      {
        bool anyNeedsDownload = false;
        // A download is needed if any child item is unsubscribed, not installed or needs an
        // update. The loop stops at the first such child. If TryGetChildren fails, the scenario is
        // played directly.
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetChildren(scenarioFile.publishedFileId, out var childrenFileIds))
        {
          foreach (var childId in childrenFileIds)
          {
            bool isSubscribed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(childId, EItemState.k_EItemStateSubscribed);
            bool isInstalled = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(childId, EItemState.k_EItemStateInstalled);
            bool needsUpdate = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(childId, EItemState.k_EItemStateNeedsUpdate);
            bool needsDownload = !isSubscribed || !isInstalled || needsUpdate;
            if (needsDownload)
            {
              anyNeedsDownload = true;
              break;
            }
          }
        }
        
        if (anyNeedsDownload)
        {
          WindowManager.instance.OpenWindowOverlay<DownloadingWorkshopItemChildrenWindow>(new DownloadingWorkshopItemChildrenWindowParams()
          {
            publishedFileId = scenarioFile.publishedFileId,
            childrenFileIds = childrenFileIds,
            completeFunc = (wasSuccessful) =>
            {
              // Only a successful download closes the window and plays. On failure the browser
              // stays open.
              if (wasSuccessful)
              {
                // Play is deferred to the close callback, so the game starts as this window
                // closes.
                SetCloseFunc(() =>
                {
                  DoPlay(scenarioFile, scenarioDifficulty);
                });
                
                CloseSelf();
              }
            },
          });
        }
        else
        {
          SetCloseFunc(() =>
          {
            DoPlay(scenarioFile, scenarioDifficulty);
          });
          
          CloseSelf();
        }

        return;
      }
    }
  }

  /// <summary>
  /// Same lookup and child-download check as ScenarioPanel_onPlay, but on success it hosts a
  /// multiplayer game with the chosen privacy.
  /// </summary>
  private  void ScenarioPanel_onPlayMultiplayer(SteamUGCDetails_t scenarioDetails, bool isPrivate)
  {
    foreach (var scenarioFile in ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFiles())
    {
      if (scenarioFile.publishedFileId == scenarioDetails.m_nPublishedFileId.m_PublishedFileId)
      {
        bool anyNeedsDownload = false;
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetChildren(scenarioFile.publishedFileId, out var childrenFileIds))
        {
          foreach (var childId in childrenFileIds)
          {
            bool isSubscribed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(childId, EItemState.k_EItemStateSubscribed);
            bool isInstalled = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(childId, EItemState.k_EItemStateInstalled);
            bool needsUpdate = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(childId, EItemState.k_EItemStateNeedsUpdate);
            bool needsDownload = !isSubscribed || !isInstalled || needsUpdate;
            if (needsDownload)
            {
              anyNeedsDownload = true;
              break;
            }
          }
        }
        
        if (anyNeedsDownload)
        {
          WindowManager.instance.OpenWindowOverlay<DownloadingWorkshopItemChildrenWindow>(new DownloadingWorkshopItemChildrenWindowParams()
          {
            publishedFileId = scenarioFile.publishedFileId,
            childrenFileIds = childrenFileIds,
            completeFunc = (wasSuccessful) =>
            {
              if (wasSuccessful)
              {
                SetCloseFunc(() =>
                {
                  DoPlayMultiplayer(scenarioFile, isPrivate);
                });
                
                CloseSelf();
              }
            },
          });
        }
        else
        {
          SetCloseFunc(() =>
          {
            DoPlayMultiplayer(scenarioFile, isPrivate);
          });
          
          CloseSelf();
        }

        return;
      }
    }
  }

  /// <summary>
  /// Starts the scenario only if its bundle loads as valid; otherwise it shows an alert. The
  /// workshop-map achievement is registered after the game starts.
  /// </summary>
  private  void DoPlay(ScenarioFile scenarioFile, ScenarioDifficulty scenarioDifficulty)
  {
    Debug.LogFormat("DoPlay() - scenarioFile: {0}", scenarioFile);

    var scenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);
    if (scenario.isValidBundle)
    {
      CoreManager.instance.PlayScenario(scenario, scenarioDifficulty, false, scenarioFile.rootDirectory, scenarioFile.publishedFileId);
      ProjectRomeUser.me.RegisterAchievement(AchievementID.PLAY_A_WORKSHOP_MAP, -1);
    }
    else
    {
      WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
      {
        message = "This map requires a newer version of The Colonists! Check Steam for the latest version.",
        
        showBackgroundFade = true,
      });
    }
  }

  /// <summary>
  /// Fills the user's saved multiplayer settings from the scenario and opens the hosting window.
  /// The scenario is loaded twice. The first load checks the bundle. The second reads scenarioData
  /// from the workshop folder by filename.
  /// </summary>
  private  void DoPlayMultiplayer(ScenarioFile scenarioFile, bool isPrivate)
  {
    Debug.LogFormat("DoPlay() - scenarioFile: {0}", scenarioFile);
    var scenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);
    if (scenario.isValidBundle)
    {
      ProjectRomeUser.me.RegisterAchievement(AchievementID.PLAY_A_WORKSHOP_MAP, -1);

      var multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings;
      multiplayerGameSettings.isPrivateGame               = isPrivate;
      multiplayerGameSettings.bundleVersion               = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
      multiplayerGameSettings.version                     = ResourceSingleton<ProjectRomeSettings>.Instance.version;
      multiplayerGameSettings.requiredBundleVersion       = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion;
      multiplayerGameSettings.requiredVersion             = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerVersion;
      
      multiplayerGameSettings.scenarioGameType            = ScenarioGame.Type.Workshop;
      multiplayerGameSettings.scenarioPublishedFileId     = scenarioFile.publishedFileId;

      var scenarioFolder = ResourceSingleton<WorkshopManager>.Instance.GetWorkshopFolder(scenarioFile.publishedFileId);
      var addressablesScenario = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(ScenarioGame.Type.Workshop, scenarioFile.filename, scenarioFolder);
      if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(scenarioFile.publishedFileId, out var details))
      {
        // The scenario name is set only when Steam details are cached for this id. Otherwise the
        // previous value is kept.
        multiplayerGameSettings.scenarioName              = details.m_rgchTitle;
      }
      multiplayerGameSettings.scenarioFilename            = scenarioFile.filename;
      Debug.LogFormat("param.multiplayerGameSettings.scenarioFilename: {0}", multiplayerGameSettings.scenarioFilename);
      
      Debug.LogFormat("scenario: {0}", addressablesScenario);
      Debug.LogFormat("scenario.scenarioData: {0}", addressablesScenario.scenarioData);
      Debug.LogFormat("scenario.scenarioData.players: {0}", addressablesScenario.scenarioData.players.PrintList());
      multiplayerGameSettings.ProcessScenarioPlayers(addressablesScenario.scenarioData);
      multiplayerGameSettings.fogOfWar                    = addressablesScenario.scenarioData.isTerritoryEnabled ? GameSettingFogOfWar.ON : GameSettingFogOfWar.OFF;
      multiplayerGameSettings.timeLimitInMonths           = addressablesScenario.scenarioData.timeLimitInMonths;
      // The victory groups are rebuilt from the scenario's data, chosen in this order: the NORMAL
      // difficulty entry if present, then time-limit groups when the limit is above zero, then the
      // plain groups.
      multiplayerGameSettings.victoryConditionGroups.Clear();
      // Copy victory conditions for normal mode
      if (addressablesScenario.scenarioData.victoryConditionsDict.TryGetValue(ScenarioDifficulty.NORMAL, out var victoryConditionInfoList))
      {
        multiplayerGameSettings.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
        foreach (var victoryConditionInfo in victoryConditionInfoList)
        {
          multiplayerGameSettings.victoryConditionGroups[0].victoryConditionInfos.Add(victoryConditionInfo.Clone());
        }
      }
      // Copy victory conditions for time limit mode
      else if (multiplayerGameSettings.timeLimitInMonths > 0)
      {
        foreach (ScenarioVictoryConditionGroup victoryConditionGroup in addressablesScenario.scenarioData.timeLimitVictoryConditionGroups)
        {
          ScenarioVictoryConditionGroup victoryConditionGroupClone = new ScenarioVictoryConditionGroup(); 
          multiplayerGameSettings.victoryConditionGroups.Add(victoryConditionGroupClone);
          foreach (ScenarioVictoryConditionInfo victoryConditionInfoClone in victoryConditionGroup.victoryConditionInfos)
          {
            victoryConditionGroupClone.victoryConditionInfos.Add(victoryConditionInfoClone);
          }
        }
      }
      // Copy victory conditions for normal mode. We use normal victory conditions if the time limit is 0 and they didn't add a time limit victory condition
      else
      {
        foreach (ScenarioVictoryConditionGroup victoryConditionGroup in addressablesScenario.scenarioData.victoryConditionGroups)
        {
          ScenarioVictoryConditionGroup victoryConditionGroupClone = new ScenarioVictoryConditionGroup(); 
          multiplayerGameSettings.victoryConditionGroups.Add(victoryConditionGroupClone);
          foreach (ScenarioVictoryConditionInfo victoryConditionInfoClone in victoryConditionGroup.victoryConditionInfos)
          {
            victoryConditionGroupClone.victoryConditionInfos.Add(victoryConditionInfoClone);
          }
        }
      }
      
      // The settings are saved before Init and before the hosting window receives the same object.
      ProjectRomeUser.me.Save();
      
      ProjectRomeUser.me.multiplayerGameSettings.Init();
      WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams()
      {
        multiplayerGameSettings = ProjectRomeUser.me.multiplayerGameSettings,
      });
    }
    else
    {
      WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
      {
        message = "This map requires a newer version of The Colonists! Check Steam for the latest version.",
        
        showBackgroundFade = true,
      });
    }
  }

  /// <summary>
  /// Switches the visible layout for the new search type. Featured shows the featured grid and
  /// hides the header, list and footer. Every other type starts a search from page 1 with the
  /// footer cleared.
  /// </summary>
  private  void UpdateSearchType(SearchType newSearchType)
  {
    Debug.LogFormat("UpdateSearchType - newSearchType: {0}", newSearchType);
    
    currentSearchType = newSearchType;

    headerGrp.SetActive(currentSearchType != SearchType.Featured);
    featuredGrp.SetActive(currentSearchType == SearchType.Featured);
    scrollListGrp.SetActive(currentSearchType != SearchType.Featured);
    footerGrp.SetActive(currentSearchType != SearchType.Featured);

    // Favourites and Subscribed drop the author filter without searching, because DoSearch follows
    // below.
    if (currentSearchType == SearchType.Favourites || currentSearchType == SearchType.Subscribed)
    {
      ClearAuthorFilter(false);
    }

    if (currentSearchType != SearchType.Featured)
    {
      DoSearch(1, true);
    }
    else
    {
      // Entering Featured clears any featured selection and closes the details panel before
      // rebinding the items.
      featuredToggleGroup.SetAllTogglesOff(true);
      scenarioBrowserPanel.gameObject.SetActive(false);
      RefreshFeatured();
    }
  }

  /// <summary>
  /// Binds featured slot i to configured id i. Slots beyond the configured ids, or all slots when
  /// the array is null, are left as they were.
  /// </summary>
  private  void RefreshFeatured()
  {
    for (int i = 0; i < featuredItemUIs.Length; i++)
    {
      var featuredItem = featuredItemUIs[i];

      if (ResourceSingleton<ProjectRomeSettings>.Instance.featuredWorkshopMapIds != null &&
          i < ResourceSingleton<ProjectRomeSettings>.Instance.featuredWorkshopMapIds.Length)
      {
        featuredItem.Init(ResourceSingleton<ProjectRomeSettings>.Instance.featuredWorkshopMapIds[i]);
      }
    }
  }

  private  void UpdateSearchText(string newSearchText)
  {
    currentSearchText = newSearchText;

    DoSearch();
  }

  /// <summary>
  /// Steps the player filter and wraps it at both ends. For example, if the value list holds the
  /// six enum values, MultiplayerCoopMilitary (5) + 1 = 6 wraps to All, and All - 1 = -1 wraps to
  /// 5.
  /// </summary>
  private  void ChangePlayerCount(int change)
  {
    currentPlayerFilterType = (PlayerFilterType) ((int) currentPlayerFilterType + change);
    if ((int) currentPlayerFilterType >= EnumUtil.GetValueList<PlayerFilterType>().Count)
    {
      currentPlayerFilterType = PlayerFilterType.All;
    }
    else if ((int) currentPlayerFilterType < 0)
    {
      currentPlayerFilterType = (PlayerFilterType) (EnumUtil.GetValueList<PlayerFilterType>().Count - 1);
    }

    DoSearch();
    RefreshPlayerCount();
  }

  /// <summary>
  /// The combat icon is always hidden here. The label comes from a localisation key numbered by
  /// filter.
  /// </summary>
  private  void RefreshPlayerCount()
  {
    playerCountCombatIconImg.SetActive(false);
    
    switch (currentPlayerFilterType)
    {
      case PlayerFilterType.All:
        playerCountLbl.text = LocalizationManager.GetTranslation("ScenarioBrowser_FilterPlayers_0");
        break;

      case PlayerFilterType.SinglePlayerPeaceful:
        playerCountLbl.text = LocalizationManager.GetTranslation("ScenarioBrowser_FilterPlayers_1");
        break;

      case PlayerFilterType.SinglePlayerMilitary:
        playerCountLbl.text = LocalizationManager.GetTranslation("ScenarioBrowser_FilterPlayers_2");
        break;

      case PlayerFilterType.MultiplayerPvp:
        playerCountLbl.text = LocalizationManager.GetTranslation("ScenarioBrowser_FilterPlayers_3");
        break;

      case PlayerFilterType.MultiplayerCoopPeaceful:
        playerCountLbl.text = LocalizationManager.GetTranslation("ScenarioBrowser_FilterPlayers_4");
        break;
      case PlayerFilterType.MultiplayerCoopMilitary:
        playerCountLbl.text = LocalizationManager.GetTranslation("ScenarioBrowser_FilterPlayers_5");
        break;
    }
  }

  /// <summary>
  /// Steps through the three sort types with wraparound. Index 2 + 1 goes to 0, and 0 - 1 goes to
  /// 2.
  /// </summary>
  private  void ChangeSortType(int change)
  {
    currentSortTypeIndex += change;
    if (currentSortTypeIndex >= sortTypes.Count)
    {
      currentSortTypeIndex = 0;
    }
    else if (currentSortTypeIndex < 0)
    {
      currentSortTypeIndex = sortTypes.Count - 1;
    }
    
    DoSearch();
    RefreshSortType();
  }

  private  void RefreshSortType()
  {
    sortTypeLbl.text = Lexicon.GetName(sortTypes[currentSortTypeIndex]);
  }

  /// <summary>
  /// The change is added as uint. Casting -1 gives 4294967295, so the addition wraps: page 3
  /// becomes 2, and page 1 becomes 0, which the check below resets to 1.
  /// </summary>
  private  void ChangePageIndex(int change)
  {
    currentPageIndex += (uint)change;
    if (currentPageIndex < 1)
    {
      currentPageIndex = 1;
    }
    
    RefreshPage();
    DoSearch(currentPageIndex);
  }

  /// <summary>
  /// Fills the footer. For example, if 50 results fit on a page, page 3 with 12 results shows 101
  /// as the start and 112 as the end. The previous button is shown only beyond page 1, and the next
  /// button only when WorkshopManager reported another page.
  /// </summary>
  private  void RefreshPage()
  {
    uint resultsPerPage = ResourceSingleton<WorkshopManager>.Instance.GetSearchResultsPerPage();
    uint startCount = resultsPerPage * (currentPageIndex - 1);

    pageStartCountLbl.text = (startCount + 1).ToString();
    pageEndCountLbl.text = (startCount + resultsCount).ToString();
    pageTotalCountLbl.text = ResourceSingleton<WorkshopManager>.Instance.GetTotalSearchResultCount().ToString();
    footerPageInfoGrp.SetActive(true);

    prevBtn.gameObject.SetActive(currentPageIndex > 1);
    nextBtn.gameObject.SetActive(isNextPageEnabled);
  }

  private  void ClearFooter()
  {
    footerPageInfoGrp.SetActive(false);
  }

  public  void ClickClose()
  {
    DoClose();
  }

  public  void ClickRefresh()
  {
    DoSearch();
  }
  
  /// <summary>
  /// The search-type toggle handlers act only when set is true, so a toggle being switched off
  /// starts no search.
  /// </summary>
  public  void SetSearchType_All(bool set)
  {
    if (set)
    {
      UpdateSearchType(SearchType.All);
    }
  }

  public  void SetSearchType_Featured(bool set)
  {
    if (set)
    {
      UpdateSearchType(SearchType.Featured);
    }
  }

  public  void SetSearchType_Favourites(bool set)
  {
    if (set)
    {
      UpdateSearchType(SearchType.Favourites);
    }
  }

  public  void SetSearchType_Subscribed(bool set)
  {
    if (set)
    {
      UpdateSearchType(SearchType.Subscribed);
    }
  }

  /// <summary>
  /// Each edit commit searches again from page 1 with the new text.
  /// </summary>
  public  void OnEndEditSearchText(string val)
  {
    UpdateSearchText(val);
  }

  public  void ClearSearchText()
  {
    UpdateSearchText("");
  }

  public  void ClickClearCreatorSearchText()
  {
    ClearAuthorFilter();
  }

  public  void ClickIncreasePlayerCount()
  {
    ChangePlayerCount(1);
  }

  public  void ClickDecreasePlayerCount()
  {
    ChangePlayerCount(-1);
  }
  
  public  void ClickIncreaseSortType()
  {
    ChangeSortType(1);
  }

  public  void ClickDecreaseSortType()
  {
    ChangeSortType(-1);
  }
  
  public  void ClickIncreasePageIndex()
  {
    ChangePageIndex(1);
  }

  public  void ClickDecreasePageIndex()
  {
    ChangePageIndex(-1);
  }

  public  void ClickOpenMapEditor()
  {
    WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
  }

  /// <summary>
  /// Opens the game's Workshop web page in the Steam overlay.
  /// </summary>
  public  void ClickOpenSteamWorkshop()
  {
    SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/YOUR_APP_ID/workshop/");
  }
}
