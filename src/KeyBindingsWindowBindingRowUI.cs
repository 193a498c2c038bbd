/**
 * 
 *  ProjectRomePublic
 *  KeyBindingsWindowBindingRowUI.cs
 *  
 */

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;

/**
 * KeyBindingsWindowBindingRowUI.cs
 */
public class KeyBindingsWindowBindingRowUI : AssetPoolItem
{
    public HotKeyID hotKeyId
    {
        get;
        private set;
    }

    public Button       resetBtn;
    public GameObject   editGrp;
    public GameObject   editingGrp;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;
    public TextMeshProUGUI hotkeyLbl;
    public GameObject   mainBackgroundGrp;
    [FormerlySerializedAs("mainDuplicateGrp")]
    public GameObject   duplicateBackgroundGrp;

    /// <summary>
    /// True between ClickEdit and EndEdit; while it is true, Update listens for the next key press.
    /// </summary>
    private bool        isEditing;

    private KeyBindingsWindow parentWindow;

    public void Init(KeyBindingsWindow parentWindow, HotKeyID hotKeyId)
    {
        this.parentWindow = parentWindow;
        this.hotKeyId = hotKeyId;

        titleLbl.text = Lexicon.GetName(hotKeyId);

        editGrp.SetActive(true);
        editingGrp.SetActive(false);
    }
    public override void Deactivate()
    {
        // Leaves edit mode first, so a pooled row never comes back still waiting for a key.
        EndEdit();

        parentWindow = null;

        base.Deactivate();
    }

    /// <summary>
    /// Reads this row's key from the window's working dictionary, which must contain hotKeyId. The
    /// reset button appears only when HotKeys.IsCustomised reports that key, and isDup swaps in the
    /// duplicate background.
    /// </summary>
    public void RefreshHotKey(Dictionary<HotKeyID, KeyCode> tempHotKeyDict, bool isDup)
    {
        hotkeyLbl.text = tempHotKeyDict[hotKeyId].ToString();

        resetBtn.gameObject.SetActive(HotKeys.IsCustomised(hotKeyId, tempHotKeyDict[hotKeyId]));

        mainBackgroundGrp.SetActive(!isDup);
        duplicateBackgroundGrp.SetActive(isDup);
    }

    private void DoEdit()
    {
        isEditing = true;
        editGrp.SetActive(false);
        editingGrp.SetActive(true);
    }
    public void ForceEndEdit()
    {
        EndEdit();
    }
    private void EndEdit()
    {
        // Returns early when not editing, so repeated calls only take effect once.
        if (!isEditing)
        {
            return;
        }

        isEditing = false;
        editGrp.SetActive(true);
        editingGrp.SetActive(false);
    }
    private void TryRegisterNewKey(KeyCode keyCode)
    {
        // Keys rejected by HotKeys.IsValidKeyCode are ignored, and the row stays in edit mode.
        if (!HotKeys.IsValidKeyCode(keyCode))
        {
            return;
        }

        parentWindow.UpdateHotKey(this, keyCode);

        EndEdit();
    }

    private void DoReset()
    {
        // Sends the default key for this hotkey through the same parent call as a newly pressed
        // key; edit mode is not touched.
        parentWindow.UpdateHotKey(this, HotKeys.defaultHotkeys[hotKeyId]);
    }
    private void Update()
    {
        if (isEditing && Input.anyKeyDown)
        {
            // Escape cancels editing without changing the binding.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                EndEdit();
                return;
            }

            // The first key code in enum order that went down this frame is tried, and the loop
            // stops after it even if that key was invalid.
            foreach (KeyCode keyCode in EnumUtil.GetValues<KeyCode>())
            {
                if (Input.GetKeyDown(keyCode))
                {
                    TryRegisterNewKey(keyCode);
                    break;
                }
            }
        }
    }
    public void ClickEdit()
    {
        DoEdit();
        // The parent is told only after this row has entered edit mode.
        parentWindow.OnDoEdit(this);
    }
    public void ClickReset()
    {
        DoReset();
    }

} // class KeyBindingsWindowBindingRowUI
