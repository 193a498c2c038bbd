/*
 * Lists the user's local mods as pooled rows in one toggle group, most recently updated first, and
 * opens a detail panel for the row clicked. DrawMods builds the rows only after the open animation
 * completes. It fills rows and modEntries in the same sorted order, so the index a row reports
 * back maps straight to its entry. Enable and Disable pair the subscriptions to the panel's delete
 * event and to the workshop publish and unpublish events. Those events refresh the matching row
 * and the panel. Closing opens the scenario menu in scenario-editor mode and the map editor menu
 * otherwise.
 */
using MiroRix.UI;
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModManagerWindow : ProjectRomeWindow
{
    public Transform contents;
    public ToggleGroup toggleGrp;
    public TextMeshProUGUI emptyLbl;

    public GameObject loadingGrp;

    public RawImage thumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;

    public GameObject publishGrp;

    public ModBrowserLocalModPanelUI modLocalModPanelUI;

    [SoundGroup]
    public string deleteGameButtonSFX;

    /// <summary>
    /// Pooled rows currently shown. ClearMods returns them all to the pool and then empties this
    /// list, so it never keeps rows the pool has taken back.
    /// </summary>
    List<ModManagerRowUI> rows = new List<ModManagerRowUI>();
    /// <summary>
    /// Entries in the same order as the rows were built. Deleting a row does not remove its entry
    /// here, so the indexes given to the remaining rows still point at their own entries.
    /// </summary>
    List<ModEntry> modEntries = new List<ModEntry>();

    #region system

    protected override void Enable()
    {
        base.Enable();

        modLocalModPanelUI.onDeleteMod += ModLocalModPanelUIOnDelete;

        WorkshopManager.onModPublishComplete += WorkshopManagerOnModPublishComplete;
        WorkshopManager.onModUnpublishComplete += WorkshopManagerOnModUnpublishComplete;
    }

    protected override void Disable()
    {
        base.Disable();

        modLocalModPanelUI.onDeleteMod -= ModLocalModPanelUIOnDelete;

        WorkshopManager.onModPublishComplete -= WorkshopManagerOnModPublishComplete;
        WorkshopManager.onModUnpublishComplete -= WorkshopManagerOnModUnpublishComplete;
    }

    void ClearMods()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ModManagerRowUI>();
        rows.Clear();
    }

    void DrawMods()
    {
        // Refreshes user scenarios first, then rebuilds every row from scratch rather than
        // updating the existing ones.
        ResourceSingleton<ScenarioManager>.Instance.RefreshScenarios(ScenarioGame.Type.User);

        ClearMods();

        List<ModEntry> activeMods = ResourceSingleton<ModManager>.Instance.GetMods();
        modEntries.Clear();

        // Sorts in descending order because mod2 is compared to mod1. A mod updated yesterday
        // therefore sorts ahead of one updated last week.
        activeMods.Sort((mod1, mod2) =>
        {
            return mod2.lastUpdatedDateTime.CompareTo(mod1.lastUpdatedDateTime);
        });

        foreach (var mod in activeMods)
        {
            modEntries.Add(mod);

            // On Steam, a mod whose nonzero workshop id is not in the workshop manager's published
            // set has its id set to 0 on the entry, so it is then treated as unpublished.
            if (ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam &&
                mod.workshopPublishedFileId != 0
                && !ResourceSingleton<WorkshopManager>.Instance.publishedFieldHash.Contains(new Steamworks.PublishedFileId_t(mod.workshopPublishedFileId)))
            {
                Debug.Log("#CLEARUP# - should remove!!:" + mod.id);
                mod.workshopPublishedFileId = 0;
            }
        }

        // The empty label shows only when there are no mods. It is decided before any row is
        // built.
        emptyLbl.gameObject.SetActive(activeMods.Count == 0);

        int index = 0;
        foreach (var mod in activeMods)
        {
            ModManagerRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModManagerRowUI>();
            // The index passed here is the mod's position in modEntries, and the row sends it back
            // through onSelect.
            rowUI.Init(index, mod);
            rowUI.onSelect += ScenarioButton_onClick;
            rowUI.Activate(contents, true);
            rowUI.toggle.group = toggleGrp;
            // Moving each new row to the end keeps the on-screen order the same as the sort order,
            // even when the row comes from a reused pool object.
            rowUI.transform.SetAsLastSibling();

            rows.Add(rowUI);

            index++;
        }

        // The detail panel stays hidden until a row is selected, and the loading group is hidden
        // once the rows exist.
        modLocalModPanelUI.gameObject.SetActive(false);

        loadingGrp.gameObject.SetActive(false);
    }

    #endregion

    #region events

    private void ScenarioButton_onClick(int index)
    {
        modLocalModPanelUI.gameObject.SetActive(true);
        // Looks up the entry by the row's build index, so this depends on modEntries being filled
        // in the same loop order as the rows.
        modLocalModPanelUI.Init(modEntries[index], ModBrowserWindow.TabType.ChooseActive);
    }

    public override void FinaliseDestroy()
    {
        ClearMods();

        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // Hides the empty label and the panel while the window opens. The publish group shows only
        // in Steam builds of the Dev build type.
        emptyLbl.gameObject.SetActive(false);
        modLocalModPanelUI.gameObject.SetActive(false);
        publishGrp.SetActive(ResourceSingleton<ProjectRomeSettings>.Instance.platformType == ProjectRomeSettings.PlatformType.Steam 
            && ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.Dev);
        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        // Rows are drawn only once opening has completed, not during ProcessOpen.
        DrawMods();

        base.OnOpenComplete();
    }

    void DoClose()
    {
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
        {
            WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
            return;
        }

        WindowManager.instance.OpenWindow<MapEditorMenuWindow>();
    }
    void ModLocalModPanelUIOnDelete(ModEntry modEntry)
    {
        Debug.Log("ScenarioPanel_onDelete - doomedScenarioGame:" + modEntry);

        MasterAudio.PlaySoundAndForget(deleteGameButtonSFX);

        // Walks backwards from Count-1 (the test i-- > 0 decrements before the body) so RemoveAt
        // is safe. It matches by reference and stops at the first match.
        for (int i = rows.Count; i-- > 0;)
        {
            ModManagerRowUI rowUI = rows[i];
            if (rowUI.modEntry == modEntry)
            {
                modLocalModPanelUI.gameObject.SetActive(false);

                // Returns the row to the pool and drops it from rows, and hides the panel that was
                // showing the deleted mod.
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rowUI);
                rows.RemoveAt(i);
                break;
            }
        }
    }
    protected override void OnRightClick()
    {
        DoClose();
    }

    void WorkshopManagerOnModPublishComplete(ModEntry modEntry, ulong publishedId, Steamworks.EResult result, bool arg4)
    {
        foreach (var rowUI in rows)
        {
            // Matches on the mod id rather than the entry reference, and only the first row with
            // that id is updated.
            if (rowUI.modEntry.id.Equals(modEntry.id))
            {
                rowUI.UpdateScenarioGame(modEntry);
                break;
            }
        }

        // Re-initialises the panel with the event's entry whether or not the panel is currently
        // shown.
        modLocalModPanelUI.Init(modEntry, ModBrowserWindow.TabType.ChooseActive);
    }

    void WorkshopManagerOnModUnpublishComplete(ModEntry modEntry, ulong publishedId, Steamworks.EResult result)
    {
        foreach (var rowUI in rows)
        {
            if (rowUI.modEntry.id.Equals(modEntry.id))
            {
                rowUI.UpdateScenarioGame(modEntry);
                break;
            }
        }

        modLocalModPanelUI.Init(modEntry, ModBrowserWindow.TabType.ChooseActive);
    }

    void WorkshopManager_onSceneriosUpdated()
    {
        DrawMods();
    }

    public void ClickClose()
    {
        DoClose();
    }

    #endregion
}
