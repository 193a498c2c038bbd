/*
 * Fills one pooled row in a scenario picker from one of three sources: a plain local file, a
 * loaded ScenarioGame (built-in or user-made), or a Steam Workshop item given by its published
 * file id. For built-in and workshop entries it builds a player count label and a set of victory
 * condition rows. Each of those rows is taken from the asset pool and parented under
 * victoryConditionRowHolderTfm, then recorded in one of three lists so ClearVictoryConditions can
 * hand it back. Workshop rows fill in lazily: while active, the row listens for preview images
 * loaded by WorkshopManager and redraws when its own id arrives. Clicks become events for the
 * owning screen, and Deactivate drops subscribers, the stored scenario and the pooled child rows.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using Steamworks;
using System.IO;
using I2.Loc;
using System.Collections.Generic;

public class PlaySandboxChooseScenarioRowUI : AssetPoolItem {
    public MapTypeIconUI mapTypeIconUI;
    public RawImage thumbnailImg;
    [FormerlySerializedAs("dlcThumbnailImg")]
    public Image dlc1ThumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI filenameLbl;
    public GameObject designedForMultiplayerGrp;
    public GameObject singlePlayerGrp;
    public GameObject multiplayerGrp;

    public TextMeshProUGUI playerCountLbl;
    public Transform victoryConditionRowHolderTfm;

    /// <summary>
    /// Set only by the workshop Init; compared with the id from the preview-image callback to
    /// decide whether this row should redraw.
    /// </summary>
    public ulong publishedFileId;

    public string scenarioFilename { get; private set; }
    /// <summary>
    /// Stays _NO_SCENARIO unless Init received one of the built-in types; DoClick uses it to choose
    /// between the core-scenario event and the file event.
    /// </summary>
    public ScenarioID scenarioId { get; private set; } = ScenarioID._NO_SCENARIO;
    public ScenarioFile scenarioFile { get; private set; }

    public event System.Action<ScenarioID> onSelectCoreScenario;
    public event System.Action<ScenarioFile> onSelectFile;
    public event System.Action<PlaySandboxChooseScenarioRowUI> onOverwrite;
    public event System.Action<PlaySandboxChooseScenarioRowUI> onDelete;

    /// <summary>
    /// Minimal setup for a local file: only the thumbnail visibility, map type icon and title (the
    /// filename without extension) change, and every other label keeps its current state.
    /// </summary>
    public void Init(ScenarioFile scenarioFile) {
        this.scenarioFile = scenarioFile;

        thumbnailImg.gameObject.SetActive(true);
        dlc1ThumbnailImg.gameObject.SetActive(false);

        mapTypeIconUI.Init(ScenarioGame.Type.User);
        titleLbl.text = Path.GetFileNameWithoutExtension(scenarioFile.filename);
    }
    /// <summary>
    /// Setup for a loaded ScenarioGame: optional labels and groups are hidden first, then the
    /// switch fills thumbnail, title and player count by type, and finally victory condition rows
    /// are drawn from the scenario data.
    /// </summary>
    public void Init(ScenarioGame scenarioGame) {
        scenarioFile = scenarioGame.scenarioFile;

        filenameLbl.gameObject.SetActive(false);
        playerCountLbl.gameObject.SetActive(false);
        thumbnailImg.gameObject.SetActive(true);
        dlc1ThumbnailImg.gameObject.SetActive(false);
        designedForMultiplayerGrp.SetActive(false);

        mapTypeIconUI.Init(scenarioGame.type);

        List<ScenarioVictoryConditionGroup> victoryConditionGroups;

        // All five built-in types share one branch that sets scenarioId; inside it, the DLC1
        // single-player type swaps to the dedicated DLC image, the two multiplayer types use the
        // game's own thumbnail, and the rest use the global default thumbnail.
        switch (scenarioGame.type) {
            case ScenarioGame.Type.Core:
            case ScenarioGame.Type.Core_Multiplayer_Coop1:
            case ScenarioGame.Type.Core_DLC1:
            case ScenarioGame.Type.Core_Multiplayer:
            case ScenarioGame.Type.Core_Multiplayer_DLC1:
                scenarioId = scenarioGame.scenarioData.scenarioId;
                if (scenarioGame.type == ScenarioGame.Type.Core_DLC1) {
                    dlc1ThumbnailImg.gameObject.SetActive(true);
                    thumbnailImg.gameObject.SetActive(false);
                }
                else if (scenarioGame.type == ScenarioGame.Type.Core_Multiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_DLC1) {
                    thumbnailImg.texture = scenarioGame.thumbnail;
                }
                else {
                    thumbnailImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.defaultScenarioThumbnail;
                }

                // Multiplayer maps show just the scenario name; the others put the translated
                // Mission word and the scenario number in front, giving the form '<Mission> 3 -
                // <name>'.
                if (scenarioGame.type == ScenarioGame.Type.Core_Multiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_DLC1) {
                    titleLbl.text = Lexicon.GetName(scenarioId);
                }
                else {
                    titleLbl.text = ReusableData.FormatString("{0} {1} - {2}", I2.Loc.LocalizationManager.GetTranslation("Mission"), ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(scenarioId), Lexicon.GetName(scenarioId));
                }

                scenarioFilename = scenarioFile.filename;

                playerCountLbl.gameObject.SetActive(true);
                
                // The multiplayer group is the default here; only the single-player branch below
                // switches it back.
                singlePlayerGrp.SetActive(false);
                multiplayerGrp.SetActive(true);
                
                // With teams, a single team goes through the solo template with its player count,
                // while several teams are joined into one string, e.g. teams of 2, 2 and 1 players
                // give '2P <vs> 2P <vs> 1P' with the translated Vs word between them, and that
                // string goes into the team template.
                if (scenarioGame.scenarioData.teams.Count > 0) {
                    if (scenarioGame.scenarioData.teams.Count == 1) {
                        playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), scenarioGame.scenarioData.teams[0].players.Count);
                    }
                    else {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < scenarioGame.scenarioData.teams.Count; i++) {
                            // The separator is added only once the builder already holds text, so
                            // it always sits between entries and never leads.
                            if (sb.Length > 0) {
                                sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                            }

                            sb.AppendFormat("{0}P", scenarioGame.scenarioData.teams[i].players.Count.ToString());
                        }
                        playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), sb.ToString());
                    }
                }
                else {
                    // Without teams, the flat player list decides: exactly one player marks the
                    // scenario as single player and hides the multiplayer group, while any other
                    // count, zero included, uses the multiplayer template.
                    if (scenarioGame.scenarioData.players.Count == 1) {
                        playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Player_Single"), 1);
                        
                        singlePlayerGrp.SetActive(true);
                        multiplayerGrp.SetActive(false);
                    }
                    else {
                        playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), scenarioGame.scenarioData.players.Count.ToString());
                    }
                }

                designedForMultiplayerGrp.SetActive(scenarioGame.scenarioData.isDesignedForMultiplayer);

                // Built-in filenames are shown only while the dev tools are on.
                if (ResourceSingleton<DevTools>.Instance.isOn) {
                    filenameLbl.gameObject.SetActive(true);
                    filenameLbl.text = ReusableData.FormatString("({0})", scenarioFilename);
                }
                break;
            // User scenarios always show their filename in brackets and use their own thumbnail
            // and title.
            case ScenarioGame.Type.User:
                thumbnailImg.texture = scenarioGame.thumbnail;
                titleLbl.text = scenarioGame.title;

                scenarioFilename = scenarioFile.filename;
                filenameLbl.gameObject.SetActive(true);
                filenameLbl.text = ReusableData.FormatString("({0})", scenarioFilename);
                break;
            // Any other type keeps the game's own thumbnail and title and leaves scenarioFilename
            // and scenarioId untouched.
            default:
                thumbnailImg.texture = scenarioGame.thumbnail;
                titleLbl.text = scenarioGame.title;
                break;
        }

        victoryConditionGroups = null;
        List<ScenarioVictoryConditionInfo> victoryConditionInfos;
        // Victory source priority: a HARD difficulty entry wins and is wrapped as one group;
        // otherwise a positive month time limit selects the time-limit groups; otherwise the
        // general groups are used, and if those are null no rows are drawn.
        if (scenarioGame.scenarioData.victoryConditionsDict.TryGetValue(ScenarioDifficulty.HARD, out victoryConditionInfos)) {
            victoryConditionGroups = new List<ScenarioVictoryConditionGroup>();
            victoryConditionGroups.Add(new ScenarioVictoryConditionGroup {
                victoryConditionInfos = victoryConditionInfos
            });
        } else if (scenarioGame.scenarioData.timeLimitInMonths > 0) {
            victoryConditionGroups = scenarioGame.scenarioData.timeLimitVictoryConditionGroups;
        } else {
            victoryConditionGroups = scenarioGame.scenarioData.victoryConditionGroups;
        }
        if (victoryConditionGroups != null) {
            // Draw victory conditions
            int index = 0;
            // One group holding one condition is drawn as a lone entry row with no description.
            // Anything else gets one group row per group, with a separator before every group
            // after the first, so 3 groups give 3 group rows and 2 separators.
            if (victoryConditionGroups.Count == 1 && victoryConditionGroups[0].victoryConditionInfos.Count == 1) {
                HostMultiplayerVictoryConditionGroupRowEntryRowUI victoryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
                victoryRowUI.Init(victoryConditionGroups[0].victoryConditionInfos[0], false, "");
                victoryRowUI.Activate(victoryConditionRowHolderTfm);
                victoryConditionEntryRows.Add(victoryRowUI);
            }
            else {
                foreach (ScenarioVictoryConditionGroup victoryConditionGroup in victoryConditionGroups) {
                    if (index > 0) {
                        HostMultiplayerVictoryConditionGroupSepRowUI victoryConditionGroupSepRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                        victoryConditionGroupSepRowUI.Activate(victoryConditionRowHolderTfm);
                        victoryConditionGroupSepRows.Add(victoryConditionGroupSepRowUI);
                    }

                    HostMultiplayerVictoryConditionGroupRowUI victoryConditionGroupRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
                    // The fourth argument is true only when the scenario has a positive month time
                    // limit.
                    victoryConditionGroupRowUI.Init(victoryConditionGroups.Count, victoryConditionGroups, victoryConditionGroup, scenarioGame.scenarioData.timeLimitInMonths > 0, false, true);
                    victoryConditionGroupRowUI.Activate(victoryConditionRowHolderTfm);
                    victoryConditionGroupRows.Add(victoryConditionGroupRowUI);
                    index++;
                }
            }
        }
    }
    /// <summary>
    /// Setup for a Workshop item: it stores the id, shows the cached preview or the default
    /// thumbnail, and shows 'Loading...' while WorkshopManager has no details. If details are
    /// already present the full refresh runs at once; otherwise the preview-image callback runs it
    /// later.
    /// </summary>
    public void Init(ScenarioFile scenarioFile, ulong publishedFileId) {
        this.scenarioFile = scenarioFile;

        this.publishedFileId = publishedFileId;
        
        filenameLbl.gameObject.SetActive(false);
        thumbnailImg.gameObject.SetActive(true);
        dlc1ThumbnailImg.gameObject.SetActive(false);
        designedForMultiplayerGrp.SetActive(false);

        mapTypeIconUI.Init(ScenarioGame.Type.Workshop);

        RefreshWorkshopThumbnail(publishedFileId, true);
        SteamUGCDetails_t details;
        if (!ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(publishedFileId, out details)) {
            titleLbl.text = "Loading...";
        } else {
            RefreshWorkshopDetails();
        }
    }

    /// <summary>
    /// Redraws the title and, when non-empty metadata exists, the player count and victory
    /// conditions for the stored publishedFileId. The title falls back to the local filename while
    /// details are unavailable.
    /// </summary>
    void RefreshWorkshopDetails() {
        SteamUGCDetails_t workshopItem;
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(publishedFileId, out workshopItem)) {
            titleLbl.text = workshopItem.m_rgchTitle;
        } else {
            titleLbl.text = scenarioFile.filename;
        }

        string metadata;
        // The metadata string is decoded into ScenarioGameMetadata; without metadata the player
        // count and victory rows keep their current state.
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(publishedFileId, out metadata) && !string.IsNullOrEmpty(metadata)) {
            ScenarioGameMetadata scenarioGameMetadata = new ScenarioGameMetadata();
            scenarioGameMetadata.DecodeFromStr(metadata);
            Debug.LogFormat("metaData.playerCount: {0}", scenarioGameMetadata.playerCount);
            playerCountLbl.gameObject.SetActive(true);
            singlePlayerGrp.SetActive(false);
            multiplayerGrp.SetActive(true);

            // Same player count rules as the ScenarioGame path, but the flat count comes from
            // metadata.playerCount instead of a player list.
            if (scenarioGameMetadata.teams.Count > 0) {
                if (scenarioGameMetadata.teams.Count == 1) {
                    playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), scenarioGameMetadata.teams[0].players.Count);
                }
                else {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < scenarioGameMetadata.teams.Count; i++) {
                        if (sb.Length > 0) {
                            sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                        }

                        sb.AppendFormat("{0}P", scenarioGameMetadata.teams[i].players.Count.ToString());
                    }
                    playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), sb.ToString());
                }
            }
            else {
                if (scenarioGameMetadata.playerCount == 1) {
                    playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Player_Single"), 1);
                    
                    singlePlayerGrp.SetActive(true);
                    multiplayerGrp.SetActive(false);
                }
                else {
                    playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), scenarioGameMetadata.playerCount.ToString());
                }
            }

            designedForMultiplayerGrp.SetActive(scenarioGameMetadata.isDesignedForMultiplayer);

            // Existing victory rows go back to the pool first, because this method can run more
            // than once for the same row: from Init and again on each matching preview-image
            // callback.
            ClearVictoryConditions();
            int index = 0;
            List<ScenarioVictoryConditionGroup> victoryConditionGroups = null;
            int timeLimitInMonths = 0;
            timeLimitInMonths = scenarioGameMetadata.timeLimitInMonths;
            // Prepared condition strings take priority, and each becomes its own entry row with
            // its description. Groups are used only when there are none, under the same time-limit
            // and single-entry rules as the ScenarioGame path.
            if (scenarioGameMetadata.victoryConditionStrs.Count > 0) {
                foreach (ScenarioGameMetadata.VictoryConditionStr victoryConditionStr in scenarioGameMetadata.victoryConditionStrs) {
                    HostMultiplayerVictoryConditionGroupRowEntryRowUI victoryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
                    victoryRowUI.Init(victoryConditionStr.victoryConditionInfo, false, victoryConditionStr.description);
                    victoryRowUI.Activate(victoryConditionRowHolderTfm);
                    victoryConditionEntryRows.Add(victoryRowUI);
                }
            } else if (scenarioGameMetadata.timeLimitInMonths > 0) {
                victoryConditionGroups = scenarioGameMetadata.timeLimitVictoryConditionGroups;
            } else {
                victoryConditionGroups = scenarioGameMetadata.victoryConditionGroups;
            }
            if (victoryConditionGroups != null) {
                if (victoryConditionGroups.Count == 1 && victoryConditionGroups[0].victoryConditionInfos.Count == 1) {
                    HostMultiplayerVictoryConditionGroupRowEntryRowUI victoryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
                    victoryRowUI.Init(victoryConditionGroups[0].victoryConditionInfos[0], false, "");
                    victoryRowUI.Activate(victoryConditionRowHolderTfm);
                    victoryConditionEntryRows.Add(victoryRowUI);
                }
                else {
                    foreach (ScenarioVictoryConditionGroup victoryConditionGroup in victoryConditionGroups) {
                        if (index > 0) {
                            HostMultiplayerVictoryConditionGroupSepRowUI victoryConditionGroupSepRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                            victoryConditionGroupSepRowUI.Activate(victoryConditionRowHolderTfm);
                            victoryConditionGroupSepRows.Add(victoryConditionGroupSepRowUI);
                        }
                
                        HostMultiplayerVictoryConditionGroupRowUI victoryConditionGroupRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
                        victoryConditionGroupRowUI.Init(victoryConditionGroups.Count, victoryConditionGroups, victoryConditionGroup, timeLimitInMonths > 0, false, false);
                        victoryConditionGroupRowUI.Activate(victoryConditionRowHolderTfm);
                        victoryConditionGroupRows.Add(victoryConditionGroupRowUI);
                        index++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns every pooled child row to AssetPoolManager, walking each list from the end, then
    /// empties the lists so a later redraw starts from nothing; with empty lists the loops do
    /// nothing.
    /// </summary>
    void ClearVictoryConditions() {
        int count = victoryConditionGroupRows.Count;
        while (count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupRows[count]);
        }
        victoryConditionGroupRows.Clear();

        count = victoryConditionEntryRows.Count;
        while (count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionEntryRows[count]);
        }
        victoryConditionEntryRows.Clear();

        count = victoryConditionGroupSepRows.Count;
        while (count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupSepRows[count]);
        }
        victoryConditionGroupSepRows.Clear();
    }
    void DrawVictoryConditions() {
        ClearVictoryConditions();
    }

    List<HostMultiplayerVictoryConditionGroupRowUI> victoryConditionGroupRows = new List<HostMultiplayerVictoryConditionGroupRowUI>();
    List<HostMultiplayerVictoryConditionGroupRowEntryRowUI> victoryConditionEntryRows = new List<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
    List<HostMultiplayerVictoryConditionGroupSepRowUI> victoryConditionGroupSepRows = new List<HostMultiplayerVictoryConditionGroupSepRowUI>();

    /// <summary>
    /// Subscribes to the static preview-image event while the row is active; Deactivate removes the
    /// same handler, so an idle pooled row stops receiving callbacks.
    /// </summary>
    public override void Activate() {
        base.Activate();
        WorkshopManager.onPreviewImageLoaded += WorkshopManagerOnonQueryItemCompleted;
    }

    /// <summary>
    /// The event is global, so every active row hears it; only the row whose publishedFileId
    /// matches redraws, and it passes false so no further query is sent.
    /// </summary>
    void WorkshopManagerOnonQueryItemCompleted(PublishedFileId_t id) {
        if ((ulong)id != publishedFileId)
            return;

        RefreshWorkshopThumbnail((ulong)id, false);
        RefreshWorkshopDetails();
    }

    public override void Deactivate() {
        onSelectCoreScenario = null;
        onSelectFile = null;
        onOverwrite = null;
        onDelete = null;

        // Resetting the identity stops DoClick from reporting a previous scenario when the pooled
        // row is reused.
        scenarioId = ScenarioID._NO_SCENARIO;
        scenarioFile = null;

        ClearVictoryConditions();
        WorkshopManager.onPreviewImageLoaded -= WorkshopManagerOnonQueryItemCompleted;

        base.Deactivate();
    }

    /// <summary>
    /// Uses the cached preview image when WorkshopManager has one; otherwise shows the default
    /// workshop thumbnail, and on the first call from Init only, asks WorkshopManager to query the
    /// item.
    /// </summary>
    void RefreshWorkshopThumbnail(ulong publishedFileId, bool isInitial) {
        Texture2D thumbnail;
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetPreviewImage(new PublishedFileId_t(publishedFileId), out thumbnail)) {
            thumbnailImg.texture = thumbnail;
        } else {
            if (isInitial) {
                ResourceSingleton<WorkshopManager>.Instance.QueryItem(publishedFileId);
            }
            thumbnailImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.defaultWorkshopThumbnail;
        }
    }

    /// <summary>
    /// A built-in scenario id takes precedence over the file; a row with neither, or with no
    /// subscriber, does nothing on click.
    /// </summary>
    void DoClick() {
        if (scenarioId != ScenarioID._NO_SCENARIO) {
            if (onSelectCoreScenario != null)
                onSelectCoreScenario(scenarioId);
        } else if (scenarioFile != null) {
            if (onSelectFile != null)
                onSelectFile(scenarioFile);
        }
    }

    public void Click() {
        DoClick();
    }

    public void ClickOverwrite() {
        if (onOverwrite != null)
            onOverwrite(this);
    }

    public void ClickDelete() {
        if (onDelete != null)
            onDelete(this);
    }
}
