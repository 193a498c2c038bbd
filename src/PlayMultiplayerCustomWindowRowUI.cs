/*
 * Fills one pooled row in the custom multiplayer list, either for a built-in scenario or for a
 * workshop file, and reports the host choice through events. Init(ScenarioGame) fills the row from
 * the scenario data; Init(ScenarioFile, ...) fills it from workshop metadata and Steam details,
 * and shows blank labels while the metadata is null. Both paths end in DrawVictoryConditions,
 * which takes its conditions from whichever source is set, metadata first. ClickHostGame raises
 * onSelectWorkshopFile when a published file id is set and onSelectCoreScenario otherwise.
 * Deactivate clears both sources, the ids and the pooled child rows so a reused row starts empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayMultiplayerCustomWindowRowUI : AssetPoolItem
{
    public GameObject designedForMultiplayerGrp;
    public MapTypeIconUI mapTypeIcon;
    public RawImage thumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI authorLbl;
    public TextMeshProUGUI playerCountLbl;
    /// <summary>
    /// Shown only when hostButtonGrp is hidden; both Init overloads set the two groups as
    /// opposites.
    /// </summary>
    public GameObject hostButtonLockedGrp;
    public GameObject hostButtonGrp;
    public GameObject dlcRequiredGrp;
    public TextMeshProUGUI timeLimitLbl;
    public Transform victoryConditionRowHolderTfm;
    
    /// <summary>
    /// Pooled child rows built by DrawVictoryConditions; they are held here until
    /// ClearVictoryConditions gives them back through ResetItem.
    /// </summary>
    private List<HostMultiplayerVictoryConditionGroupRowUI> victoryConditionGroupRows = new List<HostMultiplayerVictoryConditionGroupRowUI>();
    private List<HostMultiplayerVictoryConditionGroupRowEntryRowUI> victoryConditionEntryRows = new List<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
    private List<HostMultiplayerVictoryConditionGroupSepRowUI> victoryConditionGroupSepRows = new List<HostMultiplayerVictoryConditionGroupSepRowUI>();

    #region Properties
    /// <summary>
    /// Set only by the workshop Init and reset to 0 by Deactivate; a value above 0 makes
    /// ClickHostGame take the workshop path.
    /// </summary>
    public ulong publisherFileId { get; private set; }
    #endregion

    #region Actions
    /// <summary>
    /// Raised by ClickHostGame for built-in scenarios with the scenario id stored by Init.
    /// </summary>
    public event Action<ScenarioID> onSelectCoreScenario;
    /// <summary>
    /// Raised by ClickHostGame for workshop rows with the file's published id and filename.
    /// </summary>
    public event Action<ulong, string> onSelectWorkshopFile;
    #endregion

    #region Private Data
    private ScenarioFile scenarioFile;
    private string scenarioFilename;
    /// <summary>
    /// Set only by the built-in Init; DrawVictoryConditions uses it when scenarioGameMetadata is
    /// null.
    /// </summary>
    private ScenarioGame scenarioGame;
    /// <summary>
    /// Set only by the workshop Init; null means the metadata is not loaded yet, and it takes
    /// precedence over scenarioGame when conditions are drawn.
    /// </summary>
    private ScenarioGameMetadata scenarioGameMetadata;

    /// <summary>
    /// Stays _NO_SCENARIO after reset, which stops ClickHostGame from raising onSelectCoreScenario.
    /// </summary>
    private ScenarioID scenarioId = ScenarioID._NO_SCENARIO;
    #endregion

    /// <summary>
    /// Built-in path: leaves publisherFileId at its reset value, so the host click resolves to the
    /// core-scenario event.
    /// </summary>
    public void Init(ScenarioGame scenarioGame)
    {
        this.scenarioGame = scenarioGame;
        scenarioFile = scenarioGame.scenarioFile;
        // The author line is only for workshop files, so it is hidden here.
        authorLbl.gameObject.SetActive(false);
        scenarioId = scenarioGame.scenarioData.scenarioId;

        mapTypeIcon.Init(scenarioGame.type);

        // True when the scenario does not enable DLC1 or the user owns it; false hides the host
        // button and shows the locked button and the DLC-required badge.
        var isDlc1 = !scenarioGame.scenarioData.isDLC1Enabled || ProjectRomeUser.me.HasDLC1();
        hostButtonGrp.SetActive(isDlc1);
        hostButtonLockedGrp.SetActive(!isDlc1);
        dlcRequiredGrp.SetActive(!isDlc1);

        // The badge shows when the scenario data says so or when the type is one of the three core
        // multiplayer types.
        designedForMultiplayerGrp.SetActive(scenarioGame.scenarioData.isDesignedForMultiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_Coop1 || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_DLC1);

        // Only the listed core types set the thumbnail, title and filename; any other type skips
        // the switch and keeps whatever those widgets already held.
        switch (scenarioGame.type)
        {
            case ScenarioGame.Type.Core:
            case ScenarioGame.Type.Core_Multiplayer_Coop1:
            case ScenarioGame.Type.Core_DLC1:
            case ScenarioGame.Type.Core_Multiplayer:
            case ScenarioGame.Type.Core_Multiplayer_DLC1:
                scenarioId = scenarioGame.scenarioData.scenarioId;
                // Thumbnail
                if (scenarioGame.type == ScenarioGame.Type.Core_DLC1)
                {
                    thumbnailImg.gameObject.SetActive(false);
                }
                else if (scenarioGame.type == ScenarioGame.Type.Core_Multiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_DLC1)
                {
                    thumbnailImg.texture = scenarioGame.thumbnail;
                }
                else
                {
                    thumbnailImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.defaultScenarioThumbnail;
                }

                if (scenarioGame.type == ScenarioGame.Type.Core_Multiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_DLC1)
                {
                    titleLbl.text = Lexicon.GetName(scenarioId);
                }
                else
                {
                    // Non-multiplayer core scenarios get a numbered title, e.g. if
                    // GetScenarioIdNumber returns 3 the label reads "<Mission> 3 - <name>".
                    titleLbl.text = ReusableData.FormatString("{0} {1} - {2}",
                        I2.Loc.LocalizationManager.GetTranslation("Mission"),
                        ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(scenarioId),
                        Lexicon.GetName(scenarioId));
                }

                scenarioFilename = scenarioFile.filename;
                // The player count is filled only for the two core multiplayer types; for the
                // others the label keeps its text, which Deactivate blanks.
                if (scenarioGame.type == ScenarioGame.Type.Core_Multiplayer || scenarioGame.type == ScenarioGame.Type.Core_Multiplayer_DLC1)
                {
                    playerCountLbl.gameObject.SetActive(true);
                    if (scenarioGame.scenarioData.teams.Count > 0)
                    {
                        // Same three forms as elsewhere: one team uses the solo string, several
                        // teams join "NP" parts with the translated vs word, and no teams uses the
                        // flat player list count.
                        if (scenarioGame.scenarioData.teams.Count == 1)
                        {
                            playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), scenarioGame.scenarioData.teams[0].players.Count);
                        }
                        else
                        {
                            var sb = new StringBuilder();
                            for (int i = 0; i < scenarioGame.scenarioData.teams.Count; ++i)
                            {
                                if (sb.Length > 0)
                                {
                                    sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                                }
                                sb.AppendFormat("{0}P", scenarioGame.scenarioData.teams[i].players.Count.ToString());
                            }

                            playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), sb.ToString());
                        }
                    }
                    else
                    {
                        playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), scenarioGame.scenarioData.players.Count.ToString());
                    }
                }

                break;
        }

        // The time limit is written for every type, including those the switch skipped; zero or
        // less shows the no-limit text.
        if (scenarioGame.scenarioData.timeLimitInMonths <= 0)
        {
            timeLimitLbl.text = I2.Loc.LocalizationManager.GetTranslation("MultiplayerSettingsNoTimeLimit");
        }
        else
        {
            timeLimitLbl.text = ReusableData.FormatString("{0} {1}",
                scenarioGame.scenarioData.timeLimitInMonths,
                scenarioGame.scenarioData.timeLimitInMonths == 1 ? I2.Loc.LocalizationManager.GetTranslation("Month") : I2.Loc.LocalizationManager.GetTranslation("Months"));
        }

        DrawVictoryConditions();
    }

    /// <summary>
    /// Workshop path: the row is filled only once the metadata is available, so this can run first
    /// with null and later with the loaded metadata.
    /// </summary>
    public void Init(ScenarioFile scenarioFile, ulong publishedFileId, ScenarioGameMetadata scenarioGameMetadata)
    {
        this.scenarioFile = scenarioFile;
        this.scenarioGameMetadata = scenarioGameMetadata;
        // Taken from the file rather than the publishedFileId argument, which is used for the
        // thumbnail and Steam details lookups.
        publisherFileId = scenarioFile.publishedFileId;
        
        authorLbl.gameObject.SetActive(false);

        mapTypeIcon.Init(ScenarioGame.Type.Workshop);

        // With no metadata the labels are blanked and the method returns, so thumbnail, title,
        // host buttons and victory conditions are left as they were.
        if (scenarioGameMetadata == null)
        {
            SetToLoading();
            return;
        }

        designedForMultiplayerGrp.SetActive(scenarioGameMetadata.isDesignedForMultiplayer);
        
        // The initial call also asks WorkshopManager to query the item when no preview image is
        // available yet.
        RefreshWorkshopThumbnail(publishedFileId, true);

        // When Steam details are cached the title comes from them and the author is the owner's
        // persona name through SteamFriends; otherwise the scenario filename stands in and the
        // author stays hidden.
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(publishedFileId, out var details))
        {
            titleLbl.text = details.m_rgchTitle;
            authorLbl.gameObject.SetActive(true);
            authorLbl.text = Steamworks.SteamFriends.GetFriendPersonaName(new Steamworks.CSteamID(details.m_ulSteamIDOwner));
        }
        else
        {
            titleLbl.text = scenarioFile.filename;
        }

        // Dlc
        var isDLC1Enabled = !scenarioGameMetadata.needsDLC1 || ProjectRomeUser.me.HasDLC1();
        hostButtonGrp.SetActive(isDLC1Enabled);
        hostButtonLockedGrp.SetActive(!isDLC1Enabled);

        RefreshDetailsFromMetadata();
    }

    /// <summary>
    /// Blanks the three detail labels while workshop metadata is missing; title and thumbnail are
    /// not touched.
    /// </summary>
    private void SetToLoading()
    {
        authorLbl.text = "";
        timeLimitLbl.text = "";
        playerCountLbl.text = "";
    }

    /// <summary>
    /// Reads scenarioGameMetadata, so it needs the workshop Init to have stored non-null metadata
    /// first; it rewrites the player and time-limit labels and redraws the victory conditions.
    /// </summary>
    public void RefreshDetailsFromMetadata()
    {
        if (scenarioGameMetadata.teams.Count > 0)
        {
            if (scenarioGameMetadata.teams.Count == 1)
            {
                playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), scenarioGameMetadata.teams[0].players.Count);
            }
            else
            {
                var sb = new StringBuilder();
                for (int i = 0; i < scenarioGameMetadata.teams.Count; ++i)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                    }
                    sb.AppendFormat("{0}P", scenarioGameMetadata.teams[i].players.Count.ToString());
                }

                playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), sb.ToString());
            }
        }
        else
        {
            // Without teams the count comes from the metadata's playerCount value rather than from
            // a list length.
            playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), scenarioGameMetadata.playerCount.ToString());
        }

        if (scenarioGameMetadata.timeLimitInMonths <= 0)
        {
            timeLimitLbl.text = I2.Loc.LocalizationManager.GetTranslation("MultiplayerSettingsNoTimeLimit");
        }
        else
        {
            timeLimitLbl.text = ReusableData.FormatString("{0} {1}",
                scenarioGameMetadata.timeLimitInMonths,
                scenarioGameMetadata.timeLimitInMonths == 1 ? I2.Loc.LocalizationManager.GetTranslation("Month") : I2.Loc.LocalizationManager.GetTranslation("Months"));
        }

        DrawVictoryConditions();
    }

    /// <summary>
    /// Uses the cached preview when WorkshopManager has one; otherwise shows the default workshop
    /// thumbnail and, only when isInitial is true, asks for the item so the preview can arrive
    /// later.
    /// </summary>
    private void RefreshWorkshopThumbnail(ulong publishedFileId, bool isInitial)
    {
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetPreviewImage(new Steamworks.PublishedFileId_t(publishedFileId), out var previewImage))
        {
            thumbnailImg.texture = previewImage;
        }
        else
        {
            if (isInitial)
            {
                ResourceSingleton<WorkshopManager>.Instance.QueryItem(publishedFileId);
            }

            thumbnailImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.defaultWorkshopThumbnail;
        }
    }

    public override void Deactivate()
    {
        // Child rows go back first, then every source and id is cleared so a click on a reused row
        // does nothing until Init runs again.
        ClearVictoryConditions();

        scenarioFile = null;
        scenarioGameMetadata = null;
        scenarioGame = null;
        publisherFileId = 0;
        scenarioId = ScenarioID._NO_SCENARIO;
        thumbnailImg.gameObject.SetActive(true);
        playerCountLbl.text = "";

        base.Deactivate();
    }

    private void ClearVictoryConditions()
    {
        var count = victoryConditionGroupRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupRows[count]);
        }
        victoryConditionGroupRows.Clear();

        count = victoryConditionEntryRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionEntryRows[count]);
        }
        victoryConditionEntryRows.Clear();

        count = victoryConditionGroupSepRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupSepRows[count]);
        }
        victoryConditionGroupSepRows.Clear();
    }

    #region Reusable Data
    private void DrawVictoryConditions()
    {
        // Clearing first keeps repeated refreshes from adding rows on top of old ones.
        ClearVictoryConditions();

        var i = 0;
        List<ScenarioVictoryConditionGroup> victoryConditionGroups = null;

        // Holds the time limit of whichever source is used, so the group rows are told whether the
        // time-limit groups are active.
        var timeLimitInMonths = 0;
        if (scenarioGameMetadata != null)
        {
            timeLimitInMonths = scenarioGameMetadata.timeLimitInMonths;

            // Metadata with condition strings draws one entry row per string with its description
            // and leaves victoryConditionGroups null, so no group rows follow.
            if (scenarioGameMetadata.victoryConditionStrs.Count > 0)
            {
                foreach (var victoryConditionStr in scenarioGameMetadata.victoryConditionStrs)
                {
                    var victoryConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
                    victoryConditionRowUI.Init(victoryConditionStr.victoryConditionInfo, false, victoryConditionStr.description);
                    victoryConditionRowUI.Activate(victoryConditionRowHolderTfm, true);
                    victoryConditionEntryRows.Add(victoryConditionRowUI);
                }
            }
            else if (scenarioGameMetadata.timeLimitInMonths > 0)
            {
                victoryConditionGroups = scenarioGameMetadata.timeLimitVictoryConditionGroups;
            }
            else
            {
                victoryConditionGroups = scenarioGameMetadata.victoryConditionGroups;
            }
        }
        else if (scenarioGame != null)
        {
            timeLimitInMonths = scenarioGame.scenarioData.timeLimitInMonths;

            // A NORMAL-difficulty entry wins over the group lists and is wrapped as one group,
            // e.g. one condition there ends in the single-row path below, and three give one group
            // row with no separators.
            if (scenarioGame.scenarioData.victoryConditionsDict.TryGetValue(ScenarioDifficulty.NORMAL, out var victoryConditionInfos))
            {
                victoryConditionGroups = new List<ScenarioVictoryConditionGroup>();
                victoryConditionGroups.Add(new ScenarioVictoryConditionGroup() { victoryConditionInfos = victoryConditionInfos });
            }
            else if (scenarioGame.scenarioData.timeLimitInMonths > 0)
            {
                victoryConditionGroups = scenarioGame.scenarioData.timeLimitVictoryConditionGroups;
            }
            else
            {
                victoryConditionGroups = scenarioGame.scenarioData.victoryConditionGroups;
            }
        }

        // Null when neither source is set or when the metadata strings were drawn above; then
        // nothing more is added.
        if (victoryConditionGroups != null)
        {
            // A single group holding a single condition is shown as one entry row with no
            // description, and the method returns.
            if (victoryConditionGroups.Count == 1 && victoryConditionGroups[0].victoryConditionInfos.Count == 1)
            {
                // Single Item
                var victoryConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
                victoryConditionRowUI.Init(victoryConditionGroups[0].victoryConditionInfos[0], false, "");
                victoryConditionRowUI.Activate(victoryConditionRowHolderTfm, true);
                victoryConditionEntryRows.Add(victoryConditionRowUI);
                return;
            }

            foreach (var victoryConditionGroup in victoryConditionGroups)
            {
                HostMultiplayerVictoryConditionGroupRowUI victoryConditionRowUI;
                // Separators go only between groups, so N groups give N group rows and N-1
                // separators.
                if (i > 0)
                {
                    var victoryGroupSepRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                    victoryGroupSepRowUI.Activate(victoryConditionRowHolderTfm, true);
                    victoryConditionGroupSepRows.Add(victoryGroupSepRowUI);
                }

                victoryConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
                victoryConditionRowUI.Init(victoryConditionGroups.Count, victoryConditionGroups,
                        victoryConditionGroup, timeLimitInMonths > 0, false, false);
                victoryConditionRowUI.Activate(victoryConditionRowHolderTfm, true);
                victoryConditionGroupRows.Add(victoryConditionRowUI);

                i += 1;
            }
        }
    }
    #endregion

    #region Button Events
    public void ClickHostGame()
    {
        // A published file id above 0 marks a workshop row; otherwise the core event fires only
        // when a scenario id was set, so a cleared row raises neither event.
        if (publisherFileId > 0)
        {
            onSelectWorkshopFile?.Invoke(scenarioFile.publishedFileId, scenarioFile.filename);
        }
        else
        {
            if (scenarioId != ScenarioID._NO_SCENARIO)
            {
                onSelectCoreScenario?.Invoke(scenarioId);
            }
        }
    }

    /// <summary>
    /// Handler for the locked host button; opens the DLC1 window as an overlay.
    /// </summary>
    public void ClickDLC1Locked()
    {
        WindowManager.instance.OpenWindowOverlay<DLC1Window>();
    }
    #endregion
}
