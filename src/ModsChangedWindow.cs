/*
 * Shows one row for each non-core mod instance passed in, lets the user resubscribe to the
 * workshop mods the rows flag, and then continue or cancel. CheckResubscribes rebuilds the
 * resubscribe id list and the warning flag from every row. It runs after each redraw and whenever
 * a row's resubscribe choice changes. Workshop subscribe and unsubscribe events trigger a full
 * redraw. Continue and cancel each set a close function and then close the window. Continuing
 * while any row has an error first asks for confirmation.
 */
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModsChangedWindow : ProjectRomeWindow
{
    public class Params : WindowParams
    {
        /// <summary>
        /// Mod instances to list. If the params or this list are null, nothing is drawn.
        /// </summary>
        public List<ModInstance> modInstances;
    }

    public Transform contents;

    public Button resubscribeBtn;

    public GameObject continueWarningImg;

    List<ModsChangedRowUI> rowUIs = new List<ModsChangedRowUI>();
    /// <summary>
    /// Rebuilt from scratch on every CheckResubscribes call, so it only holds ids from rows that
    /// currently need resubscribing.
    /// </summary>
    List<ulong> resubscribeWorkshopIds = new List<ulong>();
    bool hasWarning;

    Params param;

    void ClearModChanges()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ModsChangedRowUI>();
        rowUIs.Clear();
    }

    void DrawModChanges()
    {
        ClearModChanges();
        // Rows are cleared before this null check. With no instances the list stays empty and
        // CheckResubscribes is skipped, so the buttons keep their last state.
        if (param?.modInstances == null) return;

        foreach(var modInstance in param.modInstances)
        {
            // Core mods never get a row.
            if (ModEntry.GetTypeFromScenarioDataUniqueId(modInstance.id) == ModEntry.Type.Core) continue;

            ModsChangedRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ModsChangedRowUI>();
            rowUI.Init(modInstance);
            rowUI.onResubscribeChanged += RowUIOnonResubscribeChanged;
            rowUI.Activate(contents, true);

            rowUIs.Add(rowUI);
        }

        CheckResubscribes();
    }

    void RowUIOnonResubscribeChanged()
    {
        CheckResubscribes();
    }

    void CheckResubscribes()
    {
        hasWarning = false;
        resubscribeWorkshopIds.Clear();
        foreach(var row in rowUIs)
        {
            if (row.needsResubscribe)
            {
                ulong workshopId;
                // Only rows whose id part parses as a ulong add a workshop id. A row that fails to
                // parse can still set the warning below.
                if (ulong.TryParse(ModEntry.GetIdFromScenarioDataUniqueId(row.modInstance.id), out workshopId))
                {
                    resubscribeWorkshopIds.Add(workshopId);
                }
            }

            if (row.hasError)
            {
                hasWarning = true;
            }
        }

        // The resubscribe button shows only when at least one id parsed, and the warning image
        // shows when any row has an error.
        resubscribeBtn.gameObject.SetActive(resubscribeWorkshopIds.Count > 0);
        continueWarningImg.gameObject.SetActive(hasWarning);
    }


    #region system

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        // The as cast gives null for any other params type, and DrawModChanges then draws nothing.
        param = parameters as Params;
        DrawModChanges();
        return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        ClearModChanges();
        base.FinaliseDestroy();
    }

    #endregion

    #region events

    protected override void Enable()
    {
        WorkshopManager.onSubscribeEvent += WorkshopManagerOnonSubscribeEvent;
        // Both events use the same handler, which ignores the id and redraws everything.
        WorkshopManager.onUnsubscribeEvent += WorkshopManagerOnonSubscribeEvent;
        base.Enable();
    }

    protected override void Disable()
    {
        WorkshopManager.onSubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
        WorkshopManager.onUnsubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
        base.Disable();
    }

    void WorkshopManagerOnonSubscribeEvent(ulong id)
    {
        DrawModChanges();
    }

    void RefreshMods()
    {
        ResourceSingleton<ModManager>.Instance.RefreshMods();
        DrawModChanges();
    }

    void DoCancel()
    {
        // The quit to the main menu runs as this window's close function, after CloseSelf.
        SetCloseFunc(() =>
        {
            CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
        });
        CloseSelf();
    }

    void DoContinue()
    {
        if (hasWarning)
        {
            // The alert's yes action goes to DoContinue2, so confirming skips the warning check.
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams() { message = LocalizationManager.GetTranslation("ModsChangedContinueWarning"), yesAction = DoContinue2 });
        }
        else
        {
            DoContinue2();
        }
        
    }

    void DoContinue2()
    {
        SetCloseFunc(() =>
        {
            // With a last-loaded save, the save is reloaded with the bypass flag set first.
            // Without one, it returns to the main menu.
            SaveGameFile saveGameFile = CoreManager.instance.lastLoadSaveGameFile;
            Debug.LogFormat("Game.instance.saveGameFile: {0}", saveGameFile);
            if (saveGameFile != null)
            {
                CoreManager.instance.injectIsBypassingModVerification = true;
                CoreManager.instance.QuitGame(saveGameFile, false);
            }
            else
            {
                CoreManager.instance.QuitGame(UnloadingGameWindow.Mode.ReturnToMainMenu);
            }

        });
        CloseSelf();
    }

    void DoResubscribe()
    {
        // Passes a copy of the ids so that a later CheckResubscribes clearing the list does not
        // change what the overlay receives. The rows are redrawn when the overlay closes.
        WindowManager.instance.OpenWindowOverlay<ResubscribingModsWindow>(new ResubscribingModsWindow.Params()
        {
            closeFunc = DrawModChanges,
            workshopIds = new List<ulong>(resubscribeWorkshopIds)
        });
    }

    #endregion


    #region input

    public void ClickCancel()
    {
        DoCancel();
    }

    public void ClickResubscribe()
    {
        DoResubscribe();
    }

    public void ClickContinue()
    {
        DoContinue();
    }

    public void ClickRefresh()
    {
        RefreshMods();
    }


    #endregion
}
