/*
 * Full overlay for one building: a name label over a row of every status icon that applies to it.
 * Init must come before Activate, because Init stores the building, positions the overlay from the
 * entity render and builds the first set of icons, and Activate reads the building. Activate
 * subscribes to the building's demand, state, needs, military and worker-sleeping events, and
 * every handler just calls Redraw. Redraw returns all current icons to the pool and rebuilds them
 * from InWorldEntityOverlayHolderUI in FULL filter mode, sorted by descending priority and shown
 * in world mode. Show and Hide add or remove the overlay in GameUI's active list as they toggle
 * it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InWorldEntityOverlayFullUI : InWorldOverlayUI
{
    public Transform iconHolderTfm;
    public GameObject nameGrp;
    public TextMeshProUGUI nameLbl;

    Building building;
    bool isExpanded;
    List<InWorldEntityOverlayBaseUI> icons = new();

    public virtual void Init(Building building, EntityRender entityRender)
    {
        this.building = building;
        SetPosition(entityRender.GetInWorldOverlayPosition());
        nameLbl.text = building.GetName();

        // The name group starts hidden on every Init, although its label text is still set.
        nameGrp.SetActive(false);
        Redraw();
    }

    public override void Activate()
    {
        building.onStateUpdated += Building_onStateUpdated;

        // Deactivate repeats these null checks, so each conditional handler is removed from the
        // same object it was added to, as long as these data fields do not change in between.
        if (building.activeNeedsData != null) building.activeNeedsData.onSatisfactionChanged += ActiveNeedsData_onSatisfactionChanged;

        building.onItemDemandAdded += Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded += Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved += Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved += Building_onItemCategoryDemandRemoved;

        if (building.militaryData != null)
        {
            building.militaryData.onBuildingsInRangeChanged += MilitaryData_onBuildingsInRangeChanged;
            building.militaryData.onLoadingStateChanged += MilitaryData_onReloadStateChanged;
            building.militaryData.onRepairStateChanged += MilitaryData_onRepairStateChanged;
        }

        if (building.productionData != null)
        {
            // The sleeping event is on the building itself but is only hooked for buildings with
            // production data.
            building.onWorkerSleepingStateChanged += Building_onWorkerSleepingStateChanged;
        }

        base.Activate();
    }

    public override void Deactivate()
    {
        building.onStateUpdated -= Building_onStateUpdated;

        if (building.activeNeedsData != null) building.activeNeedsData.onSatisfactionChanged -= ActiveNeedsData_onSatisfactionChanged;

        building.onItemDemandAdded -= Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded -= Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved -= Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved -= Building_onItemCategoryDemandRemoved;

        if (building.militaryData != null)
        {
            building.militaryData.onBuildingsInRangeChanged -= MilitaryData_onBuildingsInRangeChanged;
            building.militaryData.onLoadingStateChanged -= MilitaryData_onReloadStateChanged;
            building.militaryData.onRepairStateChanged -= MilitaryData_onRepairStateChanged;
        }

        if (building.productionData != null)
        {
            building.onWorkerSleepingStateChanged -= Building_onWorkerSleepingStateChanged;
        }

        // Cleared only after unsubscribing, since every step above dereferences the building.
        building = null;

        // Returns each icon to the pool, then empties the list so no stale references remain for
        // the next use.
        for (int i = icons.Count; i-- > 0;)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
        }
        icons.Clear();
        base.Deactivate();
    }

    private void Building_onItemDemandAdded(ItemDemand obj)
    {
        Redraw();
    }

    private void Building_onItemCategoryDemandAdded(ItemCategoryDemand obj)
    {
        Redraw();
    }

    private void Building_onItemDemandRemoved(ItemDemand obj)
    {
        Redraw();
    }

    private void Building_onItemCategoryDemandRemoved(ItemCategoryDemand obj)
    {
        Redraw();
    }

    private void ActiveNeedsData_onSatisfactionChanged(BuildingActiveNeedsData.SatisfactionState obj)
    {
        Redraw();
    }

    private void EnergyConsumptionData_onEnergySupplyStateChanged(EntityEnergyConsumptionData.SupplyState prevSupplyState, EntityEnergyConsumptionData.SupplyState newSupplyState)
    {
        Redraw();
    }

    private void Building_onStateUpdated(Building.State obj)
    {
        Redraw();
    }

    private void MilitaryData_onBuildingsInRangeChanged()
    {
        Redraw();
    }

    private void MilitaryData_onReloadStateChanged(bool obj)
    {
        Redraw();
    }

    private void MilitaryData_onRepairStateChanged(bool obj)
    {
        Redraw();
    }

    private void Building_onWorkerSleepingStateChanged(Unit arg1, bool arg2)
    {
        Redraw();
    }

    public void Show()
    {
        // Registered with GameUI before being made visible; Hide reverses both steps.
        GameUI.instance.AddActiveInWorldOverlay(this);
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        gameObject.SetActive(false);
    }

    void Clear()
    {
        for (int i = icons.Count; i-- > 0;)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
        }
        icons.Clear();
    }

    public void Redraw()
    {
        // Clearing first sends the previous icons back to the pool instead of stacking new ones
        // beside them; the name is read again in case it changed.
        Clear();
        nameLbl.text = building.GetName();
        InWorldEntityOverlayHolderUI.GetOverlays(icons, building, InWorldEntityOverlayHolderUI.RefreshTypes._ALL, InWorldEntityOverlayHolderUI.FilterMode.FULL);
        // Comparing o2 with o1 sorts in descending order: priorities 1, 5, 3 become 5, 3, 1.
        icons.Sort((InWorldEntityOverlayBaseUI o1, InWorldEntityOverlayBaseUI o2) => o2.priority.CompareTo(o1.priority));
        for (int i = icons.Count, j = 0; j < i; j++)
        {
            // Mode is set before Activate, because activation may already refresh the icon through
            // StartRefresh.
            icons[j].SetMode(InWorldEntityOverlayBaseUI.Mode.WORLD);
            icons[j].Activate(iconHolderTfm, true);
        }
    }
}
