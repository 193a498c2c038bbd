/*
 * Building info sub-panel listing items on their way to the building and its recent arrivals. Init
 * gathers the building's storage data objects, draws both lists and opens; the listeners redraw
 * the en-route list whenever any storage's expected items change and the arrivals list whenever an
 * arrival is recorded. Rows come from AssetPoolManager, and each redraw returns every pooled row
 * of that type before fetching new ones. The selected item and record are remembered by value, not
 * by row, so the highlight survives redraws, and the route overlay is cleared when the selection
 * disappears from a list.
 */
#region --- using ---
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
#endregion


public class EntityBuildingLifetimeStatsUI : EntitySubInfoUI
{
    #region --- VARIABLES ---

    #region --- Public ---
    [Header("En Route Items")]
    public GameObject emptyEnRouteGrp;
    public TextMeshProUGUI enRouteTitleLbl;
    public GameObject emptyEnRouteImportRulesGrp;
    public Transform enRouteRowHolder;

    [Header("Recent Arrivals")]
    public GameObject emptyArrivalsGrp; 
    public Transform arrivalRowHolder;

    #endregion

    #region --- Private ---

    private Building building;

    /// <summary>
    /// Built only in Init and read by AddListeners, RemoveListeners and DrawEnRouteItems, so
    /// unsubscribing walks the same objects that were subscribed.
    /// </summary>
    private List<BuildingStorageData> buildingStorageDatas = new List<BuildingStorageData>();

    private List<Item> enRouteItems = new List<Item>();
    private List<EntityBuildingLifetimeStatsEnRouteItemRowUI> enRouteItemRows = new List<EntityBuildingLifetimeStatsEnRouteItemRowUI>();
    private List<EntityBuildingLifetimeStatsArrivalRecordRowUI> arrivalRecordRows = new List<EntityBuildingLifetimeStatsArrivalRecordRowUI>();

    private EntityBuildingLifetimeStatsEnRouteItemRowUI selectedEnRouteItemRowUI;
    private EntityBuildingLifetimeStatsArrivalRecordRowUI selectedArrivalRecordRowUI;
    
    private Item selectedEnRouteItem;
    private BuildingItemArrivalRecord selectedArrivalRecord;
    /// <summary>
    /// Holds the id returned by the most recent overlay draw; Close resets it to -1.
    /// </summary>
    private int zzz_overlayId = -1;

    #endregion

    #endregion

    #region --- METHODS ---

    //==================== INITIALISE ========================

    #region --- Initialise ---
    public void Init(Building building)
    {
        this.building = building;

        buildingStorageDatas.Clear();
        if (building.constructionStorageData != null)
        {
            buildingStorageDatas.Add(building.constructionStorageData);
        }
        // Incoming storage takes precedence: temporary storage is added only when there is no
        // incoming storage.
        if (building.incomingStorageData != null)
        {
            buildingStorageDatas.Add(building.incomingStorageData);
        }
        else if (building.temporaryStorageData != null)
        {
            buildingStorageDatas.Add(building.temporaryStorageData);
        }
        if (building.constructionIncomingStorageData != null)
        {
            buildingStorageDatas.Add(building.constructionIncomingStorageData);
        }
        if (building.harbourExpeditionStorageData != null)
        {
            buildingStorageDatas.Add(building.harbourExpeditionStorageData);
        }

        // Both lists are filled before Open so the panel shows content as it appears.
        DrawEnRouteItems();
        DrawArrivalRecords();
        
        Open();
    }
    #endregion

    #region --- Events ---
    protected override void AddListeners()
    {
        building.buildingLifetimeStatsData.onItemArrivalRecorded += LifetimeStatsData_onItemArrivalRecorded ;
        foreach (BuildingStorageData storageData in buildingStorageDatas)
        {
            storageData.onExpectItemChanged += BuildingStorageData_onExpectItemChanged;
        }
    }

    private void BuildingStorageData_onExpectItemChanged(EntityStorageData arg1, Item arg2, EntityStorageData.ExpectChangeType arg3)
    {
        DrawEnRouteItems();
    }

    protected override void RemoveListeners()
    {
        // Guards against building already being null when listeners are removed.
        if (building != null)
        {
            building.buildingLifetimeStatsData.onItemArrivalRecorded -= LifetimeStatsData_onItemArrivalRecorded;
        }
        foreach (BuildingStorageData storageData in buildingStorageDatas)
        {
            storageData.onExpectItemChanged -= BuildingStorageData_onExpectItemChanged;
        }
    }


