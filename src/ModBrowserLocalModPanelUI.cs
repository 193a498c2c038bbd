/*
 * Shows one local mod in the mod browser and runs its Steam Workshop publishing controls. Init
 * stores the entry and calls Refresh, which fills the thumbnail, texts and dates, then decides
 * whether the publish group appears. If it does, Refresh sets the change indicators, button states
 * and the locally chosen visibility, and asks the workshop manager to query an item that is
 * already published. Visibility is edited only in the panel and is handed over when a publish or
 * change-notes window opens. The new-publish and unpublish windows get Refresh as their close
 * callback, so the panel redraws after them. isConfirmingUnpublish swaps the publish groups for a
 * confirmation group until it is confirmed or cancelled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Steamworks;
using System.IO;
using MiroRix.UI;
using ChartAndGraph;

public class ModBrowserLocalModPanelUI : MonoBehaviour
{
    /// <summary>
    /// Shown only when the entry has a non-zero Workshop published file id; see
    /// RefreshPublishingButtons.
    /// </summary>
    public Button workshopBtn;

    public RawImage mainImg;

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI dateModifiedText;
    public TextMeshProUGUI datePublishedText;
    public GameObject datePublishedGrp;
    public TextMeshProUGUI scenarioVotesText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI idText;
    public TextMeshProUGUI versionText;
    public TextMeshProUGUI visibilityText;

    public TextMeshProUGUI progressText;
    public Image progressBarFill;

    public GameObject publishGrp;

    [Header("Workshop Publish")]
    public GameObject visibilityGrp;
    public GameObject publishNewGrp;
    public Button publishNewBtn;
    public GameObject publishChangesGrp;
    public Button publishChangesBtn;
    public GameObject unpublishConfirmGrp;

    public GameObject unpublishedChangesGameObject;
    public GameObject noChangesGameObject;

    public GameObject publishingProgressGameObject;
    public GameObject visibilityRootGameObject;

    /// <summary>
    /// Set by Init. While it is null, Refresh does nothing, but the click handlers read it without
    /// a check, so Init must run first.
    /// </summary>
    public ModEntry modEntry;

    public event Action<ScenarioFile> onEditMod;
    /// <summary>
    /// Raised by ConfirmDelete with the current entry, and only when at least one listener is
    /// attached.
    /// </summary>
    public event Action<ModEntry> onDeleteMod;

    ModBrowserWindow.TabType tabType;

    /// <summary>
    /// Visibility picked in the panel: 0 public, 1 friends, 2 private, as mapped in
    /// SetVisibilityText. The click handlers keep it in 0..2 by wrapping, and each Refresh of the
    /// publish section overwrites it with modEntry.workshopVisibility.
    /// </summary>
    int localVisibility = 0;

    /// <summary>
    /// While true, RefreshPublishingButtons shows only the unpublish confirmation group in place of
    /// the publish groups.
    /// </summary>
    bool isConfirmingUnpublish = false;

    /// <summary>
    /// Entry point for a panel: stores the entry and tab type, then draws everything at once.
    /// </summary>
    public void Init(ModEntry modEntry, ModBrowserWindow.TabType tabType)
    {
        this.modEntry = modEntry;
        this.tabType = tabType;
        Refresh();
    }

    public void Refresh()
    {
        // Nothing is drawn until an entry has been assigned.
        if( modEntry == null )
        {
            return;
        }

        // Falls back to the shared default thumbnail, so the image is never left showing a stale
        // texture from an earlier entry.
        mainImg.texture = modEntry.thumbnail != null ? modEntry.thumbnail : ResourceSingleton<GlobalAssetManager>.Instance.defaultModThumbnail;

        idText.text = modEntry.id;

        // Set Text
        if( modEntry.metaData == null )
        {
            // Without metadata, the name and description both show the localized error in square
            // brackets, and the version is blanked.
            nameText.text = string.Format("[{0}]", LocalizationManager.GetTranslation("ModErrorLoadingMeta"));
            descriptionText.text = string.Format("[{0}]", LocalizationManager.GetTranslation("ModErrorLoadingMeta"));
            versionText.text = "";
        }
        else
        {
            nameText.text = modEntry.metaData.title;
            descriptionText.text = modEntry.metaData.description;
            versionText.text = modEntry.metaData.version;
        }

        // Short date plus long time in the current culture, for example "3/4/2021 5:06:07 PM"
        // under en-US.
        dateModifiedText.text = modEntry.lastUpdatedDateTime.ToShortDateString() + " " + modEntry.lastUpdatedDateTime.ToLongTimeString();

        // The group is hidden only when the date equals DateTime.MinValue. The text is written
        // either way.
        datePublishedGrp.SetActive(modEntry.lastPublishedDateTime > DateTime.MinValue);
        datePublishedText.text = modEntry.lastPublishedDateTime.ToShortDateString() + " " + modEntry.lastPublishedDateTime.ToLongTimeString();

        // Publishing is only offered on the Steam build, never for a core mod on any
        // tab, and never when the metadata failed to load.
        bool showPublishButton = ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam;
        if(modEntry.type == ModEntry.Type.Core)
        {
            showPublishButton = false;
        }
        if( modEntry.metaData == null )
        {
            showPublishButton = false;
        }

        publishGrp.SetActive( showPublishButton );

        if( showPublishButton == true )
        {
            // Both indicators are cleared first. Lines below set them again only for published
            // items, so an unpublished mod shows neither.
            unpublishedChangesGameObject.SetActive(false);
            noChangesGameObject.SetActive(false);

            Debug.LogFormat("modEntry.lastPublishedDateTime: {0}", modEntry.lastPublishedDateTime);
            Debug.LogFormat("modEntry.lastUpdatedMetaDateTime: {0}", modEntry.lastUpdatedDateTime);

            // A published file id of 0 is the marker for a mod not yet on the Workshop. DoPublish
            // and RefreshPublishingButtons branch on the same test.
            bool isPublished = modEntry.workshopPublishedFileId != 0;

            unpublishedChangesGameObject.SetActive(isPublished && modEntry.HasUnpublishedChanges());
            noChangesGameObject.SetActive(isPublished && modEntry.HasUnpublishedChanges() == false);
            
            publishNewBtn.interactable = true;
            // At this point the button is enabled only for unpublished changes. SetVisibilityText
            // below recomputes it, but after the reset on the next lines local and stored
            // visibility are equal, so the result is the same.
            publishChangesBtn.interactable = modEntry.HasUnpublishedChanges();

            // A redraw drops any pending unpublish confirmation.
            isConfirmingUnpublish = false;
            RefreshPublishingButtons();

            // Discards any unsaved visibility choice and goes back to the value stored on the
            // entry.
            localVisibility = modEntry.workshopVisibility;
            SetVisibilityText();

            if (isPublished == true)
            {
                // SetVisibilityText and SetVotesText then run against whatever details the manager
                // already holds.
                ResourceSingleton<WorkshopManager>.Instance.QueryItem(new PublishedFileId_t(modEntry.workshopPublishedFileId));
            }
                

            SetVotesText();
        }
    }

    /// <summary>
    /// For an entry with metadata: an unpublished mod shows the publish-new group, a published one
    /// shows the publish-changes group, and a pending unpublish confirmation hides both in favour
    /// of the confirm group. Without metadata, no publish or visibility group shows, though the
    /// confirmation group follows isConfirmingUnpublish alone.
    /// </summary>
    private void RefreshPublishingButtons()
    {
        visibilityGrp.gameObject.SetActive((modEntry.metaData != null));

        publishNewGrp.gameObject.SetActive((modEntry.metaData != null && isConfirmingUnpublish == false && modEntry.workshopPublishedFileId == 0));
        publishChangesGrp.gameObject.SetActive((modEntry.metaData != null && isConfirmingUnpublish == false && modEntry.workshopPublishedFileId != 0));
        unpublishConfirmGrp.SetActive(isConfirmingUnpublish);

        workshopBtn.gameObject.SetActive(modEntry.workshopPublishedFileId != 0);
    }

    void TryDelete()
    {
    }

    /// <summary>
    /// Only forwards the current entry to listeners; any removal is done by them.
    /// </summary>
    void ConfirmDelete()
    {
        if (onDeleteMod != null)
        {
            onDeleteMod(modEntry);
        }
    }

    void CancelDelete()
    {
    }

    /// <summary>
    /// A value outside 0..2 leaves the label empty.
    /// </summary>
    void SetVisibilityText()
    {
        string visibilityString = "";

        // Visibility text
        if (localVisibility == 0)
        {
            visibilityString = LocalizationManager.GetTranslation("WorkshopVis_Public");
        }
        else if (localVisibility == 1)
        {
            visibilityString = LocalizationManager.GetTranslation("WorkshopVis_Friends");
        }
        else if (localVisibility == 2)
        {
            visibilityString = LocalizationManager.GetTranslation("WorkshopVis_Private");
        }

        visibilityText.text = visibilityString;

        // Changing visibility alone enables publishing. Example: stored visibility 0, one
        // ClickVisibilityNext makes it 1, so the button turns on even with no content changes.
        publishChangesBtn.interactable = modEntry.HasUnpublishedChanges() || localVisibility != modEntry.workshopVisibility;
    }

    /// <summary>
    /// Hides the votes label when the mod is unpublished or the manager has no cached details for
    /// its id.
    /// </summary>
    void SetVotesText()
    {
        bool isPublished = modEntry.workshopPublishedFileId != 0;

        SteamUGCDetails_t workshopDetails;

        if (isPublished == false
            || ResourceSingleton<WorkshopManager>.Instance.TryGetDetailExists(modEntry.workshopPublishedFileId, out workshopDetails) == false)
        {
            scenarioVotesText.gameObject.SetActive(false);
            return;
        }
    }

    void OnDetailsUpdated(SteamUGCDetails_t details)
    {
        SetVotesText();

        Debug.Log("details:" + details.ToString());
    }

    /// <summary>
    /// The checks run in order. First, a PNG encoding of the thumbnail of 1,048,576 bytes or more
    /// blocks publishing. Next, any publish already running in the manager blocks it. Then a
    /// missing thumbnail asks for confirmation with DoPublish as the yes action. Otherwise it
    /// publishes at once. The thumbnail is re-encoded on every call just to measure it.
    /// </summary>
    void PublishMod()
    {
        if( modEntry.thumbnail != null && modEntry.thumbnail.EncodeToPNG().Length >= 1024 * 1024 )
        {
            AlertWindowParams alertWindowParams = new AlertWindowParams();
            alertWindowParams.message = LocalizationManager.GetTranslation("PublishModThumbnailSizeError");
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(alertWindowParams);
        }
        else if( ResourceSingleton<WorkshopManager>.Instance.IsAnyPublishing() )
        {
            AlertWindowParams alertWindowParams = new AlertWindowParams();
            alertWindowParams.message = LocalizationManager.GetTranslation("PublishModPublishingError");
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(alertWindowParams);
        }
        else
        {
            if( modEntry.thumbnail == null )
            {
                AlertWindowParams alertWindowParams = new AlertWindowParams();
                alertWindowParams.message = LocalizationManager.GetTranslation("PublishModThumbnailWarning");
                alertWindowParams.yesAction = DoPublish;
                WindowManager.instance.OpenWindowOverlay<AlertWindow>(alertWindowParams);
            }
            else
            {
                DoPublish();
            }
        }
    }

    /// <summary>
    /// The published file id chooses the path. A new mod opens the publishing window with Refresh
    /// as its close callback. An existing one opens the change-notes window with isNew false and no
    /// close callback set here.
    /// </summary>
    void DoPublish()
    {
        if (modEntry.workshopPublishedFileId == 0)
        {
            // This is for publishing a new mod
            PublishingModWindowParams publishingModWindowParams = new PublishingModWindowParams();
            publishingModWindowParams.visibility = localVisibility;
            publishingModWindowParams.modEntry = modEntry;
            publishingModWindowParams.isNew = true;
            publishingModWindowParams.closeFunc = Refresh;
            WindowManager.instance.OpenWindowOverlay<PublishingModWindow>(publishingModWindowParams);
        }
        else
        {
            SetPublishModChangeNotesWindowParams setPublishModChangeNotesWindowParams = new SetPublishModChangeNotesWindowParams();
            setPublishModChangeNotesWindowParams.visibility = localVisibility;
            setPublishModChangeNotesWindowParams.modEntry = modEntry;
            setPublishModChangeNotesWindowParams.isNew = false;
            WindowManager.instance.OpenWindowOverlay<SetPublishModChangeNotesWindow>(setPublishModChangeNotesWindowParams);
        }
    }

    /// <summary>
    /// Cycles 0→1→2→0.
    /// </summary>
    public void ClickVisibilityNext()
    {
        localVisibility++;

        if (localVisibility > 2)
        {
            localVisibility = 0;
        }

        SetVisibilityText();
    }

    /// <summary>
    /// Cycles backwards: 0→2→1→0.
    /// </summary>
    public void ClickVisibilityPrevious()
    {
        if (localVisibility == 0)
        {
            localVisibility = 2;
        }
        else
        {
            localVisibility--;
        }

        SetVisibilityText();
    }

    public void ClickDeleteMap()
    {
        TryDelete();
    }

    public void ClickConfirmDeleteMap()
    {
        ConfirmDelete();
    }

    public void ClickCancelDeleteMap()
    {
        CancelDelete();
    }

    /// <summary>
    /// Shares PublishMod with ClickPublishChanges; DoPublish tells new from update by the published
    /// file id.
    /// </summary>
    public void ClickPublish()
    {
        PublishMod();
    }

    /// <summary>
    /// Only switches the view to the confirmation group; nothing is sent to the Workshop yet.
    /// </summary>
    public void ClickUnpublish()
    {
        isConfirmingUnpublish = true;
        RefreshPublishingButtons();
    }

    /// <summary>
    /// The unpublishing window gets Refresh as its close callback, and that Refresh is what clears
    /// isConfirmingUnpublish.
    /// </summary>
    public void ClickConfirmUnpublish()
    {
        UnpublishingModWindowParams unpublishingModWindowParams = new UnpublishingModWindowParams();
        unpublishingModWindowParams.publishedFileId = modEntry.workshopPublishedFileId;
        unpublishingModWindowParams.modEntry = modEntry;
        unpublishingModWindowParams.closeFunc = Refresh;
        WindowManager.instance.OpenWindowOverlay<UnpublishingModWindow>(unpublishingModWindowParams);
    }

    public void ClickCancelUnpublish()
    {
        isConfirmingUnpublish = false;
        RefreshPublishingButtons();
    }

    public void ClickPublishChanges()
    {
        PublishMod();
    }

    /// <summary>
    /// Opens the shared MyScenarios folder under persistentDataPath, not this mod's own folder. The
    /// folder is created first if missing, so the file browser always has a directory to open.
    /// </summary>
    public void ClickOpenFileInExplorer()
    {
        string mapDirectory = Path.Combine(Application.persistentDataPath, "MyScenarios");
        if (Directory.Exists(mapDirectory) == false)
        {
            Directory.CreateDirectory(mapDirectory);
        }

        OpenInFileBrowser.Open(mapDirectory);
    }

    /// <summary>
    /// Opens the Steam overlay on this item's Workshop page, built from its published file id.
    /// </summary>
    public void ClickOpenInWorkshop()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + modEntry.workshopPublishedFileId, EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

    /// <summary>
    /// Reloads the entry's data, then redraws from it.
    /// </summary>
    public void ClickRefresh()
    {
        modEntry.RefreshAll();
        Refresh();
    }
}
