/*
 * Shows one workshop search result as a selectable row built from a SteamUGCDetails_t record. The
 * row holds the title, the owner's name, the preview image, subscription badges and a five-star
 * rating with a vote count. Init stores the details and index, sets the toggle silently, then
 * Refresh and RefreshImage draw the row. Activate subscribes to persona-name, preview-image,
 * subscribe and unsubscribe events. Name and image events are filtered to this item's owner or
 * file id, while subscription events redraw the row for any id. Deactivate removes the same
 * handlers and clears onSelect before the row is pooled.
 */
using System;
using DarkTonic.MasterAudio;
using I2.Loc;
using TMPro;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class ModBrowserWorkshopRowUI : AssetPoolItem
{
	public Toggle toggle;
	public Image placeholderIconImg;
	public GameObject mainIconGrp;
	public RawImage mainIconImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI creatorLbl;
	public GameObject installingGameObject;
	public GameObject subscribedGameObject;
	public GameObject needsUpdateGameObject;
	[Header("audio")]
	[SoundGroup] public string saveGameButtonSFX;
	[SoundGroup] public string deleteGameButtonSFX;
	public Image[] ratingFillFulls;
	public Image[] ratingFillHalfs;
	public TextMeshProUGUI rateCountLbl;
	public SteamUGCDetails_t workshopModEntryDetails { get; private set; }

	public event Action<ModBrowserWorkshopRowUI> onSelect;

    private float lastClick;

	private int index;

	public void Init(int index, SteamUGCDetails_t workshopModEntryDetails, bool isSelected)
	{
		this.workshopModEntryDetails = workshopModEntryDetails;
		this.index = index;
		toggle.SetIsOnWithoutNotify(isSelected);

		Refresh();
		RefreshImage();
	}

	public void Refresh()
	{
		titleLbl.text = workshopModEntryDetails.m_rgchTitle;
		RefreshCreatorName();
		// Converts m_rtimeUpdated, in seconds since the Unix epoch, to a UTC date. For example,
		// 86400 becomes the start of 1970-01-02.
		System.DateTime dtDateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		dtDateTime = dtDateTime.AddSeconds(workshopModEntryDetails.m_rtimeUpdated);
		bool isInstalled = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateInstalled);
		bool isSubscribed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateSubscribed);
		bool needsUpdate = ResourceSingleton<WorkshopManager>.Instance.DoesItemNeedUpdate(workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId);
		// At most one badge shows. When subscribed, needing an update takes priority; otherwise an
		// installed item shows as subscribed and an uninstalled one as installing. Nothing shows
		// when the item is not subscribed.
		subscribedGameObject.SetActive(isSubscribed && isInstalled && !needsUpdate);
		installingGameObject.SetActive(isSubscribed && !isInstalled && !needsUpdate);
		needsUpdateGameObject.SetActive(isSubscribed && needsUpdate);

		float voteRating = WorkshopManager.GetVoteRating(workshopModEntryDetails);
		for (int i = 0; i < 5; i++)
		{
			ratingFillFulls[i].gameObject.SetActive(false);
			ratingFillHalfs[i].gameObject.SetActive(false);
			// Star i is full when the rating exceeds i by more than 0.5, and half when it exceeds
			// i by more than 0 but no more than 0.5. For example, a rating of 3.4 gives diffs 3.4,
			// 2.4, 1.4, 0.4 and -0.6, which is three full stars, one half star and one empty. Both
			// arrays need five entries.
			float diff = voteRating - i;
			if (diff > .5f)
			{
				ratingFillFulls[i].gameObject.SetActive(true);
			}
			else if (diff > 0f)
			{
				ratingFillHalfs[i].gameObject.SetActive(true);
			}
		}

		uint totalVotes = workshopModEntryDetails.m_unVotesUp + workshopModEntryDetails.m_unVotesDown;
		// With no votes at all, the count label is hidden rather than showing zero.
		if (totalVotes > 0)
		{
			rateCountLbl.gameObject.SetActive(true);
			rateCountLbl.text = ReusableData.FormatString("({0})", totalVotes);
		}
		else
		{
			rateCountLbl.gameObject.SetActive(false);
		}
	}

	private void RefreshCreatorName()
	{
		// RequestUserInformation returns false when the name is already cached, so the name is
		// read directly. A true result means a lookup has started, and "..." stays until the
		// persona-name event for this owner calls this method again.
		if (!SteamFriends.RequestUserInformation(new CSteamID(workshopModEntryDetails.m_ulSteamIDOwner), true))
		{
			this.creatorLbl.text = SteamFriends.GetFriendPersonaName(new CSteamID(this.workshopModEntryDetails.m_ulSteamIDOwner));
			return;
		}
		this.creatorLbl.text = "...";
	}

	private void RefreshImage()
	{
		Texture2D image = ResourceSingleton<WorkshopManager>.Instance.GetPreviewImage(workshopModEntryDetails.m_nPublishedFileId);
		// Without a loaded preview, the placeholder shows instead. mainIconImg is only assigned
		// when an image exists.
		placeholderIconImg.gameObject.SetActive(image == null);
		mainIconGrp.gameObject.SetActive(image != null);
		if (image != null)
		{
			mainIconImg.texture = image;
		}
	}

	public override void Activate()
	{
		base.Activate();
		WorkshopManager.onPersonaNameChange += WorkshopManager_onPersonaNameChange;
		WorkshopManager.onPreviewImageLoaded += WorkshopManagerOnonPreviewImageLoaded;
		WorkshopManager.onSubscribeEvent += WorkshopManagerOnonSubscribeEvent;
		// One handler serves both subscribe and unsubscribe events, and it redraws whichever item
		// changed.
		WorkshopManager.onUnsubscribeEvent += WorkshopManagerOnonSubscribeEvent;
	}

	public override void Deactivate()
	{
		onSelect = null;

		WorkshopManager.onPersonaNameChange -= WorkshopManager_onPersonaNameChange;
		WorkshopManager.onPreviewImageLoaded -= WorkshopManagerOnonPreviewImageLoaded;
		WorkshopManager.onSubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
		WorkshopManager.onUnsubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
		toggle.isOn = false;

		base.Deactivate();
	}

	private void WorkshopManagerOnonSubscribeEvent(ulong id)
	{
		Refresh();
	}

	private void WorkshopManagerOnonPreviewImageLoaded(PublishedFileId_t obj)
	{
		// Preview loads for other items are ignored, so each row only swaps its own image.
		if (obj != workshopModEntryDetails.m_nPublishedFileId)
		{
			return;
		}

		RefreshImage();
	}

	private void WorkshopManager_onPersonaNameChange(ulong obj)
	{
		if (obj != workshopModEntryDetails.m_ulSteamIDOwner)
		{
			return;
		}
		RefreshCreatorName();
	}

	public void Unselect()
	{
		toggle.isOn = false;
	}

	public void ClickToggle(bool isOn)
	{
		if (!isOn)
		{
			return;
		}
		onSelect?.Invoke(this);
	}
}
