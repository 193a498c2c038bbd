/*
 * Shows one local mod as a selectable row in a pooled list, filling its title, thumbnail and
 * published-state icons from a ModEntry. Init stores the entry and sets the toggle silently, then
 * Refresh draws the row. Activate subscribes to the workshop publish and unpublish events so the
 * row redraws after either one completes. Deactivate removes those handlers and the onSelect
 * listeners before the row returns to the pool.
 */
using System;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class ModBrowserLocalRowUI : AssetPoolItem
{
	public UnityEngine.UI.Toggle toggle;
	public UnityEngine.UI.RawImage mainIconImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI modifiedTimeLbl;
	public TextMeshProUGUI creatorLbl;
	public GameObject publishedGameObject;
	public Image publishedGrpNoChangesIconImg;
	public Image publishedGrpChangesIconImg;
	public GameObject unpublishedGameObject;
	public GameObject modRatingGrp;
	public Image[] ratingFills;
	public ModEntry modEntry { get; private set; }

	public event Action<ModBrowserLocalRowUI> onSelect;

	public void Init(ModEntry modEntry, bool isSelected)
	{
		this.modEntry = modEntry;
		// Set without notification so that restoring the selection on reuse does not run
		// ClickToggle and raise onSelect.
		toggle.SetIsOnWithoutNotify(isSelected);

		Refresh();
	}

	public void Refresh()
	{
		// Missing metadata shows a localized error title in brackets and clears the second label.
		// Otherwise the label under the title is filled with the mod's version.
		if (modEntry.metaData == null)
		{
			titleLbl.text = ReusableData.FormatString("[{0}]", LocalizationManager.GetTranslation("ModErrorLoadingMeta"));
			creatorLbl.text = "";
		}
		else
		{
			titleLbl.text = modEntry.metaData.title;
			creatorLbl.text = modEntry.metaData.version;
		}
		// Falls back to the shared default thumbnail when the entry has none of its own.
		mainIconImg.texture = modEntry.thumbnail != null ? modEntry.thumbnail : ResourceSingleton<GlobalAssetManager>.Instance.defaultModThumbnail;
		publishedGameObject.SetActive(modEntry.IsPublished());
		// A published mod shows exactly one of the two icons, chosen by whether it has unpublished
		// changes. An unpublished mod shows neither.
		publishedGrpNoChangesIconImg.gameObject.SetActive(modEntry.IsPublished() && !modEntry.HasUnpublishedChanges());
		publishedGrpChangesIconImg.gameObject.SetActive(modEntry.IsPublished() && modEntry.HasUnpublishedChanges());
		unpublishedGameObject.SetActive(!modEntry.IsPublished());

		// modStars is fixed at zero, so the loop hides all five fill images. ratingFills must
		// therefore hold at least five items.
		modRatingGrp.SetActive(false);
		int modStars = 0;
		for (int i = 0; i < 5; i++)
		{
			ratingFills[i].gameObject.SetActive(i < modStars);
		}
	}

	public override void Activate()
	{
		base.Activate();

		WorkshopManager.onModPublishComplete += WorkshopManagerOnonModPublishComplete;
		WorkshopManager.onModUnpublishComplete += WorkshopManagerOnonModUnpublishComplete;
	}

	private void WorkshopManagerOnonModPublishComplete(ModEntry arg1, ulong arg2, Steamworks.EResult arg3, bool arg4)
	{
		Refresh();
	}

	private void WorkshopManagerOnonModUnpublishComplete(ModEntry arg1, ulong arg2, Steamworks.EResult arg3)
	{
		Refresh();
	}

	public override void Deactivate()
	{
		onSelect = null;

		WorkshopManager.onModPublishComplete -= WorkshopManagerOnonModPublishComplete;
		WorkshopManager.onModUnpublishComplete -= WorkshopManagerOnonModUnpublishComplete;
		toggle.isOn = false;

		base.Deactivate();
	}

	public void Unselect()
	{
		toggle.isOn = false;
	}

	public void ClickToggle(bool isOn)
	{
		// Turning the toggle off never raises onSelect, including the reset done in Deactivate and
		// Unselect.
		if (!isOn)
		{
			return;
		}
		onSelect?.Invoke(this);
	}
}