    private void LifetimeStatsData_onItemArrivalRecorded()
    {
        DrawArrivalRecords();
    }
    #endregion

    #region --- EN ROUTE ---
    private void ClearEnRouteItems()
    {
        // ResetItems returns every pooled row of this type, so enRouteItemRows is cleared to
        // match.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingLifetimeStatsEnRouteItemRowUI>();
        enRouteItemRows.Clear();
    }

    private void DrawEnRouteItems()
    {
        ClearEnRouteItems();
        enRouteItems.Clear();
        foreach (BuildingStorageData buildingStorageData in buildingStorageDatas)
        {
            buildingStorageData.GetAllDestinedItems(enRouteItems);
        }
        enRouteTitleLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("EntityInfoBuildingStorageDestinedHeader"), enRouteItems.Count);
        emptyEnRouteGrp.SetActive(enRouteItems.Count == 0);
        // The import-rule hint appears only when nothing is en route and the building has an
        // import rule.
        emptyEnRouteImportRulesGrp.SetActive(enRouteItems.Count == 0 && building.HasImportRule());
        
        // Ascending destinationArrivalTick, so the soonest arrival is the top row; sorting after
        // the header leaves the count unchanged.
        enRouteItems.Sort((Item item1, Item item2) =>
            item1.destinationArrivalTick.CompareTo(item2.destinationArrivalTick)
        );

        bool containsSelected = false;
        foreach (Item item in enRouteItems)
        {
            EntityBuildingLifetimeStatsEnRouteItemRowUI rowUI =
                ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingLifetimeStatsEnRouteItemRowUI>();
            // Rows are new objects each redraw, so the selected row reference is re-pointed by
            // matching the Item itself.
            if (selectedEnRouteItem == item)
            {
                containsSelected = true;
                selectedEnRouteItemRowUI = rowUI;
            }
            rowUI.Init(this, item, item == selectedEnRouteItem );
            rowUI.Activate(enRouteRowHolder);
            
            enRouteItemRows.Add(rowUI);
        }

