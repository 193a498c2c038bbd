/*
 * Shows one mod as a row in a mod manager list, with its title, id, last-updated time and workshop
 * publish status. Init stores the entry and list index, UpdateScenarioGame swaps in a new entry,
 * and both then redraw through Refresh. Select reports the index to onSelect when the toggle turns
 * on. Deactivate clears listeners and the entry before pooling.
 */
using System;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModManagerRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI filenameLbl;
	public TextMeshProUGUI timestampLbl;
	public TextMeshProUGUI publishedLbl;
	public TextMeshProUGUI playerCountLbl;
	public GameObject combatIconImg;
	public GameObject unpublishedChangedIcon;
	public GameObject publishedNoChangesIcon;
	public GameObject publishedGrp;
	[Header("audio")]
	[SoundGroup] public string saveGameButtonSFX;
	[SoundGroup] public string deleteGameButtonSFX;
	public Toggle toggle;
	public ModEntry modEntry { get { return this.m_modEntry; } private set { this.m_modEntry = value; } }

	public event Action<int> onSelect;

	public event Action<int> onDoubleClick;

	private float lastClick;

	private int index;

	private ModEntry m_modEntry;

	public void Init(int index, ModEntry modEntry )
	{
		this.modEntry = modEntry;
		this.index = index;
		Refresh();
	}

	public void UpdateScenarioGame(ModEntry modEntry)
	{
		this.modEntry = modEntry;
		Refresh();
	}


	public void Refresh()
	{
		// Both modEntry and its metaData are dereferenced without checks, so both must be non-null
		// here.
		titleLbl.text = modEntry.metaData.title;
		filenameLbl.text = "(" + modEntry.id + ")";
		timestampLbl.text = modEntry.lastUpdatedDateTime.ToString();
		// A published file id of 0 marks the mod as unpublished, and the two change icons below
		// then both stay hidden.
		publishedLbl.text = modEntry.workshopPublishedFileId == 0 ? LocalizationManager.GetTranslation("MapWorkshopStatus_Unpub") : LocalizationManager.GetTranslation("MapWorkshopStatus_Pub") ;
		unpublishedChangedIcon.SetActive(modEntry.HasUnpublishedChanges() && modEntry.workshopPublishedFileId != 0);
		publishedNoChangesIcon.SetActive(!modEntry.HasUnpublishedChanges() && modEntry.workshopPublishedFileId != 0);
		// The publish group is shown only when the platform setting is Steam.
		publishedGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam);
	}

	public override void Deactivate ()
	{
		onSelect = null;
		onDoubleClick = null;
		modEntry = null;
		toggle.isOn = false;

		base.Deactivate ();
	}

	public void Select(bool isOn)
	{
		// Only the toggle turning on is reported, so the reset in Deactivate raises nothing.
		if (isOn && onSelect != null)
		{
			onSelect(index);
		}
	}
}
