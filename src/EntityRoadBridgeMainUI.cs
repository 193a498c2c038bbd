/*
 * Shows a road bridge's construction: an overall progress bar, one progress row per item type with
 * costs combined across all segments, the pause and paused groups, and the depot supplying
 * construction. Init caches the bar's maximum width, draws the rows and sets the state groups
 * before opening. A construction change on any segment redraws the rows and state, and the depot
 * change event refreshes the depot groups. Refresh only resizes the bar and updates existing rows.
 */
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

public class EntityRoadBridgeMainUI : EntitySubInfoUI
{

    [Header("Construction")]
    public GameObject constructionGrp;
    public Image overallProgressBar;
    public TextMeshProUGUI overallProgressLbl;
    public Image activeSegmentProgressBar;
    public TextMeshProUGUI activeSegmentProgressLbl;
    public GameObject progressGrp;
    public GameObject pausedGrp;
    public Transform rowHolder;
    public Button pauseConstructionBtn;
    public Button resumeConstructionBtn;
    public GameObject constructionCompleteGrp;

    [Header("Assign Depot")]
    public GameObject assignDepotGrp;
    [Header("Active Depot")]
    public GameObject activeDepotGrp;
    public Image activeDepotImg;
    public TextMeshProUGUI activeDepotNameLbl;

    #region Class Variables
    private List<EntityBuildingGenericItemProgressRowUI> rows = new List<EntityBuildingGenericItemProgressRowUI>();

    private RoadBridge roadBridge;
    private float maxBarWidth;
    
    #endregion Class Variables

    #region Main Methods
    public void Init (RoadBridge roadBridge)
    {
        this.roadBridge = roadBridge;

        // Width at 100 percent is the parent's width less 12, so a parent 212 wide gives 200.
        maxBarWidth = (overallProgressBar.rectTransform.parent as RectTransform).sizeDelta.x - 12f;

        Draw ();

        RefreshState();

        RefreshConstructionDepotState();

        Open ();
    }

    protected override void AddListeners ()
    {
        roadBridge.onConstructionDepotChanged += RoadBridgeOnonConstructionDepotChanged;
        // Each segment is subscribed on its own; RemoveListeners walks the same segments to
        // detach.
        foreach (RoadBridgeSegment segment in roadBridge.segments)
        {
            segment.onConstructionChanged += ConstructionData_onStateChanged;
        }
    }

    private void RoadBridgeOnonConstructionDepotChanged()
    {
        RefreshConstructionDepotState();
    }

    protected override void RemoveListeners ()
    {
        // Close nulls roadBridge, so detaching is skipped when no bridge remains.
        if (roadBridge != null)
        {
            roadBridge.onConstructionDepotChanged -= RoadBridgeOnonConstructionDepotChanged;
            foreach (RoadBridgeSegment segment in roadBridge.segments)
            {
                segment.onConstructionChanged -= ConstructionData_onStateChanged;
            }
        }
    }
    #endregion Main Methods

    #region Events
    private void ConstructionData_onStateChanged ()
    {
        Draw ();
        RefreshState();
    }
    #endregion Events

    #region Utilities
    private void RefreshState ()
    {
        // A destroyed bridge leaves the groups as they were last set.
        if (roadBridge == null || roadBridge.state == RoadBridge.State.DESTROYED) return;

        // Paused only counts while under construction, so an active bridge shows neither the
        // paused group nor the resume button.
        bool constructionPaused = roadBridge.state == RoadBridge.State.UNDER_CONSTRUCTION && roadBridge.isConstructionPaused;

        constructionGrp.SetActive (roadBridge.state == RoadBridge.State.UNDER_CONSTRUCTION);
        constructionCompleteGrp.SetActive (roadBridge.state == RoadBridge.State.ACTIVE);
        
        progressGrp.SetActive (!constructionPaused);
        pausedGrp.SetActive (constructionPaused);

        pauseConstructionBtn.gameObject.SetActive (!constructionPaused);
        resumeConstructionBtn.gameObject.SetActive (constructionPaused);
    }

