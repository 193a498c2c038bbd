/**
 *  ProjectRomePublic
 *  HostMultiplayerChooseScenarioRowUI.cs
 */

using System;
using System.Text;
using System.IO;
using UnityEngine;
using TMPro;
using Steamworks;

/**
 * HostMultiplayerChooseScenarioRowUI.cs
 */
public class HostMultiplayerChooseScenarioRowUI : AssetPoolItem
{
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI playerCountLbl;

    /// <summary>
    /// Stays _NO_SCENARIO unless the core-scenario Init runs; DoClick uses it to tell core rows
    /// from workshop rows.
    /// </summary>
    [HideInInspector]   public ScenarioID scenarioId = ScenarioID._NO_SCENARIO;
    public string scenarioFilename
    {
        get;
        private set;
    }
    public ScenarioFile scenarioFile
    {
        get;
        private set;
    }

    public SteamUGCDetails_t details
    {
        get;
        private set;
    }

    public event Action<ScenarioID> onSelect;
    public event Action<ScenarioFile> onSelectFile;
    public event Action<SteamUGCDetails_t, string> onSelectWorkshopItem;


    /// <summary>
    /// For core scenario rows, the title is the lexicon name for core multiplayer scenarios.
    /// Otherwise it combines the translated Mission word, the scenario number and the name, for
    /// example Mission 3 - name.
    /// </summary>
    public void Init(ScenarioID scenarioId, string scenarioFilename)
    {
        this.scenarioId = scenarioId;
        this.scenarioFilename = scenarioFilename;

        var scenario = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(scenarioId);
        // An unknown id still fills both labels, putting the id and filename in the title, and
        // skips the player count.
        if (scenario == null)
        {
            titleLbl.text = "Scenario not found: {0} [{1}]".FormatString(scenarioId, scenarioFilename);
            playerCountLbl.text = "-";
            return;
        }
        if (ResourceSingleton<ScenarioManager>.Instance.IsCoreMultiplayerScenario(scenarioId))
        {
            titleLbl.text = "{0}".FormatString(Lexicon.GetName(scenarioId));
        }
        else
        {
            titleLbl.text = "{0} {1} - {2}".FormatString(I2.Loc.LocalizationManager.GetTranslation("Mission"), ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(scenarioId), Lexicon.GetName(scenarioId));
        }

        UpdatePlayerCount(scenario.scenarioData);
    }

    /// <summary>
    /// File rows take their title from the loaded scenario game, with the file name (without
    /// extension) in brackets.
    /// </summary>
    public void Init(ScenarioFile scenarioFile)
    {
        this.scenarioFile = scenarioFile;

        var scenarioGame = ResourceSingleton<ScenarioManager>.Instance.LoadScenarioGame(scenarioFile);

        titleLbl.text = "{0} ({1})".FormatString(scenarioGame.title, Path.GetFileNameWithoutExtension(scenarioFile.filename));

        UpdatePlayerCount(scenarioGame.scenarioData);
    }

    public void Init(SteamUGCDetails_t details)
    {
        this.details = details;
        ScenarioGameMetadata metadata = null;


        // scenarioFilename is only updated when a local file exists for the published item;
        // otherwise it keeps whatever value it already had.
        ScenarioFile scenarioFile = ResourceSingleton<ScenarioManager>.Instance.GetWorkshopScenarioFile((ulong)details.m_nPublishedFileId);
        if (scenarioFile != null)
        {
            scenarioFilename = scenarioFile.filename;
        }
        Debug.LogFormat("scenarioFilename: {0}", scenarioFilename);

        // Metadata is decoded only when the workshop manager returns a non-empty string for the
        // item; without it, the player count shows a question mark.
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata((ulong)details.m_nPublishedFileId, out string metaDataStr) && metaDataStr != null && metaDataStr != "")
        {
            metadata = new ScenarioGameMetadata();
            metadata.DecodeFromStr(metaDataStr);
        }

        titleLbl.text = Path.GetFileNameWithoutExtension(details.m_rgchTitle);

        if (metadata == null)
        {
            playerCountLbl.text = "? players";
            return;
        }
        playerCountLbl.text = "{0} players".FormatString(metadata.playerCount);
    }

    /// <summary>
    /// With teams, a single team gives the solo description with that team's size. Several teams
    /// give per-team counts joined by the translated vs word, so teams of 2 and 3 give 2P vs 3P
    /// inside the team description. Without teams, the count of scenario players is used.
    /// </summary>
    private void UpdatePlayerCount(ScenarioData scenarioData)
    {
        if (scenarioData.teams.Count > 0)
        {
            if (scenarioData.teams.Count == 1)
            {
                playerCountLbl.text = I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo").FormatString(scenarioData.teams[0].players.Count);
            }
            else
            {
                var sb = new StringBuilder();
                for (int i = 0; i < scenarioData.teams.Count; ++i)
                {
                    // The separator goes before every team after the first.
                    if (sb.Length > 0)
                    {
                        sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                    }
                    sb.AppendFormat("{0}P", scenarioData.teams[i].players.Count);
                }
                playerCountLbl.text = I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc").FormatString(sb);
            }
        }
        else
        {
            playerCountLbl.text = I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc").FormatString(scenarioData.players.Count);
        }
    }
    /// <summary>
    /// scenarioFile and scenarioId are reset, so on reuse DoClick falls through to the workshop
    /// event unless a new Init sets one of them; scenarioFilename and details are not reset here.
    /// </summary>
    public override void Deactivate()
    {
        onSelect = null;
        onSelectFile = null;
        onSelectWorkshopItem = null;
        scenarioFile = null;
        scenarioId = ScenarioID._NO_SCENARIO;
        base.Deactivate();
    }
    /// <summary>
    /// Picks one event based on what Init stored: a scenario file first, then a core scenario id,
    /// and otherwise the workshop item with its filename.
    /// </summary>
    private void DoClick()
    {
        if (scenarioFile != null)
        {
            onSelectFile?.Invoke(scenarioFile);
        }
        else if (scenarioId != ScenarioID._NO_SCENARIO)
        {
            onSelect?.Invoke(scenarioId);
        }
        else
        {
            onSelectWorkshopItem?.Invoke(details, scenarioFilename);
        }
    }

    public void Click()
    {
        DoClick();
    }
} // class HostMultiplayerChooseScenarioRowUI
