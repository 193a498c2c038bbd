/*
 * Shows one saved game as a row in a pooled list. Init sets the mode, which decides whether the
 * load, overwrite or replay button shows. Init then fills the row's details from the save's
 * metadata right away for the first few rows; for later rows the details appear only once a caller
 * invokes LoadMeta. The public Click methods, wired to buttons, raise onSelect, onDoubleClick or
 * onClickAction with the current SaveGameFile, and delete asks for confirmation unless Alt is
 * held. Deactivate clears every subscriber and the file, so a recycled row carries no listeners
 * from its previous use.
 */
using System;
using System.Globalization;
using System.IO;
using I2.Loc;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveGameRowUI : AssetPoolItem
{
	/// <summary>
	/// Only decides which action button Init and LoadMeta show; all three buttons raise the same
	/// onClickAction event.
	/// </summary>
	public enum Mode
	{
		Load,
		Save,
		Replay
	}

	public GameObject thumbnailGrp;
	public RawImage thumbnailImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI timestampLbl;
	public TextMeshProUGUI versionLbl;
	public GameObject gameInfoGrp;
	public MapTypeIconUI mapTypeIconUI;
	public GameObject multiplayerGrp;
	public TextMeshProUGUI gameInfoLbl;
	public GameObject gameTimeGrp;
	public TextMeshProUGUI gameTimeLbl;

	public Button loadBtn;
	public Button replayBtn;
	public Button overwriteBtn;

	[Header("audio")]
	[SoundGroup]
	public string saveGameButtonSFX;
	[SoundGroup]
	public string deleteGameButtonSFX;

	public event Action<SaveGameFile> onSelect;
	public event Action<SaveGameFile> onDoubleClick;
	/// <summary>
	/// Raised by the load, overwrite or replay button alike, so a listener knows which action was
	/// meant only from the mode it passed to Init.
	/// </summary>
	public event Action<SaveGameFile> onClickAction;

	public SaveGameFile saveGameFile { get; private set; }

	Mode mode;

	/// <summary>
	/// Init loads metadata for rows whose index is 0 through 5, which is six rows because the test
	/// is &lt;=; index 5 loads, index 6 does not.
	/// </summary>
	const int MAX_INDEX_AUTO_META = 5;

	/// <summary>
	/// While set, the load button stays hidden unless the save's metadata marks it as a network
	/// game.
	/// </summary>
	bool isNetworkFiltered;

	/// <summary>
	/// Returns true when it loaded the metadata itself, and false when the index is above the
	/// limit, in which case the details stay hidden until LoadMeta is called. isEnabled false only
	/// appends a marker to the title and leaves the buttons as the mode sets them.
	/// </summary>
	public bool Init(Mode mode, SaveGameFile saveGameFile, bool isEnabled = true, int index = 0, bool isNetworkFiltered = false)
	{
		this.mode = mode;

		this.saveGameFile = saveGameFile;
		this.isNetworkFiltered = isNetworkFiltered;
		if (isEnabled)
		{
			titleLbl.text = Path.GetFileNameWithoutExtension(saveGameFile.filename);
		}
		else
		{
			titleLbl.text = Path.GetFileNameWithoutExtension(saveGameFile.filename) + " [Unsupported]";
		}
		timestampLbl.text = saveGameFile.timestamp.ToString(CultureInfo.CurrentCulture);

		// Metadata-driven parts are hidden first, so a recycled row never shows the previous
		// save's thumbnail or info, and stays hidden if no metadata is found.
		thumbnailImg.gameObject.SetActive(false);
		gameInfoGrp.SetActive(false);
		gameTimeGrp.SetActive(false);
		versionLbl.gameObject.SetActive(false);
		// Without metadata, the network filter hides the load button outright; LoadMeta decides it
		// again once the game type is known.
		loadBtn.gameObject.SetActive(mode == Mode.Load && !isNetworkFiltered);
		overwriteBtn.gameObject.SetActive(mode == Mode.Save);
		replayBtn.gameObject.SetActive(mode == Mode.Replay);

		// Only auto-load meta on limited meta amount
		if (index <= SaveGameRowUI.MAX_INDEX_AUTO_META)
		{
			LoadMeta();
			return true;
		}

		return false;
    }

    /// <summary>
    /// Time.time of the previous row click, compared by DoClick to detect a double click.
    /// </summary>
    float lastClick;

	public override void Deactivate()
	{
		// Cleared because pooled rows are reused; without this, old listeners would receive
		// callbacks for the next file shown in this row.
		onSelect = null;
		onClickAction = null;
		onDoubleClick = null;
		saveGameFile = null;

		base.Deactivate();
    }

	/// <summary>
	/// Fetches metadata for the current file from SaveGameManager; when none comes back, the row
	/// keeps the hidden state Init gave it. Needs saveGameFile set, so it must run after Init and
	/// before Deactivate.
	/// </summary>
	public void LoadMeta()
	{
		var meta = ResourceSingleton<SaveGameManager>.Instance.GetSaveGameMeta(saveGameFile.filename);
		if (meta != null)
		{
			thumbnailImg.gameObject.SetActive(true);
			gameInfoGrp.SetActive(true);
			gameTimeGrp.SetActive(true);
			versionLbl.gameObject.SetActive(true);
			versionLbl.text = ReusableData.FormatString("({0})", meta.version);

			thumbnailImg.texture = meta.thumbnail;
			multiplayerGrp.SetActive(meta.isNetworkGame);
			// A filtered row shows load only for network games; an unfiltered row in Load mode
			// always shows it.
			loadBtn.gameObject.SetActive(mode == Mode.Load && (!isNetworkFiltered || meta.isNetworkGame));

			switch (meta.gameType)
			{
				case SaveGameMeta.GameType.Core:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Core);

						// A number above zero gives a "prefix: name" label, where the prefix is
						// the translated pattern formatted with the number; otherwise only the
						// scenario name is shown.
						var missionNumber = ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(meta.scenarioId);
						if (missionNumber > 0)
						{
							gameInfoLbl.text = ReusableData.FormatString("{0}: {1}", ReusableData.FormatString(LocalizationManager.GetTranslation("CampaignMissionTitleNumber", true, 0, true, false, null, null), missionNumber), Lexicon.GetName(meta.scenarioId));
						}
						else
						{
							gameInfoLbl.text = ReusableData.FormatString("{0}", Lexicon.GetName(meta.scenarioId));
						}
					}
					break;
				// Same numbering rule as the core case, with the DLC translation key and icon.
				case SaveGameMeta.GameType.DLC:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Core_DLC1);

						var missionNumber = ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(meta.scenarioId);
						if (missionNumber > 0)
						{
							gameInfoLbl.text = ReusableData.FormatString("{0}: {1}", ReusableData.FormatString(LocalizationManager.GetTranslation("DLCCampaignMissionTitleNumber", true, 0, true, false, null, null), missionNumber), Lexicon.GetName(meta.scenarioId));
						}
						else
						{
							gameInfoLbl.text = ReusableData.FormatString("{0}", Lexicon.GetName(meta.scenarioId));
						}
					}
					break;
				// Same numbering rule again, with the co-op translation key and icon.
				case SaveGameMeta.GameType.CoopCampaign:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Core_Multiplayer_Coop1);

						var missionNumber = ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(meta.scenarioId);
						if (missionNumber > 0)
						{
							gameInfoLbl.text = ReusableData.FormatString("{0}: {1}", ReusableData.FormatString(LocalizationManager.GetTranslation("CoopCampaignMissionTitleNumber", true, 0, true, false, null, null), missionNumber), Lexicon.GetName(meta.scenarioId));
						}
						else
						{
							gameInfoLbl.text = ReusableData.FormatString("{0}", Lexicon.GetName(meta.scenarioId));
						}
					}
					break;
				case SaveGameMeta.GameType.Workshop:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Workshop);

						gameInfoLbl.text = meta.gameTitle;
					}
					break;
                case SaveGameMeta.GameType.Challenge:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Challenge);

						int challengeIndex;
						// The scenario id is mapped to a challenge index that builds the
						// translation key, e.g. index 2 gives "Challenge_2_Name"; an id not in the
						// table shows the raw id instead.
						if (ChallengeData.scenarioChallengeDict.TryGetValue(meta.scenarioId, out challengeIndex))
						{
							gameInfoLbl.text = LocalizationManager.GetTranslation(ReusableData.FormatString("Challenge_{0}_Name", challengeIndex), true, 0, true, false, null, null);
						}
                        else
						{
							gameInfoLbl.text = ReusableData.FormatString("Unknown Challenge: {0}", meta.scenarioId);
						}
					}
					break;
				case SaveGameMeta.GameType.Frontier:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Frontier);

						gameInfoLbl.text = ReusableData.FormatString("{0}: {1}", LocalizationManager.GetTranslation("Frontiers", true, 0, true, false, null, null), meta.gameTitle.ToFrontierTitle());

					}
					break;
				case SaveGameMeta.GameType.Random:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Random);

						gameInfoLbl.text = LocalizationManager.GetTranslation("RandomMap", true, 0, true, false, null, null);
					}
					break;
				case SaveGameMeta.GameType.Sandbox:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.Sandbox);

						gameInfoLbl.text = LocalizationManager.GetTranslation("Sandbox", true, 0, true, false, null, null);
					}
					break;
				// Any game type not listed above gets the User icon and a generic local-save
				// label.
				default:
					{
						mapTypeIconUI.Init(ScenarioGame.Type.User);

						gameInfoLbl.text = LocalizationManager.GetTranslation("SaveGameTypeLocal", true, 0, true, false, null, null);
					}
					break;
			}
			gameTimeLbl.text = meta.gameTicks.FormatGameTimeWordy();
		}
	}

	void DoClick()
	{
		// A second click within 0.3 s of the previous one counts as a double click. The first
		// click of a pair has already raised onSelect. lastClick is updated on every click, so
		// clicks at 1.0, 1.2 and 1.4 s give select, double, double.
		if (Time.time - lastClick < 0.3f)
		{
			//Double CLick
			if (onDoubleClick != null)
			{
				onDoubleClick(saveGameFile);
			}
			// The save sound plays for a double click even when nobody listens to onDoubleClick;
			// single clicks play nothing.
			MasterAudio.PlaySoundAndForget(saveGameButtonSFX);
		}
		else
		{
			//Single CLick
			if (onSelect != null)
			{
				onSelect(saveGameFile);
			}
		}

		lastClick = Time.time;
	}

	/// <summary>
	/// The load, overwrite and replay handlers behave the same: each raises onClickAction and plays
	/// the save sound.
	/// </summary>
	void DoClickLoad()
	{
		if (onClickAction != null)
		{
			onClickAction(saveGameFile);
		}
		MasterAudio.PlaySoundAndForget(saveGameButtonSFX);
	}

	void DoClickOverwrite()
	{
		if (onClickAction != null)
		{
			onClickAction(saveGameFile);
		}
		MasterAudio.PlaySoundAndForget(saveGameButtonSFX);
	}

	void DoClickReplay()
	{
		if (onClickAction != null)
		{
			onClickAction(saveGameFile);
		}
		MasterAudio.PlaySoundAndForget(saveGameButtonSFX);
	}

	/// <summary>
	/// The delete sound plays before either path. Holding either Alt key deletes at once; otherwise
	/// an alert opens, and its yes action runs ConfirmDelete.
	/// </summary>
	void DoDelete()
	{
		MasterAudio.PlaySoundAndForget(deleteGameButtonSFX);
		if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
		{
			ConfirmDelete();
		}
		else
		{
			WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
			{
				message = LocalizationManager.GetTranslation("DeleteSavegameWarning", true, 0, true, false, null, null),
				yesAction = ConfirmDelete
			});
		}
	}

	void ConfirmDelete()
	{
		// Reads saveGameFile when confirmation happens, not when delete was pressed.
		ResourceSingleton<SaveGameManager>.Instance.DeleteSaveGame(saveGameFile);
	}

	//Called by button's OnClick()
	public void Click()
	{
		DoClick();
	}

	//Called by button's OnClick()
	public void ClickLoad()
	{
		DoClickLoad();
	}

	//Called by button's OnClick()
	public void ClickOverwrite()
	{
		DoClickOverwrite();
	}

	//Called by button's OnClick()
	public void ClickReplay()
	{
		DoClickReplay();
	}

	//Called by button's OnClick()
	public void ClickDelete()
	{
		DoDelete();
	}
}
