/*
 * Shows a floating group of status icons and a name label above a building in the world, and keeps
 * them in step with the building's state. Init stores the building and places the overlay.
 * Activate then subscribes to the building's events, and each handler calls Redraw. Redraw returns
 * the current icons to the asset pool, asks the static GetOverlays to build a fresh list, sorts it
 * by priority and shows or hides the overlay. Pointer hover, entity rollover and force-expand
 * decide between the collapsed view and the expanded one, which adds more icons and the name.
 * Deactivate undoes Activate's subscriptions under the same conditions and then releases the icons
 * and the building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;

public class InWorldEntityOverlayHolderUI : InWorldOverlayUI, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    /// <summary>
    /// Bit flags naming which aspect of the building changed. Each event handler passes one to
    /// Redraw, and Expand and Contract pass _ALL. Whatever flag arrives, Redraw rebuilds the whole
    /// icon list from the building's current state, because GetOverlays does not branch on it.
    /// </summary>
    [Flags]
    public enum RefreshTypes
    {
        NONE = (1 << 0),

        _ALL = (1<<1),
        STATE = (1 << 2),
        DEMAND = (1 << 3),
        ENERGY = (1 << 4),
        MILITARY = (1 << 5),
        RESEARCH = (1 << 6),
        ACTIVE_NEEDS = (1 << 7),
        SLEEP = (1 << 8),
        FLAGS = (1 << 9),
        PRIORITY_LAYERS = (1 << 10),
        STRUCTURES = (1 << 11),
        STORAGE_RULES = (1 << 12),
        PRIORITISATION = (1 << 13),
        BOAT_CONSTRUCTION = (1 << 14),
        FORCE_EXPORT = (1 << 15),
        TRADE_TERMINAL_RULES = (1 << 16),
    }

    /// <summary>
    /// Sets how many optional icons GetOverlays adds. Redraw passes FULL while expanded and NONE
    /// otherwise. BUILDING_ROW adds only the sleeping-worker icon on top of NONE. RULES adds the
    /// transport-rule and import/export icons. FULL adds those too, plus the production, non-alert
    /// military, boat construction and research icons.
    /// </summary>
    public enum FilterMode
    {
        NONE,
        FULL,
        BUILDING_ROW,
        RULES,
    }

    /// <summary>
    /// Parent transform that every icon is activated under in Redraw.
    /// </summary>
    public Transform iconHolderTfm;
    /// <summary>
    /// Backdrop behind the icon row. Redraw turns it on only when two or more icons are present.
    /// </summary>
    public GameObject iconHolderBackgroundGrp;
    public GameObject nameGrp;
    public RectTransform nameGrpTfm;
    public TextMeshProUGUI nameLbl;
    /// <summary>
    /// Tinted with pointerFullCol by Expand and with pointerDefaultCol by Contract.
    /// </summary>
    public Image pointerImg;
    public Color pointerDefaultCol;
    public Color pointerFullCol;

    private static Dictionary<ItemID, ItemDisplayProps> itemDict = new Dictionary<ItemID, ItemDisplayProps>(ItemIDComparer.instance);
    /// <summary>
    /// Anchored positions for the name group. After each rebuild, Redraw picks y 76 when at least
    /// one icon exists and y 40 when there are none.
    /// </summary>
    private static Vector2 nameGrpTfmWithIconsPos = new Vector2(30, 76);
    private static Vector2 nameGrpTfmWithoutIconsPos = new Vector2(30, 40);

    /// <summary>
    /// Pooled icon instances currently on screen. The list is created in Init, filled only by
    /// Redraw, and emptied by Clear or Deactivate, which hand each instance back to the
    /// AssetPoolManager.
    /// </summary>
    public List<InWorldEntityOverlayBaseUI> icons { get; private set; }
    /// <summary>
    /// Set only by ToggleForceExpand and reset by Deactivate. While true, Contract does nothing and
    /// Expand also shows the overlay directly.
    /// </summary>
    public bool isForceExpand { get; private set; }

    private Building building;
    /// <summary>
    /// Whether the expanded view is active. It selects FilterMode.FULL in Redraw and keeps the
    /// overlay visible even when no icon is produced.
    /// </summary>
    private bool isExpanded;
    /// <summary>
    /// True while the pointer is over the overlay itself. Like isEntityRollOver, it makes Contract
    /// return early, so the expanded view stays while either hover is active.
    /// </summary>
    private bool isMouseOver;
    private bool isEntityRollOver;

    /// <summary>
    /// Must run before Activate, which reads the stored building. It starts an empty icon list,
    /// places the overlay at the render's overlay position, fills the name label and keeps the name
    /// hidden. No icons exist until the first Redraw.
    /// </summary>
    public virtual void Init(Building building, EntityRender entityRender)
    {
        icons = new List<InWorldEntityOverlayBaseUI>();
        this.building = building;

        SetPosition(entityRender.GetInWorldOverlayPosition());

        nameLbl.text = building.GetName();
        nameGrp.SetActive(false);
    }

    /// <summary>
    /// Hooks the handlers that trigger Redraw. Optional data blocks are touched only when they are
    /// non-null or when the building type implies them, and every condition here is repeated in
    /// Deactivate so each subscription can be removed there.
    /// </summary>
    public override void Activate()
    {
        building.onNameChanged += Building_onNameChanged;
        building.onStateUpdated += Building_onStateUpdated;
        building.onDestroyed += Building_onDestroyed;

        if (building.activeNeedsData != null)
        {
            building.activeNeedsData.onSatisfactionChanged += ActiveNeedsData_onSatisfactionChanged;
        }

        building.onItemDemandAdded += Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded += Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved += Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved += Building_onItemCategoryDemandRemoved;
        building.onItemDemandBaseUrgencyChanged += Building_onItemDemandBaseUrgencyChanged;

        building.onUpgraded += Building_onUpgraded;

        if (building.militaryData != null)
        {
            building.militaryData.onBuildingsInRangeChanged += MilitaryData_onBuildingsInRangeChanged;
            building.militaryData.onLoadingStateChanged += MilitaryData_onReloadStateChanged;
            building.militaryData.onRepairStateChanged += MilitaryData_onRepairStateChanged;
            building.militaryData.onHitPointsChanged += MilitaryData_onHitPointsChanged;
        }

        if (building.productionData != null)
        {
            // Worker and utility bot sleeping changes both go to the same handler, which redraws
            // for SLEEP.
            building.onWorkerSleepingStateChanged += Building_onWorkerSleepingStateChanged;
            building.onUtilityBotSleepingStateChanged += Building_onWorkerSleepingStateChanged;
            building.productionData.onTargetNaturalResourceChanged += ProductionData_onTargetNaturalResourceChanged;
            building.productionData.onProductionStateUpdated += ProductionDataOnonProductionStateUpdated;
        }

        building.onFlagAdded += Building_onFlagAdded;
        building.onFlagRemoved += Building_onFlagRemoved;

        if (CustomEnumExt.IsTreePlanter(building.typeId))
        {
            building.priorityLayersData.onChangeLayers += PriorityLayersData_onChangeLayers;
        }

        // At most one branch of this chain subscribes. The listed farm types listen for structure
        // changes, and the boatyard docks event is hooked only for buildings that are none of
        // those farm types and have dock data.
        if (CustomEnumExt.IsSheepFarm(building.typeId))
        {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        } else if (CustomEnumExt.IsCowFarm(building.typeId))
        {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        } else if (CustomEnumExt.IsWheatFarm(building.typeId)) {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        } else if (building.typeId == BuildingID.Orchard) {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        } else if (building.typeId == BuildingID.Cocoa_Farm) {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        } else if (building.typeId == BuildingID.Vegetable_Farm) {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        } else if (building.boatyardDocksData != null) {
            building.boatyardDocksData.onDockChangeState += InWorldEntityOverlayHolderUI_onChangeState;
        }

        // The rules data is read here without a null check, so storage, trade and allied trade
        // buildings must carry the matching data block when activated.
        if (CustomEnumExt.IsStorageBuilding(building.typeId))
        {
            building.temporaryStorageData.onRulesChanged += TemporaryStorageData_onRulesChanged;
        }

        if (CustomEnumExt.IsTradeBuilding(building.typeId))
        {
            building.tradeTerminalData.onPurchaseOrdersChanged += TradeTerminalDataOnonPurchaseOrdersChanged;
            building.tradeTerminalData.onSellingRulesChanged += TradeTerminalDataOnonSellingRulesChanged;
        }

        if (CustomEnumExt.IsAlliedTradeBuilding(building.typeId))
        {
            building.alliedTradeTerminalData.onWithdrawalOrdersChanged += AlliedTradeTerminalDataOnonWithdrawalOrdersChanged;
            building.alliedTradeTerminalData.onContributionRulesChanged += AlliedTradeTerminalDataOnonContributionRulesChanged;
        }

        building.onPrioritisationChanged += Building_onPrioritisationChanged;
        building.onForceExportChanged += Building_onForceExportChanged;

        base.Activate();
    }

    /// <summary>
    /// Mirrors Activate condition by condition. The checks read the building's state at this
    /// moment, so they remove exactly what Activate added only if that state still matches. After
    /// unhooking, it returns the icons to the pool, drops the building and clears force-expand, so
    /// Init must run again before a later Activate.
    /// </summary>
    public override void Deactivate()
    {
        building.onNameChanged -= Building_onNameChanged;
        building.onStateUpdated -= Building_onStateUpdated;
        building.onDestroyed -= Building_onDestroyed;

        if (building.activeNeedsData != null)
        {
            building.activeNeedsData.onSatisfactionChanged -= ActiveNeedsData_onSatisfactionChanged;
        }

        building.onItemDemandAdded -= Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded -= Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved -= Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved -= Building_onItemCategoryDemandRemoved;
        building.onItemDemandBaseUrgencyChanged -= Building_onItemDemandBaseUrgencyChanged;

        building.onUpgraded -= Building_onUpgraded;

        if (building.militaryData != null)
        {
            building.militaryData.onBuildingsInRangeChanged -= MilitaryData_onBuildingsInRangeChanged;
            building.militaryData.onLoadingStateChanged -= MilitaryData_onReloadStateChanged;
            building.militaryData.onRepairStateChanged -= MilitaryData_onRepairStateChanged;
            building.militaryData.onHitPointsChanged -= MilitaryData_onHitPointsChanged;
        }

        if (building.productionData != null)
        {
            building.onWorkerSleepingStateChanged -= Building_onWorkerSleepingStateChanged;
            building.onUtilityBotSleepingStateChanged -= Building_onWorkerSleepingStateChanged;
            building.productionData.onTargetNaturalResourceChanged -= ProductionData_onTargetNaturalResourceChanged;
            building.productionData.onProductionStateUpdated -= ProductionDataOnonProductionStateUpdated;
        }

        building.onFlagAdded -= Building_onFlagAdded;
        building.onFlagRemoved -= Building_onFlagRemoved;
        if (CustomEnumExt.IsTreePlanter(building.typeId))
        {
            building.priorityLayersData.onChangeLayers -= PriorityLayersData_onChangeLayers;
        }

        if (CustomEnumExt.IsSheepFarm(building.typeId))
        {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        } else if (CustomEnumExt.IsCowFarm(building.typeId))
        {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        } else if (CustomEnumExt.IsWheatFarm(building.typeId)) {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        } else if (building.typeId == BuildingID.Orchard) {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        } else if (building.typeId == BuildingID.Cocoa_Farm) {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        } else if (building.typeId == BuildingID.Vegetable_Farm) {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        } else if (building.boatyardDocksData != null) {
            building.boatyardDocksData.onDockChangeState -= InWorldEntityOverlayHolderUI_onChangeState;
        }

        if (CustomEnumExt.IsStorageBuilding(building.typeId))
        {
            building.temporaryStorageData.onRulesChanged -= TemporaryStorageData_onRulesChanged;
        }

        if (CustomEnumExt.IsTradeBuilding(building.typeId))
        {
            building.tradeTerminalData.onPurchaseOrdersChanged -= TradeTerminalDataOnonPurchaseOrdersChanged;
            building.tradeTerminalData.onSellingRulesChanged -= TradeTerminalDataOnonSellingRulesChanged;
        }
        if (CustomEnumExt.IsAlliedTradeBuilding(building.typeId))
        {
            building.alliedTradeTerminalData.onWithdrawalOrdersChanged -=
                AlliedTradeTerminalDataOnonWithdrawalOrdersChanged;
            building.alliedTradeTerminalData.onContributionRulesChanged -=
                AlliedTradeTerminalDataOnonContributionRulesChanged;
        }
            
        building.onPrioritisationChanged -= Building_onPrioritisationChanged;
        building.onForceExportChanged -= Building_onForceExportChanged;

        // icons is null if Init never ran. Each icon is handed back to the pool before the list is
        // emptied, the same as Clear does outside teardown.
        if (icons != null)
        {
            int i = icons.Count;
            while (i-- > 0)
            {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
            }
            icons.Clear();
        }
        building = null;
        isForceExpand = false;

        base.Deactivate();
    }

    /// <summary>
    /// Only the label changes. The name is not part of the icon list, so no Redraw is needed.
    /// </summary>
    private void Building_onNameChanged(Entity entity)
    {
        nameLbl.text = entity.GetName();
    }

    /// <summary>
    /// Returns all icons to the pool and removes the overlay from GameUI's active list. It leaves
    /// the event subscriptions in place; removing them is Deactivate's job.
    /// </summary>
    private void Building_onDestroyed(Entity obj)
    {
        Clear();
        Hide();
    }

    private void ProductionDataOnonProductionStateUpdated(bool obj)
    {
        Redraw(RefreshTypes.STATE);
    }

    private void ProductionData_onTargetNaturalResourceChanged(NaturalResourceID obj)
    {
        Redraw(RefreshTypes.STATE);
    }

    private void Building_onUpgraded(Building obj)
    {
        Redraw(RefreshTypes.STATE);
    }

    private void Building_onIdleChanged(bool isIdle)
    {
        Redraw(RefreshTypes.DEMAND);
    }

    /// <summary>
    /// Added or removed demands matter only when urgent, because GetOverlays makes demand icons
    /// only for URGENT item and category demands. Any other change skips the rebuild.
    /// </summary>
    private void Building_onItemDemandAdded(ItemDemand itemDemand)
    {
        if (itemDemand.urgency == ItemDemandUrgency.URGENT)
        {
            Redraw(RefreshTypes.DEMAND);
        }
    }

    private void Building_onItemCategoryDemandAdded(ItemCategoryDemand itemDemand)
    {
        if (itemDemand.urgency == ItemDemandUrgency.URGENT)
        {
            Redraw(RefreshTypes.DEMAND);
        }
    }

    private void Building_onItemDemandRemoved(ItemDemand itemDemand)
    {
        if (itemDemand.urgency == ItemDemandUrgency.URGENT)
        {
            Redraw(RefreshTypes.DEMAND);
        }
    }

    private void Building_onItemCategoryDemandRemoved(ItemCategoryDemand itemDemand)
    {
        if (itemDemand.urgency == ItemDemandUrgency.URGENT)
        {
            Redraw(RefreshTypes.DEMAND);
        }
    }

    /// <summary>
    /// Redraws on every base urgency change without checking the new value.
    /// </summary>
    private void Building_onItemDemandBaseUrgencyChanged(ItemDemandBase obj)
    {
        Redraw(RefreshTypes.DEMAND);
    }

    private void ActiveNeedsData_onSatisfactionChanged(BuildingActiveNeedsData.SatisfactionState obj)
    {
        Redraw(RefreshTypes.ACTIVE_NEEDS);
    }

    private void EnergyConsumptionData_onEnergySupplyStateChanged(EntityEnergyConsumptionData.SupplyState prevSupplyState, EntityEnergyConsumptionData.SupplyState newSupplyState)
    {
        Redraw(RefreshTypes.ENERGY);
    }

    private void Building_onStateUpdated(Building.State obj)
    {
        Redraw(RefreshTypes.STATE);
    }

    /// <summary>
    /// All four military events lead to the same MILITARY redraw, which rebuilds the alert, targets
    /// and repairing icons together.
    /// </summary>
    private void MilitaryData_onBuildingsInRangeChanged()
    {
        Redraw(RefreshTypes.MILITARY);
    }
    private void MilitaryData_onReloadStateChanged(bool obj)
    {
        Redraw(RefreshTypes.MILITARY);
    }
    private void MilitaryData_onRepairStateChanged(bool obj)
    {
        Redraw(RefreshTypes.MILITARY);
    }
    private void MilitaryData_onHitPointsChanged(bool obj)
    {
        Redraw(RefreshTypes.MILITARY);
    }

    private void Building_onWorkerSleepingStateChanged(Unit arg1, bool arg2)
    {
        Redraw(RefreshTypes.SLEEP);
    }

    private void Building_onFlagAdded(Flag arg1, Building arg2)
    {
        Redraw(RefreshTypes.FLAGS);
    }

    private void Building_onFlagRemoved(Flag arg1, Building arg2)
    {
        Redraw(RefreshTypes.FLAGS);
    }

    private void PriorityLayersData_onChangeLayers()
    {
        Redraw(RefreshTypes.PRIORITY_LAYERS);
    }

    private void StructuresData_onStructuresChanged()
    {
        Redraw(RefreshTypes.STRUCTURES);
    }

    private void TemporaryStorageData_onRulesChanged()
    {
        Redraw(RefreshTypes.STORAGE_RULES);
    }

    private void TradeTerminalDataOnonSellingRulesChanged(BuildingTradeTerminalSellingRule obj)
    {
        Redraw(RefreshTypes.TRADE_TERMINAL_RULES);
    }

    private void TradeTerminalDataOnonPurchaseOrdersChanged(BuildingTradeTerminalPurchaseOrder obj)
    {
        Redraw(RefreshTypes.TRADE_TERMINAL_RULES);
    }

    private void AlliedTradeTerminalDataOnonContributionRulesChanged(BuildingAlliedTradeTerminalContributionRule obj)
    {
        Redraw(RefreshTypes.TRADE_TERMINAL_RULES);
    }

    private void AlliedTradeTerminalDataOnonWithdrawalOrdersChanged(BuildingAlliedTradeTerminalWithdrawalOrder obj)
    {
        Redraw(RefreshTypes.TRADE_TERMINAL_RULES);
    }

    private void Building_onPrioritisationChanged(bool obj)
    {
        Redraw(RefreshTypes.PRIORITISATION);
    }

    private void Building_onForceExportChanged(bool obj)
    {
        Redraw(RefreshTypes.FORCE_EXPORT);
    }

    /// <summary>
    /// Raised by the boatyard docks. Activate hooks it only for buildings with dock data that are
    /// not one of the farm types.
    /// </summary>
    private void InWorldEntityOverlayHolderUI_onChangeState()
    {
        Redraw(RefreshTypes.BOAT_CONSTRUCTION);
    }

    /// <summary>
    /// Registers with GameUI and then activates the object; Hide reverses both steps. Redraw calls
    /// one of the two on every rebuild, so both run repeatedly.
    /// </summary>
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
    /// Turning force-expand off goes through Contract, which still keeps the expanded view while
    /// the pointer or an entity rollover is active.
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

    /// <summary>
    /// Applies the expanded look on every call but rebuilds only on the collapsed-to-expanded
    /// change. When force-expand is not set, visibility comes from that Redraw, which always shows
    /// an expanded overlay. If the overlay is already expanded, its visibility is left as it is.
    /// </summary>
    private void Expand()
    {
        if (isForceExpand)
        {
            Show();
        }

        nameGrp.SetActive(true);
        pointerImg.color = pointerFullCol;

        if (!isExpanded)
        {
            isExpanded = true;
            Redraw(RefreshTypes._ALL);
        }
    }

    /// <summary>
    /// Does nothing while any of the three reasons to stay expanded holds. Otherwise it collapses,
    /// rebuilds with FilterMode.NONE on the change, and hides when no icons remain. Redraw already
    /// hides in that case, so the final check covers a call where isExpanded was already false.
    /// </summary>
    private void Contract()
    {
        if (isMouseOver || isEntityRollOver)
        {
            return;
        }

        if (isForceExpand)
        {
            return;
        }

        nameGrp.SetActive(false);
        pointerImg.color = pointerDefaultCol;

        if (isExpanded)
        {
            isExpanded = false;
            Redraw(RefreshTypes._ALL);
        }

        if (icons.Count == 0)
        {
            Hide();
        }
    }

    /// <summary>
    /// Called when the building's world render is rolled over. Together with
    /// RemoveEntityRenderRollover, it drives hover expansion from the world object as well as from
    /// the overlay.
    /// </summary>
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

    /// <summary>
    /// Gives every icon back to the pool and empties the list. Redraw depends on this so stale
    /// icons never sit beside new ones.
    /// </summary>
    private void Clear()
    {
        int i = icons.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
        }
        icons.Clear();
    }

    /// <summary>
    /// Rebuilds from scratch in this order: clear, collect with the filter chosen by isExpanded,
    /// sort, activate each icon in world mode under iconHolderTfm, move the name group, then show
    /// or hide. A collapsed overlay with no icons is hidden. An expanded one stays visible even
    /// when empty, so its name can still show.
    /// </summary>
    public void Redraw(RefreshTypes refreshTypes)
    {
        Clear();

        GetOverlays(icons, building, refreshTypes, isExpanded ? FilterMode.FULL : FilterMode.NONE);
        // Sorts by descending priority. For icons of 60, 100 and 8, the order becomes 100, 60, 8.
        // Equal priorities, such as construction and import/export at 100, have no fixed order
        // between them, since List.Sort is not stable.
        icons.Sort((InWorldEntityOverlayBaseUI o1, InWorldEntityOverlayBaseUI o2) =>
        {
            return o2.priority.CompareTo(o1.priority);
        });
        int j = icons.Count;
        for (var i = 0; i < j; i++)
        {
            icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.WORLD);
            icons[i].Activate(iconHolderTfm, true);
        }

        nameGrpTfm.anchoredPosition = j > 0 ? nameGrpTfmWithIconsPos : nameGrpTfmWithoutIconsPos;

        if (icons.Count == 0 && !isExpanded)
        {
            Hide();
        }
        else
        {
            // The backdrop appears only with two or more icons. A single icon, or an expanded
            // overlay with none, has no backdrop.
            iconHolderBackgroundGrp.SetActive(icons.Count > 1);
            Show();
        }
    }

    /// <summary>
    /// Each helper takes an instance of T from the AssetPoolManager pool and initialises it for
    /// this building. The caller adds it to the list, and Redraw's Clear or Deactivate later
    /// returns it with ResetItem.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority, ItemDemand itemDemand)
        where T : InWorldEntityOverlayDemandUI
    {
        T ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority, itemDemand);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority, ItemCategoryDemand itemCategoryDemand) 
        where T : InWorldEntityOverlayDemandUI
    {
        T ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority, itemCategoryDemand);
        return ui;
    }

    /// <summary>
    /// Production icon for one item type. GetOverlays makes one of these for each item the building
    /// produces.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority, ItemID itemTypeId) 
        where T : InWorldEntityOverlayProductionUI
    {
        T ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority, itemTypeId);
        return ui;
    }

    /// <summary>
    /// Sleeping icon bound to the particular idle worker unit found by GetOverlays.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building,int priority, Unit unit) 
        where T : InWorldEntityOverlaySleepingUI
    {
        T ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority, unit);
        return ui;
    }

    /// <summary>
    /// The helpers that take only the building and a priority follow the same pool-then-Init
    /// pattern. The subclass named by T decides what the icon draws.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddNoPathToFlagOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayNoPathToFlagUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }
    private static InWorldEntityOverlayBaseUI AddProductionHaltedOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayProductionHaltedUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }
    private static InWorldEntityOverlayBaseUI AddProductionClearanceModeOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayClearanceModeUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoPriorityLayersOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayNoPriorityLayersUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoTreesOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoTreesUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    } 
    private static InWorldEntityOverlayBaseUI AddNoNaturalResourcesOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoNaturalResourcesUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoCowFieldsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoCowFieldsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoSheepFieldsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoSheepFieldsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoWheatFieldsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoWheatFieldsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoOrchardFieldsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoOrchardFieldsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoVegetableFarmFieldsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoVegetableFarmFieldsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoCocoaFarmFieldsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoCocoaFarmFieldsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoTargetBuildingsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoTargetBuildingsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoStorageRulesOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoStorageRulesUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddNoTradeRulesOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayNoTradeRulesUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddConstructionOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayConstructionUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddDeconstructionOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayDeconstructionUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddImportExportRulesOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayImportExportRulesUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddUpgradeOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayUpgradeUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddBoatConstructionOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayBoatConstructionUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddPrioritisedOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority) 
        where T : InWorldEntityOverlayPrioritisedUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddForceExportOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayForceExportUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddMilitaryOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayMilitaryUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddMilitaryTargetsOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayMilitaryTargetsUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddMilitaryReloadingOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayMilitaryReloadingUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddMilitaryRepairingOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, int priority)
        where T : InWorldEntityOverlayMilitaryRepairingUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority);
        return ui;
    }

    private static InWorldEntityOverlayBaseUI AddResidentNeedOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, BuildingActiveNeed activeNeed, ItemCategoryDemand demand, int priority)
        where T : InWorldEntityOverlayResidentNeedUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, activeNeed, demand, priority);
        return ui;
    }

    /// <summary>
    /// Research icon bound to the building's active project, which GetOverlays checks for null
    /// before calling.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddTechResearchOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, BuildingTechResearchProject techResearchProject, int priority)
        where T : InWorldEntityOverlayTechResearchUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, techResearchProject, priority);
        return ui;
    }

    /// <summary>
    /// The rule kind and direction are passed in, so one icon type can show any of the four
    /// whitelist or blacklist kinds for either incoming or outgoing items.
    /// </summary>
    private static InWorldEntityOverlayBaseUI AddTransportRuleOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Building building, 
        ItemID itemTypeId, TransportRuleType transportRuleType, TransportRuleDirection transportRuleDirection, int priority)
        where T : InWorldEntityOverlayTransportRuleUI
    {
        var ui = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
        ui.Init(building, priority, itemTypeId, transportRuleType, transportRuleDirection);
        return ui;
    }

    /// <summary>
    /// Appends icons for the building to matchList without clearing it first. Buildings owned by
    /// the local player go through the full set of checks. Any other owner, or no owner, gets at
    /// most a military icon. Priorities set Redraw's sort order, for example 100 for construction,
    /// deconstruction and import/export, 95 prioritised, 94 force export, 90 upgrade and no path to
    /// flag, down to 4 for research.
    /// </summary>
    public static void GetOverlays(List<InWorldEntityOverlayBaseUI> matchList, Building building, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
    {
        if (building.ownerData.owner != null && building.ownerData.owner.IsMe())
        {
            // A building being destroyed or already destroyed yields no icons at all, even when
            // expanded.
            if (building.state == Building.State.UNDER_DESTRUCTION_1 || building.state == Building.State.DESTRUCTION_COMPLETE)
            {
                return;
            }

            if (building.IsUnderConstruction())
            {
                matchList.Add(AddConstructionOverlay<InWorldEntityOverlayConstructionUI>(InWorldEntityOverlayBaseUI.Type.CONSTRUCTION, building, 100));
            }

            // Deconstruction takes over: when it is true, only the construction and deconstruction
            // icons can appear and every later check is skipped.
            if (building.IsUnderDeconstruction())
            {
                matchList.Add(AddDeconstructionOverlay<InWorldEntityOverlayDeconstructionUI>(InWorldEntityOverlayBaseUI.Type.DECONSTRUCTION, building, 100));
            }
            else
            {
                if (building.IsUpgrading())
                {
                    matchList.Add(AddUpgradeOverlay<InWorldEntityOverlayUpgradeUI>(InWorldEntityOverlayBaseUI.Type.UPGRADE, building, 90));
                }

                if (building.isPrioritised)
                {
                    matchList.Add(AddPrioritisedOverlay<InWorldEntityOverlayPrioritisedUI>(InWorldEntityOverlayBaseUI.Type.PRIORITISED, building, 95));
                }

                if (building.outgoingStorageData != null && building.outgoingStorageData.isForceExport)
                {
                    matchList.Add(AddForceExportOverlay<InWorldEntityOverlayForceExportUI>(InWorldEntityOverlayBaseUI.Type.FORCE_EXPORT, building, 94));
                }

                // Military status needs a finished building that can be attacked. On alert its
                // icon ranks 30; otherwise it appears only in FULL mode and ranks 7.
                if (building.militaryData != null && !building.IsUnderConstruction() && building.militaryData.GetInfo().canBeAttacked)
                {
                    bool hasMilitaryOverlay = building.militaryData.IsOnAlert();
                    if (hasMilitaryOverlay || filterMode == FilterMode.FULL)
                    {
                        matchList.Add(AddMilitaryOverlay<InWorldEntityOverlayMilitaryUI>(InWorldEntityOverlayBaseUI.Type.MILITARY, building, hasMilitaryOverlay ? 30 : 7));
                    }
                
                    if (building.militaryData.GetInfo().canAttack)
                    {
                        // Inside each if block below, the flag is true, so the targets icon always
                        // gets 29 and the repairing icon 27.
                        hasMilitaryOverlay = building.militaryData.allBuildingsInRange.Count > 0;
                        if (hasMilitaryOverlay)
                        {
                            matchList.Add(AddMilitaryTargetsOverlay<InWorldEntityOverlayMilitaryTargetsUI>(
                                InWorldEntityOverlayBaseUI.Type.MILITARY_RELOADING, building,
                                hasMilitaryOverlay ? 29 : 6));
                        }

                        hasMilitaryOverlay = building.militaryData.IsRepairing();
                        if (hasMilitaryOverlay)
                        {
                            matchList.Add(AddMilitaryRepairingOverlay<InWorldEntityOverlayMilitaryRepairingUI>(
                                InWorldEntityOverlayBaseUI.Type.MILITARY_REPAIRING, building,
                                hasMilitaryOverlay ? 27 : 4));
                        }
                    }
                }

                itemDict.Clear();

                // Only URGENT demands become icons, one per demand: item demands rank 60 and
                // category demands 50. Null entries are skipped.
                if (building.itemTypeDemandDict.Count > 0)
                {
                    foreach (var keyValuePair in building.itemTypeDemandDict)
                    {
                        foreach (var keyValuePair2 in keyValuePair.Value)
                        {
                            if (keyValuePair2.Value != null && keyValuePair2.Value.urgency == ItemDemandUrgency.URGENT)
                            {
                                matchList.Add(AddOverlay<InWorldEntityOverlayDemandUI>(InWorldEntityOverlayBaseUI.Type.DEMAND, building, 60, keyValuePair2.Value));
                            }
                        }
                    }
                }

                if (building.itemCategoryDemandDict.Count > 0)
                {
                    foreach (var keyValuePair in building.itemCategoryDemandDict)
                    {
                        if (keyValuePair.Value != null)
                        {
                            foreach (var keyValuePair2 in keyValuePair.Value)
                            {
                                if (keyValuePair2.Value != null && keyValuePair2.Value.urgency == ItemDemandUrgency.URGENT)
                                {
                                    matchList.Add(AddOverlay<InWorldEntityOverlayDemandUI>(InWorldEntityOverlayBaseUI.Type.DEMAND, building, 50, keyValuePair2.Value));
                                }
                            }
                        }
                    }
                }

                // hasProductionOverlay is set to false here. As a result, produced-item icons (8
                // each) come only in FULL mode, and the sleeping-worker icon (35) only in FULL or
                // BUILDING_ROW mode.
                if (building.productionData != null && !building.IsUnderConstruction())
                {
                    bool hasProductionOverlay = false;
                    if (hasProductionOverlay || filterMode == FilterMode.FULL)
                    {
                        // Shared scratch list from ReusableData. It is cleared before filling and
                        // read straight away, so its contents must not be kept past this loop.
                        var itemTypesProduced = ReusableData.tempItemTypeIds;
                        itemTypesProduced.Clear();
                        building.productionData.GetItemTypesProduced(itemTypesProduced);
                        int count = itemTypesProduced.Count;
                        for (int i = 0; i < count; i++)
                        {
                            matchList.Add(AddOverlay<InWorldEntityOverlayProductionUI>(InWorldEntityOverlayBaseUI.Type.PRODUCTION, building, hasProductionOverlay ? 40 : 8, itemTypesProduced[i]));
                        }
                    }

                    if (hasProductionOverlay || filterMode == FilterMode.FULL || filterMode == FilterMode.BUILDING_ROW)
                    {
                        Unit sleepingWorker = building.GetIdleWorkerUnit();
                        if (sleepingWorker != null)
                        {
                            matchList.Add(AddOverlay<InWorldEntityOverlaySleepingUI>(InWorldEntityOverlayBaseUI.Type.SLEEPING, building, 35, sleepingWorker));
                        }
                    }
                }

                // The halted (26) and clearance mode (28) icons are checked even during
                // construction, unlike the production icons above.
                if (building.productionData != null)
                {
                    if (!building.productionData.isEnabled)
                    {
                        matchList.Add(AddProductionHaltedOverlay<InWorldEntityOverlayProductionHaltedUI>(InWorldEntityOverlayBaseUI.Type.PRODUCTION_HALTED, building, 26));
                    }
                    if (building.productionData.isClearanceModeEnabled)
                    {
                        matchList.Add(AddProductionClearanceModeOverlay<InWorldEntityOverlayClearanceModeUI>(InWorldEntityOverlayBaseUI.Type.CLEARANCE_MODE, building, 28));
                    }
                }

                // A building with no flag normally gets the no-path icon at 90. The exceptions are
                // a forestry whose worker has arrived, a floating watchtower, an attacking
                // military building with a soldier and no demands, and a building with an incoming
                // building connection whose start building has bot creation data.
                if (building.flags.Count == 0)
                {
                    bool showNoPathToFlag = true;
                    if (building.typeId == BuildingID.Forestry && building.hasWorkerUnitArrived)
                    {
                        showNoPathToFlag = false;
                    } else if (building.typeId == BuildingID.Floating_Watchtower)
                    {
                        showNoPathToFlag = false;
                    } else if (building.IsAttackingMilitaryBuilding() && building.militaryData != null &&
                         building.militaryData.hasSoldierOccupied && building.GetAllDemandCount() == 0)
                    {
                        showNoPathToFlag = false;
                    }
                    else
                    {
                        foreach (var connection in building.incomingTransportConnections)
                        {
                            if (connection.type == TransportConnection.Type.BUILDING &&
                                (connection as BuildingConnection).startBuilding.botCreationData != null)
                            {
                                showNoPathToFlag = false;
                                break;
                            }
                        }
                    }

                    if (showNoPathToFlag)
                    {
                        matchList.Add(AddNoPathToFlagOverlay<InWorldEntityOverlayNoPathToFlagUI>(
                            InWorldEntityOverlayBaseUI.Type.NO_PATH_TO_FLAG, building, 90));
                    }
                }

                if (CustomEnumExt.IsTreePlanter(building.typeId) && building.priorityLayersData.GetLayers().Count == 0)
                {
                    matchList.Add(AddNoPriorityLayersOverlay<InWorldEntityOverlayNoPriorityLayersUI>(InWorldEntityOverlayBaseUI.Type.NO_PRIORITY_LAYERS, building, 89));
                }

                // Needs FULL mode and a working first dock. Only docks[0] is checked, so the dock
                // list must hold at least one entry.
                if (filterMode == FilterMode.FULL && building.boatyardDocksData != null && building.boatyardDocksData.docks[0].IsWorking())
                {
                    matchList.Add(AddBoatConstructionOverlay<InWorldEntityOverlayBoatConstructionUI>(InWorldEntityOverlayBaseUI.Type.BOAT_CONSTRUCTION, building, 88));
                }

                // The idle reason is read only after IsIdle, so a tree chopper or mine gets its
                // 89-priority icon only for the matching reason.
                if (CustomEnumExt.IsTreeChopper(building.typeId) && building.IsIdle() && building.GetReasonForIdleWorker().reasonType == BuildingIdleWorkerReason.ReasonType.LumberjackNoTrees)
                {
                    matchList.Add(AddNoTreesOverlay<InWorldEntityOverlayNoTreesUI>(InWorldEntityOverlayBaseUI.Type.NO_TREES, building, 89));
                }
                if (CustomEnumExt.IsMine(building.typeId) && building.IsIdle() && building.GetReasonForIdleWorker().reasonType == BuildingIdleWorkerReason.ReasonType.NoNaturalResources)
                {
                    matchList.Add(AddNoNaturalResourcesOverlay<InWorldEntityOverlayNoNaturalResourcesUI>(InWorldEntityOverlayBaseUI.Type.NO_NATURAL_RESOURCES, building, 89));
                }

                // At most one field warning is added, chosen by building type. Sheep farms use
                // isValid, cow farms warn at two structures or fewer, and wheat, orchard,
                // vegetable and cocoa farms warn only at zero. For example, a cow farm with 2
                // structures shows the warning and one with 3 does not.
                if (building.structuresData != null)
                {
                    if (CustomEnumExt.IsSheepFarm(building.typeId) && !building.structuresData.isValid)
                    {
                        matchList.Add(AddNoSheepFieldsOverlay<InWorldEntityOverlayNoSheepFieldsUI>(InWorldEntityOverlayBaseUI.Type.NO_SHEEP_FIELDS, building, 88));
                    } else if (CustomEnumExt.IsCowFarm(building.typeId) && building.structuresData.structures.Count <= 2)
                    {
                        matchList.Add(AddNoCowFieldsOverlay<InWorldEntityOverlayNoCowFieldsUI>(InWorldEntityOverlayBaseUI.Type.NO_COW_FIELDS, building, 88));
                    } else if (CustomEnumExt.IsWheatFarm(building.typeId) && building.structuresData.structures.Count == 0) {
                        matchList.Add(AddNoWheatFieldsOverlay<InWorldEntityOverlayNoWheatFieldsUI>(InWorldEntityOverlayBaseUI.Type.NO_WHEAT_FIELDS, building, 88));
                    } else if (building.typeId == BuildingID.Orchard && building.structuresData.structures.Count == 0) {
                        matchList.Add(AddNoOrchardFieldsOverlay<InWorldEntityOverlayNoOrchardFieldsUI>(InWorldEntityOverlayBaseUI.Type.NO_ORCHARD_FIELDS, building, 88));
                    } else if (building.typeId == BuildingID.Vegetable_Farm && building.structuresData.structures.Count == 0) {
                        matchList.Add(AddNoVegetableFarmFieldsOverlay<InWorldEntityOverlayNoVegetableFarmFieldsUI>(InWorldEntityOverlayBaseUI.Type.NO_VEGETABLE_FARM_FIELDS, building, 88));
                    } else if (building.typeId == BuildingID.Cocoa_Farm && building.structuresData.structures.Count == 0) {
                        matchList.Add(AddNoCocoaFarmFieldsOverlay<InWorldEntityOverlayNoCocoaFarmFieldsUI>(InWorldEntityOverlayBaseUI.Type.NO_COCOA_FARM_FIELDS, building, 88));
                    }
                }

                if (CustomEnumExt.IsChurch(building.typeId) && building.priorityEntitiesData.priorityEntities.Count == 0)
                {
                    matchList.Add(AddNoTargetBuildingsOverlay<InWorldEntityOverlayNoTargetBuildingsUI>(InWorldEntityOverlayBaseUI.Type.NO_TARGET_BUILDINGS, building, 88));
                }

                // Storage buildings warn until rules have ever been set. Trade buildings warn only
                // when selling rules, purchase orders and supply rules are all empty. Both skip
                // buildings under construction and rank 87.
                if (CustomEnumExt.IsStorageBuilding(building.typeId) && !building.temporaryStorageData.hasEverSetRules && !building.IsUnderConstruction())
                {
                    matchList.Add(AddNoStorageRulesOverlay<InWorldEntityOverlayNoStorageRulesUI>(InWorldEntityOverlayBaseUI.Type.NO_STORAGE_RULES, building, 87));
                }
                if (CustomEnumExt.IsTradeBuilding(building.typeId) && building.tradeTerminalData.sellingRules.Count == 0 && building.tradeTerminalData.purchaseOrders.Count == 0 && building.tradeTerminalData.supplyRules.Count == 0 && !building.IsUnderConstruction())
                {
                    matchList.Add(AddNoTradeRulesOverlay<InWorldEntityOverlayNoTradeRulesUI>(InWorldEntityOverlayBaseUI.Type.NO_STORAGE_RULES, building, 87));
                }

                if (building.techResearchData != null)
                {
                    // Research is shown only in FULL mode, at priority 4, and only while a project
                    // is active.
                    if (filterMode == FilterMode.FULL)
                    {
                        BuildingTechResearchProject activeResearchProject = building.techResearchData.GetActiveResearchProject();
                        if (activeResearchProject != null)
                        {
                            matchList.Add(AddTechResearchOverlay<InWorldEntityOverlayTechResearchUI>(
                                InWorldEntityOverlayBaseUI.Type.TECH_RESEARCH, building, activeResearchProject, 4));
                        }
                    }
                }

                // Each item in each rule set becomes its own icon: banned full 84, banned except
                // storage 83, allowed full 82, allowed only storage 81, outgoing first and then
                // incoming. The banned sets are read without null checks, while the allowed sets
                // are read only when present.
                if (filterMode == FilterMode.FULL || filterMode == FilterMode.RULES)
                {
                    if (building.IsTransportBuilding())
                    {
                        foreach (var itemId in building.outgoingBannedFullItemTypeIds)
                        {
                            matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                itemId, TransportRuleType.BLACKLIST_FULL, TransportRuleDirection.Outgoing, 84));
                        }
                        foreach (var itemId in building.outgoingBannedExceptStorageItemTypeIds)
                        {
                            matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                itemId, TransportRuleType.BLACKLIST_EXCEPTSTORAGE, TransportRuleDirection.Outgoing, 83));
                        }
                        if (building.outgoingAllowedFullItemTypeIds != null)
                        {
                            foreach (var itemId in building.outgoingAllowedFullItemTypeIds)
                            {
                                matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                    InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                    itemId, TransportRuleType.WHITELIST_FULL, TransportRuleDirection.Outgoing, 82));
                            }
                        }
                        if (building.outgoingAllowedOnlyStorageItemTypeIds != null)
                        {
                            foreach (var itemId in building.outgoingAllowedOnlyStorageItemTypeIds)
                            {
                                matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                    InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                    itemId, TransportRuleType.WHITELIST_ONLY_STORAGE, TransportRuleDirection.Outgoing, 81));
                            }
                        }
                            
                        foreach (var itemId in building.incomingBannedFullItemTypeIds)
                        {
                            matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                itemId, TransportRuleType.BLACKLIST_FULL, TransportRuleDirection.Incoming, 84));
                        }
                        foreach (var itemId in building.incomingBannedExceptStorageItemTypeIds)
                        {
                            matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                itemId, TransportRuleType.BLACKLIST_EXCEPTSTORAGE, TransportRuleDirection.Incoming, 83));
                        }
                        if (building.incomingAllowedFullItemTypeIds != null)
                        {
                            foreach (var itemId in building.incomingAllowedFullItemTypeIds)
                            {
                                matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                    InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                    itemId, TransportRuleType.WHITELIST_FULL, TransportRuleDirection.Incoming, 82));
                            }
                        }
                        if (building.incomingAllowedOnlyStorageItemTypeIds != null)
                        {
                            foreach (var itemId in building.incomingAllowedOnlyStorageItemTypeIds)
                            {
                                matchList.Add(AddTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(
                                    InWorldEntityOverlayBaseUI.Type.FLAG_TRANSPORT_RULES, building,
                                    itemId, TransportRuleType.WHITELIST_ONLY_STORAGE, TransportRuleDirection.Incoming, 81));
                            }
                        }
                    }
                        
                    // Adds at most one import/export icon, at 100. The first storage block with a
                    // linked import or export hash wins, checked in this order: construction
                    // incoming, temporary, incoming, outgoing.
                    if (building.constructionIncomingStorageData != null &&
                        building.constructionIncomingStorageData.importBuildingHash != null)
                    {
                        matchList.Add(AddImportExportRulesOverlay<InWorldEntityOverlayImportExportRulesUI>(
                            InWorldEntityOverlayBaseUI.Type.IMPORT_EXPORT_RULES, building, 100));
                    } else if (building.temporaryStorageData != null &&
                        (building.temporaryStorageData.importBuildingHash != null ||
                         building.temporaryStorageData.exportBuildingHash != null))
                    {
                        matchList.Add(AddImportExportRulesOverlay<InWorldEntityOverlayImportExportRulesUI>(
                            InWorldEntityOverlayBaseUI.Type.IMPORT_EXPORT_RULES, building, 100));
                    } 
                    else if (building.incomingStorageData != null && building.incomingStorageData.importBuildingHash != null)
                    {
                        matchList.Add(AddImportExportRulesOverlay<InWorldEntityOverlayImportExportRulesUI>(
                            InWorldEntityOverlayBaseUI.Type.IMPORT_EXPORT_RULES, building, 100));
                    } 
                    else if (building.outgoingStorageData != null && building.outgoingStorageData.exportBuildingHash != null)
                    {
                        matchList.Add(AddImportExportRulesOverlay<InWorldEntityOverlayImportExportRulesUI>(
                            InWorldEntityOverlayBaseUI.Type.IMPORT_EXPORT_RULES, building, 100));
                    }
                }
            }
        }
        else
        {
            // Buildings not owned by the local player, including those with no owner, show only
            // military status at 20. It appears when the building is on alert or in FULL mode, and
            // never once destruction is complete.
            if (building.militaryData != null && !building.IsUnderConstruction() && building.state != Building.State.DESTRUCTION_COMPLETE)
            {
                if (building.militaryData.IsOnAlert() || filterMode == FilterMode.FULL)
                {
                    matchList.Add(AddMilitaryOverlay<InWorldEntityOverlayMilitaryUI>(InWorldEntityOverlayBaseUI.Type.MILITARY, building, 20));
                }
            }
        }
    }

    /// <summary>
    /// Hovering only sets the flag and does not expand. The flag keeps Contract from collapsing
    /// while the pointer stays over the overlay.
    /// </summary>
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOver = true;
    }

    /// <summary>
    /// Leaving the overlay tries to collapse it. Contract still keeps it open if the entity is
    /// rolled over or force-expand is on.
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        isMouseOver = false;
        Contract();
    }

    /// <summary>
    /// Pointer actions are accepted only while the input manager is in SELECT mode; the event data
    /// itself is not consulted.
    /// </summary>
    protected bool ValidatePointerInteraction(PointerEventData eventData)
    {
        return InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT;
    }

    protected bool ValidatePointerClick(PointerEventData eventData)
    {
        return eventData.button == PointerEventData.InputButton.Left;
    }

    /// <summary>
    /// After the mode and left-button checks, the first held key in this order decides the action:
    /// upgrade, toggle prioritisation, copy settings, paste settings, Control to jump to the build
    /// menu, or, with none held, select the building. The branches that record a command or play
    /// their sound require the local player to own the building.
    /// </summary>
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

        if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.SelectionUpgrade]))
        {
            if (building.ownerData.owner.IsMe() && building.CanUpgrade())
            {
                // The upgrade is recorded as a user command for the local player, and the sound
                // plays only when that command is recorded.
                Game.instance.RecordUserCommand(new ChangeBuildingUpgradeUserCommand(building, true), Player.me);

                MasterAudio.PlaySoundAndForget(AudioManager.instance.upgradeSFX, 1f, null, 0,
                    null, null);
            }
        }
        else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.SelectionTogglePrioritisation]))
        {
            if (building.ownerData.owner.IsMe())
            {
                // Sends the inverse of the current isPrioritised value, so each click toggles it.
                // For example, a prioritised building is sent false.
                Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(building.uid, !building.isPrioritised), building.ownerData.owner);

                MasterAudio.PlaySoundAndForget(AudioManager.instance.togglePrioritiseSFX, 1f, null, 0,
                    null, null);
            }
        }
        else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.SelectionCopySettings]))
        {
            // Copy replaces the clipboard: both sets are cleared first, then filled with the uids
            // of the linked export and import buildings. It only reads the building and writes the
            // local player's clipboard, without recording a command.
            Player.me.clipboardExportBuildingUIdHash.Clear();
            Player.me.clipboardImportBuildingUIdHash.Clear();

            HashSet<Building> exportBuildings = building.GetExportBuildings();
            // Import buildings are looked up with the storage source when the building
            // has temporary storage, and with production otherwise.
            HashSet<Building> importBuildings = building.GetImportBuildings(building.temporaryStorageData != null ? ItemDemandBase.SourceType.Storage : ItemDemandBase.SourceType.Production);

            if (exportBuildings != null)
            {
                // The loop variable shadows the field, so this.building is used to leave the
                // clicked building itself out of the copied set.
                foreach (Building building in exportBuildings)
                {
                    if (building != this.building)
                    {
                        Player.me.clipboardExportBuildingUIdHash.Add(building.uid);
                    }
                }
            }

            if (importBuildings != null)
            {
                foreach (Building building in importBuildings)
                {
                    if (building != this.building)
                    {
                        Player.me.clipboardImportBuildingUIdHash.Add(building.uid);
                    }
                }
            }

            MasterAudio.PlaySoundAndForget(AudioManager.instance.copySettingsSFX, 1f, null, 0,
                null, null);
        }
        else if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.SelectionPasteSettings]))
        {
            if (building.ownerData.owner.IsMe())
            {
                // Passes the clipboard sets as they stand into a single settings command recorded
                // for the local player.
                Game.instance.RecordUserCommand(new ChangeBuildingSettingsUserCommand(building.uid,
                    Player.me.clipboardExportBuildingUIdHash,
                    Player.me.clipboardImportBuildingUIdHash,
                    Player.me.clipboardConstructionImportBuildingUIdHash), Player.me);

                MasterAudio.PlaySoundAndForget(AudioManager.instance.pasteSettingsSFX, 1f, null, 0,
                    null, null);
            }
        }
        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            // Control-click opens the construction panel at this building's type and age.
            GameUI.instance.constructionPanelUI.JumpToBuild(building.typeId, building.age);
        }
        else
        {
            // A plain click selects the building and lets the info panel choose its section.
            GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section._AUTO);
        }
    }
}
