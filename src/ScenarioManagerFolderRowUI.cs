/*
 * Shows one folder's name and the number of files directly inside it. Clicking the row raises
 * onSelect with the folder name.
 */
using System;
using System.IO;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioManagerFolderRowUI : AssetPoolItem
{
	public TextMeshProUGUI nameLbl;
	public TextMeshProUGUI mapCountLbl;

	[Header("audio")]
	[SoundGroup]
	public string saveGameButtonSFX;

	public event Action<string> onSelect;
	public event Action<string> onDoubleClick;

	public string fullPath { get; private set; }
	public string folderName { get; private set; }

	public void Init(string fullPath, string folderName)
    {
		this.fullPath = fullPath;
		this.folderName = folderName;

		Refresh();
    }

	public void Refresh()
    {
		nameLbl.text = folderName;
		// Counts files of any kind at the top level only, not subfolders; a missing folder makes
		// Directory.GetFiles throw.
		var mapCt = Directory.GetFiles(fullPath).Length;
		mapCountLbl.text = mapCt.ToString();
	}

	public override void Deactivate()
	{
		onSelect = null;
		onDoubleClick = null;

		base.Deactivate();
	}

	//Called by button's OnClick()
	public void Click()
	{
		if (onSelect != null)
		{
			// Passes the folder name, not the path; listeners that need the path read fullPath.
			onSelect(folderName);
		}
	}
}
