/*
 * Pooled list row that displays one ScenarioGame: title, thumbnail, file name, modification time,
 * workshop status, player setup and flag icons. Init or UpdateScenarioGame stores the game and
 * redraws everything through Refresh. The toggle's Select raises onSelect, and Deactivate clears
 * the listeners and the game before the row returns to the pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class ScenarioManagerRowUI : AssetPoolItem
{
	public RawImage thumbnailImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI scenarioIdLbl;
	public TextMeshProUGUI filenameLbl;
	public TextMeshProUGUI timestampLbl;
	public TextMeshProUGUI publishedLbl;
	public TextMeshProUGUI playerCountLbl;
	public GameObject combatIconImg;
	public GameObject designedForMultiplayerGrp;
	public GameObject dlc1NeededGrp;
	public GameObject singlePlayerIconGrp;
	public GameObject multiplayerIconGrp;
	public GameObject unpublishedChangedIcon;
	public GameObject publishedNoChangesIcon;
	public GameObject publishedGrp;

	[Header("audio")]
	[DarkTonic.MasterAudio.SoundGroup]
	public string saveGameButtonSFX;
	[DarkTonic.MasterAudio.SoundGroup]
	public string deleteGameButtonSFX;

	public Toggle toggle;

	private float lastClick;
	private int index;

	public ScenarioGame scenarioGame { get; private set; }
	public event System.Action<ScenarioGame> onSelect;
	public event System.Action<ScenarioGame> onDoubleClick;

    public void Init(int index, ScenarioGame scenarioGame)
	{
		this.scenarioGame = scenarioGame;
		this.index = index;
		Refresh();
	}

	public void UpdateScenarioGame(ScenarioGame scenarioGame)
	{
		this.scenarioGame = scenarioGame;
		Refresh();
	}

	public void Refresh()
	{
		//title
		if (scenarioGame.type.IsCore())
		{
			// Core scenarios take a localized title from Lexicon and show their id in square
			// brackets; other scenarios use their stored title and hide the id label.
			titleLbl.text = Lexicon.GetName(scenarioGame.scenarioData.scenarioId);
			scenarioIdLbl.gameObject.SetActive(true);
			scenarioIdLbl.text = ReusableData.FormatString("[{0}]", scenarioGame.scenarioData.scenarioId);
		}
		else
		{
			titleLbl.text = scenarioGame.title;
			scenarioIdLbl.gameObject.SetActive(false);
		}

		//image
		thumbnailImg.texture = scenarioGame.thumbnail;

		//filename
		filenameLbl.text = "(" + scenarioGame.filename + ")";

		//timestamp
		timestampLbl.text = scenarioGame.modifiedTimestamp.ToString(CultureInfo.CurrentCulture);

		//published
		publishedLbl.text = scenarioGame.workshopPublishedFileId == 0 ? I2.Loc.LocalizationManager.GetTranslation("MapWorkshopStatus_Unpub") : I2.Loc.LocalizationManager.GetTranslation("MapWorkshopStatus_Pub");

		//combat Icon
		combatIconImg.SetActive(false);

		//teams
		var teams = scenarioGame.scenarioData.teams;

		//player count label
		singlePlayerIconGrp.SetActive(false);
		// The multiplayer icon is the default; only a scenario with no teams and exactly one
		// player switches to the single-player icon.
		multiplayerIconGrp.SetActive(true);
		if (teams.Count > 0)
		{
			if (teams.Count == 1)
			{
				// A single team shows its player count in the solo format.
				playerCountLbl.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), teams[0].players.Count);
			}
			else
			{
				// Builds a versus string for the team description format. Teams of 2 and 3 players
				// give 2P, then the translated separator padded by spaces, then 3P.
				var b = new System.Text.StringBuilder();
				for (var i = 0; i < teams.Count; i++)
				{
					// The separator goes before every team except the first.
					if (b.Length > 0)
					{
						b.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
					}
					b.AppendFormat("{0}P", teams[i].players.Count.ToString());
				}
				playerCountLbl.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), b);
			}
		}
		else
		{
			if (scenarioGame.scenarioData.players.Count == 1)
			{
				playerCountLbl.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Player_Single"), 1);
				singlePlayerIconGrp.SetActive(true);
				multiplayerIconGrp.SetActive(false);
			}
			else
			{
				playerCountLbl.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"),
                    scenarioGame.scenarioData.players.Count.ToString());
			}
		}

		designedForMultiplayerGrp.SetActive(scenarioGame.scenarioData.isDesignedForMultiplayer);
		dlc1NeededGrp.SetActive(scenarioGame.scenarioData.isDLC1Enabled);

		// The change icons apply only to published scenarios, those with a non-zero id, and
		// exactly one of them shows: the changed icon if HasUnpublishedChanges is true, the
		// unchanged icon otherwise.
		unpublishedChangedIcon.SetActive(scenarioGame.HasUnpublishedChanges() && scenarioGame.workshopPublishedFileId != 0);
		publishedNoChangesIcon.SetActive(!scenarioGame.HasUnpublishedChanges() && scenarioGame.workshopPublishedFileId != 0);
		// The published group shows only on the Steam platform.
		publishedGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam);
	}

    public override void Deactivate()
	{
		// Dropping the listeners keeps a reused row from calling the previous owner's handlers.
		onSelect = null;
		onDoubleClick = null;
		scenarioGame = null;
		// Resetting without notification keeps toggle listeners from firing while the row goes
		// back to the pool.
		toggle.SetIsOnWithoutNotify(false);
		base.Deactivate();
	}

	public void Select(bool isOn)
    {
        // Only turning the toggle on raises onSelect; turning it off does nothing.
        if (isOn && onSelect != null)
        {
            onSelect(scenarioGame);
        }
    }
}
