/*
 * Renders one row of a building's recent-arrivals list: the item icon, the building it came from,
 * the storage building it passed through, how many game days ago it arrived and how long the trip
 * took. The owning EntityBuildingLifetimeStatsUI takes these rows from a pool and calls Init with
 * a record and whether the row is selected. It later calls Select or Deselect to toggle the
 * highlight, and a click on the row goes back to the panel through SelectRow. Deactivate drops
 * every reference before the row returns to the pool.
 */
#region --- using ---
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;
#endregion

public class EntityBuildingLifetimeStatsArrivalRecordRowUI : AssetPoolItem
{
    #region --- VARIABLES ---

    #region --- Public ---

    public GameObject selectedGrp;
    public Image iconImg;
    public TextMeshProUGUI sourceBuildingLbl;
    public TextMeshProUGUI viaBuildingLbl;
    public TextMeshProUGUI departedTimeLbl;

    public GameObject journeyTimeGrp;
    public GameObject warningTimeGrp;
    public GameObject alertTimeGrp;
    public Image journeyTimeFillBG;
    public Image journeyTimeFill1Img;
    public Image journeyTimeFill2Img;
    public TextMeshProUGUI journeyTimeLbl;
    public TextMeshProUGUI journeyDaysLbl;
    public TextMeshProUGUI journeyPercentLbl;

    [Header("Colours")]
    public Color greyCol;
    public Color blueCol;
    public Color blueCol2;
    public Color greenCol;
    public Color redCol;
    public Color redCol2;

    #endregion

    #region --- Private ---

    private Building building;

    private bool isSelected;
    private int overlayId = -1;

    private EntityBuildingLifetimeStatsUI parentPanelUI;

    #endregion


    #region --- GET/SET ---

    /// <summary>
    /// Kept readable so the parent's SelectRow can remember which record was picked and match it
    /// again after the list is rebuilt.
    /// </summary>
    public BuildingItemArrivalRecord arrivalRecord {get; private set; }
    #endregion

    #endregion

    #region --- METHODS ---

    /// <summary>
    /// Must run before Refresh, which dereferences arrivalRecord; RefreshBG first makes the
    /// highlight match isSelected.
    /// </summary>
    public void Init(EntityBuildingLifetimeStatsUI parentPanelUI, Building building, BuildingItemArrivalRecord arrivalRecord, bool isSelected)
    {
        this.parentPanelUI = parentPanelUI;
        this.building = building;
        this.arrivalRecord = arrivalRecord;
        this.isSelected = isSelected;
        
        RefreshBG();
        Refresh();
    }

    /// <summary>
    /// Clears references so a pooled row neither holds the panel, building or record nor carries
    /// them into its next use.
    /// </summary>
    public override void Deactivate()
    {
        parentPanelUI = null;
        building = null;
        arrivalRecord = null;
        isSelected = false;
        base.Deactivate();
    }

    public void Refresh()
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(arrivalRecord.itemTypeId);
        
        // Elapsed ticks since arrival; below they become game days floored to a whole number, so
        // 1.9 days shows as 1.
        int timeAgoTick = Game.instance.gameTick - arrivalRecord.arrivalTick;

        Building sourceBuilding = Game.instance.GetEntityByUId<Building>(arrivalRecord.sourceBuildingUId);
        // The source building can no longer be resolved once it is gone, so the localized
        // unknown-building text stands in.
        sourceBuildingLbl.text = sourceBuilding != null ? sourceBuilding.GetName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding");

