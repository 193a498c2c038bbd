/*
 * A floating holder over a boat that shows its name and a row of pooled icon overlays, following
 * the entity render's overlay point on each update. Expand and Contract switch between a compact
 * and an expanded state in response to pointer hover, rollover of the boat's render, and a
 * force-expand toggle. Each real change of state rebuilds the row through Redraw: it returns the
 * old icons to the AssetPoolManager, collects new ones with GetOverlays, sorts them by priority
 * and activates them under iconHolderTfm. Init must run before Activate, because Activate
 * subscribes to the boat's onDestroyed event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldBoatOverlayHolderUI : InWorldOverlayUI, IPointerDownHandler
{
    public enum FilterMode { NONE, FULL, FLAG_ROW, RULES }

    [Flags]
    public enum RefreshTypes
    {
        /// <summary>
        /// NONE is a set bit (1), not zero, so it does not behave as an empty mask.
        /// </summary>
        NONE = 1 << 0,
        _ALL = 1 << 1,
        RULES = 1 << 2,
    }

    public Transform iconHolderTfm;
    public GameObject iconHolderBackgroundGrp;

    public GameObject nameGrp;
    public RectTransform nameGrpTfm;

    /// <summary>
    /// The name group sits higher (y 76) when there is an icon row under it and lower (y 40) when
    /// there is none.
    /// </summary>
    private static Vector2 nameGrpTfmWithIconsPos = new Vector2(30f, 76f);
    private static Vector2 nameGrpTfmWithoutIconsPos = new Vector2(30f, 40f);


    public TMPro.TextMeshProUGUI nameLbl;

    public Image pointerImg;
    public Color pointerDefaultCol;
    public Color pointerFullCol;


    private Boat boat;
    private EntityRender entityRender;
    /// <summary>
    /// Records whether the last Redraw used the FULL filter; Expand and Contract redraw only when
    /// this value flips.
    /// </summary>
    private bool isExpanded;
    /// <summary>
    /// isMouseOver and isEntityRollOver each keep Contract from collapsing the holder while set.
    /// </summary>
    private bool isMouseOver;

    private bool isEntityRollOver;
    public bool isForceExpand { get; private set; }
    public List<InWorldEntityOverlayBaseUI> icons { get; private set; }


    public virtual void Init(Boat boat, EntityRender entityRender)
    {
        // A new list is created on each Init; Deactivate and Clear return its contents to the
        // pool.
        this.icons = new List<InWorldEntityOverlayBaseUI>();

        this.boat = boat;
        this.entityRender = entityRender;

        // The position is set here so the holder is in place before the first CustomUpdate runs.
        SetPosition(entityRender.GetInWorldOverlayPosition()); // dirty ref

        nameLbl.text = boat.GetName();
        nameGrp.SetActive(false);
    }


    public override void Activate()
    {
        this.boat.onDestroyed += Flag_onDestroyed;

        GameUI.instance.AddActiveInWorldOverlay(this);
        base.Activate();
    }

    public override void Deactivate()
    {
        // The handler is removed before boat is set to null; doing it after would throw when
        // reading boat.
        this.boat.onDestroyed -= Flag_onDestroyed;

        if (icons != null)
        {
            // Each pooled icon goes back to the AssetPoolManager before the list is emptied, so
            // none is left checked out.
            for (int i = icons.Count - 1; i >= 0; --i)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldEntityOverlayBaseUI>(icons[i]);
            }
            icons.Clear();
        }

        this.boat = null;
        isForceExpand = false;
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        base.Deactivate();
    }

    /// <summary>
    /// When the boat is destroyed, its icons return to the pool and the holder is hidden. The event
    /// subscription stays until Deactivate.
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

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOver = true;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
        // Leaving the holder only asks to contract; Contract returns early while a rollover or
        // force-expand still holds it open.
        Contract();
    }

    public void AddEntityRenderRollover()
    {
        isEntityRollOver = true;
        Expand();
    }

    public void RemoveEntityRenderRollover()
    {
        isEntityRollOver = false;
        Contract();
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
    /// Turning force-expand off calls Contract, which still keeps the holder open if it is hovered
    /// or rolled over.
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
        // Show runs only when there are no icons or expansion is forced; otherwise visibility is
        // left unchanged.
        if (icons.Count == 0 || isForceExpand)
        {
            Show();
        }

        nameGrp.SetActive(true);
        pointerImg.color = pointerFullCol;

        // Because of this guard, repeated Expand calls redraw only once, on the
        // compact-to-expanded change.
        if (!isExpanded)
        {
            isExpanded = true;
            Redraw(RefreshTypes._ALL);
        }
    }

    public void Contract()
    {
        // Any one of hover, render rollover or force-expand keeps the holder expanded.
        if (isMouseOver)
        {
            return;
        }

        if (isEntityRollOver)
        {
            return;
        }

        if (isForceExpand)
        {
            return;
        }

        // Checked before the redraw below, so it uses the icon count from the compact or expanded
        // state being left.
        if (icons.Count == 0)
        {
            Hide();
        }

        nameGrp.SetActive(false);
        pointerImg.color = pointerDefaultCol;

        if (isExpanded)
        {
            isExpanded = false;
            Redraw(RefreshTypes._ALL);
        }
    }

    public override void CustomUpdate()
    {
        // The overlay point is read from the render on each update so the holder moves with the
        // boat; it is set before the base update runs.
        SetPosition(entityRender.GetInWorldOverlayPosition()); // dirty ref
        base.CustomUpdate();
    }

    private void Clear()
    {
        for (int i = icons.Count - 1; i >= 0; --i)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<InWorldEntityOverlayBaseUI>(icons[i]);
        }
        icons.Clear();
    }

    public void Redraw(RefreshTypes refreshTypes)
    {
        Clear();
        nameLbl.text = boat.GetName();

        icons.Clear();

        // The expanded state selects the FULL filter and the compact state selects NONE.
        FilterMode filterMode = isExpanded ? FilterMode.FULL : FilterMode.NONE;

        GetOverlays(icons, boat, refreshTypes, filterMode);

        // Sort by priority:
        icons.Sort((InWorldEntityOverlayBaseUI o1, InWorldEntityOverlayBaseUI o2) => { return o2.priority.CompareTo(o1.priority); });

        // Each icon is switched to world mode and parented under iconHolderTfm in sorted order.
        int count = icons.Count;
        for (int i = 0; i < count; i++)
        {
            icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.WORLD);
            icons[i].Activate(iconHolderTfm, true);
        }

        // The name group moves up only when at least one icon was added.
        nameGrpTfm.anchoredPosition = count > 0 ? nameGrpTfmWithIconsPos : nameGrpTfmWithoutIconsPos;

    }

    /// <summary>
    /// Each Add helper takes an element from the pool and initialises it. The element stays checked
    /// out until ResetItem returns it.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddTransportRuleOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Flag flag, ItemID itemTypeId, TransportRuleType transportRuleType, int priority) where T : InWorldFlagOverlayTransportRuleUI
    {
        var element = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        element.Init(flag, priority, itemTypeId, transportRuleType);
        return element;
    }

    private static InWorldEntityOverlayBaseUI AddProgressOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Boat boat, int priority) where T : InWorldBoatOverlayProgressUI
    {
        var element = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        element.Init(boat, priority);
        return element;
    }

    private static InWorldEntityOverlayBaseUI AddFishingBoatOverlay<T>(InWorldEntityOverlayBaseUI.Type type, FishingBoat boat, int priority) where T : InWorldEntityOverlayFishingBoatUI
    {
        var element = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        element.Init(boat, priority);
        return element;
    }

    private static InWorldEntityOverlayBaseUI AddBoatTransportRuleOverlay<T>(InWorldEntityOverlayBaseUI.Type type, TransportBoat boat, ItemID itemTypeId, TransportRuleType transportRuleType, int priority) where T : InWorldEntityOverlayTransportRuleUI
    {
        var element = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        element.Init(boat, priority, itemTypeId, transportRuleType, TransportRuleDirection._Unset);
        return element;
    }

    /// <summary>
    /// Only boats owned by the local player get an icon. A transport boat gets a progress overlay
    /// and a fishing boat gets a production overlay, both at priority 50; any other boat adds
    /// nothing.
    /// </summary>
    public static void GetOverlays(List<InWorldEntityOverlayBaseUI> matchList, Boat boat, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
    {
        if (boat is TransportBoat)
        {
            // Only interested in my own boats:
            if (boat.ownerData.owner.IsMe())
            {
                matchList.Add(AddProgressOverlay<InWorldBoatOverlayProgressUI>(InWorldEntityOverlayBaseUI.Type.BOAT_PROGRESS, boat, 50));
            }
        }
        else if (boat is FishingBoat)
        {
            if (boat.ownerData.owner.IsMe())
            {
                matchList.Add(AddFishingBoatOverlay<InWorldEntityOverlayFishingBoatUI>(InWorldEntityOverlayBaseUI.Type.FISHING_BOAT_PRODUCTION, boat as FishingBoat, 50));
            }
        }
    }

    public static void GetRuleOverlays(List<InWorldEntityOverlayBaseUI> matchList, TransportBoat boat, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
    {
        // Rules are listed only for the local player's boats when the filter is RULES.
        if (boat.ownerData.owner.IsMe() && filterMode == FilterMode.RULES)
        {
            // For each stop, one icon is added per item ID in each of four lists, at priorities
            // 100, 99, 98 and 97. After sorting, full blacklists come first, then storage
            // blacklists, full whitelists and storage-only whitelists.
            int count = boat.vehicleStops.Count;
            for (int i = 0; i < count; i++)
            {
                var vehicleStop = boat.vehicleStops[i];
                foreach (var entry in vehicleStop.bannedFullItemTypeIds)
                {
                    matchList.Add(AddBoatTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, boat, entry, TransportRuleType.BLACKLIST_FULL, 100));
                }
                foreach (var entry in vehicleStop.bannedExceptStorageItemTypeIds)
                {
                    matchList.Add(AddBoatTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, boat, entry, TransportRuleType.BLACKLIST_EXCEPTSTORAGE, 99));
                }
                // The two allowed lists can be null and are skipped when they are; the two banned
                // lists are iterated without a check.
                if (vehicleStop.allowedFullItemTypeIds != null)
                {
                    foreach (var entry in vehicleStop.allowedFullItemTypeIds)
                    {
                        matchList.Add(AddBoatTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, boat, entry, TransportRuleType.WHITELIST_FULL, 98));
                    }
                }
                if (vehicleStop.allowedOnlyStorageItemTypeIds != null)
                {
                    foreach (var entry in vehicleStop.allowedOnlyStorageItemTypeIds)
                    {
                        matchList.Add(AddBoatTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, boat, entry, TransportRuleType.WHITELIST_ONLY_STORAGE, 97));
                    }
                }
            }
        }
    }


    #region Input ==================================
    /// <summary>
    /// Pointer interaction counts only in SELECT input mode.
    /// </summary>
    protected bool ValidatePointerInteraction(PointerEventData eventData)
    {
        if (InputManager.instance.currentInputState.inputMode != InputManager.InputMode.SELECT)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only a left button press counts as a click.
    /// </summary>
    protected bool ValidatePointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return false;
        }
        return true;
    }


    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (!ValidatePointerInteraction(eventData))
        {
            return;
        }

        if (!ValidatePointerClick(eventData))
        {
            return;
        }

        // A valid click selects the boat and opens its FLAG_RULES section.
        GameUI.instance.SelectEntity(boat, EntityInfo2PanelUI.Section.FLAG_RULES);
    }
    #endregion
}
