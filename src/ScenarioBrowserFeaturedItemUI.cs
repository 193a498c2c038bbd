/*
 * Shows one Workshop scenario as a featured tile with its title, preview image, author name, and
 * multiplayer and DLC badges. Init fills the tile from details the WorkshopManager already holds;
 * if it holds none, Init shows "..." and asks the manager to query the item. The manager's static
 * events then drive the later refreshes, so Enable must be called to hook them and Disable to
 * unhook them. _publishedId and _details are shared by every refresh method, and a click hands
 * _details to onClick listeners.
 */
using System;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioBrowserFeaturedItemUI : MonoBehaviour {
    public RawImage previewImg;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI authorText;
    public GameObject dlc1Grp;
    public GameObject designedForMultiplayerGrp;

    /// <summary>
    /// Every event handler compares incoming ids against this one so that updates for other items
    /// are ignored.
    /// </summary>
    private ulong _publishedId;
    /// <summary>
    /// Filled by TryGetDetails in Init or RefreshTitle; it is the value onClick listeners receive.
    /// </summary>
    private SteamUGCDetails_t _details;

    public event Action<SteamUGCDetails_t> onClick;

    public void Init(ulong publishedId) {
        _publishedId = publishedId;               

        // With cached details the tile is filled at once. Otherwise QueryItem is sent, and
        // WorkshopManagerOnonQueryItemCompleted fills the tile when the matching id comes back.
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(publishedId, out _details)) {
            nameText.text = _details.m_rgchTitle;
            TryShowPreviewImage();
            RefreshAuthorName();
            RefreshInfo();
        }
        else {
            nameText.text = "...";
            ResourceSingleton<WorkshopManager>.Instance.QueryItem(publishedId);
        }
    }

    private void RefreshInfo() {
        // Both badges are hidden first, so an item without metadata shows neither.
        designedForMultiplayerGrp.SetActive(false);
        dlc1Grp.SetActive(false);

        ScenarioGameMetadata metadata = GetMetadata(_publishedId);
        if (metadata != null) {
            designedForMultiplayerGrp.SetActive(metadata.isDesignedForMultiplayer);
            dlc1Grp.SetActive(metadata.needsDLC1);            
        }
    }

    private void RefreshTitle() {
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(_publishedId, out _details)) {
            nameText.text = _details.m_rgchTitle;
            TryShowPreviewImage();
            
        }
        else {
            nameText.text = "...";
        }
    }

    private void TryShowPreviewImage() {
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetPreviewImage(new PublishedFileId_t(_publishedId), out Texture2D img)) {
            previewImg.texture = img;
            previewImg.gameObject.SetActive(true);
        }
        else {
            previewImg.gameObject.SetActive(false);
        }
    }

    private void RefreshAuthorName() {
        // Steam's RequestUserInformation returns false when the persona name is already known, so
        // it can be read at once. A true return means a lookup has started, and the name arrives
        // later through onPersonaNameChange.
        if (!SteamFriends.RequestUserInformation(new CSteamID(_details.m_ulSteamIDOwner), true)) {
            authorText.text = SteamFriends.GetFriendPersonaName(new CSteamID(_details.m_ulSteamIDOwner));
        }
        else {
            authorText.text = "...";
        }
    }

    public void Enable() {
        WorkshopManager.onPreviewImageLoaded += Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange += WorkshopManager_onPersonaNameChange;
        WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
    }

    public void Disable() {
        WorkshopManager.onPreviewImageLoaded -= Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange -= WorkshopManager_onPersonaNameChange;
        WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;
    }

    private void WorkshopManagerOnonQueryItemCompleted(ulong obj) {
        if (obj != _publishedId) {
            return;
        }
        RefreshTitle();
        RefreshAuthorName();
        RefreshInfo();
    }

    private void Instance_onPreviewImageLoaded(PublishedFileId_t fileId) {
        if (fileId.m_PublishedFileId == _publishedId) {
            TryShowPreviewImage();
        }
    }

    /// <summary>
    /// Refreshes on any user's name change, not only this item's owner.
    /// </summary>
    private void WorkshopManager_onPersonaNameChange(ulong obj) {
        RefreshAuthorName();
    }

    /// <summary>
    /// Returns null when the manager has no metadata for the id or the metadata is an empty string;
    /// otherwise it decodes the string into a new ScenarioGameMetadata.
    /// </summary>
    private ScenarioGameMetadata GetMetadata(ulong id) {
        
        ScenarioGameMetadata metaData = null;
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(id, out string metadata) && !string.IsNullOrEmpty(metadata)) {
            metaData = new ScenarioGameMetadata();
            metaData.DecodeFromStr(metadata);
        }
        return metaData;
    }

    public void Click() {
        onClick?.Invoke(_details);
    }

    public void ClickToggle(bool isOn) {
        // Meant for a toggle: only the switch to on raises onClick, so switching it off does
        // nothing.
        if (!isOn) {
            return;
        }
        onClick?.Invoke(_details);
    }
}
