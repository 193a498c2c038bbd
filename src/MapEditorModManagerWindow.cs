/*
 * Shows the mods of the scenario being edited in the map editor as two lists of pooled rows: the
 * active list comes from the scenario's requiredModIds, and the available list holds the workshop
 * and local mods not already required. Picking a row shows its details in modPanelUI; for a
 * workshop mod with no cached details, the panel is filled only when the matching query completes.
 * Enable and Disable attach and detach the same handlers on the static WorkshopManager events. A
 * panel state change redraws both lists, while subscribe and unsubscribe events defer a redraw of
 * the available list to the next Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorModManagerWindow : ProjectRomeWindow
{
    public Transform manageAvailableRowHolderTfm;
    public Transform manageActiveRowHolderTfm;
    public TMPro.TextMeshProUGUI emptyLbl;
    public TMPro.TextMeshProUGUI loadingLbl;
    public GameObject availableModsEmptyGrp;
    public GameObject activeModsEmptyGrp;
    public MapEditorModManagerModPanelUI modPanelUI;
    /// <summary>
    /// Each row here comes from AssetPoolManager and must go back through ResetItem before the list
    /// is cleared.
    /// </summary>
    List<ModBrowserManageRowUI> availableRowUIs = new List<ModBrowserManageRowUI>();
    List<ModBrowserManageRowUI> activeRowUIs = new List<ModBrowserManageRowUI>();
    /// <summary>
    /// The one row whose details are in modPanelUI; it is reset wherever its row may have been
    /// returned to the pool.
    /// </summary>
    ModBrowserManageRowUI selectedManageRowUI;
    /// <summary>
    /// Id of the workshop item whose details are awaited, with 0 meaning none; replies for any
    /// other id are ignored.
    /// </summary>
    ulong queryingWorkshopPublishedFileId = 0;
    int currentPlayerCount = 0;
    int maxPlayerCount = 2;
    int resultsCount = 0;
    /// <summary>
    /// Set by subscribe and unsubscribe events and consumed in Update, so several events within one
    /// frame cause a single redraw.
    /// </summary>
    bool refreshNextFrame = false;
    private void ClearActiveMods()
    {
        // Every pooled row is returned before the references are dropped by Clear.
        for (int i = activeRowUIs.Count; i-- > 0;)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(activeRowUIs[i]);
        }

        activeRowUIs.Clear();
    }
    private void DrawActiveMods()
    {
        // Rebuilds from scratch, so repeated calls don't stack duplicate rows.
        ClearActiveMods();
        
        activeModsEmptyGrp.SetActive(false);
        foreach (string modId in Game.instance.editorCurrentScenarioGame.scenarioData.requiredModIds)
        {
            Debug.LogFormat("MOD ACTIVE: {0}", modId);
            
            ModEntry modEntry;
            // The stored id carries both the type and the mod id; workshop ids use the workshop
            // lookup, and every other type uses the local one.
            if (ModEntry.GetTypeFromScenarioDataUniqueId(modId) == ModEntry.Type.Workshop)
            {
                modEntry = ResourceSingleton<ModManager>.Instance.GetWorkshopMod(ModEntry.GetIdFromScenarioDataUniqueId(modId));
            }
            else
            {
                modEntry = ResourceSingleton<ModManager>.Instance.GetLocalMod(ModEntry.GetIdFromScenarioDataUniqueId(modId));
            }
            
            ModBrowserManageRowUI modUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
            // Unlike available rows, active rows are initialised with true and also given the
            // stored scenario id.
            modUI.Init(modEntry, true, false, modId);
            // The handler is attached to each freshly pooled row on every draw.
            modUI.onSelect += RowOnonSelect;
            modUI.Activate(manageActiveRowHolderTfm);
            activeRowUIs.Add(modUI);
        }
    }
    private void ClearAvailableMods()
    {
        for (int i = availableRowUIs.Count; i-- > 0;)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(availableRowUIs[i]);
        }

        availableRowUIs.Clear();
        
        // Dropped because the selected row may just have been returned to the pool.
        selectedManageRowUI = null;
    }
    private void DrawAvailableMods()
    {
        ClearAvailableMods();
        
        availableModsEmptyGrp.SetActive(false);
        
        
        List<ModEntry> workshopMods = ResourceSingleton<ModManager>.Instance.GetWorkshopMods();
        Debug.LogFormat("  workshopMods: {0}", workshopMods.PrintList());
        // The loading label shown during ProcessOpen is hidden once drawing starts.
        loadingLbl.gameObject.SetActive(false);
        for (int i = 0; i < workshopMods.Count; i++)
        {
            ModEntry mod = workshopMods[i];
            // Builds the id in the same form stored in requiredModIds, so mods already required
            // appear only in the active list.
            string modScenarioUniqueId = ModEntry.GetScenarioDataUniqueId(mod.id, ModEntry.Type.Workshop);
            if (Game.instance.editorCurrentScenarioGame.scenarioData.requiredModIds.Contains(modScenarioUniqueId))
            {
                //record already active
                continue;
            }
            ModBrowserManageRowUI modUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
            modUI.Init(mod, false);
            modUI.onSelect += RowOnonSelect;
            modUI.Activate(manageAvailableRowHolderTfm);
            availableRowUIs.Add(modUI);
        }
        
        // Local mods are appended after the workshop mods, using the same skip rule with the Local
        // type.
        List<ModEntry> mods = ResourceSingleton<ModManager>.Instance.GetMods();
        Debug.LogFormat("  mods: {0}", mods.PrintList());
        loadingLbl.gameObject.SetActive(false);
        for (int i = 0; i < mods.Count; i++)
        {
            ModEntry mod = mods[i];
            string modScenarioUniqueId = ModEntry.GetScenarioDataUniqueId(mod.id, ModEntry.Type.Local);
            if (Game.instance.editorCurrentScenarioGame.scenarioData.requiredModIds.Contains(modScenarioUniqueId))
            {
                //record already active
                continue;
            }
            
            ModBrowserManageRowUI modUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModBrowserManageRowUI>();
            modUI.Init(mod, false);
            modUI.onSelect += RowOnonSelect;
            modUI.Activate(manageAvailableRowHolderTfm);
            availableRowUIs.Add(modUI);
        }
    }

    private void RowOnonSelect(ModBrowserManageRowUI rowUI)
    {
        Debug.LogFormat("RowOnonSelect - rowUI: {0}", rowUI.modEntry.id);
        
        // The previous row is unselected first so that only one row looks selected.
        if (selectedManageRowUI != null)
        {
            selectedManageRowUI.Unselect();
        }
        selectedManageRowUI = rowUI;
        
        // Cleared so that a late reply for an earlier selection can't overwrite the panel with the
        // wrong mod.
        queryingWorkshopPublishedFileId = 0;
        if (rowUI.modEntry.type == ModEntry.Type.Local)
        {
            modPanelUI.gameObject.SetActive(true);
            modPanelUI.Init(rowUI.modEntry);
        }
        else if (rowUI.modEntry.type == ModEntry.Type.Workshop)
        {
            modPanelUI.gameObject.SetActive(true);
            SteamUGCDetails_t details;
            // Cached details fill the panel at once; otherwise the panel stays visible but is only
            // initialised by WorkshopManagerOnonQueryItemCompleted.
            if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(rowUI.modEntry.workshopPublishedFileId, out details))
            {
                modPanelUI.gameObject.SetActive(true);
                modPanelUI.Init(details);
            }
            else
            {
                queryingWorkshopPublishedFileId = rowUI.modEntry.workshopPublishedFileId;
                //we need to query
                ResourceSingleton<WorkshopManager>.Instance.QueryItem(rowUI.modEntry.workshopPublishedFileId);
            }
        }
    }

    protected override void Enable()
    {
        base.Enable();
        // These are static events, so each handler must be removed in Disable, or the window keeps
        // receiving them after being disabled.
        WorkshopManager.onSearchCompleted += OnSearchCompleted;
        WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
        WorkshopManager.onSubscribeEvent += OnSubscribeEvent;
        // Unsubscribing reuses the subscribe handler, since both only schedule a redraw.
        WorkshopManager.onUnsubscribeEvent += OnSubscribeEvent;
        WorkshopManager.onModPublishComplete += WorkshopManagerOnonModPublishComplete;
        WorkshopManager.onModUnpublishComplete += WorkshopManagerOnonModUnpublishComplete;
            
        modPanelUI.onStateChanged += ModPanelUIOnonStateChanged;
        modPanelUI.Enable();
        
    }

    protected override void Disable()
    {
        base.Disable();
        WorkshopManager.onSearchCompleted -= OnSearchCompleted;
        WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;
        WorkshopManager.onSubscribeEvent -= OnSubscribeEvent;
        WorkshopManager.onUnsubscribeEvent -= OnSubscribeEvent;
        WorkshopManager.onModPublishComplete -= WorkshopManagerOnonModPublishComplete;
        WorkshopManager.onModUnpublishComplete -= WorkshopManagerOnonModUnpublishComplete;
        
        modPanelUI.onStateChanged -= ModPanelUIOnonStateChanged;
        modPanelUI.Disable();
        
        selectedManageRowUI = null;
        
    }

    private void ModPanelUIOnonStateChanged(string obj)
    {
        // Active mods are drawn before available ones, because the available list skips whatever
        // requiredModIds now holds.
        DrawActiveMods();
        DrawAvailableMods();
    }

    protected override void Update()
    {
        base.Update();
        // Handled here rather than in the event so that the redraw runs on the main Update loop
        // once per frame.
        if (refreshNextFrame)
        {
            DrawAvailableMods();
            refreshNextFrame = false;
        }
    }

    private void WorkshopManagerOnonQueryItemCompleted(ulong id)
    {
        // Only the reply for the most recently selected workshop row updates the panel.
        if (queryingWorkshopPublishedFileId == id)
        {
            modPanelUI.gameObject.SetActive(true);
            modPanelUI.Init(ResourceSingleton<WorkshopManager>.Instance.GetDetails(id));
        }
    }

    private void WorkshopManagerOnonModUnpublishComplete(ModEntry arg1, ulong arg2, EResult arg3)
    {
        // The publish and unpublish arguments are ignored; the panel re-reads its own state.
        modPanelUI.Refresh();
    }

    private void WorkshopManagerOnonModPublishComplete(ModEntry arg1, ulong arg2, EResult arg3, bool arg4)
    {
        modPanelUI.Refresh();
    }

    private void OnSearchCompleted()
    {
        Debug.LogFormat("ModBrowserWindow.OnSearchCompleted");
        // A finished workshop search rebuilds only the available list.
        DrawAvailableMods();
    }

    private void OnSubscribeEvent(ulong id)
    {
        refreshNextFrame = true;
    }

    public override void FinaliseDestroy()
    {
        // Pooled rows are returned before the base class tears the window down.
        ClearAvailableMods();
        ClearActiveMods();
        
        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // The lists stay hidden behind the loading label until OnOpenComplete draws them.
        emptyLbl.gameObject.SetActive(false);
        loadingLbl.gameObject.SetActive(true);
        modPanelUI.gameObject.SetActive(false);
        
        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();
        
        // Drawing waits until the open process has finished.
        DrawAvailableMods();
        DrawActiveMods();
    }

    private void DoClose()
    {
        // Right click and the close button both end here.
        CloseSelf();
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    public void ClickClose()
    {
        DoClose();
    }
}
