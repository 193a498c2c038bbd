/*
 * Runs the mod browser window, which has three tabs: choosing which installed mods are active,
 * browsing paged Steam Workshop search results, and listing the player's own local mods. Opening
 * reads ModBrowserWindowParams to pick the visible tabs, the title and the active-id list, then
 * OnOpenComplete calls UpdateView, which either starts an asynchronous Workshop query or redraws
 * the rows at once through DrawMods. Workshop callbacks subscribed in Enable feed results back
 * into DrawMods, either directly or through the refreshNextFrame flag read in Update. Rows come
 * from a shared asset pool and ClearMods returns them before each redraw, so the selected row is
 * found again by its stored id or file id. Toggling a row either edits the caller's activeModIds
 * list or the user's remembered selection for the source screen, and then redraws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using I2.Loc;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window that lists mods in pooled row objects and shows a local or Workshop detail panel for the
/// selected row; all state lives in instance fields and is reset on open and on tab change.
/// </summary>
public class ModBrowserWindow : ProjectRomeWindow
{
    /// <summary>
    /// Identifies the screen that opened the browser. It decides which remembered selection
    /// DrawMods and RowOnonToggle read and write, how MapEditor ids are formed, and where DoClose
    /// returns to.
    /// </summary>
    public enum SourceType
    {
        _None = 0, 
        ModsMenu,
        
        Sandbox,
        RandomMap,
        MapEditor,
        
        NewScenario,
        
        MainMenu,
        InGame,
        
        Multiplayer,
    }

    /// <summary>
    /// Chosen by the caller; tabDict maps each value to the set of tab toggles left visible, and
    /// ProcessOpen picks the title from it.
    /// </summary>
    public enum PageMode
    {
        ManageMyMods,
        WorkshopBrowser,
        ChooseActive,
    }

    /// <summary>
    /// The tab currently drawn; DrawMods and UpdateView branch on this value.
    /// </summary>
    public enum TabType
    {
        ChooseActive,
        Workshop,
        MyMods,
    }

    /// <summary>
    /// Limits which non-active rows the ChooseActive tab shows. Active rows are shown under every
    /// filter, and Core is only reachable in the editor.
    /// </summary>
    private enum AvailableFilterType
    {
        All,
        Local,
        Workshop,
        Core,
    }
    
    /// <summary>
    /// Passed to ProcessOpen. A null activeModIds makes the window fall back to the user's
    /// remembered per-source selection instead of editing a caller-owned list.
    /// </summary>
    public class ModBrowserWindowParams : WindowParams
    {
        public ModBrowserWindow.SourceType sourceType;
        public ModBrowserWindow.PageMode pageMode;

        /// <summary>
        /// When set, this same list object is stored in activeModIds and changed in place by
        /// RowOnonToggle, so the caller sees every toggle without any copy being returned.
        /// </summary>
        public List<string> activeModIds;
    }

    /// <summary>
    /// For each page mode, the tabs whose toggles ProcessOpen makes visible. Only ChooseActive mode
    /// offers two tabs, and the Workshop toggle also needs the Steam platform.
    /// </summary>
    private Dictionary<PageMode, HashSet<TabType>> tabDict = new Dictionary<PageMode, HashSet<TabType>>()
    {
        { PageMode.ManageMyMods, new HashSet<TabType>(){TabType.MyMods}},
        { PageMode.WorkshopBrowser, new HashSet<TabType>(){TabType.Workshop}},
        { PageMode.ChooseActive, new HashSet<TabType>(){TabType.ChooseActive, TabType.Workshop}},
    };

    public TextMeshProUGUI mainTitleLbl;
    
    public Toggle manageTabTgl;
    public Toggle workshopTabTgl;
    public Toggle myModsTabTgl;
    public Transform manageAvailableRowHolderTfm;
    public Transform manageActiveRowHolderTfm;
    public Transform mainRowHolderTfm;
    public TextMeshProUGUI emptyLbl;
    public TextMeshProUGUI loadingLbl;

    public GameObject workshopHeaderGrp;
    public GameObject myModsHeaderGrp;
    public GameObject manageModsGrp;
    public GameObject rowViewerGrp;

    [Header("Workshop Mods")]
    public GameObject workshopModsEmptyGrp;
    
    [Header("Available Mods")]
    public GameObject availableModsEmptyGrp;
    public GameObject activeModsEmptyGrp;
    public TextMeshProUGUI availableFilterTypeTxt;
    
    [Header("My Mods")]
    public GameObject myModsEmptyGrp;
    
    [Header("Sort Type")]
    public TextMeshProUGUI sortTypeLbl;
    
    [Header("Footer")]
    public GameObject footerPageInfoGrp;
    public TextMeshProUGUI pageStartCountLbl;
    public TextMeshProUGUI pageEndCountLbl;
    public TextMeshProUGUI pageTotalCountLbl;
    public Button prevBtn;
    public Button nextBtn;
    public Button exportCodexBtn;
    public Button wikiBtn;
    public Button discordBtn;
    public Button steamWorkshopBtn;

    public ModBrowserLocalModPanelUI modBrowserLocalModPanelUI;
    public ModBrowserWorkshopModPanelUI modBrowserWorkshopModPanelUI;

    /// <summary>
    /// Row references point into the asset pool and go stale when ClearMods returns the rows. The
    /// id fields below survive a redraw and are used to mark the same entry as selected again.
    /// </summary>
    private ModBrowserManageRowUI selectedManageRowUI;
    private ModBrowserWorkshopRowUI selectedWorkshopRowUI;
    private ulong selectedWorkshopFileId;
    private ModBrowserLocalRowUI selectedLocalRowUI;
    private string selectedLocalId;
    private string selectedManageId;

    /// <summary>
    /// Workshop file id whose details were requested from RowOnonSelect. A query result for any
    /// other id is ignored, and 0 means no request is pending.
    /// </summary>
    private ulong queryingWorkshopPublishedFileId;
    private ulong lastPublishedFileId;

    /// <summary>
    /// Set by subscribe and install callbacks so that several events in one frame cause a single
    /// DrawMods in the next Update.
    /// </summary>
    private bool refreshNextFrame;
    private string currentSearchText = "";
    private List<string> currentSearchRequiredTags = new List<string>();
    private List<string> currentSearchExcludedTags = new List<string>();
    
    private ModBrowserWindowParams param;

    // Search params
    private TabType currentTabType;
    private int currentPlayerCount;
    private int maxPlayerCount = 2;
    /// <summary>
    /// One-based page number of the Workshop search; RefreshPage derives the shown range from it.
    /// </summary>
    private uint currentPageIndex = 1;
    private bool isNextPageEnabled;
    /// <summary>
    /// Number of search results on the current page, set in DrawMods before RefreshPage uses it for
    /// the end label.
    /// </summary>
    private int resultsCount;
    private SourceType sourceType;
    
    /// <summary>
    /// Same reference as the caller's parameter list, or null when the caller gave none.
    /// </summary>
    private List<string> activeModIds;
    /// <summary>
    /// Ids matched by a drawn entry during one DrawMods pass. In MapEditor mode, any active id not
    /// in this list gets a placeholder row.
    /// </summary>
    private List<string> recognisedModIds = new List<string>();

    /// <summary>
    /// Workshop ranking orders cycled by ChangeSortType; currentSortTypeIndex indexes this list and
    /// is kept between 0 and 2.
    /// </summary>
    private List<EUGCQuery> sortTypes = new List<EUGCQuery>()
    {
        EUGCQuery.k_EUGCQuery_RankedByPublicationDate,
        EUGCQuery.k_EUGCQuery_RankedByTotalUniqueSubscriptions,
        EUGCQuery.k_EUGCQuery_RankedByVote,
    };
    private int currentSortTypeIndex;
    private AvailableFilterType currentAvailableFilterType;

    /// <summary>
    /// Returns every pooled row of the three row types and drops the row references. Ids are kept,
    /// so the next DrawMods can select the same entry again.
    /// </summary>
    private void ClearMods()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ModBrowserWorkshopRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ModBrowserLocalRowUI>();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ModBrowserManageRowUI>();

        selectedLocalRowUI = null;
        
        // The manage row is visibly unselected before it is pooled, so a reused row does not keep
        // its highlight.
        if (selectedManageRowUI != null)
        {
            selectedManageRowUI.Unselect();
        }
        selectedManageRowUI = null;
        selectedWorkshopRowUI = null;
    }
    
    /// <summary>
    /// Rebuilds the rows for the current tab from scratch. ChooseActive splits Workshop, local and,
    /// in the editor only, core mods into active and available holders. MyMods lists the local
    /// mods. Workshop draws the latest search page.
    /// </summary>
    private void DrawMods()
    {
        Debug.LogFormat("DrawMods!");
        
        ClearMods();
        
        recognisedModIds.Clear();
        
        availableModsEmptyGrp.SetActive(false);
        activeModsEmptyGrp.SetActive(false);
        myModsEmptyGrp.SetActive(false);
        workshopModsEmptyGrp.SetActive(false);
        
        Debug.LogFormat("currentViewType: {0}", currentTabType);
        
        // For each entry, isOn comes from the caller's list when one was given, and otherwise from
        // the user's remembered selection for this source. Example: activeModIds ["a"] makes entry
        // "a" active and every other entry inactive, whatever was remembered.
        if (currentTabType == TabType.ChooseActive)
        {
            List<ModEntry> workshopMods = ResourceSingleton<ModManager>.Instance.GetWorkshopMods();

            loadingLbl.gameObject.SetActive(false);
            
            int availableCount = 0;
            int activeCount = 0;
            
            for (int i = 0; i < workshopMods.Count; i++)
            {
                var modEntry = workshopMods[i];
                
                bool isOn;
                
                // The `?.` yields null only when activeModIds is null, and `??` then falls back to
                // the stored choice. An empty list therefore makes every entry inactive instead of
                // falling back.
                if (param.sourceType == SourceType.NewScenario)
                {
                    isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                            ?? (ProjectRomeUser.me.IsModLastSelectedCreateMap(modEntry)));
                }
                else if (param.sourceType == SourceType.Multiplayer)
                {
                    isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                            ?? (ProjectRomeUser.me.IsModLastSelectedMultiplayer(modEntry)));
                }
                else
                {
                    isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                            ?? (ProjectRomeUser.me.IsModLastSelected(modEntry)));
                }

                if (isOn)
                {
                    recognisedModIds.Add(modEntry.GetUniqueId());
                }

                // Active rows are always drawn; inactive Workshop rows are drawn only under the
                // All or Workshop filter.
                if (isOn || currentAvailableFilterType == AvailableFilterType.All || currentAvailableFilterType == AvailableFilterType.Workshop)
                {
                    var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
                    // Selection is matched by unique id because the row objects were all pooled by
                    // ClearMods.
                    var isSelected = modEntry.GetUniqueId() == selectedManageId;
                    rowUI.Init(modEntry, isOn, isSelected, null);
                    if (isSelected)
                    {
                        selectedManageRowUI = rowUI;
                    }
                    rowUI.onSelect += RowOnonSelect;
                    rowUI.onToggle += RowOnonToggle;
                    // The active/inactive split decides which of the two holders the row is
                    // parented to.
                    if (isOn)
                    {
                        activeCount++;
                        rowUI.Activate(manageActiveRowHolderTfm);
                    }
                    else
                    {
                        availableCount++;
                        rowUI.Activate(manageAvailableRowHolderTfm);
                    }
                }
            }
            
            // Second pass over the mods returned by GetMods, with the Local filter deciding which
            // inactive rows appear.
            var mods = ResourceSingleton<ModManager>.Instance.GetMods();
            availableCount += mods.Count;

            for (int i = 0; i < mods.Count; i++)
            {
                var modEntry = mods[i];

                bool isOn;

                if (param.sourceType == SourceType.NewScenario)
                {
                    isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                        ?? (ProjectRomeUser.me.IsModLastSelectedCreateMap(modEntry)));
                    
                    if (isOn)
                    {
                        recognisedModIds.Add(modEntry.GetUniqueId());
                    }
                }
                else if (param.sourceType == SourceType.MapEditor)
                {
                    // In the map editor, local mods are matched by their map-embedded
                    // scenario-data id rather than their unique id, and with no caller list
                    // nothing counts as active.
                    var scenarioDataUniqueId =
                        ModEntry.GetScenarioDataUniqueId(modEntry.id, ModEntry.Type.MapEmbedded);
                                
                    Debug.LogFormat("** DR activeModIds: {0}", ArrayExtensions.PrintList(activeModIds));
                    Debug.LogFormat("** DR checkModId: {0}", scenarioDataUniqueId);
                    
                    isOn = (activeModIds?.Contains(scenarioDataUniqueId) ?? false);

                    if (isOn)
                    {
                        recognisedModIds.Add(scenarioDataUniqueId);
                    }
                }
                else if (param.sourceType == SourceType.Multiplayer)
                {
                    isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                            ?? (ProjectRomeUser.me.IsModLastSelectedMultiplayer(modEntry)));
                }
                else
                {
                    isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                            ?? (ProjectRomeUser.me.IsModLastSelected(modEntry)));
                    if (isOn)
                    {
                        recognisedModIds.Add(modEntry.GetUniqueId());
                    }
                }

                if (isOn || currentAvailableFilterType == AvailableFilterType.All || currentAvailableFilterType == AvailableFilterType.Local)
                {
                    var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
                    var isSelected = modEntry.GetUniqueId() == selectedManageId;
                    rowUI.Init(modEntry, isOn, isSelected, null);
                    if (isSelected)
                    {
                        selectedManageRowUI = rowUI;
                    }
                    rowUI.onSelect += RowOnonSelect;
                    rowUI.onToggle += RowOnonToggle;
                    if (isOn)
                    {
                        activeCount++;
                        rowUI.Activate(manageActiveRowHolderTfm);
                    }
                    else
                    {
                        availableCount++;
                        rowUI.Activate(manageAvailableRowHolderTfm);
                    }
                }
            }

            // Core mods are listed only when running inside the Unity editor.
            if (Application.isEditor)
            {
                var coreMods = ResourceSingleton<ModManager>.Instance.GetCoreMods();
                availableCount += coreMods.Count;

                for (int i = 0; i < coreMods.Count; i++)
                {
                    var modEntry = coreMods[i];

                    bool isOn;

                    if (param.sourceType == SourceType.NewScenario)
                    {
                        isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                                ?? (ProjectRomeUser.me.IsModLastSelectedCreateMap(modEntry)));

                        if (isOn)
                        {
                            recognisedModIds.Add(modEntry.GetUniqueId());
                        }
                    }
                    else if (param.sourceType == SourceType.MapEditor)
                    {
                        // Core mods in the map editor use a scenario-data id built from the
                        // entry's own type.
                        var scenarioDataUniqueId =
                            ModEntry.GetScenarioDataUniqueId(modEntry.id, modEntry.type);

                        isOn = (activeModIds?.Contains(scenarioDataUniqueId) ?? false);

                        if (isOn)
                        {
                            recognisedModIds.Add(scenarioDataUniqueId);
                        }
                    }
                    else
                    {
                        isOn = (activeModIds?.Contains(modEntry.GetUniqueId())
                                ?? (ProjectRomeUser.me.IsModLastSelected(modEntry)));
                        if (isOn)
                        {
                            recognisedModIds.Add(modEntry.GetUniqueId());
                        }
                    }

                    if (isOn || currentAvailableFilterType == AvailableFilterType.All || currentAvailableFilterType == AvailableFilterType.Core)
                    {
                        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
                        var isSelected = modEntry.GetUniqueId() == selectedManageId;
                        rowUI.Init(modEntry, isOn, isSelected, null);
                        if (isSelected)
                        {
                            selectedManageRowUI = rowUI;
                        }

                        rowUI.onSelect += RowOnonSelect;
                        rowUI.onToggle += RowOnonToggle;
                        if (isOn)
                        {
                            activeCount++;
                            rowUI.Activate(manageActiveRowHolderTfm);
                        }
                        else
                        {
                            availableCount++;
                            rowUI.Activate(manageAvailableRowHolderTfm);
                        }
                    }
                }
            }

            // Map editor only: every active id that no drawn entry matched gets a placeholder row
            // built from the id alone, so it can still be seen and switched off.
            if (param.sourceType == SourceType.MapEditor)
            {
                Debug.LogFormat("__activeModIds: {0}", ArrayExtensions.PrintList(activeModIds));
                Debug.LogFormat("__recognisedModIds: {0}", ArrayExtensions.PrintList(recognisedModIds));
                
                foreach (var activeModId in activeModIds)
                {
                    if (!recognisedModIds.Contains(activeModId))
                    {
                        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
                        var isSelected = activeModId == selectedManageId;
                        // A null entry with an id lets RowOnonToggle and RowOnonSelect fall back
                        // to rowUI.modId.
                        rowUI.Init(null, true, isSelected, activeModId);
                        if (isSelected)
                        {
                            selectedManageRowUI = rowUI;
                        }

                        rowUI.onSelect += RowOnonSelect;
                        rowUI.onToggle += RowOnonToggle;
                        activeCount++;
                        rowUI.Activate(manageActiveRowHolderTfm);
                    }
                }
            }
            
            // The active-empty notice is shown only when nothing is active but something could be
            // made active.
            activeModsEmptyGrp.SetActive(activeCount == 0 && availableCount > 0);
            
            availableModsEmptyGrp.SetActive(availableCount == 0);
            
            footerPageInfoGrp.SetActive(false);
        }
        else if (currentTabType == TabType.MyMods)
        {
            var mods = ResourceSingleton<ModManager>.Instance.GetMods();
            
            myModsEmptyGrp.SetActive(mods.Count == 0);

            loadingLbl.gameObject.SetActive(false);
            
            for (int i = 0; i < mods.Count; i++)
            {
                var modEntry = mods[i];
                var isSelected = selectedLocalRowUI != null && selectedLocalRowUI.modEntry.id == modEntry.id;
                
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserLocalRowUI>();
                rowUI.Init(modEntry, isSelected);
                if (isSelected)
                {
                    selectedLocalRowUI = rowUI;
                }
                rowUI.onSelect += RowOnonSelect;
                rowUI.Activate(mainRowHolderTfm);
                // Moving each row to the end keeps the holder's child order equal to the list
                // order, even for pooled rows that were parented earlier.
                rowUI.transform.SetAsLastSibling();
            }
        }
        else if (currentTabType == TabType.Workshop)
        {
            // Search results were stored by WorkshopManager when the asynchronous query finished.
            // The count and next-page flag are set first because RefreshPage reads both fields.
            var results = ResourceSingleton<WorkshopManager>.Instance.GetSearchResults();

            resultsCount = results.Count;

            isNextPageEnabled = ResourceSingleton<WorkshopManager>.Instance.HasNextPage();
            
            RefreshPage();
            
            // The pager footer appears only when the page has results, and the empty notice only
            // when it has none.
            footerPageInfoGrp.SetActive(results.Count != 0);
            
            workshopModsEmptyGrp.SetActive(results.Count == 0);
            
            loadingLbl.gameObject.SetActive(false);
            
            // Counts only the rows actually drawn, so rows skipped below leave no gaps in the
            // indexes passed to Init.
            int index = 0;

            foreach (var result in results)
            {
                var entry = result;

                bool isValid = true;

                // Results that carry metadata declaring a newer game bundle version than this
                // build are not drawn. Results with no metadata or empty metadata are drawn.
                if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(entry.m_nPublishedFileId.m_PublishedFileId, out var metadataStr))
                {
                    if (!string.IsNullOrEmpty(metadataStr))
                    {
                        ModWorkshopMetaData modWorkshopMetaData = new ModWorkshopMetaData();
                        modWorkshopMetaData.DecodeFromStr(metadataStr);
                        
                        if (modWorkshopMetaData.gameBundleVersion >
                            ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion)
                        {
                            // this mod is not for this game version
                            isValid = false;
                        }
                    }
                }

                if (isValid)
                {
                    var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserWorkshopRowUI>();
                    var isSelected = entry.m_nPublishedFileId.m_PublishedFileId == selectedWorkshopFileId;
                    rowUI.Init(index, entry, isSelected);
                    if (isSelected)
                    {
                        selectedWorkshopRowUI = rowUI;
                    }
                    rowUI.onSelect += WorkshopModEntryDetails_onClick;
                    rowUI.Activate(mainRowHolderTfm);
                    rowUI.transform.SetAsLastSibling();

                    index++;
                }
            }
            
            modBrowserLocalModPanelUI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stores a row's new on/off state, then redraws so the row moves between the active and
    /// available holders.
    /// </summary>
    private void RowOnonToggle(ModBrowserManageRowUI rowUI, bool isOn)
    {
        // A caller-supplied list is edited in place, and the user's remembered selections are left
        // untouched in that case.
        if (activeModIds != null)
        {
            if (isOn)
            {
                // In map editor mode the stored id must match what DrawMods looks up:
                // scenario-data ids for core and local mods, and the plain unique id for Workshop
                // mods.
                if (sourceType == SourceType.MapEditor)
                {
                    if (rowUI.modEntry.type == ModEntry.Type.Core)
                    {
                        activeModIds.Add(ModEntry.GetScenarioDataUniqueId(rowUI.modEntry.id, ModEntry.Type.Core));
                    }
                    else
                    {
                        activeModIds.Add(rowUI.modEntry.type == ModEntry.Type.Workshop
                            ? rowUI.modEntry.GetUniqueId()
                            : ModEntry.GetScenarioDataUniqueId(rowUI.modEntry.id, ModEntry.Type.MapEmbedded));
                    }
                }
                else
                {
                    activeModIds.Add(rowUI.modEntry.GetUniqueId());    
                }
            }
            else
            {
                // Placeholder rows have no entry, so they are removed by the raw id they were
                // built from.
                if (rowUI.modEntry != null)
                {
                    // Removal mirrors the ids added above, so a local mod toggled on and then off
                    // in the map editor removes the same map-embedded id.
                    if (sourceType == SourceType.MapEditor && rowUI.modEntry.type != ModEntry.Type.Workshop)
                    {
                        activeModIds.Remove(ModEntry.GetScenarioDataUniqueId(rowUI.modEntry.id,
                            rowUI.modEntry.type == ModEntry.Type.Core ? ModEntry.Type.Core : ModEntry.Type.MapEmbedded));
                    }
                    else
                    {
                        activeModIds.Remove(rowUI.modEntry.GetUniqueId());
                    }
                }
                else
                {
                    activeModIds.Remove(rowUI.modId);
                }
            }
        }
        else if (param.sourceType == SourceType.NewScenario)
        {
            ProjectRomeUser.me.ToggleLastSelectedCreateMapMod(rowUI.modEntry, isOn);
        }
        else if (param.sourceType == SourceType.Multiplayer)
        {
            ProjectRomeUser.me.ToggleLastSelectedMultiplayerMod(rowUI.modEntry, isOn);
        }
        else
        {
            ProjectRomeUser.me.ToggleLastSelectedMod(rowUI.modEntry, isOn);
        }
        
        DrawMods();
    }

    /// <summary>
    /// Selects a row on the ChooseActive tab and shows the matching detail panel. Workshop details
    /// are shown from the cache, or requested and shown later by
    /// WorkshopManagerOnonQueryItemCompleted.
    /// </summary>
    private void RowOnonSelect(ModBrowserManageRowUI rowUI)
    {
        // A row built from an id alone has a null entry; it is selected by its id and shows no
        // detail panel.
        Debug.LogFormat("RowOnonSelect - rowUI: {0}", rowUI.modEntry?.id ?? rowUI.modId);
        
        if (selectedManageRowUI != null)
        {
            selectedManageRowUI.Unselect();
        }
        selectedManageRowUI = rowUI;
        
        selectedManageId = rowUI.modEntry?.GetUniqueId() ?? rowUI.modId;
        // Clearing the pending id first means a late answer for an earlier selection can no longer
        // open its panel over this one.
        queryingWorkshopPublishedFileId = 0;

        if (rowUI.modEntry?.type == ModEntry.Type.Local)
        {
            modBrowserLocalModPanelUI.gameObject.SetActive(true);
            modBrowserWorkshopModPanelUI.gameObject.SetActive(false);
            modBrowserLocalModPanelUI.Init(rowUI.modEntry, currentTabType);
        }
        else if (rowUI.modEntry?.type == ModEntry.Type.Workshop)
        {
            modBrowserLocalModPanelUI.gameObject.SetActive(false);
            modBrowserWorkshopModPanelUI.gameObject.SetActive(false);

            // When the details are not cached, both panels stay hidden until the query result for
            // this file id arrives.
            if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(rowUI.modEntry.workshopPublishedFileId, out var details))
            {
                modBrowserLocalModPanelUI.gameObject.SetActive(false);
                modBrowserWorkshopModPanelUI.gameObject.SetActive(true);
                modBrowserWorkshopModPanelUI.Init(details, GetMetadata(rowUI.modEntry.workshopPublishedFileId));
            }
            else
            {
                queryingWorkshopPublishedFileId = rowUI.modEntry.workshopPublishedFileId;
                ResourceSingleton<WorkshopManager>.Instance.QueryItem(rowUI.modEntry.workshopPublishedFileId);
            }
        }
    }

    /// <summary>
    /// Selects a row on the MyMods tab and always shows the local detail panel for its entry.
    /// </summary>
    private void RowOnonSelect(ModBrowserLocalRowUI rowUI)
    {
        if (selectedLocalRowUI != null)
        {
            selectedLocalRowUI.Unselect();
        }
        selectedLocalRowUI = rowUI;
        
        selectedLocalId = rowUI.modEntry.id;
        
        modBrowserLocalModPanelUI.gameObject.SetActive(true);
        modBrowserWorkshopModPanelUI.gameObject.SetActive(false);
        modBrowserLocalModPanelUI.Init(rowUI.modEntry, currentTabType);
    }

    /// <summary>
    /// Subscribes to the static WorkshopManager events. Each one is removed in Disable, so every
    /// subscription here needs a matching removal there.
    /// </summary>
    protected override void Enable()
    {
        base.Enable();

        WorkshopManager.onSearchCompleted += OnSearchCompleted;
        WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
        
        WorkshopManager.onSubscribeEvent += OnSubscribeEvent;
        // Subscribing and unsubscribing both just schedule a redraw, so a single handler serves
        // both events.
        WorkshopManager.onUnsubscribeEvent += OnSubscribeEvent;
        
        WorkshopManager.onInstallEvent += OnInstallEvent;
        
        WorkshopManager.onModPublishComplete += WorkshopManagerOnonModPublishComplete;
        WorkshopManager.onModUnpublishComplete += WorkshopManagerOnonModUnpublishComplete;
        
        modBrowserWorkshopModPanelUI.Enable();
    }

    /// <summary>
    /// Undoes the event subscriptions of Enable and forgets the selected Workshop row.
    /// </summary>
    protected override void Disable()
    {
        base.Disable();
        
        WorkshopManager.onSearchCompleted -= OnSearchCompleted;
        WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;

        WorkshopManager.onSubscribeEvent -= OnSubscribeEvent;
        WorkshopManager.onUnsubscribeEvent -= OnSubscribeEvent;
        
        WorkshopManager.onInstallEvent -= OnInstallEvent;
        
        WorkshopManager.onModPublishComplete -= WorkshopManagerOnonModPublishComplete;
        WorkshopManager.onModUnpublishComplete -= WorkshopManagerOnonModUnpublishComplete;

        
        modBrowserWorkshopModPanelUI.Disable();
        
        selectedWorkshopRowUI = null;
    }

    /// <summary>
    /// Runs the deferred redraw at most once per frame, however many events set the flag.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (refreshNextFrame)
        {
            DrawMods();
            refreshNextFrame = false;
        }
    }

    /// <summary>
    /// Shows Workshop details once the query started in RowOnonSelect completes. Answers for any
    /// other file id are dropped.
    /// </summary>
    private void WorkshopManagerOnonQueryItemCompleted(ulong id)
    {
        if (queryingWorkshopPublishedFileId != id)
        {
            return;
        }

        modBrowserLocalModPanelUI.gameObject.SetActive(false);
        modBrowserWorkshopModPanelUI.gameObject.SetActive(true);
        modBrowserWorkshopModPanelUI.Init(ResourceSingleton<WorkshopManager>.Instance.GetDetails(id), GetMetadata(id));
    }

    /// <summary>
    /// Publish results only need the local detail panel refreshed; the three arguments are not
    /// used.
    /// </summary>
    private void WorkshopManagerOnonModUnpublishComplete(ModEntry arg1, ulong arg2, EResult arg3)
    {
        modBrowserLocalModPanelUI.Refresh();
    }

    private void WorkshopManagerOnonModPublishComplete(ModEntry arg1, ulong arg2, EResult arg3, bool arg4)
    {
        modBrowserLocalModPanelUI.Refresh();
    }

    /// <summary>
    /// Fired when an asynchronous Workshop query finishes; the redraw reads the stored results.
    /// </summary>
    private void OnSearchCompleted()
    {
        Debug.LogFormat("ModBrowserWindow.OnSearchCompleted");
        DrawMods();
    }

    private void OnSubscribeEvent(ulong id)
    {
        refreshNextFrame = true;
    }

    private void OnInstallEvent(ulong id)
    {
        refreshNextFrame = true;
    }

    /// <summary>
    /// Returns the pooled rows before the base teardown runs.
    /// </summary>
    public override void FinaliseDestroy()
    {
        ClearMods();
        base.FinaliseDestroy();
    }

    /// <summary>
    /// Prepares the window from the open parameters: visible tabs, title, the source type and the
    /// caller's active list. It also resets the search text, filter and sort labels, the pager and
    /// the panels.
    /// </summary>
    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // A missing or different parameter type leaves param null, so the tab toggles keep their
        // scene state and the source and active list keep their previous values.
        param = parameters as ModBrowserWindowParams;

        modBrowserLocalModPanelUI.gameObject.SetActive(false);
        modBrowserWorkshopModPanelUI.gameObject.SetActive(false);
        emptyLbl.gameObject.SetActive(false);

        wikiBtn.gameObject.SetActive(false);
        discordBtn.gameObject.SetActive(false);
        steamWorkshopBtn.gameObject.SetActive(false);

        if (param != null)
        {
            sourceType = param.sourceType;
            activeModIds = param.activeModIds;

            Debug.LogFormat("*** activeModIds: {0}", ArrayExtensions.PrintList(activeModIds));

            if (tabDict.TryGetValue(param.pageMode, out var hideHashSet))
            {
                manageTabTgl.gameObject.SetActive(hideHashSet.Contains(TabType.ChooseActive));
                // The Workshop tab needs the Steam platform as well as the page mode.
                workshopTabTgl.gameObject.SetActive(hideHashSet.Contains(TabType.Workshop) && ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam);

                myModsTabTgl.gameObject.SetActive(hideHashSet.Contains(TabType.MyMods));
            }

            switch (param.pageMode)
            {
                case PageMode.ManageMyMods:
                    mainTitleLbl.text = LocalizationManager.GetTranslation("ModBrowser_ManageModsTitle");
                    break;
                case PageMode.WorkshopBrowser:
                    mainTitleLbl.text = LocalizationManager.GetTranslation("ModBrowser_WorkshopTitle");
                    break;
                case PageMode.ChooseActive:
                    mainTitleLbl.text = LocalizationManager.GetTranslation("ModBrowser_ChooseModsTitle");
                    break;
            }

        }

        // Turns on the first visible tab toggle in the order ChooseActive, Workshop, MyMods.
        if (manageTabTgl.gameObject.activeSelf)
        {
            manageTabTgl.isOn = true;
        }
        else if (workshopTabTgl.gameObject.activeSelf)
        {
            workshopTabTgl.isOn = true;
        }
        else if (myModsTabTgl.gameObject.activeSelf)
        {
            myModsTabTgl.isOn = true;
        }
        
        currentSearchText = "";
        RefreshAvailableFilterType();
        RefreshSortType();

        footerPageInfoGrp.gameObject.SetActive(false);
        
        RefreshPage();
        
        emptyLbl.gameObject.SetActive(false);
        loadingLbl.gameObject.SetActive(false);

        modBrowserLocalModPanelUI.gameObject.SetActive(false);
        lastPublishedFileId = 0;

        // The codex export button is only offered inside the Unity editor.
        exportCodexBtn.gameObject.SetActive(Application.isEditor);
        
        return base.ProcessOpen(parameters);
    }

    /// <summary>
    /// The first time the window is opened, the mod info overlay is shown once and a PlayerPrefs
    /// flag records it. The current tab is then drawn.
    /// </summary>
    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();
        
        if (PlayerPrefs.GetInt("HasSeenModInfo", 0) == 0)
        {
            WindowManager.instance.OpenWindowOverlay<ModInfoWindow>();
            PlayerPrefs.SetInt("HasSeenModInfo", 1);
            PlayerPrefs.Save();
        }
        
        UpdateView();
    }

    /// <summary>
    /// Switches the header groups, buttons and panels to match currentTabType and forgets the local
    /// and Workshop selections. It then starts a Workshop search or redraws immediately.
    /// </summary>
    private void UpdateView()
    {
        workshopHeaderGrp.SetActive(currentTabType == TabType.Workshop);
        myModsHeaderGrp.SetActive(currentTabType == TabType.MyMods);
        manageModsGrp.SetActive(currentTabType == TabType.ChooseActive);

        // The ChooseActive tab uses its own two-holder group instead of the shared row viewer.
        rowViewerGrp.SetActive(currentTabType != TabType.ChooseActive);
        
        modBrowserLocalModPanelUI.gameObject.SetActive(false);
        modBrowserWorkshopModPanelUI.gameObject.SetActive(false);
        selectedLocalId = "";
        selectedWorkshopFileId = 0;
        
        wikiBtn.gameObject.SetActive(currentTabType == TabType.ChooseActive || currentTabType == TabType.MyMods);
        discordBtn.gameObject.SetActive(currentTabType == TabType.MyMods);
        steamWorkshopBtn.gameObject.SetActive(currentTabType == TabType.Workshop);
        
        // The Workshop tab draws nothing here; rows appear when OnSearchCompleted calls DrawMods.
        if (currentTabType == TabType.Workshop)
        {
            DoSearch();
        }
        else
        {
            DrawMods();
        }
    }

    /// <summary>
    /// Starts an asynchronous Workshop query for the given one-based page. It shows the loading
    /// label and empties the rows until OnSearchCompleted redraws.
    /// </summary>
    private void DoSearch(uint pageIndex = 1)
    {
        currentPageIndex = pageIndex;
        RefreshPage();
        
        emptyLbl.gameObject.SetActive(false);
        loadingLbl.gameObject.SetActive(true);

        BuildSearchTags();
        
        ClearMods();
        
        if (currentTabType == TabType.Workshop)
        {
            // The query uses the current sort order, search text and tag lists; on other tabs only
            // the labels and rows are reset.
            ResourceSingleton<WorkshopManager>.Instance.QueryAllItems(sortTypes[currentSortTypeIndex], pageIndex, currentSearchText, currentSearchRequiredTags, currentSearchExcludedTags);
        }
    }

    /// <summary>
    /// Each search requires the single "Mod" tag, and the required list is rebuilt from empty every
    /// time.
    /// </summary>
    private void BuildSearchTags()
    {
        currentSearchRequiredTags.Clear();
        currentSearchRequiredTags.Add("Mod");
    }

    /// <summary>
    /// Closing from the mods menu or main menu opens that window instead; every other source just
    /// closes this window.
    /// </summary>
    private void DoClose()
    {
        if (sourceType == SourceType._None)
        {
            CloseSelf();
        }
        else if (sourceType == SourceType.ModsMenu)
        {
            WindowManager.instance.OpenWindow<ModsMenuWindow>();
        }
        else if (sourceType == SourceType.Sandbox)
        {
            CloseSelf();
        }
        else if (sourceType == SourceType.RandomMap)
        {
            CloseSelf();
        }
        else if (sourceType == SourceType.MapEditor)
        {
            CloseSelf();
        }
        else if (sourceType == SourceType.NewScenario)
        {
            CloseSelf();
        }
        else if (sourceType == SourceType.MainMenu)
        {
            WindowManager.instance.OpenWindow<MainMenuWindow>();
        }
        else if (sourceType == SourceType.InGame)
        {
            CloseSelf();
        }
        else if (sourceType == SourceType.Multiplayer)
        {
            CloseSelf();
        }
    }
    
    protected override void OnRightClick()
    {
        DoClose();
    }
    
    /// <summary>
    /// Selects a Workshop search row and shows its details with any decoded metadata, and remembers
    /// its file id so the selection survives a redraw.
    /// </summary>
    private void WorkshopModEntryDetails_onClick(ModBrowserWorkshopRowUI rowUI)
    {
        if (selectedWorkshopRowUI != null)
        {
            selectedWorkshopRowUI.Unselect();
        }
        selectedWorkshopRowUI = rowUI;
        selectedWorkshopFileId = rowUI.workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId;
        
        modBrowserLocalModPanelUI.gameObject.SetActive(false);
        modBrowserWorkshopModPanelUI.gameObject.SetActive(true);
        modBrowserWorkshopModPanelUI.Init(rowUI.workshopModEntryDetails, GetMetadata(rowUI.workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId));

        lastPublishedFileId = rowUI.workshopModEntryDetails.m_nPublishedFileId.m_PublishedFileId;
    }

    /// <summary>
    /// Sets the tab before UpdateView reads it.
    /// </summary>
    private void UpdateView(TabType tabType)
    {
        currentTabType = tabType;
        UpdateView();
    }

    /// <summary>
    /// Returns null when WorkshopManager has no metadata for the id or the stored string is empty;
    /// otherwise returns a freshly decoded object.
    /// </summary>
    private ModWorkshopMetaData GetMetadata(ulong id)
    {
        ModWorkshopMetaData metadata = null;
        if (ResourceSingleton<WorkshopManager>.Instance.TryGetMetadata(id, out var metadataStr))
        {
            if (!string.IsNullOrEmpty(metadataStr))
            {
                metadata = new ModWorkshopMetaData();
                metadata.DecodeFromStr(metadataStr);
            }
        }

        return metadata;
    }

    /// <summary>
    /// Steps the filter by change. Outside the editor a step that lands on Core is repeated in the
    /// same direction, so Core is never shown there. The rows are then redrawn.
    /// </summary>
    private void ChangeAvailableFilterType(int change)
    {
        currentAvailableFilterType = EnumUtil.Change(currentAvailableFilterType, change);

        if (!Application.isEditor)
        {
            if (currentAvailableFilterType == AvailableFilterType.Core)
            {
                currentAvailableFilterType = EnumUtil.Change(currentAvailableFilterType, change);
            }
        }
        
        RefreshAvailableFilterType();
        DrawMods();
    }

    private void RefreshAvailableFilterType()
    {
        switch (currentAvailableFilterType)
        {
            case AvailableFilterType.All:
                availableFilterTypeTxt.text = LocalizationManager.GetTranslation("ModBrowser_AvailableFilter_All");
                break;
            case AvailableFilterType.Workshop:
                availableFilterTypeTxt.text = LocalizationManager.GetTranslation("ModBrowser_AvailableFilter_WorkshopOnly");
                break;
            case AvailableFilterType.Local:
                availableFilterTypeTxt.text = LocalizationManager.GetTranslation("ModBrowser_AvailableFilter_LocalOnly");
                break;
            case AvailableFilterType.Core:
                // Core is only reachable in the editor and its label is not localised.
                availableFilterTypeTxt.text = "Core";
                break;
            default:
                break;
        }
    }

    private void UpdateSearchText(string newSearchText)
    {
        currentSearchText = newSearchText;
        DoSearch();
    }

    /// <summary>
    /// Cycles through the three sort orders with wrap-around: 2 + 1 becomes 0 and 0 - 1 becomes 2.
    /// A new search then starts from page 1.
    /// </summary>
    private void ChangeSortType(int change)
    {
        currentSortTypeIndex += change;

        if (currentSortTypeIndex >= sortTypes.Count)
        {
            currentSortTypeIndex = 0;
        } 
        else if (currentSortTypeIndex < 0)
        {
            currentSortTypeIndex = sortTypes.Count - 1;
        }
        
        DoSearch();
        RefreshSortType();
        
    }

    private void RefreshSortType()
    {
        sortTypeLbl.text = Lexicon.GetName(sortTypes[currentSortTypeIndex]);
    }

    /// <summary>
    /// Casting -1 to uint gives 4294967295, so the addition wraps and subtracts one. From page 1 it
    /// wraps to 0, which is clamped back to 1.
    /// </summary>
    private void ChangePageIndex(int change)
    {
        currentPageIndex += (uint)change;

        if (currentPageIndex < 1)
        {
            currentPageIndex = 1;
        }
        
        RefreshPage();
        // The search is run for the changed page.
        DoSearch(currentPageIndex);
    }

    /// <summary>
    /// Fills the pager labels from the page index and result count. Example: with 50 results per
    /// page, page 3 and 20 results, the labels read 101 to 120. Prev shows only after page 1, and
    /// Next follows the flag set in DrawMods.
    /// </summary>
    private void RefreshPage()
    {
        var skip = ResourceSingleton<WorkshopManager>.Instance.GetSearchResultsPerPage() * (currentPageIndex - 1);
        pageStartCountLbl.text = (skip + 1).ToString();
        pageEndCountLbl.text = (skip + resultsCount).ToString();
        pageTotalCountLbl.text = ResourceSingleton<WorkshopManager>.Instance.GetTotalSearchResultCount().ToString();

        prevBtn.gameObject.SetActive(currentPageIndex > 1);
        nextBtn.gameObject.SetActive(isNextPageEnabled);
    }

    public void ClickClose()
    {
        DoClose();
    }

    /// <summary>
    /// Rescans the installed mods and then redraws or re-searches the current tab.
    /// </summary>
    public void ClickRefresh()
    {
        ResourceSingleton<ModManager>.Instance.RefreshMods();
        UpdateView(currentTabType);
    }

    /// <summary>
    /// Toggle callbacks act only when a tab turns on, so the matching turn-off of the previous tab
    /// triggers no second redraw.
    /// </summary>
    public void ClickAvailable(bool isOn)
    {
        if (isOn)
        {
            UpdateView(TabType.ChooseActive);
        }    
    }
    
    public void ClickWorkshop(bool isOn)
    {
        if (isOn)
        {
            UpdateView(TabType.Workshop);
        }
    }

    public void ClickMyMods(bool isOn)
    {
        if (isOn)
        {
            UpdateView(TabType.MyMods);
        }
    }

    public void OnEndEditSearchText(string val)
    {
        UpdateSearchText(val);
    }

    public void ClickIncreaseAvailableFilterType()
    {
        ChangeAvailableFilterType(1);
    }

    public void ClickDecreaseAvailableFilterType()
    {
        ChangeAvailableFilterType(-1);
    }

    public void ClickIncreaseSortType()
    {
        ChangeSortType(1);
    }

    public void ClickDecreaseSortType()
    {
        ChangeSortType(-1);
    }

    public void ClickIncreasePageIndex()
    {
        ChangePageIndex(1);
    }

    public void ClickDecreasePageIndex()
    {
        ChangePageIndex(-1);
    }

    /// <summary>
    /// Writes the default codex to JSON and confirms it with an alert; its button is shown only in
    /// the editor.
    /// </summary>
    public void ClickExportBaseCodex()
    {
        Codex codex = new Codex();
        codex.Init();
        codex.ExportDefaultToJson();
        
        WindowManager.instance.OpenWindowOverlay<AlertWindow>(
            new AlertWindowParams()
            {
                message = "Base codex exported!"
            });
    }

    public void ClickWiki()
    {
        CoreManager.instance.OpenWiki();
    }

    public void ClickDiscord()
    {
        CoreManager.instance.OpenDiscord();
    }

    /// <summary>
    /// Opens the Workshop page inside the Steam overlay.
    /// </summary>
    public void ClickSteamWorkshop()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/app/STEAM_APP_ID/workshop/");
    }

    /// <summary>
    /// Reopens the mod info overlay that OnOpenComplete shows automatically only once.
    /// </summary>
    public void ClickHelp()
    {
        WindowManager.instance.OpenWindowOverlay<ModInfoWindow>();
    }
}
