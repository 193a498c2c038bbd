/*
 * Shows a building's construction panel: a progress bar, one pooled row per running construction
 * cost, and pause and resume buttons. Init stores the building, measures the bar track, builds the
 * rows with Draw, sets which groups and buttons are visible with RefreshState, and then opens the
 * panel. A building state update rebuilds the rows and the visibility, while a construction-data
 * state change only updates the visibility. Refresh sizes the bar to the construction progress and
 * refreshes every row. Close returns the rows to the asset pool and sets the building to null,
 * which RemoveListeners and RefreshState both check for.
 */
using System.Collections.Generic;
using ChartAndGraph;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingConstructionUI : EntitySubInfoUI
{
    #region FIELDS
    public Image progressBar;
    public TextMeshProUGUI progressLbl;
    public GameObject progressGrp;

    public GameObject pausedGrp;

    public Transform rowHolder;

    public Button pauseConstructionBtn;
    public Button resumeConstructionBtn;

    private List<EntityBuildingGenericItemProgressRowUI> rows = new List<EntityBuildingGenericItemProgressRowUI>();

    private List<EntityBuildingImportRulesBuildingRowUI> importBuildingsRuleRows = new List<EntityBuildingImportRulesBuildingRowUI>();

    private Building building;

    private EntityBuildingImportRulesBuildingRowUI currentlySelectedImportRowUI;
    #endregion

    private float maxBarWidth;

    #region Init
    public void Init(Building building)
    {
        this.building = building;
        // The full bar width is the parent RectTransform's sizeDelta.x minus 12. For example, a
        // parent 300 units wide gives a full bar of 288 units.
        maxBarWidth = (progressBar.rectTransform.parent as RectTransform).sizeDelta.x - 12;
        Draw();
        RefreshState();
        Open();
    }
  
    protected override void AddListeners()
    {
        building.onStateUpdated += Building_onStateUpdated;
        building.constructionData.onStateChanged += ConstructionData_onStateChanged;
    }

    protected override void RemoveListeners()
    {
        // The building is null before Init and after Close, so this guard skips unsubscribing in
        // those cases.
        if(building != null) {
            building.onStateUpdated -= Building_onStateUpdated;
            building.constructionData.onStateChanged -= ConstructionData_onStateChanged;
        }
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// A state change can change which running costs exist, so the rows are rebuilt rather than
    /// only refreshed.
    /// </summary>
    private void Building_onStateUpdated(Building.State state)
    {
        Draw();
        RefreshState();
    }

    private void ConstructionData_onStateChanged(bool obj)
    {
        RefreshState();
    }
    #endregion

    #region Draw
    private void RefreshState()
    {
        // With no building, or a destroyed one, the groups and buttons keep whatever visibility
        // they last had.
        if (building == null || building.state == Building.State.DESTROYED)
        {
            return;
        }

        // The paused flag picks between the progress group and the paused group. Both groups are
        // hidden when IsUnderConstruction is false.
        bool isPausedConstruction = building.constructionData.IsPreparedPaused();

        progressGrp.SetActive(building.IsUnderConstruction() && !isPausedConstruction);
        pausedGrp.SetActive(building.IsUnderConstruction() && isPausedConstruction);

        // Each button needs a scenario other than SCENARIO_A and a state of exactly
        // UNDER_CONSTRUCTION. Pause also needs construction not paused, and resume needs it
        // paused, so at most one of the two is shown.
        pauseConstructionBtn.gameObject.SetActive(Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A && building.state == Building.State.UNDER_CONSTRUCTION && !isPausedConstruction);
        resumeConstructionBtn.gameObject.SetActive(Game.instance.scenarioData.scenarioId != ScenarioID.SCENARIO_A && building.state == Building.State.UNDER_CONSTRUCTION && isPausedConstruction);
    }

    private void ClearRows()
    {
        int length = rows.Count;
        // Each row is returned to the pool, walking from the back, and the list is then emptied so
        // it holds no pooled rows.
        while (length-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rows[length]);
        }
        rows.Clear();
    }

    private void Draw()
    {
        ClearRows();
        if (building != null)
        {

            // Rows are built only for UNDER_CONSTRUCTION or UNDER_FREE_CONSTRUCTION. Any other
            // state leaves the holder empty after ClearRows.
            if (building.state == Building.State.UNDER_CONSTRUCTION || building.state == Building.State.UNDER_FREE_CONSTRUCTION)
            {
                List<RunningCost> runningCosts = building.constructionData.runningCosts;
                if (runningCosts != null)
                {
                    for (int i = 0; i < runningCosts.Count; i++)
                    {
                        EntityBuildingGenericItemProgressRowUI newRow = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingGenericItemProgressRowUI>();
                        // Rows get the construction incoming storage and the Construction source
                        // type, so each row's arrived bar uses the construction branch of its
                        // Refresh.
                        newRow.Init(building, building.constructionIncomingStorageData, ItemDemandBase.SourceType.Construction, runningCosts[i]);
                        newRow.Activate(rowHolder);
                        rows.Add(newRow);
                    }
                }
            }
            
        }
    }

    public override void Refresh()
    {
        // Progress is a fraction of completion. For example, 0.25 on a 288-unit track gives a bar
        // 72 units wide and the label "25%", and a negative progress leaves the label empty.
        var progress = building.constructionData.GetProgress();
        var barSizeDelta = progressBar.rectTransform.sizeDelta;

        barSizeDelta.x = maxBarWidth * progress;

        progressBar.rectTransform.sizeDelta = barSizeDelta;
        progressBar.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;

        progressLbl.text = progress >= 0 ? Mathf.RoundToInt(progress * 100) + "%" : "";

        for(int i = 0; i < rows.Count; i++)
        {
            rows[i].Refresh();
        }
    }
    #endregion

    #region Close
    public override void Close()
    {
        ClearRows();
        base.Close();
        building = null;
    }

    private void RefreshImportExportRoute()
    {
        GameRender.instance.floorRender.routeOverlayRenderManager.Clear();

        var layers = ReusableData.GetLayerList();
        var tileList = ReusableData.GetFloorTileLayerDirectionsItemList();

        int count = 0;

        BuildingStorageData buildingExportSourceStorage = null;

        if (building.constructionIncomingStorageData != null &&
            building.constructionIncomingStorageData.importBuildingHash != null)
        {
            buildingExportSourceStorage = building.constructionIncomingStorageData;
        }
       

        if (buildingExportSourceStorage != null)
        {
            foreach (var importBuilding in buildingExportSourceStorage.importBuildingHash)
            {
                if (currentlySelectedImportRowUI != null && importBuilding == currentlySelectedImportRowUI.building)
                {
                    List<TransportConnection> route = RoutePathfinder.FindTransportRouteToBuilding(null, null, importBuilding, building, ref count, ItemID._ALL_ITEMS, ItemDemandBase.SourceType.None);
                    layers.Clear();
                    FloorTileLayer.ConvertTransportConnectionsToLayers(route, building, null, layers);
                    tileList.Clear();
                    FloorTileLayer.ConvertListToDirections(layers, tileList);
                    GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_TO_GO, tileList);
                }
            }
        }


        ReusableData.Release(layers);
        ReusableData.Release(tileList);
    }
    #endregion

    #region Actions
    public void ClickPauseConstruction()
    {
        // Pause and resume are not applied directly. Each records a
        // ChangeBuildingConstructionStatusUserCommand for Player.me, with true to pause and false
        // to resume.
        Game.instance.RecordUserCommand(new ChangeBuildingConstructionStatusUserCommand(building, true), Player.me);
    }

    public void ClickResumeConstruction()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingConstructionStatusUserCommand(building, false), Player.me);
    }
    #endregion
}
