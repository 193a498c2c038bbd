/*
 * Drives the harbour expedition panel. Before gathering starts, it shows the item costs needed to
 * gather provisions. Once gathering, it shows one progress row per provision, a percentage bar and
 * the ship assignment state. Init stores the harbour and builds every section; port and expedition
 * events rebuild the provision rows through RefreshInfo, while the periodic Refresh only updates
 * numbers, bar width, colours and ship text on rows already built. Import rules are drawn as
 * pooled rows from the expedition storage's import building set, and selecting one draws its
 * transport route on the floor overlay. Buttons do not change game state directly; they record
 * user commands or open side panels.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

using UnityEngine.Profiling;

public class EntityPortExpeditionUI : EntitySubInfoUI
{
    [Header("Prepare Provisions")]
    public GameObject prepareProvisionsGrp;
    public Image prepareIconImg;
    public TextMeshProUGUI prepareNameLbl;
    public TextMeshProUGUI prepareDescriptionLbl;
    public Transform prepareRowHolderTfm;

    [Header("Current Provisions")]
    public Image currentProvisionsIconImg;
    public TextMeshProUGUI currentProvisionsNameLbl;
    public GameObject currentProvisionsGrp;
    public TextMeshProUGUI progressTitleLbl;
    public TextMeshProUGUI progressPercentLbl;
    public Transform progressRowHolderTfm;
    public Image itemsProgressBar;
    public Button cancelProvisionsBtn;

    [Header("Assign Ship")]
    public GameObject assignShipGrp;
    public Dropdown targetBoatDrp;
    public Button assignBoatBtn;

    [Header("Assigned Ship")]
    public GameObject currentShipGrp;
    public TextMeshProUGUI targetShipLbl;

    [Header("Expedition Import Rules")]
    public GameObject expeditionImportBuildingsRulesMessageGrp;
    public TextMeshProUGUI expeditionImportBuildingsRulesHeaderLbl;
    public TextMeshProUGUI expeditionImportBuildingsRulesMessageLbl;
    public GameObject expeditionImportBuildingsRulesGrp;
    public Transform expeditionImportBuildingsRowHolder;
    public Button addExpeditionImportBuildingsRuleBtn;

    #region Class Variables
    /// <summary>
    /// Full width in UI units of itemsProgressBar at 100 percent; Refresh sets the bar's width to
    /// progress times this value, so 0.5 gives 152.
    /// </summary>
    private float barWidth = 304f;
    /// <summary>
    /// Pooled rows currently on screen; each list is emptied by handing its rows back to the
    /// AssetPoolManager before it is rebuilt.
    /// </summary>
    private List<EntityBuildingGenericItemRequirementRowUI> prepareRows = new List<EntityBuildingGenericItemRequirementRowUI>();
    private List<EntityBuildingGenericItemProgressRowUI> progressRows = new List<EntityBuildingGenericItemProgressRowUI>();
    private List<EntityBuildingImportRulesBuildingRowUI> expeditionImportBuildingsRuleRows = new List<EntityBuildingImportRulesBuildingRowUI>();
    private List<ItemStorageUI> itemStorageIcons = new List<ItemStorageUI>();

    private Building harbour;
    /// <summary>
    /// Backing list for the boat dropdown: element 0 is a null placeholder matching the " - Select
    /// a boat" option, so dropdown value n maps directly to availableBoats[n].
    /// </summary>
    private List<Boat> availableBoats;
    private PortExpeditionId selectedExpeditionId;

    /// <summary>
    /// Row whose building route is drawn on the floor overlay; set back to null whenever the rule
    /// rows are cleared.
    /// </summary>
    EntityBuildingImportRulesBuildingRowUI currentlySelectedExpeditionImportRowUI;
    #endregion

    #region Main Functions
    /// <summary>
    /// harbour is assigned first because RefreshInfo, RefreshBoatList and the rule drawing all read
    /// it; the rule group and its localized header and message are filled in before the panel
    /// opens.
    /// </summary>
    public void Init (Building port)
    {

        harbour = port;

        RefreshInfo();
        RefreshBoatList();

        DrawExpeditionImportBuildingRules();
        expeditionImportBuildingsRulesGrp.SetActive(true);
        expeditionImportBuildingsRulesHeaderLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityInfoBuildingStorageExpeditionImportWhitelistHeader");
        expeditionImportBuildingsRulesMessageLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityInfoBuildingStorageExpeditionImportWhitelistDesc");

        Open();
    }

    protected override void AddListeners ()
    {
        GameEventAggregator.Listen(this, "meBoatCreated", RefreshBoatList);

        // These three port events and the expedition type change all rebuild the provision section
        // through RefreshInfo.
        harbour.portData.onColonyShipPreparationsStarted += Port_onColonyShipPreparationsStarted;
        harbour.portData.onColonyShipPreparationsCancelled += Port_onColonyShipPreparationsCancelled;
        harbour.portData.onColonyShipPreparationsReset += Port_onColonyShipPreparationsReset;

        harbour.portExpeditionData.onExpeditionTypeChanged += PortExpeditionDataOnonExpeditionTypeChanged;

        // The expedition storage data can be null, in which case no rule change event is hooked
        // and the rule list stays as first drawn.
        if (harbour.harbourExpeditionStorageData != null)
        {
            harbour.harbourExpeditionStorageData.onImportBuildingsRulesChanged += StorageData_onRulesChanged;
        }
    }

    protected override void RemoveListeners ()
    {
        GameEventAggregator.StopListening(this, "meBoatCreated");

        // Close clears harbour, so the unsubscribes are skipped when no harbour is left to detach
        // from.
        if (harbour != null)
        {
            harbour.portData.onColonyShipPreparationsStarted -= Port_onColonyShipPreparationsStarted;
            harbour.portData.onColonyShipPreparationsCancelled -= Port_onColonyShipPreparationsCancelled;
            harbour.portData.onColonyShipPreparationsReset -= Port_onColonyShipPreparationsReset;

            harbour.portExpeditionData.onExpeditionTypeChanged -= PortExpeditionDataOnonExpeditionTypeChanged;

            if (harbour.harbourExpeditionStorageData != null)
            {
                harbour.harbourExpeditionStorageData.onImportBuildingsRulesChanged -= StorageData_onRulesChanged;
            }
        }
    }

    private void Port_onColonyShipPreparationsStarted (Building obj)
    {
        RefreshInfo();
    }

    private void Port_onColonyShipPreparationsCancelled (Building obj)
    {
        RefreshInfo();
    }

    private void Port_onColonyShipPreparationsReset (Building obj)
    {
        RefreshInfo();
    }

    private void PortExpeditionDataOnonExpeditionTypeChanged ()
    {
        RefreshInfo();
    }


    private void StorageData_onRulesChanged (Building obj, Building targetBuilding)
    {
        // Passing null keeps the row that was selected before, so the same building stays
        // highlighted after the rule list is rebuilt.
        DrawExpeditionImportBuildingRules(null);
    }


    private void RefreshBoatList ()
    {

        // Only the owner's transport boats are candidates.
        availableBoats = harbour.ownerData.owner.boats.FindAll(delegate (Boat _boat) 
        {
            return _boat is TransportBoat; 
        });

        int count = availableBoats.Count;

        // Walks backwards so RemoveAt does not shift entries not yet visited. A boat is dropped
        // only when it is both not idle and has at least one vehicle stop; an idle boat with stops
        // is kept, and so is a moving boat with no stops.
        while (count-- > 0)
        {
            if (availableBoats[count].state != Boat.State.IDLE && (availableBoats[count] as TransportBoat).vehicleStops.Count > 0)
            {
                availableBoats.RemoveAt(count);
            }
        }
        // The placeholder at index 0 keeps list indices aligned with the dropdown options added
        // below.
        availableBoats.Insert(0, null);

        targetBoatDrp.ClearOptions();

        targetBoatDrp.options.Add (new Dropdown.OptionData(" - Select a boat"));
        for (int i = 1; i < availableBoats.Count;i++)
        {
            targetBoatDrp.options.Add(new Dropdown.OptionData(availableBoats[i].GetName()));
        }

        // Re-checks the assign button against the dropdown value after the options are rebuilt.
        OnBoatSelectionChanged();
    }

    /// <summary>
    /// Returns both provision row lists to the pool; called before each rebuild and on Close so
    /// rows never pile up.
    /// </summary>
    private void Clear ()
    {

        int count = prepareRows.Count;
        
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem (prepareRows [count]);
        }
        prepareRows.Clear ();
        
        count = progressRows.Count;
        
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem (progressRows [count]);
        }
        progressRows.Clear ();
    }
        
    private void RefreshInfo()
    {
        Clear();

        // Missing expedition data counts as not preparing, which selects the cost preview branch.
        bool isPreparingProvisions = harbour.portExpeditionData != null && harbour.portExpeditionData.isCollectingProvisions;

        prepareProvisionsGrp.SetActive(!isPreparingProvisions);
        currentProvisionsGrp.SetActive(isPreparingProvisions);

        if (isPreparingProvisions)
        {
            PortExpeditionInfo expInfo = harbour.portExpeditionData.expeditionId.ToInfo();

            currentProvisionsIconImg.sprite = IconManager.instance.GetSpriteIcon(expInfo.targetBuildingId);
            currentProvisionsNameLbl.text = expInfo.targetBuildingId.ToName();

            if (harbour.portExpeditionData.AreProvisionsReady())
            {
                progressTitleLbl.text = I2.Loc.LocalizationManager.GetTranslation ("EntityPortColonyShipProvisionsReady");
            }
            else
            {
                progressTitleLbl.text = I2.Loc.LocalizationManager.GetTranslation ("EntityPortColonyShipCollectingProvisions");
            }
            
            // Builds one progress row per provision running cost, walking the list from the end,
            // so the rows appear in reverse list order.
            int count = harbour.portExpeditionData.colonyProvisionRunningCosts.Count;
            while (count-- > 0)
            {
                RunningCost runningCost = harbour.portExpeditionData.colonyProvisionRunningCosts[count];

                EntityBuildingGenericItemProgressRowUI entityBuildingGenericProgressRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingGenericItemProgressRowUI>();
                // Rows read from the temporary storage when the harbour has one, otherwise from
                // the expedition storage.
                entityBuildingGenericProgressRowUI.Init(harbour, harbour.temporaryStorageData ?? harbour.harbourExpeditionStorageData, ItemDemandBase.SourceType.Expedition, runningCost);
                entityBuildingGenericProgressRowUI.Activate(progressRowHolderTfm, true);

                progressRows.Add(entityBuildingGenericProgressRowUI);
            }
        }
        else
        {
            PortExpeditionInfo expInfo;
            // The expedition id is looked up in the codex; if it is absent, the preview shows the
            // missing-icon sprite and the raw id, and no cost rows are drawn.
            bool success = Game.instance.codex.portExpeditionsInfo.expeditionDict.TryGetValue(harbour.portExpeditionData.expeditionId, out expInfo);
            if (success)
            {
                prepareIconImg.sprite = IconManager.instance.GetSpriteIcon(expInfo.targetBuildingId);
                prepareNameLbl.text = expInfo.targetBuildingId.ToName();
                prepareDescriptionLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityPortColonyShipGatherProvisions");


                BuildingInfo targetBuildingInfo = expInfo.targetBuildingId.ToInfo();
                // The provisions listed are the target building's level one construction costs,
                // one requirement row per cost.
                List<Cost> costs = targetBuildingInfo.GetAgeCompInfo<BuildingConstructionDataInfo>(Age.LEVEL_1, EntityDataComponent.TypeID.Building_Construction).costs;

                foreach (Cost cost in costs)
                {
                    EntityBuildingGenericItemRequirementRowUI entityBuildingItemRequirementUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingGenericItemRequirementRowUI>();
                    entityBuildingItemRequirementUI.Init(cost.itemTypeId, cost.quantity);
                    entityBuildingItemRequirementUI.Activate(prepareRowHolderTfm, true);

                    prepareRows.Add(entityBuildingItemRequirementUI);
                }
            }
            else
            {
                prepareIconImg.sprite = IconManager.instance.defaultMissingSpr;
                prepareNameLbl.text = "[Unknown expedition: {0}]".FormatString(harbour.portExpeditionData.expeditionId);
                prepareDescriptionLbl.text = "-";
            }
        }
    }

    private void OnAddBuildingExpeditionImportRule()
    {
        GameUI.instance.entityInfoPanel2UI.OpenSelectImportBuildingSidePanel(harbour, EntityStorageData.StorageType.Harbour_Expedition);
    }

    private void ClearExpeditionImportBuildingRules()
    {
        int count = expeditionImportBuildingsRuleRows.Count;

        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(expeditionImportBuildingsRuleRows[count]);
        }
        expeditionImportBuildingsRuleRows.Clear();
        currentlySelectedExpeditionImportRowUI = null;
    }

    /// <summary>
    /// newBuilding, when given, replaces the previously selected building as the row to highlight
    /// after the redraw.
    /// </summary>
    private void DrawExpeditionImportBuildingRules(Building newBuilding = null)
    {
        // The selected building is read before clearing, because
        // ClearExpeditionImportBuildingRules returns the rows to the pool and nulls the selection.
        Building currentSelectedBuilding = null;
        if (currentlySelectedExpeditionImportRowUI != null)
        {
            currentlySelectedExpeditionImportRowUI.SetSelected(isOn: false);
            currentSelectedBuilding = currentlySelectedExpeditionImportRowUI.building;
        }

        if (newBuilding != null)
        {
            currentSelectedBuilding = newBuilding;
        }

        ClearExpeditionImportBuildingRules();
        BuildingStorageData storageData = harbour.harbourExpeditionStorageData;

        if (storageData?.importBuildingHash != null)
        {
            foreach (Building connectedBuilding in storageData.importBuildingHash)
            {
                //Draw building row
                EntityBuildingImportRulesBuildingRowUI entityBuildingImportRulesBuildingRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingImportRulesBuildingRowUI>();
                entityBuildingImportRulesBuildingRowUI.Init(this, connectedBuilding, storageData.type);
                entityBuildingImportRulesBuildingRowUI.onClick += SubInfo_onClick;
                entityBuildingImportRulesBuildingRowUI.Activate(expeditionImportBuildingsRowHolder);

                // Matched by reference, so only the same Building instance gets the highlight
                // back.
                if (ReferenceEquals(currentSelectedBuilding, connectedBuilding))
                {
                    entityBuildingImportRulesBuildingRowUI.SetSelected(true);
                    currentlySelectedExpeditionImportRowUI = entityBuildingImportRulesBuildingRowUI;
                }
                expeditionImportBuildingsRuleRows.Add(entityBuildingImportRulesBuildingRowUI);
            }
        }
        // Keeps the add-rule button after all rule rows in the holder.
        addExpeditionImportBuildingsRuleBtn.transform.SetAsLastSibling();

        // Redraws the route overlay for the restored selection, or only clears it if no row
        // matched.
        RefreshImportExportRoute();
    }

    private void SubInfo_onClick(EntityBuildingImportRulesBuildingRowUI obj)
    {
        ChangeSelectedExportImportBuilding(obj);
    }    
    
    /// <summary>
    /// Marks the new row selected and redraws its route; the rule rows themselves are not rebuilt.
    /// </summary>
    private void ChangeSelectedExportImportBuilding (EntityBuildingImportRulesBuildingRowUI newlySelectedRowUI)
    {
        currentlySelectedExpeditionImportRowUI = newlySelectedRowUI;
        currentlySelectedExpeditionImportRowUI.SetSelected(true);
        
        RefreshImportExportRoute();
    }

    private void RefreshImportExportRoute()
    {
        // The overlay is cleared first in every case, so with no selected row the old route simply
        // disappears.
        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();

        int fazeCount = 0;
        // Lists borrowed from ReusableData are released at the end on both paths.
        List<FloorTileLayer> routeLayers = ReusableData.GetLayerList();
        List<FloorTileLayerDirectionsItem> paths = ReusableData.GetFloorTileLayerDirectionsItemList();


        if (currentlySelectedExpeditionImportRowUI != null)
        {
            // Finds transport connections from the selected rule building to the harbour, turns
            // them into floor tile layers and then into direction items, which the overlay draws
            // as an item route.
            List<TransportConnection> routeConnections = RoutePathfinder.FindTransportRouteToBuilding(null, null, currentlySelectedExpeditionImportRowUI.building, harbour, ref fazeCount, ItemID._ALL_ITEMS, ItemDemandBase.SourceType.None);
            routeLayers.Clear();
            FloorTileLayer.ConvertTransportConnectionsToLayers(routeConnections, harbour, null, routeLayers);

            paths.Clear();
            FloorTileLayer.ConvertListToDirections(routeLayers, paths);

            GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_TO_GO, paths);
        }



        ReusableData.Release(routeLayers);
        ReusableData.Release(paths);
    }

    private void ClearUp()
    {
        int count = itemStorageIcons.Count;

        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemStorageIcons[count]);
        }

        itemStorageIcons.Clear();
    }
    #endregion Main Functions

    #region Update
    /// <summary>
    /// Rebuilds no rows: it updates the percentage, bar, button visibility, progress rows and ship
    /// label from current data.
    /// </summary>
    public override void Refresh()
    {

        bool isPreparingProvisions = harbour.portExpeditionData != null && harbour.portExpeditionData.isCollectingProvisions;
        bool provisionsAreReady = false;

        if (isPreparingProvisions)
        {
            // Progress is the stored item count over the summed provision costs, or 1 when nothing
            // is required. For example, 150 stored of 200 required gives 0.75, shown as 75% with a
            // bar 228 wide.
            int totalTransferred = harbour.harbourExpeditionStorageData.GetStoredItemCount();
            int totalRequired = RunningCost.GetTotalAmount(harbour.portExpeditionData.colonyProvisionRunningCosts);

            float progress = 1f;
            if (totalRequired != 0)
            {
                progress = totalTransferred / (float)totalRequired;
            }
            
            progressPercentLbl.text = Mathf.RoundToInt(progress * 100f).ToString() + "%";

            var imgSize = itemsProgressBar.rectTransform.sizeDelta;
            imgSize.x = progress * barWidth;
            itemsProgressBar.rectTransform.sizeDelta = imgSize;

            provisionsAreReady = harbour.portExpeditionData.AreProvisionsReady();

            // Cancelling provisions is offered only until they are ready.
            cancelProvisionsBtn.gameObject.SetActive(!provisionsAreReady);

            int count = progressRows.Count;
            while (count-- > 0)
            {
                progressRows[count].Refresh();
            }
        }
        // provisionsAreReady stays false when not preparing, so the bar then takes the FULL_SUPPLY
        // colour; ready provisions switch it to UI_DEFAULT_CAPACITY.
        itemsProgressBar.color = provisionsAreReady ? ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY : ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;

        bool hasTargetBoat = harbour.portExpeditionData != null && harbour.portExpeditionData.targetBoat != null;
        // Ship assignment shows only once provisions are ready and no boat has been assigned;
        // after assignment, the current ship group takes its place.
        assignShipGrp.SetActive (!hasTargetBoat && provisionsAreReady);
        currentShipGrp.SetActive(hasTargetBoat);

        if (hasTargetBoat)
        {
            // An idle boat shows a loading message with the stored item count when docked, or a
            // waiting message otherwise; a moving boat shows en route. Any other state keeps the
            // label's previous text.
            switch (harbour.portExpeditionData.targetBoat.state)
            {
                case Boat.State.IDLE:
                    if (harbour.portExpeditionData.targetBoat.IsDocked())
                    {
                        targetShipLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityPortColonyShipBoatLoading").FormatString(harbour.portExpeditionData.targetBoat.GetName(), harbour.harbourExpeditionStorageData.GetStoredItemCount());
                    }
                    else
                    {
                        targetShipLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityPortColonyShipBoatWaiting").FormatString(harbour.portExpeditionData.targetBoat.GetName());
                    }
                    break;
                case Boat.State.IN_MOTION:
                    targetShipLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityPortColonyShipBoatEnRoute").FormatString(harbour.portExpeditionData.targetBoat.GetName());
                    break;
            }
        }
    }
    #endregion Update

    #region Close Sub Panel
    /// <summary>
    /// Rows go back to the pool before base.Close; harbour and the boat list are dropped
    /// afterwards, and RemoveListeners copes with the null harbour.
    /// </summary>
    public override void Close ()
    {

        Clear ();

        base.Close ();
        harbour = null;
        availableBoats = null;
    }
    #endregion Close Sub Panel

    #region Local Events
    private void OnBoatSelectionChanged ()
    {
        // Index 0 is the placeholder, so assigning needs a real boat selected.
        assignBoatBtn.interactable = targetBoatDrp.value != 0;
    }

    private void OnAssignColonyShip ()
    {
        if (targetBoatDrp.value != 0)
        {
            // The dropdown value indexes availableBoats directly: value 2 picks the second kept
            // transport boat, since 0 is the null placeholder.
            TransportBoat targetBoat = availableBoats[targetBoatDrp.value] as TransportBoat;

            if (targetBoat.state != Boat.State.UNDER_CONSTRUCTION)
            {
                // The command is recorded only when the chosen boat has been launched.
                Game.instance.RecordUserCommand(new AssignHarbourExpeditionShipUserCommand (harbour, 0, targetBoat), Player.me);
            }
        }
    }
    
    private void OnAddBuildingImportRule()
    {
        GameUI.instance.entityInfoPanel2UI.OpenSelectImportBuildingSidePanel(harbour, EntityStorageData.StorageType.Harbour_Expedition);
    }    
    
    public void OnRemoveBuildingImportRule(Building targetBuilding, EntityStorageData.StorageType storageType)
    {
        // Unlike the other commands here, this one is recorded for the harbour's owner rather than
        // Player.me.
        Game.instance.RecordUserCommand(new RemoveBuildingImportRuleUserCommand(harbour, targetBuilding, storageType), harbour.ownerData.owner);
    }
    #endregion

    #region UI Events
    public void OnTargetBoatSelectionChanged (int value)
    {
        OnBoatSelectionChanged();
    }

    public void ClickAssignColonyShip ()
    {
        OnAssignColonyShip ();
    }

    public void ClickCancelColonyShip ()
    {
        // The cancel command is recorded only inside the callback handed to the alert panel, not
        // when the button is clicked.
        GameUI.instance.alertPanelUI.Init(I2.Loc.LocalizationManager.GetTranslation("CancelExpeditionConfirm"), delegate
        {
            Game.instance.RecordUserCommand(new CancelColonyShipUserCommand(harbour, 0), Player.me);
        });
    }

    public void ClickPrepareColonyShipProvisions ()
    {
        // Requests gathering for the expedition currently set on the harbour; the panel itself
        // only switches sections when a port preparation event calls RefreshInfo.
        Game.instance.RecordUserCommand(new PrepareColonyShipExpeditionProvisionsUserCommand(harbour, harbour.portExpeditionData.expeditionId), Player.me);
    }

    public void ClickCancelColonyShipProvisions ()
    {
        Game.instance.RecordUserCommand(new CancelColonyShipProvisionsUserCommand(harbour), Player.me);
    }

    public void ClickChangeExpeditionType ()
    {
        // Changing the type goes through a side panel; the expedition type change event then
        // rebuilds the preview through RefreshInfo.
        GameUI.instance.entityInfoPanel2UI.OpenSelectExpeditionTypeSidePanel(harbour);
    }      
    
    public void ClickAddBuildingImportRule()
    {
        OnAddBuildingImportRule();
    }

    #endregion

}
