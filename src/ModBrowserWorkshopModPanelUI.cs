/*
 * Shows one Steam Workshop item in the mod browser and keeps its subscribe, download, rating, vote
 * and favourite UI in step with the workshop manager. Init stores the details and metadata, draws
 * them, fires queries for the item, the user's vote and favourites, then shows the preview and
 * item state. Results return through static WorkshopManager events that reach the panel only
 * between Enable and Disable. Most handlers filter by published file id before calling
 * RefreshDetails or RefreshState. Update polls item state each frame on Steam builds so download
 * progress keeps moving. workshopDetails is the state every method reads, and a completed query
 * replaces it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;
using Steamworks;
using I2.Loc;

public class ModBrowserWorkshopModPanelUI : MonoBehaviour
{
    public RawImage previewImg;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI dateCreatedText;
    public TextMeshProUGUI dateUpdatedText;
    public TextMeshProUGUI authorText;
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI scenarioVotesText;
    public TextMeshProUGUI descriptionText;

    public TextMeshProUGUI progressText;
    public Image progressBarFill;

    public GameObject subscribeButtonGameObject;
    public GameObject unsubscribeButtonGameObject;
    public GameObject subscribedGrp;
    public GameObject updateAvailableGrp;
    public GameObject downloadingRootGameObject;

    /// <summary>
    /// Both arrays are indexed 0..4 by RefreshState, so each needs at least five entries.
    /// </summary>
    public Image[] ratingFillFulls;
    public Image[] ratingFillHalfs;

    public TextMeshProUGUI votesText;
    /// <summary>
    /// Together with voteDownImage, marks the current user's vote; RefreshDetails hides both.
    /// </summary>
    public Image voteUpImage;
    public Image voteDownImage;

    public Image favouriteToggleFill;
    public TextMeshProUGUI favouriteText;

    /// <summary>
    /// Replaced wholesale when a query for this item completes.
    /// </summary>
    public SteamUGCDetails_t workshopDetails { get; private set; }

    /// <summary>
    /// May be null, in which case the version text is blanked.
    /// </summary>
    ModWorkshopMetaData workshopMetaData;

    public void Init(SteamUGCDetails_t scenarioDetails, ModWorkshopMetaData workshopMetaData)
    {
        workshopDetails = scenarioDetails;
        this.workshopMetaData = workshopMetaData;

        RefreshDetails();

        // Overwrites the description RefreshDetails just wrote, so "..." shows until a query
        // completion for this id runs RefreshDetails again.
        descriptionText.text = "...";

        // WorkshopManagerOnonQueryItemCompleted handles the answer, but only if Enable has hooked
        // the events.
        ResourceSingleton<WorkshopManager>.Instance.QueryItem(workshopDetails.m_nPublishedFileId);

        // OnScenerioRated turns the user's vote into the up/down images.
        ResourceSingleton<WorkshopManager>.Instance.GetUserItemVote(workshopDetails.m_nPublishedFileId.m_PublishedFileId);

        ResourceSingleton<WorkshopManager>.Instance.QueryFavourites();

        // If the image is not ready yet, Instance_onPreviewImageLoaded calls this again for the
        // matching id.
        TryShowPreviewImage();

        RefreshState();
    }

    /// <summary>
    /// The Steam rtime fields are seconds since 1970-01-01 UTC. For example, 86400 becomes 2
    /// January 1970. The dates are shown from the UTC value without converting to local time.
    /// </summary>
    void RefreshDetails()
    {
        nameText.text = workshopDetails.m_rgchTitle;

        descriptionText.text = workshopDetails.m_rgchDescription;

        DateTime dateCreated = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime dateUpdated = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dateCreated = dateCreated.AddSeconds(workshopDetails.m_rtimeCreated);
        dateUpdated = dateUpdated.AddSeconds(workshopDetails.m_rtimeUpdated);

        dateCreatedText.text = dateCreated.ToShortDateString();
        dateUpdatedText.text = dateUpdated.ToShortDateString();

        RefreshAuthorName();

        Debug.LogFormat("workshopMetadata: {0}", workshopMetaData);

        if( workshopMetaData != null )
        {
            versionText.text = workshopMetaData.version;
        }
        else
        {
            versionText.text = "";
        }

        // Vote marks are cleared on every redraw; the rating event or a vote click shows them
        // again.
        voteDownImage.gameObject.SetActive(false);
        voteUpImage.gameObject.SetActive(false);
    }

    void TryShowPreviewImage()
    {
        Debug.LogFormat("TryShowPreviewImage");

        Texture2D t = ResourceSingleton<WorkshopManager>.Instance.GetPreviewImage(workshopDetails.m_nPublishedFileId);
        previewImg.texture = t;
    }

    void OnPersonaStateChange(PersonaStateChange_t pCallback)
    {
        authorText.text = SteamFriends.GetFriendPersonaName(new CSteamID(workshopDetails.m_ulSteamIDOwner));
    }

    /// <summary>
    /// Runs only on Steam builds, so no Steamworks state query happens on other platforms. While
    /// the item is downloading or pending, RefreshState runs every frame. That includes the star
    /// loop and the favourite lookup.
    /// </summary>
    void Update()
    {
        if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam)
        {
            bool isDownloading = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateDownloading);
            bool isDownloadPending = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateDownloadPending);

            // Downloading without a manual trigger
            if (isDownloading || isDownloadPending)
            {
                RefreshState();
            }
        }
    }

    /// <summary>
    /// Rebuilds the state UI from Steam's item-state flags. Example: subscribed but not installed
    /// and not downloading starts a download by itself. Subscribed and needing an update, with
    /// nothing downloading, shows the update group. Downloading or pending shows the progress bar
    /// filled with the manager's progress. The downloading root is hidden first, so it appears only
    /// in that last case.
    /// </summary>
    void RefreshState()
    {
        downloadingRootGameObject.gameObject.SetActive(false);

        bool isSubscribed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateSubscribed);
        bool requiresUpdate = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateNeedsUpdate);
        bool isInstalled = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateInstalled);
        bool isDownloading = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateDownloading);
        bool isDownloadPending = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(workshopDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateDownloadPending);

        unsubscribeButtonGameObject.gameObject.SetActive(isSubscribed);
        subscribedGrp.gameObject.SetActive(isSubscribed && !requiresUpdate);

        updateAvailableGrp.gameObject.SetActive(isSubscribed && requiresUpdate && !isDownloading && !isDownloadPending);

        subscribeButtonGameObject.gameObject.SetActive(!isSubscribed);

        // Automatic Update
        if (isSubscribed && isInstalled == false && isDownloading == false && isDownloadPending == false)
        {
            ResourceSingleton<WorkshopManager>.Instance.StartDownload(workshopDetails.m_nPublishedFileId.m_PublishedFileId);
        }
        else if (isDownloading || isDownloadPending)
        {
            downloadingRootGameObject.gameObject.SetActive(true);
            float progress = ResourceSingleton<WorkshopManager>.Instance.CheckDownloadProgress(workshopDetails.m_nPublishedFileId.m_PublishedFileId);
            progressBarFill.fillAmount = progress;
        }

        // Total of down and up votes, with the surrounding text fixed in English.
        votesText.text = "(" + (workshopDetails.m_unVotesDown + workshopDetails.m_unVotesUp).ToString() + " Votes)";

        float rating = WorkshopManager.GetVoteRating(workshopDetails);
        // Star i shows full when rating − i > 0.5 and half when it is above 0 up to 0.5. Example:
        // rating 3.5 gives three full stars and a half on the fourth, 3.7 gives four full, and 3.0
        // gives exactly three.
        for (int i = 0; i < 5; i++)
        {
            ratingFillFulls[i].gameObject.SetActive(false);
            ratingFillHalfs[i].gameObject.SetActive(false);

            float difference = (rating - i);
            if (difference > 0.5f)
            {
                ratingFillFulls[i].gameObject.SetActive(true);
            }
            else if (difference > 0)
            {
                ratingFillHalfs[i].gameObject.SetActive(true);
            }
        }

        RefreshFavourited(ResourceSingleton<WorkshopManager>.Instance.IsFavourited(workshopDetails.m_nPublishedFileId.m_PublishedFileId));
    }

    /// <summary>
    /// Rating events cover any item, so events for other ids are ignored.
    /// </summary>
    void OnScenerioRated(ulong publishedId, bool votedUp, bool votedDown)
    {
        if (publishedId != workshopDetails.m_nPublishedFileId.m_PublishedFileId)
        {
            return;
        }

        voteUpImage.gameObject.SetActive(votedUp);
        voteDownImage.gameObject.SetActive(votedDown);
    }

    /// <summary>
    /// RequestUserInformation returns true while Steam still has to fetch the owner's name. In that
    /// case "..." shows until WorkshopManager_onPersonaNameChange calls this again for the owner.
    /// </summary>
    void RefreshAuthorName()
    {
        bool labelNeedsUpdating = SteamFriends.RequestUserInformation(new CSteamID(workshopDetails.m_ulSteamIDOwner), true);
        if (labelNeedsUpdating == false)
        {
            authorText.text = SteamFriends.GetFriendPersonaName(new CSteamID(workshopDetails.m_ulSteamIDOwner));
        }
        else
        {
            authorText.text = "...";
        }
    }

    /// <summary>
    /// The events are static, so every Enable needs a matching Disable. A panel left hooked stays
    /// referenced by WorkshopManager and keeps reacting, and a second Enable would add each handler
    /// twice.
    /// </summary>
    public void Enable()
    {
        // Hook up events
        WorkshopManager.onSceneratioRated += OnScenerioRated;
        WorkshopManager.onPreviewImageLoaded += Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange += WorkshopManager_onPersonaNameChange;
        WorkshopManager.onDownloadEvent += WorkshopManagerOnonDownloadEvent;
        WorkshopManager.onInstallEvent += WorkshopManagerOnonInstallEvent;
        WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
        WorkshopManager.onUnsubscribeEvent += WorkshopManagerOnonUnsubscribeEvent;
        WorkshopManager.onSubscribeEvent += WorkshopManagerOnonSubscribeEvent;
    }

    public void Disable()
    {
        // Unhook events
        WorkshopManager.onSceneratioRated -= OnScenerioRated;
        WorkshopManager.onPreviewImageLoaded -= Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange -= WorkshopManager_onPersonaNameChange;
        WorkshopManager.onDownloadEvent -= WorkshopManagerOnonDownloadEvent;
        WorkshopManager.onInstallEvent -= WorkshopManagerOnonInstallEvent;
        WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;
        WorkshopManager.onUnsubscribeEvent -= WorkshopManagerOnonUnsubscribeEvent;
        WorkshopManager.onSubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
    }

    /// <summary>
    /// Like the subscribe handler, it redraws only for this item's id.
    /// </summary>
    private void WorkshopManagerOnonUnsubscribeEvent(ulong obj)
    {
        if (workshopDetails.m_nPublishedFileId.m_PublishedFileId != obj)
        {
            return;
        }

        RefreshState();
    }

    private void WorkshopManagerOnonSubscribeEvent(ulong obj)
    {
        if (workshopDetails.m_nPublishedFileId.m_PublishedFileId != obj)
        {
            return;
        }

        RefreshState();
    }

    /// <summary>
    /// Takes the fresh details from the manager and redraws both text and state for them.
    /// </summary>
    private void WorkshopManagerOnonQueryItemCompleted(ulong obj)
    {
        if (workshopDetails.m_nPublishedFileId.m_PublishedFileId != obj)
        {
            return;
        }

        workshopDetails = ResourceSingleton<WorkshopManager>.Instance.GetDetails(obj);
        RefreshDetails();
        RefreshState();
    }

    /// <summary>
    /// Not filtered by id, so a download event for any item redraws this panel.
    /// </summary>
    private void WorkshopManagerOnonDownloadEvent(ulong id)
    {
        RefreshState();
    }

    /// <summary>
    /// Also unfiltered. The alert shows once ever, because the PlayerPrefs flag is saved straight
    /// away, and that includes when several enabled panels receive the same event.
    /// </summary>
    private void WorkshopManagerOnonInstallEvent(ulong id)
    {
        // First time we have subscribed suggest readme
        if (PlayerPrefs.GetInt("WorkshopModSeenSubscribedMessage", 0) == 0)
        {
            AlertWindowParams alertWindowParams = new AlertWindowParams();
            alertWindowParams.message = LocalizationManager.GetTranslation("FirstModSubscribeAlert");
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(alertWindowParams);
            PlayerPrefs.SetInt("WorkshopModSeenSubscribedMessage", 1);
            PlayerPrefs.Save();
        }

        RefreshState();
    }

    /// <summary>
    /// Only a preview for this item triggers a reload of the image.
    /// </summary>
    private void Instance_onPreviewImageLoaded(PublishedFileId_t fileId)
    {
        if (fileId == workshopDetails.m_nPublishedFileId)
        {
            TryShowPreviewImage();
        }
    }

    /// <summary>
    /// The id compared here is the item owner's Steam id, not the published file id.
    /// </summary>
    private void WorkshopManager_onPersonaNameChange(ulong obj)
    {
        if (obj == workshopDetails.m_ulSteamIDOwner)
        {
            RefreshAuthorName();
        }
    }

    /// <summary>
    /// Opens the Steam overlay on this item's Workshop page.
    /// </summary>
    public void ClickWorkshopMapLink()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + workshopDetails.m_nPublishedFileId.ToString(), EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

    /// <summary>
    /// No local change here; the subscribe event and RefreshState update the buttons.
    /// </summary>
    public void ClickSubscribe()
    {
        ResourceSingleton<WorkshopManager>.Instance.SubscribeItem(workshopDetails.m_nPublishedFileId.m_PublishedFileId);
    }

    public void ClickUnsubscribe()
    {
        ResourceSingleton<WorkshopManager>.Instance.UnsubscribeItem(workshopDetails.m_nPublishedFileId.m_PublishedFileId);
    }

    public void ClickUpdate()
    {
        ResourceSingleton<WorkshopManager>.Instance.StartDownload(workshopDetails.m_nPublishedFileId.m_PublishedFileId);
    }

    /// <summary>
    /// The marks are set right away instead of waiting for a rating event. Voting down mirrors
    /// this.
    /// </summary>
    public void ClickVoteUp()
    {
        ResourceSingleton<WorkshopManager>.Instance.SetUserItemVote(workshopDetails.m_nPublishedFileId.m_PublishedFileId, true);
        voteUpImage.gameObject.SetActive(true);
        voteDownImage.gameObject.SetActive(false);
    }

    public void ClickVoteDown()
    {
        ResourceSingleton<WorkshopManager>.Instance.SetUserItemVote(workshopDetails.m_nPublishedFileId.m_PublishedFileId, false);
        voteDownImage.gameObject.SetActive(true);
        voteUpImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only sends the change; the toggle fill is redrawn the next time RefreshState reads
    /// IsFavourited.
    /// </summary>
    public void FavouriteToggle(bool value)
    {
        ResourceSingleton<WorkshopManager>.Instance.SetFavourited(workshopDetails.m_nPublishedFileId.m_PublishedFileId, value);
    }

    void RefreshFavourited(bool value)
    {
        favouriteToggleFill.gameObject.SetActive(value);
        // The label names the action the toggle will take, in fixed English.
        favouriteText.text = value ? "Unfavourite" : "Favourite";
    }
}
