/*
 * Runs the map overview screen and switches between its category sub-panels. Activate reopens the
 * last chosen category, turns off the main camera, puts the global assets into map mode, fills in
 * the island counts and shows help on the first visit; Close reverses these steps. The category
 * toggles route through ChangeCategory, which closes the current sub-panel before opening the
 * next. Each frame, Update drives the map camera, places testTfm over the headquarters and keeps
 * the zoom slider in step with the camera unless the user is dragging it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapOverviewPanelUI : CorePanelUI
{
    /// <summary>
    /// Defaults to Natural_Resources, the first enum member, and is kept across closes so Activate
    /// reopens the last category.
    /// </summary>
    private MapOverviewPanelUI.Category currentCategory;
    [Header("Toggles")]
    public Toggle runestonesTgl;
    [Header("Header")]
    public GameObject naturalResourcesTopBarGrp;
    public GameObject waterContentsTopBarGrp;
    public GameObject runestonesTopBarGrp;
    [Header("Panels")]
    public MapOverviewPanelNaturalResourcesSubPanelUI naturalResourceSubPanelUI;
    public MapOverviewPanelWaterContentsSubPanelUI waterContentsSubPanelUI;
    public MapOverviewPanelRunestonesSubPanelUI runestonesSubPanelUI;
    /// <summary>
    /// Null until the first ChangeCategory, which is why Close checks for null first.
    /// </summary>
    private MapOverviewPanelSubPanelUI currentSubPanelUI = null;
    [Header("Map")]
    public MapOverviewMapHolderUI mapHolderUI;
    public Slider zoomSld;
    public RectTransform indicatorHolderTfm;
    public RectTransform testTfm;
    [Header("Islands")]
    public TextMeshProUGUI currentDiscoveredIslandsLbl;
    public TextMeshProUGUI totalIslandsLbl;
    [Header("Map")]
    public HelpPanelUI helpPanelUI;
    /// <summary>
    /// True while the user drags the slider. In that state, Update leaves the slider alone and
    /// ChangeZoomSliderValue passes its values to the camera.
    /// </summary>
    private bool isManuallyChangingZoomSlider = false;

    public enum Category
    {
        Natural_Resources,
        Boat_Routes,
        Fish,
        Runestones
    }

    public override void InitGame()
    {
        mapHolderUI.InitCam();

        this.runestonesTgl.gameObject.SetActive(false);
        // The runestones toggle shows only if the map has small or large runestones; the ||
        // short-circuits, so Large is checked only when the Small lookup fails.
        if (Game.instance.TryGetFlorasById(FloraID.Small_Runestone, out
            var fs1) ||
            Game.instance.TryGetFlorasById(FloraID.Large_Runestone, out
            var fs2))
        {
            this.runestonesTgl.gameObject.SetActive(true);
        }

        // Each sub-panel's InitGame seeds its toggle states; all of them start hidden until
        // ChangeCategory opens one.
        naturalResourceSubPanelUI.InitGame();
        waterContentsSubPanelUI.InitGame();
        runestonesSubPanelUI.InitGame();
        naturalResourceSubPanelUI.gameObject.SetActive(false);
        waterContentsSubPanelUI.gameObject.SetActive(false);
        runestonesSubPanelUI.gameObject.SetActive(false);
    }

    public override void Activate(float customRefreshDelay = -1)
    {
        this.ChangeCategory(currentCategory);

        CameraManager.instance.SetEnabled(false);
        OnUpdateIslands();

        ResourceSingleton<GlobalAssetManager>.Instance.ChangeMapMode(true);

        helpPanelUI.gameObject.SetActive(false);
        if (!ProjectRomeUser.me.hasCheckedMap)
        {
            OpenHelp();
            Player.me.RegisterSeenMap();
        }

        // Always passes 1.0f as the refresh delay, whatever customRefreshDelay holds.
        base.Activate(1.0f);
    }

    private void ChangeCategory(Category newCategory)
    {
        currentCategory = newCategory;

        // Closing first returns the old panel's pooled rows and markers; choosing the same
        // category closes and rebuilds that panel.
        currentSubPanelUI?.Close();

        naturalResourcesTopBarGrp.SetActive(false);
        waterContentsTopBarGrp.SetActive(false);
        runestonesTopBarGrp.SetActive(false);
        switch (newCategory)
        {
            case Category.Natural_Resources:
                naturalResourcesTopBarGrp.SetActive(true);
                currentSubPanelUI = naturalResourceSubPanelUI;
                break;

            case Category.Fish:
                waterContentsTopBarGrp.SetActive(true);
                currentSubPanelUI = waterContentsSubPanelUI;
                break;

            case Category.Runestones:
                runestonesTopBarGrp.SetActive(true);
                currentSubPanelUI = runestonesSubPanelUI;
                break;

            // Boat_Routes has no panel or header of its own, so it reuses the natural-resources
            // panel with all header groups hidden.
            case Category.Boat_Routes:
                currentSubPanelUI = naturalResourceSubPanelUI;
                break;
        }

        // The switch sets a panel for all four categories, so currentSubPanelUI is not null here.
        currentSubPanelUI.Open();
    }

    private void OnUpdateIslands()
    {
        currentDiscoveredIslandsLbl.text = Player.me.discoveredLandMasses.Count.ToString();
        totalIslandsLbl.text = Game.instance.floorData.landMasses.Count.ToString();
    }

    protected override void CustomRefresh()
    {
        // Renders the map camera before the sub-panel refreshes its rows and markers.
        CameraManager.instance.mapCam.Render();

        this.currentSubPanelUI.Refresh();
    }

    public override void Close()
    {
        CameraManager.instance.SetEnabled(true);

        if(this.currentSubPanelUI != null)
        {
            this.currentSubPanelUI.Close();
        }

        ResourceSingleton<GlobalAssetManager>.Instance.ChangeMapMode(false);

        base.Close();
        GameUI.instance.CloseMapOverviewPanel(false);
    }

    private void Update()
    {
        CameraManager.instance.CustomMapCameraUpdate();

        // The returned x and y are used as fractions of the indicator holder's size; for example,
        // x = 0.25 on an 800-wide holder gives a left inset of 200. The size is 0, so only the
        // position changes.
        Vector3 vector = CameraManager.instance.GetPosForWorldObj(Player.me.headquarters.occupierData.mainBaseLayer.coord);

        testTfm.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, vector.x * (float)this.indicatorHolderTfm.rect.width, 0f);

        testTfm.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, vector.y * (float)this.indicatorHolderTfm.rect.height, 0f);

        if (!isManuallyChangingZoomSlider)
        {
            zoomSld.value = CameraManager.instance.GetZoomFactor();
        }
    }

    protected override void OpenHelp()
    {
        this.helpPanelUI.Init(Lexicon.HelpType.MapPanel);
    }

    public void ClickResourceCat(bool isOn)
    {
        // Toggle events fire for both on and off, and only the on event switches, so a change
        // inside a toggle group acts once.
        if (!isOn)
        {
            return;
        }
        ChangeCategory(Category.Natural_Resources);
    }

    public void ClickFishCat(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        ChangeCategory(Category.Fish);
    }

    public void ClickRunestonesCat(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        ChangeCategory(Category.Runestones);
    }

    public void ClickBoatRoutesCat(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        ChangeCategory(Category.Boat_Routes);
    }

    public void StartZoomChangeSlider()
    {
        this.isManuallyChangingZoomSlider = true;
    }
    
    public void StopZoomChangeSlider()
    {
        this.isManuallyChangingZoomSlider = false;
    }

    public void ChangeZoomSliderValue(float val)
    {
        // Only a drag reaches the camera; when Update sets the slider value, the flag is false, so
        // nothing is fed back to the camera.
        if (this.isManuallyChangingZoomSlider)
        {
            CameraManager.instance.SetZoomFactor(val);
        }
    }

    public void ClickVisHeader()
    {
        // Delegates to the sub-panel that is open, which flips all of its indicator toggles
        // together.
        this.currentSubPanelUI.OnToggleAllIndicators();
    }
}
