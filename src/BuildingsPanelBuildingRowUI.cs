/*
 * Shows one building as a list row with its icon, its name, one status group chosen by what data
 * the building has, and a strip of overlay icons. Init picks the group, subscribes to the
 * building's change events and draws everything once. Each event rebuilds only the icon strip; the
 * status group is redrawn when the owner calls Refresh. Deactivate must undo every subscription
 * made in Init before the building reference is cleared, because the row is pooled and reused for
 * other buildings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingsPanelBuildingRowUI : AssetPoolItem {
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public Transform iconHolderTfm;

    // Production
    public GameObject productivityGrp;
    public Image productionFill1Img;
    public Image productionFill2Img;
    public TextMeshProUGUI productionRateLbl;

    // Military
    [Header("Hit Points")]
    public GameObject hitPointGrp;
    public Image hitPointFillImg;
    public Image hitPointFillNegImg;
    public Image hitPointIconImg;
    public Color hitPointIconFullCol;
    public Color hitPointIconSomeDamageCol;
    public Color hitPointIconLotsDamageCol;

    // Research
    [Header("Research")]
    public GameObject researchGrp;
    public Image researchIconImg;
    public Image researchIdleImg;
    public Image researchProgressImg;
    public Image researchProgressInsideImg;
    public Image researchProgressNegImg;

    // Trade
    [Header("Space Port")]
    public GameObject spacePortGrp;
    public Image spacePortProgressImg;
    public Image spacePortWaitingIconImg;
    public Image spacePortArrivingIconImg;
    public Image spacePortTradingIconImg;
    public Image spacePortDepartingIconImg;

    /// <summary>
    /// Set by Init and cleared by Deactivate. Refresh, RefreshIcons and ClickGoTo read it without a
    /// null check, so they only work while the row is initialised.
    /// </summary>
    Building building;

    /// <summary>
    /// Overlays currently taken from the pool for this row; ClearIcons returns them.
    /// </summary>
    List<InWorldEntityOverlayBaseUI> icons = new List<InWorldEntityOverlayBaseUI>();


    public void Init(Building building) {
        this.building = building;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(building);
        titleLbl.text = building.GetName();

        // All groups are hidden first so a reused row keeps nothing from its previous building. At
        // most one group is then turned on: production wins over military, military over trade,
        // and trade over research.
        productivityGrp.SetActive(false);
        hitPointGrp.SetActive(false);
        spacePortGrp.SetActive(false);
        researchGrp.SetActive(false);

        if (building.productionData != null) {
            productivityGrp.SetActive(true);
        }
        else if (building.IsAttackingMilitaryBuilding()) {
            hitPointGrp.SetActive(true);
        }
        else if (building.tradeTerminalData != null) {
            spacePortGrp.SetActive(true);
        }
        else if (building.techResearchData != null) {
            researchGrp.SetActive(true);
        }

        // Optional sub-data objects are subscribed to only when present. Deactivate repeats the
        // same null checks to unsubscribe, so any subscription added here needs a matching removal
        // there.
        if (building.constructionData != null) {
            building.constructionData.onStateChanged += ConstructionData_onStateChanged;
        }

        if (building.productionData != null) {
            building.productionData.onProductionStateUpdated += ProductionData_onProductionStateUpdated;
        }

        building.onItemDemandAdded += Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded += Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved += Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved += Building_onItemCategoryDemandRemoved;

        if (building.priorityLayersData != null) {
            building.priorityLayersData.onChangeLayers += PriorityLayersData_onChangeLayers;
        }

        building.onFlagAdded += Building_onFlagAdded;
        building.onFlagRemoved += Building_onFlagRemoved;

        if (building.structuresData != null) {
            building.structuresData.onStructuresChanged += StructuresData_onStructuresChanged;
        }

        // Refresh fills the status group and RefreshIcons fills the overlay strip; both are needed
        // for the first draw.
        Refresh();
        RefreshIcons();
    }

    public override void Deactivate() {
        if (building.constructionData != null) {
            building.constructionData.onStateChanged -= ConstructionData_onStateChanged;
        }

        if (building.productionData != null) {
            building.productionData.onProductionStateUpdated -= ProductionData_onProductionStateUpdated;
        }

        building.onItemDemandAdded -= Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded -= Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved -= Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved -= Building_onItemCategoryDemandRemoved;

        if (building.priorityLayersData != null) {
            building.priorityLayersData.onChangeLayers -= PriorityLayersData_onChangeLayers;
        }

        building.onFlagAdded -= Building_onFlagAdded;
        building.onFlagRemoved -= Building_onFlagRemoved;

        if (building.structuresData != null) {
            building.structuresData.onStructuresChanged -= StructuresData_onStructuresChanged;
        }

        // Icons go back to the pool before the building reference is dropped.
        ClearIcons();

        building = null;

        base.Deactivate();
    }

    /// <summary>
    /// Each event handler below ignores its arguments and rebuilds the whole icon strip instead of
    /// patching it.
    /// </summary>
    void ConstructionData_onStateChanged(bool obj) {
        RefreshIcons();
    }

    void ProductionData_onProductionStateUpdated(bool obj) {
        RefreshIcons();
    }

    void Building_onItemDemandAdded(ItemDemand obj) {
        RefreshIcons();
    }

    void Building_onItemCategoryDemandAdded(ItemCategoryDemand obj) {
        RefreshIcons();
    }

    void Building_onItemDemandRemoved(ItemDemand obj) {
        RefreshIcons();
    }

    void Building_onItemCategoryDemandRemoved(ItemCategoryDemand obj) {
        RefreshIcons();
    }

    void PriorityLayersData_onChangeLayers() {
        RefreshIcons();
    }

    void Building_onFlagAdded(Flag arg1, Building arg2) {
        RefreshIcons();
    }

    void Building_onFlagRemoved(Flag arg1, Building arg2) {
        RefreshIcons();
    }

    void StructuresData_onStructuresChanged() {
        RefreshIcons();
    }

    /// <summary>
    /// Returns each overlay to the pool, walking the list backwards, then empties it so a later
    /// call has nothing left to reset.
    /// </summary>
    void ClearIcons() {
        int count = icons.Count;

        while (count-- > 0) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[count]);
        }

        icons.Clear();
    }

    /// <summary>
    /// Rebuilds from scratch. It clears the strip, asks the overlay holder for every overlay type
    /// on this building with no filter, then shows the non-military overlays in UI mode under
    /// iconHolderTfm.
    /// </summary>
    void RefreshIcons() {
        ClearIcons();

        InWorldEntityOverlayHolderUI.GetOverlays(icons, building, InWorldEntityOverlayHolderUI.RefreshTypes._ALL , InWorldEntityOverlayHolderUI.FilterMode.NONE);

        foreach (InWorldEntityOverlayBaseUI entityOverlay in icons) {
            // Military overlays are fetched as part of _ALL but returned to the pool straight
            // away, since the hit-point bar already shows that state. They are then removed from
            // the icons list, so ClearIcons does not reset them again on the next rebuild.
            if (entityOverlay is InWorldEntityOverlayMilitaryUI) {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem(entityOverlay);
            }
            else {
                entityOverlay.SetMode(InWorldEntityOverlayBaseUI.Mode.UI);
                entityOverlay.Activate(iconHolderTfm, true);
            }
        }

        // This runs after the loop because removing items from icons while foreach enumerates it
        // would throw.
        icons.RemoveAll(entityOverlay => entityOverlay is InWorldEntityOverlayMilitaryUI);
    }

    /// <summary>
    /// Updates only the group for the first true case, checked in the order production, attacking
    /// military, research, trade. A building with none of these leaves every group untouched.
    /// </summary>
    public void Refresh() {
        if (building.productionData != null) {
            float productionRate = building.productionData.GetMainProductionRate();

            // The rate shows one decimal, so 2.34 reads "2.3". Both fill images are full unless
            // the building is idle, in which case both are empty.
            productionRateLbl.text = productionRate.ToString("0.0");

            productionFill2Img.fillAmount = productionFill1Img.fillAmount = building.IsIdle() ? 0 : 1;
        }
        else if (building.IsAttackingMilitaryBuilding()) {
            // The fill and its negative always add up to 1, so a factor of 0.7 gives 0.7 and 0.3.
            float hitPointsFactor = building.militaryData.GetHitPointsFactor();

            hitPointFillImg.fillAmount = hitPointsFactor;
            hitPointFillNegImg.fillAmount = 1 - hitPointsFactor;

            // Colour bands for the icon: below 0.3 (say 0.25) means heavy damage, 0.3 up to just
            // under 1 (say 0.8) means some damage, and 1 or more means full health.
            if (hitPointsFactor < 0.3f) {
                hitPointIconImg.color = hitPointIconLotsDamageCol;
            }
            else if (hitPointsFactor < 1f) {
                hitPointIconImg.color = hitPointIconSomeDamageCol;
            }
            else {
                hitPointIconImg.color = hitPointIconFullCol;
            }
        }
        else if (building.techResearchData != null) {
            BuildingTechResearchProject activeProject = building.techResearchData.GetActiveResearchProject();

            // With an active project the row shows its tech icon and progress, so 0.4 fills 0.4
            // and leaves 0.6 on the negative image. With no project it shows the idle image, zero
            // progress and a full negative fill.
            if (activeProject != null) {
                researchIdleImg.gameObject.SetActive(false);
                researchIconImg.gameObject.SetActive(true);

                researchIconImg.sprite = IconManager.instance.GetSpriteIcon(activeProject.techId);
                researchProgressImg.fillAmount = researchProgressInsideImg.fillAmount = activeProject.GetProgress();
                researchProgressNegImg.fillAmount = 1 - activeProject.GetProgress();
            }
            else {
                researchIdleImg.gameObject.SetActive(true);
                researchIconImg.gameObject.SetActive(false);

                researchProgressImg.fillAmount = researchProgressInsideImg.fillAmount = 0;
                researchProgressNegImg.fillAmount = 1;
            }
        }
        else if (building.tradeTerminalData != null) {
            spacePortProgressImg.fillAmount = building.tradeTerminalData.GetProgress();

            // Exactly one ship-state icon shows for each of the four listed states; any other
            // state shows none.
            spacePortWaitingIconImg.gameObject.SetActive(building.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.WAITING_FOR_SHIP);
            spacePortArrivingIconImg.gameObject.SetActive(building.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDING);
            spacePortTradingIconImg.gameObject.SetActive(building.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_LANDED);
            spacePortDepartingIconImg.gameObject.SetActive(building.tradeTerminalData.shipState == BuildingTradeTerminalData.ShipState.SHIP_DEPARTING);
        }
    }

    public void ClickGoTo() {
        // Centres the camera on the ground location of the building's main base layer, then
        // selects the building in the entity info panel with the section chosen automatically.
        CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(building.occupierData.mainBaseLayer, -1), 0.35f);

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section._AUTO);
    }
}
