/*
 * Fills one pooled list row for a built-in competitive multiplayer scenario and hosts a game from
 * it. Init stores the settings and privacy flag, looks up the core scenario, and fills the icon,
 * thumbnail, title, player-count, time-limit and host-button widgets, then draws the
 * victory-condition rows. Those rows come from AssetPoolManager and are tracked in three lists so
 * ClearVictoryConditions can hand them back on redraw or on Deactivate. ClickHostGame reads the
 * settings and privacy flag that Init stored, so Init must run first.
 */
using System.Collections.Generic;
using System.Text;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayMultiplayerCompetitiveWindowRowUI : AssetPoolItem
{
    public MapTypeIconUI mapTypeIcon;
    public RawImage thumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI playerCountLbl;
    /// <summary>
    /// Shown only when hostButtonGrp is hidden, i.e. when DLC1 is needed but not owned; the two
    /// groups are always set as opposites.
    /// </summary>
    public GameObject hostButtonLockedGrp;
    public GameObject hostButtonGrp;
    public GameObject dlcRequiredGrp;
    public TextMeshProUGUI timeLimitLbl;
    public Transform victoryConditionRowHolderTfm;

    /// <summary>
    /// Pooled child rows created by DrawVictoryConditions under victoryConditionRowHolderTfm; they
    /// stay listed here until ClearVictoryConditions returns them with ResetItem.
    /// </summary>
    private List<HostMultiplayerVictoryConditionGroupRowUI> victoryConditionGroupRows = new List<HostMultiplayerVictoryConditionGroupRowUI>();
    private List<HostMultiplayerVictoryConditionGroupRowEntryRowUI> victoryConditionEntryRows = new List<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
    private List<HostMultiplayerVictoryConditionGroupSepRowUI> victoryConditionGroupSepRows = new List<HostMultiplayerVictoryConditionGroupSepRowUI>();

    #region Private Data
    private MultiplayerGameSettings multiplayerGameSettings;
    /// <summary>
    /// Not shown in the row; it is copied onto the cloned settings when hosting.
    /// </summary>
    private bool isPrivate;
    #endregion

    public void Init(MultiplayerGameSettings multiplayerGameSettings, bool isPrivate)
    {
        this.multiplayerGameSettings = multiplayerGameSettings;
        this.isPrivate = isPrivate;

        // The settings are passed through InitCampaign with the core scenario's data before any
        // label reads from them.
        var coreScenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(multiplayerGameSettings.scenarioId);
        multiplayerGameSettings.InitCampaign(coreScenario.scenarioData);

        mapTypeIcon.Init(multiplayerGameSettings.scenarioGameType);
        thumbnailImg.texture = coreScenario.thumbnail;
        titleLbl.text = Lexicon.GetName(multiplayerGameSettings.scenarioId);

        // Dlc
        var isDLC1 = coreScenario.scenarioData.isDLC1Enabled || multiplayerGameSettings.isDLC1Enabled;
        // Hosting is allowed when neither the scenario data nor the settings enable DLC1, or when
        // the local user owns DLC1.
        var isHostButtonActive = !isDLC1 || ProjectRomeUser.me.HasDLC1();
        Debug.LogFormat("isDLC1: {0}, isHostButtonActive: {1}", isDLC1, isHostButtonActive);
        hostButtonGrp.SetActive(isHostButtonActive);
        hostButtonLockedGrp.SetActive(!isHostButtonActive);

        // Player text has three forms: one team gets its player count in the solo string; several
        // teams get a joined string, e.g. teams of 2 and 3 give "2P <vs> 3P" with the translated
        // vs word; no teams falls back to the flat playerSpecs count.
        if (multiplayerGameSettings.teamSpecs.Count > 0)
        {
            if (multiplayerGameSettings.teamSpecs.Count == 1)
            {
                playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), multiplayerGameSettings.teamSpecs[0].playerSpecs.Count);
            }
            else
            {
                var sb = new StringBuilder();
                for (int i = 0; i < multiplayerGameSettings.teamSpecs.Count; ++i)
                {
                    // The separator goes before every team except the first, so N teams give N-1
                    // separators.
                    if (sb.Length > 0)
                    {
                        sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                    }
                    sb.AppendFormat("{0}P", multiplayerGameSettings.teamSpecs[i].playerSpecs.Count.ToString());
                }

                playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), sb.ToString());
            }
        }
        else
        {
            playerCountLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), multiplayerGameSettings.playerSpecs.Count.ToString());
        }

        // Zero or negative means no limit; 1 uses the singular "Month" string, e.g. 6 shows "6
        // <Months>".
        if (multiplayerGameSettings.timeLimitInMonths <= 0)
        {
            timeLimitLbl.text = I2.Loc.LocalizationManager.GetTranslation("MultiplayerSettingsNoTimeLimit");
        }
        else
        {
            timeLimitLbl.text = ReusableData.FormatString("{0} {1}",
                multiplayerGameSettings.timeLimitInMonths,
                multiplayerGameSettings.timeLimitInMonths == 1 ? I2.Loc.LocalizationManager.GetTranslation("Month") : I2.Loc.LocalizationManager.GetTranslation("Months"));
        }

        // Last, so it reads the settings and time limit stored above.
        DrawVictoryConditions();
    }

    public override void Deactivate()
    {
        // Pooled children go back before the row itself, so none stay attached when the row is
        // reused.
        ClearVictoryConditions();

        base.Deactivate();
    }

    /// <summary>
    /// Each tracked row is handed to ResetItem, then each list is emptied so the next draw starts
    /// with no stale references.
    /// </summary>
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
        // Clearing first means calling Init again on a reused row replaces the rows rather than
        // adding to them.
        ClearVictoryConditions();

        var i = 0;
        List<ScenarioVictoryConditionGroup> victoryConditionGroups;
        // A positive time limit selects the time-limit group list; otherwise the plain groups are
        // used.
        if (multiplayerGameSettings.timeLimitInMonths > 0)
        {
            victoryConditionGroups = multiplayerGameSettings.timeLimitVictoryConditionGroups;
        }
        else
        {
            victoryConditionGroups = multiplayerGameSettings.victoryConditionGroups;
        }

        // One group holding one condition is drawn as a single entry row with an empty
        // description, and no group or separator rows are made.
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
            // Separators go between groups, e.g. three groups draw group, separator, group,
            // separator, group.
            if (i > 0)
            {
                var victoryGroupSepRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                victoryGroupSepRowUI.Activate(victoryConditionRowHolderTfm, true);
                victoryConditionGroupSepRows.Add(victoryGroupSepRowUI);
            }
            victoryConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
            victoryConditionRowUI.Init(
                victoryConditionGroups.Count,
                multiplayerGameSettings.victoryConditionGroups,
                victoryConditionGroup, multiplayerGameSettings.timeLimitInMonths > 0, false, false);
            victoryConditionRowUI.Activate(victoryConditionRowHolderTfm, true);
            victoryConditionGroupRows.Add(victoryConditionRowUI);

            i += 1;
        }
    }
    #endregion

    #region Button Events
    public void ClickHostGame()
    {
        // Does nothing while the network manager reports it is busy.
        if (GameNetworkManager.instance.IsBusy())
            return;

        // The stored settings stay untouched; the clone gets the privacy flag, the current and
        // required versions from ProjectRomeSettings, and its own InitCampaign before it is passed
        // to the uploading window.
        var multiplayerGameSettingsInstance = multiplayerGameSettings.Clone();
        multiplayerGameSettingsInstance.isPrivateGame = isPrivate;
        multiplayerGameSettingsInstance.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
        multiplayerGameSettingsInstance.version = ResourceSingleton<ProjectRomeSettings>.Instance.version;
        multiplayerGameSettingsInstance.requiredBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerBundleVersion;
        multiplayerGameSettingsInstance.requiredVersion = ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedMultiplayerVersion;
        var coreScenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(multiplayerGameSettings.scenarioId);
        multiplayerGameSettingsInstance.InitCampaign(coreScenario.scenarioData);

        WindowManager.instance.OpenWindow<HostMultiplayerUploadingWindow>(new HostMultiplayerUploadingWindowParams()
        {
            multiplayerGameSettings = multiplayerGameSettingsInstance
        });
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
