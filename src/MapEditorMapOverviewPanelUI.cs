/*
 * Runs the full-screen map overview. While it is open, normal camera control is off, global map
 * mode is on, and one of three sub-panels is shown with its top bar: natural resources, water
 * contents or runestones. The category toggles go through ChangeCategory, which closes the current
 * sub-panel before it opens the next one. The chosen category is kept between openings. InitGame
 * must run first, so that the map holder has its UI camera and each sub-panel is set up and
 * hidden. Each frame the map camera is updated, and the zoom slider follows the camera zoom unless
 * the user is dragging it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapEditorMapOverviewPanelUI : DraggablePanel {

    public enum Category {
        /// <summary>
        /// Fish selects the water contents sub-panel and top bar.
        /// </summary>
        Natural_Resources, Fish, Runestones
    }

    [Header("Header")]
    public Toggle naturalResourcesTgl;
    [Header("Header")]
    public GameObject naturalResourcesTopBarGrp;
    public GameObject waterContentsTopBarGrp;
    public GameObject runestonesTopBarGrp;

    [Header("Panels")]
    public MapOverviewPanelNaturalResourcesSubPanelUI naturalResourceSubPanelUI;
    public MapOverviewPanelWaterContentsSubPanelUI waterContentsSubPanelUI;
    public MapOverviewPanelRunestonesSubPanelUI runestonesSubPanelUI;

    [Header("Map")]
    public MapOverviewMapHolderUI mapHolderUI;
    public Slider zoomSld;
    public RectTransform indicatorHolderTfm;
    public RectTransform testTfm;

    [Header("Islands")]
    public TextMeshProUGUI currentDiscoveredIslandsLbl;
    public TextMeshProUGUI totalIslandsLbl;

    /// <summary>
    /// Starts as Natural_Resources, the enum's default value, so the first Activate opens that
    /// category; later calls to Activate reopen whichever category was chosen last.
    /// </summary>
    private Category currentCategory;
    /// <summary>
    /// Null until the first ChangeCategory, which is why Close checks it before use.
    /// </summary>
    private MapOverviewPanelSubPanelUI currentSubPanelUI;

    /// <summary>
    /// True while the user holds the zoom slider; Update then stops overwriting the slider, and
    /// ChangeZoomSliderValue may push the slider value to the camera.
    /// </summary>
    private bool isManuallyChangingZoomSlider;

    public void InitGame() {
        mapHolderUI.InitCam();
        naturalResourceSubPanelUI.InitGame();
        waterContentsSubPanelUI.InitGame();
        runestonesSubPanelUI.InitGame();

        naturalResourceSubPanelUI.gameObject.SetActive(false);
        waterContentsSubPanelUI.gameObject.SetActive(false);
        runestonesSubPanelUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reopens the remembered category, so its sub-panel gets a fresh Open each time the overview
    /// is shown.
    /// </summary>
    public void Activate() {
        CameraManager.instance.SetEnabled(false);
        OnUpdateIslands();
        ResourceSingleton<GlobalAssetManager>.Instance.ChangeMapMode(true);
        ChangeCategory(currentCategory);
        this.gameObject.SetActive(true);
    }

    private void ChangeCategory(Category newCategory) {
        this.currentCategory = newCategory;

        // The old sub-panel is closed before currentSubPanelUI is replaced; reassigning it first
        // would leave the old one open.
        currentSubPanelUI?.Close();

        // All three top bars are hidden, then the matching case below shows only the one for the
        // new category.
        naturalResourcesTopBarGrp.SetActive(false);
        waterContentsTopBarGrp.SetActive(false);
        runestonesTopBarGrp.SetActive(false);
        switch (newCategory) {
            case Category.Natural_Resources: {
                    naturalResourcesTopBarGrp.SetActive(true);

                    currentSubPanelUI = naturalResourceSubPanelUI;
                    break;
                }
            case Category.Fish: {
                    waterContentsTopBarGrp.SetActive(true);

                    currentSubPanelUI = waterContentsSubPanelUI;
                    break;
                }
            case Category.Runestones: {
                    runestonesTopBarGrp.SetActive(true);

                    currentSubPanelUI = runestonesSubPanelUI;
                    break;
                }
        }
        currentSubPanelUI.Open();
    }

    private void OnUpdateIslands() {
        this.currentDiscoveredIslandsLbl.text = Player.me.discoveredLandMasses.Count.ToString();
        this.totalIslandsLbl.text = Game.instance.floorData.landMasses.Count.ToString();
    }

    /// <summary>
    /// Renders the map camera once on demand, then refreshes the active sub-panel; this needs
    /// Activate to have picked a sub-panel already.
    /// </summary>
    public void CustomRefresh() {
        CameraManager.instance.mapCam.Render();
        currentSubPanelUI.Refresh();
    }

    /// <summary>
    /// Undoes what Activate set up: camera control is restored and global map mode is turned off.
    /// </summary>
    public override void Close() {
        CameraManager.instance.SetEnabled(true);
        if (currentSubPanelUI != null) {
            this.currentSubPanelUI.Close();
        }
        ResourceSingleton<GlobalAssetManager>.Instance.ChangeMapMode(false);
        this.gameObject.SetActive(false);
    }

    private void Update() {
        CameraManager.instance.CustomMapCameraUpdate();
        var point = new Vector3(0f,0f, 0f);
        testTfm.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, point.x * indicatorHolderTfm.rect.width, 0f);
        testTfm.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, point.y * indicatorHolderTfm.rect.height, 0f);
        // Skipped while the user drags the slider, so the camera zoom does not fight the slider
        // position.
        if (!this.isManuallyChangingZoomSlider) {
            zoomSld.value = CameraManager.instance.GetZoomFactor();
        }
    }

    //===Buttons

    public void ClickResourceCat(bool isOn) {
        // Toggles also report being switched off; only the isOn event of the newly chosen category
        // changes the panel.
        if (!isOn) {
            return;
        }
        ChangeCategory(Category.Natural_Resources);
    }
    public void ClickFishCat(bool isOn) {
        if (!isOn) {
            return;
        }
        ChangeCategory(Category.Fish);
    }
    public void ClickRunestonesCat(bool isOn) {
        if (!isOn) {
            return;
        }
        ChangeCategory(Category.Runestones);
    }

    public void StartZoomChangeSlider() {
        isManuallyChangingZoomSlider = true;
    }
    public void StopZoomChangeSlider() {
        isManuallyChangingZoomSlider = false;
    }
    /// <summary>
    /// Values that arrive while the flag is clear, such as those Update writes into the slider, are
    /// not sent back to the camera.
    /// </summary>
    public void ChangeZoomSliderValue(float val) {
        if (isManuallyChangingZoomSlider) {
            CameraManager.instance.SetZoomFactor(val);
        }
    }

    //=== Indicator Visibility

    public void ClickVisHeader() {
        // Passes the request to the active sub-panel, which decides how its indicators are
        // toggled.
        this.currentSubPanelUI.OnToggleAllIndicators();
    }
}