    private void ClearRows ()
    {
        int count = rows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem (rows [count]);
        }
        rows.Clear ();
    }

    private void Draw ()
    {
        ClearRows ();

        if (roadBridge != null)
        {
            // Costs from all segments are merged by item type: the first occurrence is added as a
            // Clone, and later ones add their required quantity and current amount into it. For
            // example, stone 10 with 4 delivered plus stone 6 with 2 delivered gives one row of 16
            // with 6.
            List<RunningCost> combinedCosts = new List<RunningCost>();
            //Draw cost rows
            foreach (RoadBridgeSegment segment in roadBridge.segments)
            {
                foreach (RunningCost adjacentCost in segment.runningConstructionCosts)
                {
                    RunningCost combinedCost = combinedCosts.Find(delegate (RunningCost _cost) { return _cost.cost.itemTypeId == adjacentCost.cost.itemTypeId; });
                    if (combinedCost != null)
                    {
                        combinedCost.cost.quantity += adjacentCost.cost.quantity;
                        combinedCost.currentAmount += adjacentCost.currentAmount;
                    }
                    else
                    {
                        combinedCosts.Add(adjacentCost.Clone());
                    }
                }
            }

            for (int i = 0; i < combinedCosts.Count; i++)
            {
                EntityBuildingGenericItemProgressRowUI costRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingGenericItemProgressRowUI>();
                // The depot may be null, and then each row gets a null depot and null storage.
                costRowUI.Init(roadBridge.constructionDepot, roadBridge.constructionDepot?.productionIncomingStorageData, ItemDemandBase.SourceType.Road_Bridge_Construction, combinedCosts[i]);
                costRowUI.Activate(rowHolder);
                rows.Add(costRowUI);
            }
        }
    }

    private void RefreshConstructionDepotState ()
    {
        if (roadBridge == null) return;

        // Both depot groups are hidden once the bridge is no longer under construction; otherwise
        // exactly one shows, depending on whether a depot is assigned.
        assignDepotGrp.SetActive(roadBridge.constructionDepot == null && roadBridge.state == RoadBridge.State.UNDER_CONSTRUCTION);
        activeDepotGrp.SetActive(roadBridge.constructionDepot != null && roadBridge.state == RoadBridge.State.UNDER_CONSTRUCTION);

        if (roadBridge.constructionDepot != null)
        {
            activeDepotNameLbl.text = roadBridge.constructionDepot.GetName();
            activeDepotImg.sprite = IconManager.instance.GetSpriteIcon(roadBridge.constructionDepot.typeId);
        }
    }
    #endregion Utilities

    #region Update
    public override void Refresh ()
    {
        // A negative progress blanks the label; otherwise a progress of 0.4 with a maxBarWidth of
        // 200 gives a bar 80 wide and 40%.
        float roadBridgeConstructionProgress = roadBridge.GetConstructionProgress ();

        var imgSize = overallProgressBar.rectTransform.sizeDelta;
        imgSize.x = maxBarWidth * roadBridgeConstructionProgress;
        overallProgressBar.rectTransform.sizeDelta = imgSize;
        overallProgressBar.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;        

        overallProgressLbl.text = roadBridgeConstructionProgress >= 0 ? Mathf.RoundToInt (roadBridgeConstructionProgress * 100f).ToString () + "%" : "";

        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].Refresh();
        }
    }
    #endregion Update

    #region Close Sub Panel
    public override void Close ()
    {
        ClearRows ();

        base.Close ();
        roadBridge = null;
    }
    #endregion Close Sub Panel

    #region UI Triggers
    public void ClickPauseConstruction ()
    {

    }

    public void ClickResumeConstruction ()
    {

    }

    public void ClickAssignConstructionDepot ()
    {
        // The depot is chosen in the side panel; the later depot change event refreshes the depot
        // groups again.
        GameUI.instance.entityInfoPanel2UI.OpenSelectRoadBridgeConstructionDepotSidePanel(roadBridge);
        RefreshConstructionDepotState();
    }

    public void ClickUnassignConstructionDepot()
    {
        // Records the unassignment of the current depot, then refreshes the depot groups.
        Game.instance.RecordUserCommand(new UnassignRoadBridgeConstructionDepotUserCommand(roadBridge, roadBridge.constructionDepot), Player.me);
        RefreshConstructionDepotState();
    }

    public void ClickConstructionYard ()
    {
        // Centres the camera on the assigned depot.
        CameraManager.instance.CentreOnFloorPosition(roadBridge.constructionDepot, 0.35f);
    }
    #endregion UI Triggers
}
