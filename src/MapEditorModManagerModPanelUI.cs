/*
 * Shows one mod, either a local ModEntry or a Steam Workshop item, and lets the user add it to or
 * remove it from the required mods of the scenario being edited. Each Init overload fills the
 * shared title, description and image fields, switches between the local and workshop detail
 * groups, and computes modId. RefreshState, DoEnable and DoDisable all test and change
 * requiredModIds using that modId. Enable subscribes to static WorkshopManager events and Disable
 * removes the same handlers, so every Enable call needs a matching Disable. After the list
 * changes, the codex is regenerated, game assets are reinitialised and onStateChanged is raised
 * with the id.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorModManagerModPanelUI : MonoBehaviour
{
    public RawImage mainImg;
    public TextMeshProUGUI nameText;
    public GameObject detailsLocalGrp;
    public GameObject detailsWorkshopGrp;
	public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI local_dateModifiedText;
    public TextMeshProUGUI local_datePublishedText;
    public TextMeshProUGUI workshop_AuthorText;
    public TextMeshProUGUI workshop_dateUpdatedText;
    public GameObject datePublishedGrp;
    
	[Header("Buttons")]
    public GameObject enableGrp;
    public GameObject disableGrp;
    public GameObject localWarningGrp;

    /// <summary>
    /// Null while the panel shows a workshop item; Refresh uses this to tell the two modes apart.
    /// </summary>
    ModEntry modEntry;
    /// <summary>
    /// Only set by the workshop Init; the preview-image and persona-name handlers compare incoming
    /// ids against it to ignore events for other items.
    /// </summary>
    SteamUGCDetails_t scenarioDetails;
    string modId; //pre-converted id to avoid lots of conversions on each frame

    /// <summary>
    /// Raised with modId after this panel adds the mod to or removes it from the scenario's
    /// required list.
    /// </summary>
    public event Action<string> onStateChanged;

    public void Init(ModEntry modEntry)
    {
        this.modEntry = modEntry;

        // The scenario's required list holds ids in this converted form, so the local id must go
        // through the same conversion before Contains, Add or Remove can match it.
        modId = ModEntry.GetScenarioDataUniqueId(this.modEntry.id, ModEntry.Type.Local);

        detailsLocalGrp.SetActive(true);
        localWarningGrp.SetActive(true);

        detailsWorkshopGrp.SetActive(false);

        // Refresh fills the visuals from modEntry, then RefreshState picks the enable or disable
        // button from the scenario's current list.
        Refresh();
        RefreshState();
    }

    public void Init(SteamUGCDetails_t scenarioDetails)
    {
        // Clearing modEntry turns Refresh into a no-op, so the workshop texts set below are not
        // overwritten by stale local data.
        modEntry = null;
        this.scenarioDetails = scenarioDetails;

        modId = ModEntry.GetScenarioDataUniqueId(scenarioDetails.m_nPublishedFileId.ToString(), ModEntry.Type.Workshop);

        // The preview-loaded handler calls this again when WorkshopManager reports an image for
        // this file id, so the texture can be replaced after a later load.
        TryShowPreviewImage();

        nameText.text = scenarioDetails.m_rgchTitle;
        descriptionText.text = scenarioDetails.m_rgchDescription;

        // m_rtimeUpdated is seconds since the Unix epoch, so it is added to 1970-01-01 UTC; for
        // example, 86400 gives 1970-01-02 00:00 and is shown without local time conversion.
        DateTime dateUpdated = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dateUpdated = dateUpdated.AddSeconds(scenarioDetails.m_rtimeUpdated);

        detailsLocalGrp.SetActive(false);
        localWarningGrp.SetActive(false);
        detailsWorkshopGrp.SetActive(true);
        workshop_dateUpdatedText.text = dateUpdated.ToShortDateString() + " " + dateUpdated.ToLongTimeString();
        RefreshAuthorName();

        // Sends requests for this item, the user's vote on it and the favourites list; this method
        // does not wait for any of them.
        ResourceSingleton<WorkshopManager>.Instance.QueryItem(this.scenarioDetails.m_nPublishedFileId);
        ResourceSingleton<WorkshopManager>.Instance.GetUserItemVote(this.scenarioDetails.m_nPublishedFileId.m_PublishedFileId);
        ResourceSingleton<WorkshopManager>.Instance.QueryFavourites();

        RefreshState();
    }

    public void Enable()
    {
        // These are static events, so the handlers stay attached until Disable removes them.
        WorkshopManager.onSceneratioRated += OnScenerioRated;
        WorkshopManager.onPreviewImageLoaded += Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange += WorkshopManager_onPersonaNameChange;
    }

    public void Disable()
    {
        WorkshopManager.onSceneratioRated -= OnScenerioRated;
        WorkshopManager.onPreviewImageLoaded -= Instance_onPreviewImageLoaded;
        WorkshopManager.onPersonaNameChange -= WorkshopManager_onPersonaNameChange; ;
    }

    void OnScenerioRated(ulong publishedId, bool votedUp, bool votedDown)
    {
    }

    void Instance_onPreviewImageLoaded(PublishedFileId_t fileId)
    {
        if(fileId == this.scenarioDetails.m_nPublishedFileId)
        {
            TryShowPreviewImage();
        }
    }

    void WorkshopManager_onPersonaNameChange(ulong obj)
    {
        if(obj == this.scenarioDetails.m_ulSteamIDOwner)
        {
            RefreshAuthorName();
        }
    }


    void RefreshAuthorName()
    {
        // In Steamworks, RequestUserInformation with nameOnly true returns false when the name is
        // already cached, so the name can be read now; otherwise "..." is shown until the
        // persona-change handler runs this again for the owner.
        if (!SteamFriends.RequestUserInformation(new CSteamID(this.scenarioDetails.m_ulSteamIDOwner), true))
        {
            this.workshop_AuthorText.text = SteamFriends.GetFriendPersonaName(new CSteamID(this.scenarioDetails.m_ulSteamIDOwner));
        }
        else
        {
            this.workshop_AuthorText.text = "...";
        }
    }

    void TryShowPreviewImage()
    {
        Debug.LogFormat("TryShowPreviewImage");

        mainImg.texture = ResourceSingleton<WorkshopManager>.Instance.GetPreviewImage(scenarioDetails.m_nPublishedFileId);
    }



    public void Refresh()
    {
        if(modEntry == null)
        {
            return;
        }

        // Falls back to the shared default thumbnail when the mod has none.
        mainImg.texture = modEntry.thumbnail != null ? modEntry.thumbnail : ResourceSingleton<GlobalAssetManager>.Instance.defaultModThumbnail;
        nameText.text = modEntry.metaData.title;
        descriptionText.text = modEntry.metaData.description;

        local_dateModifiedText.text = modEntry.lastUpdatedDateTime.ToShortDateString() + " " + modEntry.lastUpdatedDateTime.ToLongTimeString();

        // DateTime.MinValue marks a mod that was never published; the group is hidden, although
        // its text is still filled.
        datePublishedGrp.SetActive(modEntry.lastPublishedDateTime > DateTime.MinValue);
        local_datePublishedText.text = modEntry.lastPublishedDateTime.ToShortDateString() + " " + modEntry.lastPublishedDateTime.ToLongTimeString();
    }

    void RefreshState()
    {
        // Reads the scenario currently open in the editor, so
        // Game.instance.editorCurrentScenarioGame must be set before either Init runs.
        bool isEnabled = Game.instance.editorCurrentScenarioGame.scenarioData.requiredModIds.Contains(modId);
        enableGrp.SetActive(!isEnabled);
        disableGrp.SetActive(isEnabled);
    }

    void DoEnable()
    {
        Game.instance.editorCurrentScenarioGame.scenarioData.requiredModIds.Add(modId);
        // The codex is rebuilt and game assets reinitialised after the list changes, so both
        // reflect the new set of required mods before the buttons are refreshed.
        Game.instance.GenerateLatestCodex(true);
        ResourceSingleton<GlobalAssetManager>.Instance.InitGame();
        RefreshState();

        if(onStateChanged != null)
        {
            onStateChanged(modId);
        }
    }

    void DoDisable()
    {
        // Mirrors DoEnable, removing the id and running the same rebuild, refresh and notify
        // steps.
        Game.instance.editorCurrentScenarioGame.scenarioData.requiredModIds.Remove(modId);
        Game.instance.GenerateLatestCodex(true);
        ResourceSingleton<GlobalAssetManager>.Instance.InitGame();
        RefreshState();

        if(onStateChanged != null)
        {
            onStateChanged(modId);
        }
    }



    public void ClickEnable()
    {
        DoEnable();
    }
    public void ClickDisable()
    {
        DoDisable();
    }
}
