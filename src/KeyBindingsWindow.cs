/*
 * Lets the player rebind the customisable hotkeys on a working copy and writes them to the live
 * table only on confirm. ProcessOpen copies the live bindings into tempHotKeyDict, then DrawRows
 * builds one pooled row per hotkey and a separator row per _SEP entry. Each edit from a row goes
 * through UpdateHotKey, which recomputes the key codes bound more than once, and then RefreshAll
 * updates every row and the confirm controls. DoConfirm copies the working copy into
 * HotKeys.hotkeyDict, notifies listeners and returns to the options window; the current user is
 * saved when the window is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using MiroRix.UI;
using System;
using I2.Loc;


public class KeyBindingsWindow : ProjectRomeWindow
{
    public Transform rowHolderTfm;

    List<KeyBindingsWindowBindingRowUI> rows = new List<KeyBindingsWindowBindingRowUI>();
    /// <summary>
    /// Working copy of the bindings. It is filled from the customisable ids with separators
    /// skipped, so HasChanged, IsDefault and DoConfirm walk exactly the editable set.
    /// </summary>
    public Dictionary<HotKeyID , KeyCode> tempHotKeyDict = new Dictionary<HotKeyID , KeyCode>(HotKeyIDComparer.instance);



    [Header("Confirm Group")]
    [SerializeField]
    private Button confirmBtn;
    [SerializeField]
    private GameObject confirmNoChangesGrp;

    [SerializeField]
    private GameObject confirmDuplicatesGrp;

    [SerializeField]
    private GameObject confirmValidChangesGrp;

    [SerializeField]
    private Button resetAllToDefaultBtn;

    /// <summary>
    /// Key codes that appear on two or more hotkeys in the working copy; while this set is
    /// non-empty the confirm button stays disabled.
    /// </summary>
    readonly HashSet<KeyCode> duplicateKeyCodeHash = new HashSet<KeyCode>(KeyCodeComparer.instance);
    /// <summary>
    /// Scratch set of the key codes already seen during one ProcessHotKeyDuplicates pass.
    /// </summary>
    readonly HashSet<KeyCode> tempUsedHotKeyHash = new HashSet<KeyCode>(KeyCodeComparer.instance);



    /// <summary>
    /// Discarding needs no undo, because the working copy is never written back unless DoConfirm
    /// runs; choosing yes simply opens the options window.
    /// </summary>
    void DoBack()
    {

        if (HasChanged())
        {
            //-- we have unsaved changes
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
            {
                message = LocalizationManager.GetTranslation("KeyBindings_CancelWarning"),
                yesAction = () =>
                {
                    //--Discard changes
                    WindowManager.instance.OpenWindow<OptionsWindow>();
                }
                });
                
        }
        else
        {
            WindowManager.instance.OpenWindow<OptionsWindow>();
        }

    }

    protected override void OnRightClick()
    {
        DoBack();
    }



    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        // This must run before DrawRows, which reads tempHotKeyDict[i] for every row and would
        // throw KeyNotFoundException on a missing id.
        foreach (HotKeyID i in HotKeys.customisableHotKeys)
        {
            if (i != HotKeyID._SEP) tempHotKeyDict[i] = HotKeys.hotkeyDict[i];
        }

        DrawRows();
        // At open the working copy equals the live table, so HasChanged is false: the no-changes
        // group shows and confirm is disabled.
        RefreshAll();

        return base.ProcessOpen(parameters);
    }



    public override void FinaliseDestroy()
    {
        // The save runs on every teardown, whether or not any changes were confirmed.
        ProjectRomeUser.me.Save();

        ClearRows();
        base.FinaliseDestroy();
    }
    /// <summary>
    /// Returns both separator and binding rows to the pool; the rows list only ever holds binding
    /// rows.
    /// </summary>
    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems <KeyBindingsWindowBindingSepRowUI> ();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems <KeyBindingsWindowBindingRowUI> ();
        rows.Clear();
    }

    void DrawRows()
    {
        // Clearing first stops a redraw from stacking a second set of rows under rowHolderTfm.
        ClearRows();

        foreach(HotKeyID i in HotKeys.customisableHotKeys)
        {
            if (i == HotKeyID._SEP)
            {
                // Separator rows are not added to rows, so RefreshAll and OnDoEdit never touch
                // them.
                ResourceSingleton<AssetPoolManager>.Instance.Get<KeyBindingsWindowBindingSepRowUI>().Activate(rowHolderTfm);
            }
            else
            {
                var row = ResourceSingleton<AssetPoolManager>.Instance.Get<KeyBindingsWindowBindingRowUI>();
                row.Init(this,i);
                row.RefreshHotKey(tempHotKeyDict, duplicateKeyCodeHash.Contains(tempHotKeyDict[i]));
                row.Activate(rowHolderTfm);
 
                rows.Add(row);
            }
        }


    }

    //-- hot key UI row raised new edit request. We must disable all other row edit action and just allow one
    public void OnDoEdit(KeyBindingsWindowBindingRowUI editingRowUI)
    {
        foreach(KeyBindingsWindowBindingRowUI i in rows)
        {
           // Ending the edit on every other row keeps at most one row in edit mode at a time.
           if (i != editingRowUI) i.ForceEndEdit();
        }
    }

    //-- hot key UI row updated hotkey
    public void UpdateHotKey(KeyBindingsWindowBindingRowUI editingRowUI, KeyCode keyCode)
    {
        Debug.Log("---UpdateHotKey() - editingRowUI.hotkeyId:" + editingRowUI + ", keyCode:" + keyCode);

        // Only the working copy changes here; the live bindings stay untouched until DoConfirm.
        tempHotKeyDict[editingRowUI.hotKeyId] = keyCode;
        ProcessHotKeyDuplicates();
        RefreshAll();
    }

    /// <summary>
    /// HashSet.Add returns false when the value is already present, so the second and later uses of
    /// a key code mark it. Example: A→Q, B→W, C→Q gives the duplicate set {Q}, and RefreshAll then
    /// flags both A and C, because the lookup is by key code.
    /// </summary>
    void ProcessHotKeyDuplicates()
    {
        duplicateKeyCodeHash.Clear();
        tempUsedHotKeyHash.Clear();

        foreach (KeyValuePair<HotKeyID , KeyCode> i in tempHotKeyDict)
        {
            if (tempUsedHotKeyHash.Add(i.Value) == false)
            {
                duplicateKeyCodeHash.Add(i.Value);
            }
        }

    }


    void RefreshAll()
    {
        foreach (KeyBindingsWindowBindingRowUI i in rows)
        {
            i.RefreshHotKey(tempHotKeyDict, duplicateKeyCodeHash.Contains(tempHotKeyDict[i.hotKeyId]));
        }

        Debug.Log("---duplicateKeyCodeHash:" + duplicateKeyCodeHash.PrintList());

        bool hasChanged = HasChanged();

        //-- enable confirm btn based if any real changes exist and count of key duplicates is 0
        confirmBtn.interactable = (hasChanged && duplicateKeyCodeHash.Count == 0);

        //-- set confirm text based groups
        confirmDuplicatesGrp.SetActive(false);
        confirmNoChangesGrp.SetActive(false);
        confirmValidChangesGrp.SetActive(false);

        Debug.Log("---hasChanged:"+hasChanged);

        



        // Changes with duplicates show the duplicates group, and valid changes show the valid
        // group. With no changes, only the no-changes group shows.
        if (hasChanged)
        {
            confirmDuplicatesGrp.SetActive(duplicateKeyCodeHash.Count > 0);
            confirmValidChangesGrp.SetActive(duplicateKeyCodeHash.Count == 0); //at the same time
        }
        else
        {
            confirmNoChangesGrp.SetActive(true);
        }


        // The reset button is enabled only when at least one binding differs from the defaults.
        resetAllToDefaultBtn.interactable = IsDefault() == false;

    }


    /// <summary>
    /// Returns true on the first working entry that differs from the live table.
    /// </summary>
    bool HasChanged()
    {
        foreach (KeyValuePair<HotKeyID, KeyCode> i in tempHotKeyDict)
        {
            if (HotKeys.hotkeyDict[i.Key] != i.Value) return true;
        }

        return false;
    }


    /// <summary>
    /// Returns false on the first working entry that differs from HotKeys.defaultHotkeys.
    /// </summary>
    bool IsDefault()
    {
        foreach (KeyValuePair<HotKeyID , KeyCode> i in tempHotKeyDict)
        {
           if (HotKeys.defaultHotkeys[i.Key] != i.Value) return false;
        }

        return true;
    }




    void DoConfirm ()
    {
        // DoConfirm does no checks itself; it relies on the confirm button being interactable only
        // when there are changes and no duplicates.
        foreach(KeyValuePair<HotKeyID , KeyCode> i in tempHotKeyDict)
        {
            HotKeys.hotkeyDict[i.Key] = i.Value;  
        }


        // Listeners are notified once, after every binding has been written.
        HotKeys.OnHotkeysChanged();

        // The live table now matches the working copy, so HasChanged is false and DoBack goes
        // straight to the options window without the warning.
        DoBack();
    }


    #region ButtonEvents
    public void ClickClose()
    {
        DoBack();
    }

    public void ClickConfirm()
    {
        DoConfirm();
    }

    public void ClickResetToDefaults()
    {

        // Only the working copy is reset; the player still has to confirm to apply the defaults.
        foreach (HotKeyID i in HotKeys.customisableHotKeys)
        {
            if (i != HotKeyID._SEP) tempHotKeyDict[i] = HotKeys.defaultHotkeys[i];
        }

        ProcessHotKeyDuplicates();
        RefreshAll();
    }
    #endregion
}
