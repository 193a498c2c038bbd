/*
 * Draws the marker that floats over a flag: its name plus one pooled icon per transport rule.
 * Clicking the marker selects the flag, or copies or pastes its rules. Init fixes the anchor and
 * name. Activate subscribes to the flag's rule-change and destroy events and registers with
 * GameUI; Deactivate undoes both and returns every icon to the pool. Expand and Contract switch
 * the name label, pointer colour and isExpanded, then rebuild through Redraw, which asks the
 * static GetOverlays for a fresh icon set, sorts it and parents it under iconHolderTfm.
 */
using System;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldFlagOverlayHolderUI : InWorldOverlayUI, IPointerDownHandler
{
    /// <summary>
    /// The name group's anchored position sits at y 76 when icons are present, above the icon row,
    /// and drops to y 40 when there are none. Redraw picks one after every rebuild.
    /// </summary>
    private static Vector2 nameGrpTfmWithIconsPos = new Vector2(30, 76);
    private static Vector2 nameGrpTfmWithoutIconsPos = new Vector2(30, 40);

    public Transform iconHolderTfm;
    public GameObject iconHolderBackgroundGrp;
    public GameObject nameGrp;
    public RectTransform nameGrpTfm;
    public TextMeshProUGUI nameLbl;

    public Image pointerImg;
    public Color pointerDefaultCol;
    public Color pointerFullCol;
    
    private Flag flag;
    /// <summary>
    /// Chooses the FULL or NONE filter passed to GetOverlays, and guards Expand and Contract so
    /// that each rebuilds only on a real change of state.
    /// </summary>
    private bool isExpanded;

    /// <summary>
    /// Pooled rule icons currently shown. The list is created in Init, so Init must run before
    /// Activate, Expand, Contract or Redraw.
    /// </summary>
    public List<InWorldEntityOverlayBaseUI> icons { get; private set; }

    /// <summary>
    /// While true, Contract returns early, so the marker stays open until ToggleForceExpand(false).
    /// Deactivate resets it.
    /// </summary>
    public bool isForceExpand { get; private set; }

    public enum FilterMode
    {
        NONE,
        FULL,
        FLAG_ROW
    }
    
    [Flags]
    public enum RefreshTypes
    {
        NONE = 1 << 0,
        _ALL = 1 << 1,
        RULES = 1 << 2,
    }
    
    public virtual void Init(Flag flag, EntityRender entityRender)
    {
        icons = new List<InWorldEntityOverlayBaseUI>();
            
        this.flag = flag;

        // The anchor is taken once here, and this class adds no per-update positioning, so the
        // marker does not follow the render afterwards.
        SetPosition(entityRender.GetInWorldOverlayPosition());

        nameLbl.text = flag.GetName();
        nameGrp.SetActive(false);
    }

    public override void Activate()
    {
        flag.onTransportRulesUpdated += Flag_onTransportRulesUpdated;

        flag.onDestroyed += Flag_onDestroyed;
        
        GameUI.instance.AddActiveInWorldOverlay(this);
        
        base.Activate();
    }
    
    public override void Deactivate()
    {
        // Both handlers are removed while flag is still set, before it is cleared below.
        flag.onTransportRulesUpdated -= Flag_onTransportRulesUpdated;

        flag.onDestroyed -= Flag_onDestroyed;

        if (icons != null)
        {
            for (int i = icons.Count - 1; i >= 0; --i)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);    
            }
            icons.Clear();
        }
        
        flag = null;

        isForceExpand = false;
        
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        
        base.Deactivate();
    }

    /// <summary>
    /// Returns the icons and hides the marker; the event handlers stay attached until Deactivate.
    /// </summary>
    private void Flag_onDestroyed(Entity obj)
    {
        Clear();
        Hide();
    }

    private void Flag_onTransportRulesUpdated(Flag obj)
    {
        Redraw(RefreshTypes.RULES);
    }
    
    private void Show()
    {
        GameUI.instance.AddActiveInWorldOverlay(this);
        
        gameObject.SetActive(true);
    }
    
    private void Hide()
    {
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Passing false clears the flag before contracting, because Contract returns early while it is
    /// set.
    /// </summary>
    public void ToggleForceExpand(bool isForceExpand)
    {
        this.isForceExpand = isForceExpand;

        if (isForceExpand)
        {
            Expand();
        }
        else
        {
            Contract();
        }
    }

    public void Expand()
    {
        // A marker with rule icons is usually already visible. Only an empty or hidden marker needs
        // showing here, unless a forced expand asks for it.
        if (icons.Count == 0 || isForceExpand || gameObject.activeSelf == false)
        {
            Show();
        }

        nameGrp.SetActive(true);
        pointerImg.color = pointerFullCol;
        // Only a change from contracted triggers a rebuild, so calling Expand twice redraws once.
        if(isExpanded == false)
        {
            isExpanded = true;
            Redraw(RefreshTypes._ALL);
        }
    }
    
    public void Contract()
    {
        if (isForceExpand)
        {
            return;
        }
        
        // A contracted marker with no icons has nothing to show, so it is hidden; one with rule
        // icons stays visible.
        if (icons.Count == 0)
        {
            Hide();
        }

        nameGrp.SetActive(false);
        pointerImg.color = pointerDefaultCol;
        if(isExpanded)
        {
            isExpanded = false;
            Redraw(RefreshTypes._ALL);
        }
    }
    
    private void Clear()
    {
        for(int i = icons.Count - 1; i >= 0; --i)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);    
        }
        icons.Clear();
    }

    public void Redraw(RefreshTypes refreshTypes)
    {
        // Old icons go back to the pool before GetOverlays takes new ones, so each redraw returns
        // what the last one took.
        Clear();

        nameLbl.text = flag.GetName();

        icons.Clear();
        GetOverlays(icons, flag, refreshTypes, isExpanded ? FilterMode.FULL : FilterMode.NONE);

        // Sorts by descending priority: rule kinds with 100, 98 and 99 come out 100, 99, 98.
        // Full-blacklist icons lead and storage-only whitelist icons trail.
        icons.Sort((o1, o2) => o2.priority.CompareTo(o1.priority));
        
        int count = icons.Count;
        for(int i = 0; i < count; ++i)
        {
            icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.WORLD);
            icons[i].Activate(iconHolderTfm, true);
        }

        nameGrpTfm.anchoredPosition = count > 0 ? nameGrpTfmWithIconsPos : nameGrpTfmWithoutIconsPos;
    }
    
    private static InWorldEntityOverlayBaseUI AddTransportRuleOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Flag flag, ItemID itemTypeId, TransportRuleType transportRuleType, int priority) where T : InWorldFlagOverlayTransportRuleUI
    {
        var inWorldController = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();

        inWorldController.Init(flag, priority, itemTypeId, transportRuleType);
        return inWorldController;            
    }

    /// <summary>
    /// Appends one pooled icon per item in each of the flag's four rule lists, but only when the
    /// local player owns the flag; otherwise nothing is added. Priority encodes the rule kind, from
    /// 100 down to 97. For example, two banned-full items and one allowed-full item give three
    /// icons with priorities 100, 100 and 98. The list is only appended to, and the caller must
    /// return the icons to the pool.
    /// </summary>
    public static void GetOverlays(List<InWorldEntityOverlayBaseUI> matchList, Flag flag, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
    {
        if (flag.ownerData.owner.IsMe())
        {   
            foreach (var itemTypeId in flag.bannedFullItemTypeIds)
            {
                matchList.Add(AddTransportRuleOverlay<InWorldFlagOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, flag, itemTypeId, TransportRuleType.BLACKLIST_FULL, 100));
            }
            
            foreach (var itemTypeId in flag.bannedExceptStorageItemTypeIds)
            {
                matchList.Add(AddTransportRuleOverlay<InWorldFlagOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, flag, itemTypeId, TransportRuleType.BLACKLIST_EXCEPTSTORAGE, 99));
            }
        
            // The allowed lists are skipped when null.
            if (flag.allowedFullItemTypeIds != null)
            {
                foreach (var itemTypeId in flag.allowedFullItemTypeIds)
                {
                    matchList.Add(AddTransportRuleOverlay<InWorldFlagOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, flag, itemTypeId, TransportRuleType.WHITELIST_FULL, 98));
                }
            }

            if (flag.allowedOnlyStorageItemTypeIds != null)
            {
                foreach (var itemTypeId in flag.allowedOnlyStorageItemTypeIds)
                {
                    matchList.Add(AddTransportRuleOverlay<InWorldFlagOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, flag, itemTypeId, TransportRuleType.WHITELIST_ONLY_STORAGE, 97));
                }
            }
        }
    }
    
    protected bool ValidatePointerInteraction(PointerEventData eventData)
    {
        //don't want to work when in aiming modes
        return InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT;
    }

    protected bool ValidatePointerClick(PointerEventData eventData)
    {
        return eventData.button == PointerEventData.InputButton.Left;
    }

    /// <summary>
    /// Only left clicks in select mode count. With the copy hotkey held, the flag's rules go to the
    /// player's clipboard; with the paste hotkey held, the clipboard is applied; otherwise the flag
    /// is selected.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (ValidatePointerInteraction(eventData) == false)
        {
            return;
        }

        if (ValidatePointerClick(eventData) == false)
        {
            return;
        }
    
        // Copy is checked first, so it wins when both hotkeys are held, and it works on any flag,
        // owned or not.
        if(Input.GetKey(HotKeys.hotkeyDict[HotKeyID.SelectionCopySettings]))
        {
            // All four sets are emptied first so the clipboard holds only this flag's rules; a
            // null list leaves its set empty.
            Player.me.clipboardBlacklistItemTypeIdHash.Clear();
            Player.me.clipboardBlacklistExcStorageItemTypeIdHash.Clear();
            Player.me.clipboardWhitelistItemTypeIdHash.Clear();
            Player.me.clipboardWhitelistStorageOnlyItemTypeIdHash.Clear();
            if (flag.bannedFullItemTypeIds != null)
            {
                foreach (ItemID itemTypeId in flag.bannedFullItemTypeIds)
                {
                    Player.me.clipboardBlacklistItemTypeIdHash.Add(itemTypeId);
                }
            }

            if (flag.bannedExceptStorageItemTypeIds != null)
            {
                foreach (ItemID itemTypeId in flag.bannedExceptStorageItemTypeIds)
                {
                    Player.me.clipboardBlacklistExcStorageItemTypeIdHash.Add(itemTypeId);
                }
            }

            if (flag.allowedFullItemTypeIds != null)
            {
                foreach (ItemID itemTypeId in flag.allowedFullItemTypeIds)
                {
                    Player.me.clipboardWhitelistItemTypeIdHash.Add(itemTypeId);
                }
            }

            if (flag.allowedOnlyStorageItemTypeIds != null)
            {
                foreach (ItemID itemTypeId in flag.allowedOnlyStorageItemTypeIds)
                {
                    Player.me.clipboardWhitelistStorageOnlyItemTypeIdHash.Add(itemTypeId);
                }
            }
            MasterAudio.PlaySoundAndForget(AudioManager.instance.copySettingsSFX);
        }
        else if(Input.GetKey(HotKeys.hotkeyDict[HotKeyID.SelectionPasteSettings]))
        {
            // Paste is limited to the owner and goes through a recorded user command rather than
            // editing the flag here.
            if (flag.ownerData.owner.IsMe())
            {
                Game.instance.RecordUserCommand(new ChangeFlagSettingsUserCommand(flag, Player.me.clipboardBlacklistItemTypeIdHash, Player.me.clipboardBlacklistExcStorageItemTypeIdHash, Player.me.clipboardWhitelistItemTypeIdHash, Player.me.clipboardWhitelistStorageOnlyItemTypeIdHash), Player.me);
                MasterAudio.PlaySoundAndForget(AudioManager.instance.pasteSettingsSFX);
            }
        }
        else
        {
            GameUI.instance.SelectEntity(flag, EntityInfo2PanelUI.Section._AUTO);
        }
    }
}