        // When the selected item is no longer en route its row reference and overlay are dropped,
        // but selectedEnRouteItem is kept so DrawArrivalRecords can highlight the arrival record
        // with the same item uid.
        if (!containsSelected)
        {
            selectedEnRouteItemRowUI = null;
            ClearRouteOverlay2();
        }
    }
    #endregion

    #region --- ARRIVALS ---
    private void ClearRecords()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingLifetimeStatsArrivalRecordRowUI>();
        arrivalRecordRows.Clear();
    }
    
    private void DrawArrivalRecords()
    {
        ClearRecords();
        emptyArrivalsGrp.SetActive(building.buildingLifetimeStatsData.recentItemArrivals.Count == 0);
        bool containsSelected = false;
        // Walks recentItemArrivals in reverse, so its last entry becomes the top row.
        foreach (BuildingItemArrivalRecord itemArrivalRecord in building.buildingLifetimeStatsData.recentItemArrivals.Reverse())
        {
            EntityBuildingLifetimeStatsArrivalRecordRowUI rowUI =
                ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingLifetimeStatsArrivalRecordRowUI>();

            // A row counts as selected if it is the selected record or if it belongs to the
            // selected en-route item, which lets the selection follow an item from one list to the
            // other.
            bool isSelectedRow = (selectedArrivalRecord == itemArrivalRecord) ||
                                 (selectedEnRouteItem != null && selectedEnRouteItem.uid == itemArrivalRecord.itemUId);
            if (isSelectedRow)
            {
                containsSelected = true;
                selectedArrivalRecordRowUI = rowUI;
            }
            rowUI.Init(this, building, itemArrivalRecord, isSelectedRow);
            rowUI.Activate(arrivalRowHolder);
            arrivalRecordRows.Add(rowUI);
        }

        // Unlike the en-route list, a vanished selection here also forgets selectedArrivalRecord.
        if (!containsSelected)
        {
            selectedArrivalRecordRowUI = null;
            selectedArrivalRecord = null;
            ClearRouteOverlay2();
        }
    }
    #endregion

    #region --- SELECT ---

    /// <summary>
    /// Clears only the highlighted row references; selectedEnRouteItem and selectedArrivalRecord
    /// are left for the callers to set.
    /// </summary>
    private void DeselectRow()
    {
        if (selectedEnRouteItemRowUI != null)
        {
            selectedEnRouteItemRowUI.Deselect();
            selectedEnRouteItemRowUI = null;
        }
        if (selectedArrivalRecordRowUI != null)
        {
            selectedArrivalRecordRowUI.Deselect();
            selectedArrivalRecordRowUI = null;
        }
    }
    /// <summary>
    /// Besides highlighting, this tells the entity info panel about the item, replaces the overlay
    /// with the item's own route and centres the camera on the item.
    /// </summary>
    public void SelectRow(EntityBuildingLifetimeStatsEnRouteItemRowUI rowUI)
    {
        DeselectRow();
        selectedEnRouteItemRowUI = rowUI;
        selectedEnRouteItem = rowUI.item;
        selectedEnRouteItemRowUI.Select();
        GameUI.instance.entityInfoPanel2UI.SetSelectedItem(selectedEnRouteItem);

        ClearRouteOverlay2();
        zzz_overlayId = selectedEnRouteItem.RefreshRouteOverlay();
        CameraManager.instance.CentreOnFloorPosition(selectedEnRouteItem, 0.35f);
    }
    /// <summary>
    /// Draws the overlay from the record's stored journey layers, with no camera move or info panel
    /// change.
    /// </summary>
    public void SelectRow(EntityBuildingLifetimeStatsArrivalRecordRowUI rowUI)
    {
        DeselectRow();
        selectedArrivalRecordRowUI = rowUI;
        selectedArrivalRecord = rowUI.arrivalRecord;
        selectedArrivalRecordRowUI.Select();
        DrawRouteOverlay2(selectedArrivalRecord, 1f, true);
    }
    #endregion


    private void DrawRouteOverlay2(BuildingItemArrivalRecord itemArrivalRecord, float alpha, bool shouldClear)
    {
        if (shouldClear)
        {
            ClearRouteOverlay2();
        }

        // Both lists come from ReusableData and are released at the end, after the renderer has
        // taken the direction items.
        List<FloorTileLayer> layers = ReusableData.GetLayerList();
        foreach (FloorTileLayerRef layerRef in itemArrivalRecord.journeyLayerRefs)
        {
            layers.Add(layerRef.GetLayer());
        }

        List<FloorTileLayerDirectionsItem> floorTileLayerDirectionsItems =
            ReusableData.GetFloorTileLayerDirectionsItemList();
        FloorTileLayer.ConvertListToDirections(layers, floorTileLayerDirectionsItems);

        // Colour follows journeyTimeFactor: above 1 alert, above 0.75 warning, otherwise the plain
        // incoming type; 0.8 gives the warning type.
        RouteOverlayRender.Type overlayType = RouteOverlayRender.Type.BUILDING_ITEMS_IN;
        if (itemArrivalRecord.journeyTimeFactor > 1f)
        {
            overlayType = RouteOverlayRender.Type.ITEM_ROUTE_ALL_ALERT;
        }
        else if (itemArrivalRecord.journeyTimeFactor > 0.75f)
        {
            overlayType = RouteOverlayRender.Type.ITEM_ROUTE_ALL_WARNING;
        }

        zzz_overlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(overlayType, floorTileLayerDirectionsItems, alpha);
        ReusableData.Release(layers);
        ReusableData.Release(floorTileLayerDirectionsItems);
    }

    private void ClearRouteOverlay2()
    {
        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();
    }
    

    /// <summary>
    /// Arrival rows go back to the pool, then the building and every selection are dropped so the
    /// next Init starts with no selection and no overlay.
    /// </summary>
    public override void Close()
    {
        ClearRecords();
        
        base.Close();
        building = null;
        selectedEnRouteItemRowUI = null;
        selectedArrivalRecordRowUI = null;
        selectedEnRouteItem = null;
        selectedArrivalRecord = null;
        
        ClearRouteOverlay2();
        zzz_overlayId = -1;
    }

    /// <summary>
    /// Empty: both lists update only through the event handlers.
    /// </summary>
    public override void Refresh()
    {
        
    }

    #endregion
}
