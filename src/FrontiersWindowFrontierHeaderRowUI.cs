/*
 * Fills one frontier row of the frontiers window from a CoreManager.ServerFrontier. Init decides
 * whether the frontier is active or ended from its id, then tints labels and images, writes the
 * countdown, the map settings and the optional extra-info rows, and calls RefreshScores for the
 * player's best result and rank. Victory condition, time limit and victory measurement rows are
 * taken from the AssetPoolManager into one shared holder. They are tracked in three lists so that
 * each redraw and Deactivate can hand them back. InitUpdateRequired is the other setup path: it
 * shows only the title with the disabled group. The stored frontier and score mode are read later
 * by the play, replay and rankings clicks, so Init must run before those.
 */
using System;
using System.Collections.Generic;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FrontiersWindowFrontierHeaderRowUI : AssetPoolItem
{
    /// <summary>
    /// Shown by Init and hidden by InitUpdateRequired, the reverse of disabledGrp.
    /// </summary>
    public GameObject[]         updateRequiredGrps;

    public GameObject           headerActiveGrp;
    public TextMeshProUGUI      timeLeftLbl;
    public GameObject           headerEndedGrp;

    public TextMeshProUGUI      activeTitleLbl;
    public TextMeshProUGUI      endedTitleLbl;

    /// <summary>
    /// Shown by InitUpdateRequired and hidden by Init.
    /// </summary>
    public GameObject           disabledGrp;

    public TextMeshProUGUI      myRankLbl;
    public TextMeshProUGUI      bestTimeLbl;
    public TextMeshProUGUI      bestTimeValueLbl;
    public GameObject           bestTimeVictoryPointGrp;

    public List<TextMeshProUGUI>    colorisedLbls;
    public List<Image>              colorisedImgs;

    /// <summary>
    /// Tint for labels, images and child rows when the frontier has ended; active frontiers use
    /// white.
    /// </summary>
    public Color                disabledCol;

    [Header("Victory Conditions")]
    public Transform            victoryConditionRowHolder;
    /// <summary>
    /// Pooled rows currently placed under victoryConditionRowHolder; each list is emptied by its
    /// Clear method before a redraw and on Deactivate.
    /// </summary>
    private List<FrontierVictoryConditionRowUI> victoryConditionRowUIs = new List<FrontierVictoryConditionRowUI>();
    private List<FrontierTimeLimitRowUI> timeLimitRowUIs = new List<FrontierTimeLimitRowUI>();
    private List<FrontierVictoryMeasurementRowUI> victoryMeasurementRowUIs = new List<FrontierVictoryMeasurementRowUI>();

    [Header("Extra Info")]
    public FrontierPlayerSettingStartingMoneyRowUI playerSettingStartingMoneyRowUI;
    public FrontierSomeTechPreresearchedRowUI someTechPreresearchedRowUI;
    public FrontierSomeBuildingsDisabledRowUI someBuildingsDisabledRowUI;
    public FrontierTerritoryDisabledRowUI territoryDisabledRowUI;
    public FrontierMonumentBoostMultiplierRowUI monumentBoostMultiplierRowUI;
    public FrontierModRowUI modRowUI;

    [Header("Random Info")]
    public TextMeshProUGUI      sizeValueLbl;
    public TextMeshProUGUI      biomeValueLbl;
    public TextMeshProUGUI      waterValueLbl;
    public TextMeshProUGUI      naturalResourcesValueLbl;

    /// <summary>
    /// Set by Init and read by RefreshScores, the draw methods and the click handlers; null until
    /// Init has run.
    /// </summary>
    private CoreManager.ServerFrontier  serverFrontier;
    /// <summary>
    /// 0 is time, 1 is money and 2 is victory points; set by RefreshScores and passed on to the
    /// rankings window.
    /// </summary>
    private int                         scoreMode;

    /// <summary>
    /// Sets up a row that can't be shown in full: only the title is written, the countdown is
    /// blanked and the disabled group replaces the update-required groups. serverFrontier is not
    /// assigned here, and DoPlay treats a null frontier as an invalid version.
    /// </summary>
    public void InitUpdateRequired(string id, string versionRequired)
    {
        headerActiveGrp.SetActive(true);
        headerEndedGrp.SetActive(false);

        // Both title labels get the same text, so whichever header group is visible shows it.
        this.endedTitleLbl.text = this.activeTitleLbl.text = id.ToFrontierTitle();

        timeLeftLbl.text = "";

        disabledGrp.SetActive(true);
        foreach(var updateRequiredGrp in updateRequiredGrps)
        {
            updateRequiredGrp.SetActive(false);
        }
    }

    public void Init(CoreManager.ServerFrontier serverFrontier)
    {
        this.serverFrontier = serverFrontier;
        var now = DateTime.UtcNow;

        // Any frontier whose id is not reported as active is treated as ended; no other status is
        // produced here.
        var status = CoreManager.ServerFrontier.Status.ENDED;
        if(serverFrontier.id.IsActiveFrontier())
        {
            status = CoreManager.ServerFrontier.Status.ACTIVE;
        }

        headerActiveGrp.SetActive(status == CoreManager.ServerFrontier.Status.ACTIVE);
        headerEndedGrp.SetActive(status == CoreManager.ServerFrontier.Status.ENDED);

        // The heading depends on serverFrontier.tickLimit: zero shows the best-time key, and any
        // other value shows the best-score key.
        bestTimeLbl.text = LocalizationManager.GetTranslation(serverFrontier.tickLimit == 0 ? "MyBestTime" : "MyBestScore");

        foreach(var lbl in colorisedLbls)
        {
            lbl.color = (status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol;
        }
        foreach(var img in colorisedImgs)
        {
            img.color = (status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol;
        }

        if(status == CoreManager.ServerFrontier.Status.ACTIVE)
        {
            // The countdown uses the largest whole unit left, taken from TimeSpan's truncated
            // components. For example, 3 days 5 hours gives DaysRemaining with 3; 1 day 20 hours
            // gives DayRemaining; 0 days 5 hours gives HoursRemaining with 5; and 0 days 0 hours
            // 12 minutes gives MinutesRemaining with 12.
            var ts = serverFrontier.id.ToFrontierEndDateTime() - now;
            // More than seven whole days left blanks the label instead of showing a count.
            if (ts.Days <= 7)
            {
                if (ts.Days > 1)
                {
                    timeLeftLbl.text = LocalizationManager.GetTranslation("DaysRemaining").FormatString(ts.Days);
                }
                else if (ts.Days == 1)
                {
                    timeLeftLbl.text = LocalizationManager.GetTranslation("DayRemaining");
                }
                else
                {
                    if (ts.Hours > 1)
                    {
                        timeLeftLbl.text = LocalizationManager.GetTranslation("HoursRemaining").FormatString(ts.Hours);
                    }
                    else if (ts.Hours == 1)
                    {
                        timeLeftLbl.text = LocalizationManager.GetTranslation("HourRemaining");
                    }
                    else
                    {
                        if (ts.Minutes > 1)
                        {
                            timeLeftLbl.text = LocalizationManager.GetTranslation("MinutesRemaining").FormatString(ts.Minutes);
                        }
                        else if (ts.Minutes == 1)
                        {
                            timeLeftLbl.text = LocalizationManager.GetTranslation("MinuteRemaining");
                        }
                    }
                }
            }
            else
            {
                timeLeftLbl.text = "";
            }
        }

        this.endedTitleLbl.text = this.activeTitleLbl.text = serverFrontier.id.ToFrontierTitle();
        // Each draw call clears its own pooled rows first, so calling Init again on a reused row
        // does not duplicate them. All three add to victoryConditionRowHolder in this order.
        DrawVictoryConditions(status);
        DrawTimeLimit(status);
        DrawVictoryMeasurements(status);

        // Each extra-info row is hidden before its check, so a setting left by an earlier Init on
        // this pooled row does not carry over. The row is only initialised when its setting
        // applies.
        playerSettingStartingMoneyRowUI.gameObject.SetActive(false);
        if(serverFrontier.playerSettings != null && serverFrontier.playerSettings.startingMoney > 0)
        {
            playerSettingStartingMoneyRowUI.Init(serverFrontier.playerSettings.startingMoney, (status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol);
        }

        someTechPreresearchedRowUI.gameObject.SetActive(false);
        if (serverFrontier.techSettings != null && serverFrontier.techSettings.overrideTechs.Count > 0)
        {
            someTechPreresearchedRowUI.Init((status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol);
        }

        someBuildingsDisabledRowUI.gameObject.SetActive(false);
        if (serverFrontier.buildingSettings != null && serverFrontier.buildingSettings.overrideBuildings.Count > 0)
        {
            // Having building overrides is not enough: the row is initialised once, at the first
            // override whose preset state is Disabled, and stays hidden if there is none.
            foreach(var overrideBuilding in serverFrontier.buildingSettings.overrideBuildings)
            {
                if(overrideBuilding.presetState == BuildingOverrideBuildingInfo.BuildingPresetState.Disabled)
                {
                    someBuildingsDisabledRowUI.Init((status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol);
                    break;
                }
            }
        }

        territoryDisabledRowUI.gameObject.SetActive(serverFrontier.isTerritoryDisabled);
        if(serverFrontier.isTerritoryDisabled)
        {
            territoryDisabledRowUI.Init((status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol);
        }

        // A multiplier of 1 or less counts as no boost.
        monumentBoostMultiplierRowUI.gameObject.SetActive(serverFrontier.monumentBoostMultiplier > 1);
        if(serverFrontier.monumentBoostMultiplier > 1)
        {
            monumentBoostMultiplierRowUI.Init((status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol, serverFrontier.monumentBoostMultiplier);
        }

        modRowUI.gameObject.SetActive(serverFrontier.modIds != null && serverFrontier.modIds.Length > 0);
        if(serverFrontier.modIds != null && serverFrontier.modIds.Length > 0)
        {
            // Only the first mod id is passed to the row, even when several mods are listed.
            modRowUI.Init((status == CoreManager.ServerFrontier.Status.ACTIVE) ? Color.white : disabledCol, ResourceSingleton<ModManager>.Instance.GetMod(serverFrontier.modIds[0]));
        }

        // The enum values become part of the localization keys. For size, the translated text is
        // then formatted with the entry of MapGenerationSettings.sizes at that same index, so the
        // size value must be a valid index into that array.
        var sizeType = (int)serverFrontier.settings.sizeType;
        sizeValueLbl.text = LocalizationManager.GetTranslation("RandomMap_Size{0}".FormatString(sizeType)).FormatString(MapGenerationSettings.sizes[sizeType]);
        biomeValueLbl.text = LocalizationManager.GetTranslation("RandomMap_Biome{0}".FormatString((int)serverFrontier.settings.biomeType));
        waterValueLbl.text = LocalizationManager.GetTranslation("RandomMap_Water{0}".FormatString((int)serverFrontier.settings.waterAmountType));
        naturalResourcesValueLbl.text = LocalizationManager.GetTranslation("RandomMap_NaturalResources{0}".FormatString((int)serverFrontier.settings.naturalResourceAmountType));

        // Reverses InitUpdateRequired's visibility so the full row is shown.
        disabledGrp.SetActive(false);
        foreach(var updateRequiredGrp in updateRequiredGrps)
        {
            updateRequiredGrp.SetActive(true);
        }

        RefreshScores();
    }
    
    /// <summary>
    /// Works out the score mode from the frontier's victory measurements, then writes the best
    /// result and the rank. The best result comes first from the local user's stored frontier time
    /// and falls back to the high score entry's Score string; the rank always comes from that
    /// entry.
    /// </summary>
    private void RefreshScores()
    {
        // With a tick limit, the stored value is an inverted score rather than a time, and it is
        // shown as int.MaxValue minus that value.
        var scoreNextMode = serverFrontier.settings.tickLimit > 0;

        scoreMode = 0; // time mode
        // Victory points take precedence over cash money when both measurements exist. A null list
        // leaves time mode, because the null-conditional result is compared with true.
        if(serverFrontier.settings.victoryMeasurements?.Exists((_mv) => _mv.typeId == ScenarioVictoryMeasurementId.VictoryPoints) == true)
        {
            scoreMode = 2; // vp mode
        }
        else if(serverFrontier.settings.victoryMeasurements?.Exists((_mv) => _mv.typeId == ScenarioVictoryMeasurementId.CashMoney) == true)
        {
            scoreMode = 1; // money mode
        }

        bestTimeVictoryPointGrp.SetActive(scoreMode == 2);

        // The entry may be null, which leaves the rank as a dash and skips the fallback below.
        var hse = ResourceSingleton<HighScoreManager>.Instance.GetMyScore(serverFrontier.id.ToFrontierRankingsId());

        var bestTime = ProjectRomeUser.me.GetBestFrontierTime(serverFrontier.id.ToFrontierRankingsId());
        // A value of -1 or lower means there is no locally stored result.
        if (bestTime > -1)
        {
            // For this single frontier id, a fixed offset is added to the stored value before it
            // is displayed.
            if (serverFrontier.id == "frontier_202506")
            {
                bestTime += 302400;
            }
            if(scoreNextMode)
            {
                // For example, a stored value of 2147483547 displays as 100, or as $100 in money
                // mode.
                bestTimeValueLbl.text = scoreMode == 1 ? "${0}".FormatString((int.MaxValue - bestTime)) : "{0}".FormatString(int.MaxValue - bestTime);
            } else
            {
                bestTimeValueLbl.text = bestTime.FormatGameTimeWordy();
            }
        }else if(hse != null)
        {
            var time_score = -1;
            // A score string that isn't an integer shows a dash instead of a value.
            if(int.TryParse(hse.Score, out time_score))
            {
                if (scoreNextMode)
                {
                    bestTimeValueLbl.text = scoreMode == 1 ? "${0}".FormatString((int.MaxValue - time_score)) : "{0}".FormatString(int.MaxValue - time_score);
                }
                else
                {
                    bestTimeValueLbl.text = time_score.FormatGameTimeWordy();
                }
            } else
            {
                bestTimeValueLbl.text = "-";
            }
        } else
        {
            bestTimeValueLbl.text = "-";
        }

        if (hse != null)
        {
            myRankLbl.text = "#{0}".FormatString(hse.Rank);
        }
        else
        {
            myRankLbl.text = "-";
        }
    }

    /// <summary>
    /// Hands all child rows back to the pool before the base class deactivates this row, so a
    /// reused row starts with empty lists.
    /// </summary>
    public override void Deactivate()
    {
        ClearVictoryConditions();
        ClearTimeLimit();
        ClearVictoryMeasurements();
        base.Deactivate();
    }

    private void ClearVictoryConditions()
    {
        // Walks from the last row to the first, resetting each one through the pool, then empties
        // the list; the time limit and measurement rows use the same pattern.
        var index = victoryConditionRowUIs.Count;
        while(index-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionRowUIs[index]);
        }

        victoryConditionRowUIs.Clear();
    }
    private void DrawVictoryConditions(CoreManager.ServerFrontier.Status status)
    {
        ClearVictoryConditions();

        // With no conditions, the list stays empty after the clear above.
        if(serverFrontier.settings.victoryConditions == null)
        {
            return;
        }

        // Translation CSVs for the frontier's mods are loaded before the condition rows are
        // initialised. If at least one load succeeds, Lexicon.ResetToBase runs once all rows are
        // built.
        var hasModTranslations = false;
        foreach(var modId in serverFrontier.settings.modIds)
        {
            var mod = ResourceSingleton<ModManager>.Instance.GetMod(modId);
            if(mod != null && mod.TryLoadTranslationCSV())
            {
                hasModTranslations = true;
            }
        }

        foreach(var victoryCondition in serverFrontier.settings.victoryConditions)
        {
            var victoryConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontierVictoryConditionRowUI>();
            victoryConditionRowUI.Init(victoryCondition, status == CoreManager.ServerFrontier.Status.ACTIVE ? Color.white : disabledCol);
            victoryConditionRowUI.Activate(victoryConditionRowHolder);
            victoryConditionRowUIs.Add(victoryConditionRowUI);
        }

        if(hasModTranslations)
        {
            Lexicon.ResetToBase();
        }
    }

    private void ClearTimeLimit()
    {
        var index = timeLimitRowUIs.Count;
        while (index-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(timeLimitRowUIs[index]);
        }

        timeLimitRowUIs.Clear();
    }
    private void DrawTimeLimit(CoreManager.ServerFrontier.Status status)
    {
        ClearTimeLimit();

        // A zero tick limit means no time limit row; otherwise exactly one row is drawn.
        if(serverFrontier.tickLimit == 0)
        {
            return;
        }

        var timeLimitRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontierTimeLimitRowUI>();
        timeLimitRowUI.Init(serverFrontier.tickLimit, status == CoreManager.ServerFrontier.Status.ACTIVE ? Color.white : disabledCol);
        timeLimitRowUI.Activate(victoryConditionRowHolder);
        timeLimitRowUIs.Add(timeLimitRowUI);
    }

    private void ClearVictoryMeasurements()
    {
        var index = victoryMeasurementRowUIs.Count;
        while (index-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryMeasurementRowUIs[index]);
        }

        victoryMeasurementRowUIs.Clear();
    }
    private void DrawVictoryMeasurements(CoreManager.ServerFrontier.Status status)
    {
        ClearVictoryMeasurements();

        // A null list draws nothing after the clear.
        if(serverFrontier.settings.victoryMeasurements == null)
        {
            return;
        }

        foreach (var victoryMeasurement in serverFrontier.settings.victoryMeasurements)
        {
            var victoryMeasurementRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FrontierVictoryMeasurementRowUI>();
            victoryMeasurementRowUI.Init(victoryMeasurement, status == CoreManager.ServerFrontier.Status.ACTIVE ? Color.white : disabledCol);
            victoryMeasurementRowUI.Activate(victoryConditionRowHolder);
            victoryMeasurementRowUIs.Add(victoryMeasurementRowUI);
        }
    }

    private void DoPlay()
    {
        // A frontier that was never set, or one that needs a newer bundle than this build, gets an
        // alert instead of starting a game.
        if (serverFrontier is null || ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion < serverFrontier.minBundle)
        {
            var alertWindowParams = new AlertWindowParams
            {
                message = LocalizationManager.GetTranslation("FrontierInvalidVersion"),
            };
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(alertWindowParams);
            return;
        }
        // Starts a random game from the frontier's map settings and mods, keyed by the frontier
        // id.
        CoreManager.instance.PlayRandomGame(serverFrontier.settings, serverFrontier.id, false, serverFrontier.settings.modIds, false);
    }

    private void DoReplay()
    {
        // Only the alert's yes action starts the game, using the same arguments as DoPlay.
        var alertWindowParams = new AlertWindowParams
        {
            message = LocalizationManager.GetTranslation("FrontierReplayMessage"),
            yesAction = () =>
            {
                CoreManager.instance.PlayRandomGame(serverFrontier.settings, serverFrontier.id, false, serverFrontier.settings.modIds, false);
            },
        };
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(alertWindowParams);
    }

    private void OpenRankings()
    {
        // scoreMode is the value RefreshScores last computed, so the rankings window receives the
        // same mode this row displays.
        var windowParams = new RankingsWindowParams
        {
            frontierId = serverFrontier.id,
            frontierScoreMode = scoreMode
        };
        WindowManager.instance.OpenWindow<RankingsWindow>(windowParams);
    }

    /// <summary>
    /// Public entry points for the row's buttons; each one forwards to its private handler.
    /// </summary>
    public void ClickPlay()
    {
        DoPlay();
    }

    public void ClickReplay()
    {
        DoReplay();
    }

    public void ClickRankings()
    {
        OpenRankings();
    }
}
