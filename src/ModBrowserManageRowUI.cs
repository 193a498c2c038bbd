/*
 * Shows a mod in a manage list with a selection toggle and a separate active toggle. It handles
 * both a loaded ModEntry and a unique id whose mod is missing, in which case modEntry is null.
 * Init stores the entry, active flag and id, then draws the text, icons and image. Activate
 * subscribes to the workshop preview-image, persona-name and download events, and the image and
 * download handlers act only for this entry's published file id. Deactivate drops outside
 * listeners, silently resets the active toggle and unsubscribes before pooling. Selection goes out
 * through onSelect, and active-state changes go out through onToggle.
 */
using System;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModBrowserManageRowUI : AssetPoolItem
{
	public Toggle mainTgl;
	public Toggle activeTgl;

	public RawImage mainImg;
	public GameObject workshopIcon;
	public GameObject workshopUpdateIcon;
	public GameObject localIcon;

	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI authorNameLbl;

	public ModEntry modEntry { get; private set; }
	public string modId { get; private set; }

	public event Action<ModBrowserManageRowUI> onSelect;

	public event Action<ModBrowserManageRowUI, bool> onToggle;

	/// <summary>
	/// The active state is supplied by the owner in Init. Refresh applies it to activeTgl without
	/// notification, so a redraw never raises onToggle.
	/// </summary>
	private bool isActive;

	/// <summary>
	/// modId only matters when modEntry is null. It is the unique id from which Refresh derives the
	/// missing mod's displayed id and its type icon.
	/// </summary>
	public void Init(ModEntry modEntry, bool isActive, bool isSelected = false, string modId = null)
	{
		this.modEntry = modEntry;
		this.isActive = isActive;
		this.modId = modId;
		mainTgl.SetIsOnWithoutNotify(isSelected);

		Refresh();
		RefreshImage();
		RefreshAuthorName();
	}

	public override void Activate()
	{
		base.Activate();
		WorkshopManager.onPreviewImageLoaded += WorkshopManagerOnonPreviewImageLoaded;
		WorkshopManager.onPersonaNameChange += WorkshopManagerOnonPersonaNameChange;
		WorkshopManager.onDownloadEvent += WorkshopManagerOnonDownloadEvent;
	}

	public override void Deactivate()
	{
		onSelect = null;
		onToggle = null;

		activeTgl.SetIsOnWithoutNotify(false);
		WorkshopManager.onPreviewImageLoaded -= WorkshopManagerOnonPreviewImageLoaded;
		WorkshopManager.onPersonaNameChange -= WorkshopManagerOnonPersonaNameChange;
		WorkshopManager.onDownloadEvent -= WorkshopManagerOnonDownloadEvent;

		base.Deactivate();
	}

	private void WorkshopManagerOnonPreviewImageLoaded(Steamworks.PublishedFileId_t publishedFileId)
	{
		// Ignores events for other published items. A null entry has no published id to match.
		if (modEntry == null || modEntry.workshopPublishedFileId != (ulong)publishedFileId)
		{
			return;
		}

		RefreshImage();
	}

	private void WorkshopManagerOnonPersonaNameChange(ulong obj)
	{
		RefreshAuthorName();
	}

	private void WorkshopManagerOnonDownloadEvent(ulong publishedFileId)
	{
		// Refresh reads the workshop manager's update status, so a download of this item can
		// change the update badge.
		if (modEntry == null || publishedFileId != modEntry.workshopPublishedFileId)
		{
			return;
		}

		Refresh();
	}

	private void Refresh()
	{
		if (this.modEntry == null)
		{
			// For a missing mod, the displayed id and the choice of local or workshop icon both
			// come from parsing modId.
			titleLbl.text = ReusableData.FormatString("Missing mod: [{0}]", ModEntry.GetIdFromScenarioDataUniqueId(modId));
			authorNameLbl.text = "";
			ModEntry.Type type = ModEntry.GetTypeFromScenarioDataUniqueId(modId);
			localIcon.SetActive(type == ModEntry.Type.Local);
			workshopIcon.SetActive(type == ModEntry.Type.Workshop);
			return;
		}
		else
		{
			if (this.modEntry.metaData == null)
			{
				titleLbl.text = ReusableData.FormatString("[{0}]", LocalizationManager.GetTranslation("ModErrorLoadingMeta"));
				authorNameLbl.text = "";
			}
			else
			{
				titleLbl.text = modEntry.metaData.title;
				authorNameLbl.text = this.modEntry.metaData.version;
			}
			localIcon.SetActive(this.modEntry.type == ModEntry.Type.Local);
			workshopIcon.SetActive(this.modEntry.type == ModEntry.Type.Workshop);
			// The update badge appears only for workshop mods that the workshop manager reports as
			// needing an update.
			workshopUpdateIcon.SetActive(this.modEntry.type == ModEntry.Type.Workshop && ResourceSingleton<WorkshopManager>.Instance.DoesItemNeedUpdate(this.modEntry.workshopPublishedFileId));
		}
		activeTgl.SetIsOnWithoutNotify(this.isActive);
	}

	private void RefreshAuthorName()
	{
	}

	private void RefreshImage()
	{
		if (modEntry == null)
		{
			// A null entry gets the missing-mod thumbnail. An entry without its own thumbnail gets
			// the default one instead.
			mainImg.texture = ResourceSingleton<GlobalAssetManager>.Instance.missingModThumbnail;
			return;
		}

		mainImg.texture = modEntry.thumbnail != null ? modEntry.thumbnail : ResourceSingleton<GlobalAssetManager>.Instance.defaultModThumbnail;
	}

	public void Unselect()
	{
		mainTgl.isOn = false;
	}

	public void SetSelected(bool isSelected)
	{
	}

	private void ToggleMod(bool isOn)
	{
		// Listeners receive this row together with the active toggle's new value.
		onToggle?.Invoke(this, isOn);
	}

	public void ClickActiveToggle(bool isOn)
	{
		ToggleMod(isOn);
	}

	public void ClickToggle(bool isOn)
	{
		// Logs every call, then ignores the toggle turning off, so only a row that becomes
		// selected raises onSelect.
		UnityEngine.Debug.LogFormat("ClickToggle - isOn: {0}", isOn);
		if (!isOn)
		{
			return;
		}
		onSelect?.Invoke(this);
	}
}
