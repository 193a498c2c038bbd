/*
 * Shows one scenario file as a row in a pooled list. The title is the file name, with a bracketed
 * type tag for built-in core types, and the file's timestamp is shown beside it. Clicks are split
 * into single and double by a 0.3 s window and raise onSelect or onDoubleClick with the file. The
 * delete button removes the scenario through ScenarioManager immediately, with no confirmation.
 */
using System;
using System.IO;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioGameRowUI : AssetPoolItem
{
	public Button mainBtn;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI timestampLbl;

	[Header("audio")]
	[SoundGroup]
	public string saveGameButtonSFX;
	[SoundGroup]
	public string deleteGameButtonSFX;

	public event Action<ScenarioFile> onSelect;
	public event Action<ScenarioFile> onDoubleClick;

	public ScenarioFile scenarioGame { get; private set; }

	public void Init(ScenarioFile scenarioFile)
	{
		scenarioGame = scenarioFile;

		// Core types get a tag such as "[CORE MP] " before the extension-less file name; any other
		// type shows the bare name.
		switch (scenarioFile.type)
		{
			case ScenarioGame.Type.Core:
				titleLbl.text = "[CORE] " + Path.GetFileNameWithoutExtension(scenarioFile.filename);
				break;
			case ScenarioGame.Type.Core_DLC1:
				titleLbl.text = "[CORE DLC1] " + Path.GetFileNameWithoutExtension(scenarioFile.filename);
				break;
			case ScenarioGame.Type.Core_Multiplayer_Coop1:
				titleLbl.text = "[CORE MP COOP] " + Path.GetFileNameWithoutExtension(scenarioFile.filename);
				break;
			case ScenarioGame.Type.Core_Multiplayer:
				titleLbl.text = "[CORE MP] " + Path.GetFileNameWithoutExtension(scenarioFile.filename);
				break;
			case ScenarioGame.Type.Core_Multiplayer_DLC1:
				titleLbl.text = "[CORE MP DLC1] " + Path.GetFileNameWithoutExtension(scenarioFile.filename);
				break;
			default:
				titleLbl.text = Path.GetFileNameWithoutExtension(scenarioFile.filename);
				break;
		}
		timestampLbl.text = scenarioFile.timestamp.ToString();
	}

	public override void Deactivate()
	{
		onSelect = null;
		onDoubleClick = null;
		scenarioGame = null;

		base.Deactivate();
	}

	float lastClick;

	void DoClick()
	{
		// Same 0.3 s window as the save rows: the first click of a pair always raises onSelect.
		// This row plays no sound on a double click.
		if (Time.time - lastClick < 0.3f)
		{
			//Double CLick
			if (onDoubleClick != null)
			{
				onDoubleClick(scenarioGame);
			}
		}
		else
		{
			//Single CLick
			if (onSelect != null)
			{
				onSelect(scenarioGame);
			}
		}
		lastClick = Time.time;
	}

	void DoDelete()
	{
		// Deletes at once, with no alert, and plays the delete sound afterwards.
		ResourceSingleton<ScenarioManager>.Instance.DeleteScenario(scenarioGame);
		MasterAudio.PlaySoundAndForget(deleteGameButtonSFX);
	}

	//Called by button's OnClick()
	public void Click()
	{
		DoClick();
	}

	//Called by button's OnClick()
	public void ClickDelete()
	{
		DoDelete();
	}
}
