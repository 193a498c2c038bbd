/*
 * Detail panel for one Steam Workshop scenario. SetupForScenarioDetails fills the title, preview,
 * player counts, victory conditions, date, author and votes, then starts queries for fresh
 * details, the user's vote and favourites. Update calls RefreshState every frame, which keeps the
 * subscribe, play and download controls, the star rating and the favourite marker in step with the
 * item's Steam state, and starts downloads when needed. The metaData field, decoded in
 * PopulateVictoryConditions, is shared by the player-count text and RefreshState. Enable and
 * Disable hook and unhook the WorkshopManager's static events, and pooled rows go back to the
 * AssetPoolManager through Clear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MiroRix.UI;
using I2.Loc;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioBrowserPanel : MonoBehaviour {
    /// <summary>
    /// Set by SetupForScenarioDetails and replaced when a query for the same item completes; every
    /// Steam call and button event uses its published file id.
    /// </summary>
    public SteamUGCDetails_t scenarioDetails { get; private set; }

    public RawImage previewImg;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI dateUpdatedText;
    public TextMeshProUGUI authorText;
    public TextMeshProUGUI playerCountText;
    public GameObject singlePlayerIconGrp;
    public GameObject multiplayerIconGrp;
    public GameObject dlc1RequiredBodyGrp;
    public GameObject dlc1EnabledBodyGrp;
    public GameObject iconsInfoGrp;
    public GameObject designedForMultiplayerGrp;
    public GameObject timeLimitGrp;
    public TextMeshProUGUI timeLimitText;
    public Transform victoryRowHolderTfm;
    public GameObject emptyVictoryConditionsGrp;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI progressText;
    public Image progressBarFill;
    public GameObject subscribeButtonGameObject;
    public GameObject unsuscribeButtonGameObject;
    public GameObject downloadingRootGameObject;
    public GameObject playButtonGameObject;
    public GameObject playDifficultyGameObject;
    public GameObject playMultiplayerGrp;
    public GameObject dlc1RequiredPlayGrp;
    public Image[] ratingFillFulls = null;
    public Image[] ratingFillHalfs = null;
    public TextMeshProUGUI votesText;
    public Image voteUpImage;
    public Image voteDownImage;
    public Image favouriteToggleFill;
    public TextMeshProUGUI favouriteText;

    [Header("Rankings")]
    public GameObject rankingsGrp = null;
    public GameObject rankingsMyRankingGrp = null;
    public TextMeshProUGUI rankingsMyRankingRankLbl = null;
    public TextMeshProUGUI rankingsMyRankingNameLbl = null;
    public TextMeshProUGUI rankingsMyRankingScoreLbl = null;
    public GameObject rankingsLoadingGrp = null;
    public ScrollRect mainContentScr = null;
    public Transform rankingsHolderTfm = null;

    private PanelMode panelMode;
    /// <summary>
    /// Derived from the item's tags in SetupForScenarioDetails. A value of 1 selects the
    /// single-player play button and a value above 1 selects the difficulty picker. It is 0 when
    /// neither tag is present, so neither of those two buttons shows.
    /// </summary>
    private int playerCount;
    /// <summary>
    /// Created anew by each PopulateVictoryConditions call and read by the player-count text and
    /// RefreshState.
    /// </summary>
    private ScenarioGameMetadata metaData;

    /// <summary>
    /// Rows taken from the AssetPoolManager; they are kept so they can be returned to it before
    /// repopulating.
    /// </summary>
    private List<ScenarioManagerPanelVictoryConditionRowUI> victoryConditionRowUIs = new List<ScenarioManagerPanelVictoryConditionRowUI>();
    private List<ScenarioManagerPanelModDependencyRowUI> dependencyRowUIs = new List<ScenarioManagerPanelModDependencyRowUI>();

    public event Action<ulong, string> onClickAuthor;
    public event Action<SteamUGCDetails_t, ScenarioDifficulty> onPlayScenario;
    public event Action<SteamUGCDetails_t, bool> onPlayMultiplayerScenario;

    public void SetupForScenarioDetails(SteamUGCDetails_t scenarioDetails) {
        this.scenarioDetails = scenarioDetails;

        TryShowPreviewImage();
        nameText.text = scenarioDetails.m_rgchTitle;

        playerCount = 0;
        // Tags are compared whole after splitting on commas, and if both tags appear the later one
        // wins: "Military,Peaceful" gives 1.
        string[] tags = scenarioDetails.m_rgchTags.Split(',');
        foreach (string tag in tags) {
            if (tag == "Peaceful") {
                playerCount = 1;
            }
            else if (tag == "Military") {
                playerCount = 2;
            }
        }



        // Must run before the team lookup below, because it creates metaData.
        PopulateScenarioInfo();

        singlePlayerIconGrp.SetActive(false);
        multiplayerIconGrp.SetActive(true);

        // With teams, the text counts players per team. Without teams it falls back to
        // metaData.playerCount, and only a count of 1 swaps the multiplayer icon for the
        // single-player one.
        List<ScenarioTeam> teams = metaData.teams;
        if (teams.Count > 0) {
            if (teams.Count == 1) {
                playerCountText.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), teams[0].players.Count);
            }
            else {
                // Joins the per-team counts with the translated separator; for teams of 2 and 3
                // players this builds "2P", then the separator, then "3P".
                StringBuilder teamDescrStr = new StringBuilder();

                for (int i = 0; i < teams.Count; i++) {
                    if (teamDescrStr.Length > 0) {
                        teamDescrStr.AppendFormat(" {0} ", LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                    }

                    teamDescrStr.AppendFormat("{0}P", teams[i].players.Count.ToString());
                }

                playerCountText.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), teamDescrStr.ToString());
            }
        }
        else {
            if (metaData.playerCount == 1) {
                playerCountText.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Player_Single"), 1);

                singlePlayerIconGrp.SetActive(true);
                multiplayerIconGrp.SetActive(false);
            }
            else {
                playerCountText.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), metaData.playerCount.ToString());
            }
        }



        descriptionText.text = scenarioDetails.m_rgchDescription;

        // m_rtimeUpdated is seconds since the Unix epoch; the result stays in UTC and is not
        // converted to local time.
        DateTime dateUpdated = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dateUpdated = dateUpdated.AddSeconds(scenarioDetails.m_rtimeUpdated);
        dateUpdatedText.text = dateUpdated.ToShortDateString() + " " + dateUpdated.ToLongTimeString();
        RefreshAuthorName();

        voteDownImage.gameObject.SetActive(false);
        voteUpImage.gameObject.SetActive(false);

        // QueryItem refreshes the details, and its completion lands in
        // WorkshopManagerOnonQueryItemCompleted. OnScenerioRated sets the vote images when a
        // rating event for this item arrives; until then both stay hidden.
        ResourceSingleton<WorkshopManager>.Instance.QueryItem(this.scenarioDetails.m_nPublishedFileId);

        ResourceSingleton<WorkshopManager>.Instance.GetUserItemVote(this.scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
        ResourceSingleton<WorkshopManager>.Instance.QueryFavourites();

        // Rankings start closed; ClickLeaderboard loads and shows them.
        rankingsGrp.SetActive(false);
        RefreshState();
    }

    private void TryShowPreviewImage() {
        previewImg.texture = ResourceSingleton<WorkshopManager>.Instance.GetPreviewImage(scenarioDetails.m_nPublishedFileId);
    }

    private void PopulateScenarioInfo() {
        PopulateMapDependencies();
        PopulateVictoryConditions();
        descriptionText.text = scenarioDetails.m_rgchDescription;
    }

    private void ClearMapDependenciesRows() {
        // Each row is handed back to the pool before the list is cleared, so the list never keeps
        // rows the pool may reuse.
        int i = dependencyRowUIs.Count;
        while (i-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(dependencyRowUIs[i]);
        }
        dependencyRowUIs.Clear();
    }

    private void PopulateMapDependencies() {
        // Only clears the dependency rows; no rows are added here.
        ClearMapDependenciesRows();
    }

    private void ClearVictoryConditionRows() {
        int i = victoryConditionRowUIs.Count;
        while (i-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionRowUIs[i]);
        }
        victoryConditionRowUIs.Clear();
    }

    private void PopulateVictoryConditions() {
        ClearVictoryConditionRows();

        // Missing or empty metadata leaves a fresh default ScenarioGameMetadata, so the checks
        // below still have an object to read.
        string metadataStr = ResourceSingleton<WorkshopManager>.Instance.GetMetadata(scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
        metaData = new ScenarioGameMetadata();
        if (!string.IsNullOrEmpty(metadataStr)) {
            metaData.DecodeFromStr(metadataStr);
        }

        dlc1RequiredBodyGrp.SetActive(metaData.needsDLC1 && !ProjectRomeUser.me.HasDLC1());
        dlc1EnabledBodyGrp.SetActive(metaData.needsDLC1 && ProjectRomeUser.me.HasDLC1());
        designedForMultiplayerGrp.SetActive(metaData != null && metaData.isDesignedForMultiplayer);

        // The shared icon area is shown when at least one of its three badges is shown.
        iconsInfoGrp.SetActive(dlc1RequiredBodyGrp.activeSelf || dlc1EnabledBodyGrp.activeSelf || designedForMultiplayerGrp.activeSelf);

        timeLimitGrp.SetActive(false);
        // When bundleVersion is at least 1128 and victoryConditionStrs is not empty, rows come
        // from that list, each with its own description. Otherwise the plain victoryConditions
        // list is used, followed by the groups for either the time-limited case or the untimed
        // case.
        if (metaData.bundleVersion >= 1128 && metaData.victoryConditionStrs.Count > 0) {
            for (int i = 0; i < metaData.victoryConditionStrs.Count; i++) {
                ScenarioManagerPanelVictoryConditionRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerPanelVictoryConditionRowUI>();
                row.Init(metaData.victoryConditionStrs[i].victoryConditionInfo, metaData.victoryConditionStrs[i].description);
                row.Activate(victoryRowHolderTfm);
                victoryConditionRowUIs.Add(row);
            }
        }
        else {
            for (int i = 0; i < metaData.victoryConditions.Count; i++) {
                ScenarioManagerPanelVictoryConditionRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerPanelVictoryConditionRowUI>();
                row.Init(metaData.victoryConditions[i]);
                row.Activate(victoryRowHolderTfm);
                victoryConditionRowUIs.Add(row);
            }

            if (metaData.timeLimitInMonths > 0) {
                timeLimitGrp.SetActive(true);
                // The limit in months is turned into game ticks through
                // NumberExtensions.monthTicks before formatting.
                timeLimitText.text = ReusableData.FormatString(LocalizationManager.GetTranslation("ScenTimeLimit"), NumberExtensions.FormatGameTime(NumberExtensions.monthTicks * metaData.timeLimitInMonths));

                foreach (ScenarioVictoryConditionGroup group in metaData.timeLimitVictoryConditionGroups) {
                    for (int j = 0; j < group.victoryConditionInfos.Count; j++) {
                        ScenarioManagerPanelVictoryConditionRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerPanelVictoryConditionRowUI>();
                        row.Init(group.victoryConditionInfos[j], customEntityUIdToNameDict: metaData.customEntityUIdNameDict);
                        row.Activate(victoryRowHolderTfm);
                        victoryConditionRowUIs.Add(row);
                    }
                }
            }
            else {
                foreach (ScenarioVictoryConditionGroup group in metaData.victoryConditionGroups) {
                    for (int j = 0; j < group.victoryConditionInfos.Count; j++) {
                        ScenarioManagerPanelVictoryConditionRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<ScenarioManagerPanelVictoryConditionRowUI>();
                        row.Init(group.victoryConditionInfos[j], customEntityUIdToNameDict: metaData.customEntityUIdNameDict);
                        row.Activate(victoryRowHolderTfm);
                        victoryConditionRowUIs.Add(row);
                    }
                }
            }
        }

        // The empty notice shows only when none of the branches above added a row.
        emptyVictoryConditionsGrp.SetActive(victoryConditionRowUIs.Count == 0);
    }

    private void OnPersonaStateChange(PersonaStateChange_t pCallback) {
        authorText.text = SteamFriends.GetFriendPersonaName(new CSteamID(scenarioDetails.m_ulSteamIDOwner));
    }

    /// <summary>
    /// Runs every frame, so item state changes made by Steam show up without any event.
    /// </summary>
    private void Update() {
        RefreshState();
    }

    /// <summary>
    /// Reads metaData, so SetupForScenarioDetails must have run first.
    /// </summary>
    private void RefreshState() {
        downloadingRootGameObject.gameObject.SetActive(false);
        bool subscribed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateSubscribed);

        dlc1RequiredPlayGrp.SetActive(false);
        bool canPlay = true;
        bool canQueryAction = true;
        // A scenario needing DLC1 that the user lacks hides every play option and the subscribe
        // button, and shows the DLC notice instead.
        if (metaData != null && metaData.needsDLC1 && !ProjectRomeUser.me.HasDLC1()) {
            canPlay = false;
            canQueryAction = false;
            dlc1RequiredPlayGrp.SetActive(true);
        }

        if (subscribed) {
            unsuscribeButtonGameObject.gameObject.SetActive(true);
            subscribeButtonGameObject.gameObject.SetActive(false);
        }
        else {
            subscribeButtonGameObject.gameObject.SetActive(canQueryAction);
            unsuscribeButtonGameObject.gameObject.SetActive(false);
        }

        bool installed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateInstalled);
        bool needsUpdate = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateNeedsUpdate);
        // The single-player button needs playerCount 1, the difficulty picker needs a count above
        // 1, and both need the scenario not to be designed for multiplayer. Multiplayer hosting
        // needs the scenario to be designed for it. All three need the item subscribed and
        // installed.
        playButtonGameObject.gameObject.SetActive(canPlay && installed && subscribed && (playerCount == 1) && !metaData.isDesignedForMultiplayer);
        playDifficultyGameObject.gameObject.SetActive(canPlay && installed && subscribed && (playerCount > 1) && !metaData.isDesignedForMultiplayer);
        playMultiplayerGrp.SetActive(canPlay && installed && subscribed && metaData != null && metaData.isDesignedForMultiplayer);

        bool downloading = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateDownloading);
        bool downloadPending = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateDownloadPending);

        // A subscribed item that is missing or outdated gets a download only while Steam reports
        // none running or pending. Because this runs every frame, those checks keep StartDownload
        // from being sent while a download is already reported.
        if (subscribed && (!installed || needsUpdate) && (!downloading && !downloadPending)) {
            ResourceSingleton<WorkshopManager>.Instance.StartDownload(scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
        }
        else if (downloading || downloadPending) {
            downloadingRootGameObject.gameObject.SetActive(true);
            float progress = ResourceSingleton<WorkshopManager>.Instance.CheckDownloadProgress(scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
            progressBarFill.fillAmount = progress;
        }

        // Shows the total of up and down votes.
        votesText.text = "(" + (scenarioDetails.m_unVotesDown + scenarioDetails.m_unVotesUp).ToString() + " Votes)";
        float rating = WorkshopManager.GetVoteRating(scenarioDetails);
        // Each of the five stars shows full when the rating exceeds its index by more than 0.5,
        // and half when it exceeds it by more than 0. For a rating of 3.4, stars 0 to 2 are full,
        // star 3 is half and star 4 is empty; a remainder of exactly 0.5 gives a half star.
        for (int i = 0; i < 5; i++) {
            ratingFillFulls[i].gameObject.SetActive(false);
            ratingFillHalfs[i].gameObject.SetActive(false);
            float ratingRemainder = (rating - i);
            if (ratingRemainder > 0.5f) {
                ratingFillFulls[i].gameObject.SetActive(true);
            }
            else if (ratingRemainder > 0f) {
                ratingFillHalfs[i].gameObject.SetActive(true);
            }
        }

        RefreshFavourited(ResourceSingleton<WorkshopManager>.Instance.IsFavourited(scenarioDetails.m_nPublishedFileId.m_PublishedFileId));
    }

    public void OnScenerioRated(ulong publishedId, bool votedUp, bool votedDown) {
        // Rating events for other items are ignored.
        if (publishedId != scenarioDetails.m_nPublishedFileId.m_PublishedFileId) {
            return;
        }

        voteUpImage.gameObject.SetActive(votedUp);
        voteDownImage.gameObject.SetActive(votedDown);
    }

    private void RefreshAuthorName() {
        // A false return from RequestUserInformation means the persona name is already cached and
        // can be read. A true return means Steam is fetching it, so "..." shows until
        // onPersonaNameChange reports the owner.
        if (!SteamFriends.RequestUserInformation(new CSteamID(scenarioDetails.m_ulSteamIDOwner), true)) {
            authorText.text = SteamFriends.GetFriendPersonaName(new CSteamID(scenarioDetails.m_ulSteamIDOwner));
        }
        else {
            authorText.text = "...";
        }
    }

    /// <summary>
    /// Each subscription here must be matched by Disable; the events are static, so a panel left
    /// subscribed keeps receiving them.
    /// </summary>
    public void Enable() {
        WorkshopManager.onSceneratioRated += OnScenerioRated;
        WorkshopManager.onPreviewImageLoaded += Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange += WorkshopManager_onPersonaNameChange;
        WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
    }

    public void Disable() {
        WorkshopManager.onSceneratioRated -= OnScenerioRated;
        WorkshopManager.onPreviewImageLoaded -= Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange -= WorkshopManager_onPersonaNameChange;
        WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;
    }

    /// <summary>
    /// Only the details and the info section (dependencies, victory conditions, badges and
    /// description) are rebuilt. The title, author and player-count text keep the values set in
    /// SetupForScenarioDetails.
    /// </summary>
    private void WorkshopManagerOnonQueryItemCompleted(ulong obj) {
        if (obj != scenarioDetails.m_nPublishedFileId.m_PublishedFileId) {
            return;
        }
        scenarioDetails = ResourceSingleton<WorkshopManager>.Instance.GetDetails(obj);
        PopulateScenarioInfo();
    }

    private void Instance_onPreviewImageLoaded(PublishedFileId_t fileId) {
        if (fileId == scenarioDetails.m_nPublishedFileId) {
            TryShowPreviewImage();
        }
    }

    private void WorkshopManager_onPersonaNameChange(ulong obj) {
        // Only a name change by the item's owner triggers a refresh.
        if (obj == scenarioDetails.m_ulSteamIDOwner) {
            RefreshAuthorName();
        }
    }

    /// <summary>
    /// Description shows the item text, Settings a fixed string and ChangeNotes an empty text.
    /// </summary>
    private void SetPanelMode(PanelMode newPanelMode) {
        this.panelMode = newPanelMode;
        switch (this.panelMode) {
            case PanelMode.Description:
                this.descriptionText.text = scenarioDetails.m_rgchDescription;
                break;
            case PanelMode.Settings:                
                this.descriptionText.text = "settings";
                break;
            case PanelMode.ChangeNotes:
                this.descriptionText.text = "";
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns the ranking, dependency and victory condition rows to the AssetPoolManager.
    /// </summary>
    public void Clear() {
        ClearRankings();
        ClearMapDependenciesRows();
        ClearVictoryConditionRows();
    }

    private void ToggleRankings(bool isOn) {
        // Rankings are reloaded before the group is shown; closing only hides it.
        if (isOn) {
            RefreshRankings();
        }
        rankingsGrp.SetActive(isOn);
    }

    private void ClearRankings() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayScenario3WindowRankingEntryUI>();
    }
    private void RefreshRankings() {
        ClearRankings();

        rankingsLoadingGrp.SetActive(false);
        // Scrolls the main content back to the top each time the rankings are rebuilt.
        mainContentScr.verticalNormalizedPosition = 1f;

        HighScoreEntry[] scores;
        // When no scores are cached, this fetches them and returns. The callback calls this method
        // again, and it then takes the cached branch. If the fetch does not cache them, the
        // loading indicator is hidden and no further fetch is made.
        if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(scenarioDetails.m_nPublishedFileId.ToString())) {
            scores = ResourceSingleton<HighScoreManager>.Instance.GetScoresByScenario(scenarioDetails.m_nPublishedFileId.ToString());
        }
        else {
            rankingsLoadingGrp.SetActive(true);
            ResourceSingleton<HighScoreManager>.Instance.FetchScores(scenarioDetails.m_nPublishedFileId.ToString(), (ServerResponse resp) => {
                if (ResourceSingleton<HighScoreManager>.Instance.HasLatestScoresByScenario(scenarioDetails.m_nPublishedFileId.ToString())) {
                    RefreshRankings();
                }
                else {
                    rankingsLoadingGrp.SetActive(false);
                }
            }).Send();
            return;
        }

        // Ranks follow the array order, starting at 1.
        int i = 0;
        foreach (HighScoreEntry score in scores) {
            PlayScenario3WindowRankingEntryUI rankUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayScenario3WindowRankingEntryUI>();
            rankUI.Init(i + 1, score, 0, scenarioDetails.m_nPublishedFileId.ToString());
            rankUI.Activate(rankingsHolderTfm);
            i++;
        }

        HighScoreEntry myScore = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(scenarioDetails.m_nPublishedFileId.ToString());
        rankingsMyRankingNameLbl.text = ProjectRomeUser.me.name;
        if (myScore == null) {
            rankingsMyRankingRankLbl.text = "";
            rankingsMyRankingScoreLbl.text = "-";
        }
        else {
            // A Score that does not parse leaves scoreInt at 0, which is then formatted as game
            // time.
            int scoreInt = 0;
            int.TryParse(myScore.Score, out scoreInt);

            rankingsMyRankingScoreLbl.text = NumberExtensions.FormatGameTime(scoreInt);
            rankingsMyRankingRankLbl.text = myScore.Rank.ToString();               
        }

    }

    public void ClickLeaderboard() {
        ToggleRankings(true);
    }

    public void CloseLeaderboard() {
        ToggleRankings(false);
    }

    public void ClickWorkshopMapLink() {
        // Opens the item's Workshop page in the Steam overlay, keyed by its published file id.
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + scenarioDetails.m_nPublishedFileId.ToString(), EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

    public void ClickSubscribe() {
        ResourceSingleton<WorkshopManager>.Instance.SubscribeItem(scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
    }

    public void ClickUnsubscribe() {
        ResourceSingleton<WorkshopManager>.Instance.UnsubscribeItem(scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
    }

    public void ClickVoteUp() {
        ResourceSingleton<WorkshopManager>.Instance.SetUserItemVote(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, true);
        // The vote images are set at once, without waiting for a rating event.
        voteUpImage.gameObject.SetActive(true);
        voteDownImage.gameObject.SetActive(false);
    }

    public void ClickVoteDown() {
        ResourceSingleton<WorkshopManager>.Instance.SetUserItemVote(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, false);
        voteDownImage.gameObject.SetActive(true);
        voteUpImage.gameObject.SetActive(false);
    }

    public void ClickPlay() {
        if (onPlayScenario != null) {
            // Plays at casual difficulty, the same as ClickPlayCasual.
            onPlayScenario(scenarioDetails, ScenarioDifficulty.CASUAL);
        }
    }

    public void ClickPlayCasual() {
        if (onPlayScenario != null) {
            onPlayScenario(scenarioDetails, ScenarioDifficulty.CASUAL);
        }
    }

    public void ClickPlayNormal() {
        if (onPlayScenario != null) {
            onPlayScenario(scenarioDetails, ScenarioDifficulty.NORMAL);
        }
    }

    public void ClickPlayHard() {
        if (onPlayScenario != null) {
            onPlayScenario(scenarioDetails, ScenarioDifficulty.HARD);
        }
    }

    public void ClickHostPublicMultiplayer() {
        onPlayMultiplayerScenario?.Invoke(scenarioDetails, false);
    }

    public void ClickHostPrivateMultiplayer() {
        onPlayMultiplayerScenario?.Invoke(scenarioDetails, true);
    }

    public void FavouriteToggle(bool value) {
        // Only sends the change; the marker follows on a later RefreshState through IsFavourited.
        ResourceSingleton<WorkshopManager>.Instance.SetFavourited(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, value);
    }

    private void RefreshFavourited(bool value) {
        favouriteToggleFill.gameObject.SetActive(value);
        if (value) {
            favouriteText.text = "Unfavourite";
        }
        else {
            favouriteText.text = "Favourite";
        }
    }

    public void ClickPanelToggleDescription(bool isOn) {
        // Ignores isOn, so the description is reset whenever the toggle reports either state.
        SetPanelMode(PanelMode.Description);
    }

    public void ClickPanelToggleSettings(bool isOn) {
    }

    public void ClickPanelToggleChangeNotes(bool isOn) {
    }

    public void ClickDLC1() {
        WindowManager.instance.OpenWindowOverlay<DLC1Window>();
    }

    public void ClickAuthorName() {
        // Passes the owner's Steam id and whatever name text is shown, which may still be "...".
        onClickAuthor?.Invoke(scenarioDetails.m_ulSteamIDOwner, authorText.text);
    }

    private enum PanelMode { Description, Settings, ChangeNotes }
}