        Building lastStorageBuilding = Game.instance.GetEntityByUId<Building>(arrivalRecord.lastStorageBuildingUId);
        // The via label is hidden when no storage building resolves, so its unknown-building
        // fallback text is never visible.
        viaBuildingLbl.gameObject.SetActive(lastStorageBuilding != null);
        viaBuildingLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Route_Via"), lastStorageBuilding != null ? lastStorageBuilding.GetName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding"));
        
        departedTimeLbl.text = ReusableData.FormatString( LocalizationManager.GetTranslation("DaysAgoAlt"), Mathf.FloorToInt(timeAgoTick.ToGameDays()));

        // Production records show journeyTimeFactor as a percentage (0.8 shows "80"); all other
        // sources show journeyTicks as game days with one decimal.
        if (arrivalRecord.sourceType == ItemDemandBase.SourceType.Production)
        {
            journeyTimeLbl.text = Mathf.RoundToInt(arrivalRecord.journeyTimeFactor * 100).ToString();
            journeyPercentLbl.gameObject.SetActive(true);
            journeyDaysLbl.gameObject.SetActive(false);
        }
        else
        {
            journeyTimeLbl.text = arrivalRecord.journeyTicks.ToGameDays().ToString("0.0");
            journeyPercentLbl.gameObject.SetActive(false);
            journeyDaysLbl.gameObject.SetActive(true);
        }

        // Both indicators are reset first, so non-production records and factors of 0.75 or less
        // show neither; 0.9 shows the warning and 1.2 the alert, the same thresholds the parent
        // uses for overlay colour.
        warningTimeGrp.SetActive(false);
        alertTimeGrp.SetActive(false);
        if (arrivalRecord.sourceType == ItemDemandBase.SourceType.Production)
        {
            if (arrivalRecord.journeyTimeFactor > 1f)
            {
                warningTimeGrp.SetActive(false);
                alertTimeGrp.SetActive(true);
            }
            else if (arrivalRecord.journeyTimeFactor > 0.75f)
            {
                warningTimeGrp.SetActive(true);
                alertTimeGrp.SetActive(false);
            }
        }
    }

    private void RefreshBG()
    {
        selectedGrp.SetActive(isSelected);
    }

    /// <summary>
    /// Builds a list of floor tile layers for the trip: with no recorded flags, a dirt path from
    /// the source building to this building (30 is passed as the last argument); otherwise a
    /// natural route from the source building to the first flag, a road between each consecutive
    /// pair of flags, then a natural route from the last flag to this building.
    /// </summary>
    private void DrawJourney()
    {
        List<FloorTileLayer> layers = new List<FloorTileLayer>();
        int numFlags = arrivalRecord.zzz_journeyFlagUIds.Count;
        Building sourceBuilding = Game.instance.GetEntityByUId<Building>(arrivalRecord.sourceBuildingUId);
        if (numFlags == 0)
        {
            //If Source Building Is Available then draw natural route
            if (sourceBuilding != null)
            {
                //Draw Natural tiles to Source Flag
                layers.AddRange(FloorTileLayerPathfinder.CalculateBuildingAccessibleOnDirtPath(Player.me, sourceBuilding.occupierData.mainBaseLayer, building, 30));
            }
        }
        else
        {
            Flag sourceFlag = Game.instance.GetEntityByUId<Flag>(arrivalRecord.zzz_journeyFlagUIds[0]);
            Flag lastFlag = null;

            if (sourceBuilding != null)
            {
                //Draw Natural tiles to Source Flag
                layers.AddRange(FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(sourceBuilding.occupierData.mainBaseLayer, sourceFlag.layer, null));
            }
            
            // Index 0 only seeds sourceFlag; each later step pairs flag i with flag i-1, and a leg
            // is skipped when either flag no longer exists or no road joins them. After the loop
            // sourceFlag holds the last flag in the list.
            for (int i = 0; i < numFlags; i++)
            {
                if (i > 0)
                {
                    //Draw road
                    sourceFlag = Game.instance.GetEntityByUId<Flag>(arrivalRecord.zzz_journeyFlagUIds[i]);
                    lastFlag = Game.instance.GetEntityByUId<Flag>(arrivalRecord.zzz_journeyFlagUIds[i - 1]);

                    if (sourceFlag != null && lastFlag != null)
                    {
                        LandRoute route = sourceFlag.GetShortestRoadToOtherFlag(lastFlag);

                        if (route != null)
                        {
                            layers.AddRange(route.layers);
                        }
                    }
                }
            }

            if (sourceFlag != null)
            {
                //Draw Natural tiles from last Flag to Building
                layers.AddRange(FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(sourceFlag.layer, building.occupierData.mainBaseLayer, null));
            }
        }
    }

    /// <summary>
    /// Clears every overlay in the shared route overlay manager, not just one drawn for this row.
    /// </summary>
    private void HideJourney()
    {
        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();
    }

    public void Select()
    {
        isSelected = true;
        RefreshBG();
    }
    public void Deselect()
    {
        isSelected = false;
        RefreshBG();
    }
    /// <summary>
    /// Only asks the parent to select this row, which highlights it and draws the record's route
    /// overlay.
    /// </summary>
    public void ClickGoToSourceBuilding()
    {
        parentPanelUI.SelectRow(this);
    }

    #endregion
}
