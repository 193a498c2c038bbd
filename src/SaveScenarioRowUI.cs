/*
 * Shows one scenario as a row in a pooled list. Init fills it from a ScenarioGame, and the
 * scenario's type decides the title, the thumbnail and whether a filename line shows. The three
 * public click methods pass the row itself to onSelect, onOverwrite or onDelete, so listeners read
 * scenarioFile, scenarioId or scenarioFilename from it. Deactivate drops the listeners and the
 * file.
 */
using System;
using I2.Loc;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveScenarioRowUI : AssetPoolItem
{
	public MapTypeIconUI mapTypeIconUI;
	public RawImage thumbnailImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI filenameLbl;

	public event Action<SaveScenarioRowUI> onSelect;
	public event Action<SaveScenarioRowUI> onOverwrite;
	public event Action<SaveScenarioRowUI> onDelete;

	public string scenarioFilename { get; private set; }

	public ScenarioID scenarioId { get; private set; }

	public ScenarioFile scenarioFile { get; private set; }

	/// <summary>
	/// scenarioFile is always replaced. scenarioId is assigned only for core types, and
	/// scenarioFilename only for core and User types; other types leave both unchanged.
	/// </summary>
	public void Init(ScenarioGame scenarioGame)
	{
		scenarioFile = scenarioGame.scenarioFile;

		// Hidden first; only the branches that know a filename show it again.
		filenameLbl.gameObject.SetActive(false);
		mapTypeIconUI.Init(scenarioGame.type);

		switch (scenarioGame.type)
		{
			case ScenarioGame.Type.Core:
			case ScenarioGame.Type.Core_Multiplayer_Coop1:
			case ScenarioGame.Type.Core_DLC1:
				{
					scenarioId = scenarioGame.scenarioData.scenarioId;
					thumbnailImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.defaultScenarioThumbnail;
					// Core titles join the translated "Mission" word, the scenario's number and
					// its name, e.g. number 4 gives "<Mission> 4 - <name>".
					titleLbl.text = ReusableData.FormatString("{0} {1} - {2}", LocalizationManager.GetTranslation("Mission"), ResourceSingleton<ScenarioManager>.Instance.GetScenarioIdNumber(scenarioId), Lexicon.GetName(scenarioId));
					filenameLbl.gameObject.SetActive(true);
					scenarioFilename = scenarioFile.filename;
					filenameLbl.text = ReusableData.FormatString("({0})", scenarioGame.scenarioFile.filename);
				}
				break;
			// Core multiplayer scenarios show only the scenario name, with no mission number.
			case ScenarioGame.Type.Core_Multiplayer:
			case ScenarioGame.Type.Core_Multiplayer_DLC1:
				{
					scenarioId = scenarioGame.scenarioData.scenarioId;
					thumbnailImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.defaultScenarioThumbnail;
					titleLbl.text = Lexicon.GetName(scenarioId);
					filenameLbl.gameObject.SetActive(true);
					scenarioFilename = scenarioFile.filename;
					filenameLbl.text = ReusableData.FormatString("({0})", scenarioGame.scenarioFile.filename);
				}
				break;
			case ScenarioGame.Type.User:
				{
					thumbnailImg.texture = scenarioGame.thumbnail;
					titleLbl.text = scenarioGame.title;
					scenarioFilename = scenarioFile.filename;
					filenameLbl.gameObject.SetActive(true);
					filenameLbl.text = ReusableData.FormatString("({0})", scenarioFilename);
				}
				break;
			// Other types use the game's own thumbnail and title and leave the filename line
			// hidden.
			default:
				{
					thumbnailImg.texture = scenarioGame.thumbnail;
					titleLbl.text = scenarioGame.title;
				}
				break;
		}
	}

	public override void Deactivate()
	{
		onSelect = null;
		onOverwrite = null;
		onDelete = null;
		scenarioFile = null;

		base.Deactivate();
	}

	void DoClick()
	{
		if (onSelect != null)
		{
			// Passes the row rather than the file, so a listener can read every property it
			// exposes.
			onSelect(this);
		}
    }

	//Called by button's OnClick()
	public void Click()
	{
		DoClick();
	}

	//Called by button's OnClick()
	public void ClickOverwrite()
	{
		if (onOverwrite != null)
		{
			onOverwrite(this);
		}
	}

	//Called by button's OnClick()
	public void ClickDelete()
	{
		if (onDelete != null)
		{
			onDelete(this);
		}
	}
}
