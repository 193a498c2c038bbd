/*
 * Draws one workshop in the research overview list with its level, name, current research or
 * status, icon, and cancel and go-to buttons. Init binds the row to the root panel and the
 * building. The toggle's on and off events select or unselect the workshop on the root panel.
 * Deactivate clears the references and the toggle state so the pooled row starts clean.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechResearchOverview2WorkshopRowUI : AssetPoolItem {

    #region Public Vars
    public GameObject backgroundActiveGrp;
    public Toggle mainTgl;
    public TextMeshProUGUI levelLbl;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI subtitleLbl;
    public Button cancelBtn;
    public Button gotoBtn;
    public Image techIconImg;
    #endregion

    private Building building;
    private TechResearchOverview2PanelUI rootPanelUI;

    public void Init(TechResearchOverview2PanelUI rootPanelUI, ToggleGroup toggleGroup, Building building, bool isActive, bool isIdle, bool isSelected) {
        this.rootPanelUI = rootPanelUI;
        this.building = building;
        mainTgl.group = toggleGroup;
        // Ages count from 0, so age 0 shows "(L1)".
        this.levelLbl.text = "(L{0})".FormatString((int)building.age + 1);
        titleLbl.text = building.GetName();

        backgroundActiveGrp.SetActive(isActive);
        // Only idle workshops can be toggled, and a selected workshop is switched on only when it
        // is idle.
        mainTgl.interactable = isIdle;
        if(isSelected && isIdle) {
            mainTgl.isOn = true;
        }

        RefreshState();
        CustomRefresh();
    }

    public override void Deactivate() {
        // rootPanelUI is cleared before isOn is reset, so any Toggle call caused by the reset
        // returns early instead of unselecting the workshop on the panel.
        rootPanelUI = null;
        building = null;
        mainTgl.isOn = false;
        mainTgl.interactable = true;
        base.Deactivate();
    }


    private void RefreshState() {
        titleLbl.text = building.GetName();

        var researchProject = building.techResearchData.GetActiveResearchProject();
        // The cancel button is shown only while there is an active project, and
        // ClickCancelResearch reads that project's tech.
        cancelBtn.gameObject.SetActive((researchProject != null));

        if(researchProject != null) {
            // Shows the tech being researched, or the building's own icon for its age when the
            // building is idle.
            techIconImg.sprite = IconManager.instance.GetSpriteIcon(researchProject.techId);
        }
        else {
            techIconImg.sprite = IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        }
    }

    public void CustomRefresh() {
        var researchProject = building.techResearchData.GetActiveResearchProject();
        if(researchProject != null) {
            // Progress is floored, so 0.999 shows "99%".
            subtitleLbl.text = "{0} - {1}%".FormatString(researchProject.techId.ToName(), Mathf.FloorToInt(researchProject.GetProgress() * 100f));
        }
        else if(building.IsUnderConstruction()) {
            subtitleLbl.text = "Under construction".Translate();
        }
        else {
            subtitleLbl.text = "UnitState_Idle".Translate();
        }
    }

    /// <summary>
    /// Does nothing after Deactivate, when rootPanelUI is null.
    /// </summary>
    public void Toggle(bool isOn) {
        if(rootPanelUI == null) {
            return;
        }
        if(isOn) {
            rootPanelUI.SelectWorkshop(building);
        }
        else {
            rootPanelUI.UnselectWorkshop(building);
        }
    }

    public void ClickCancelResearch() {
        // Holding the skip-warning hotkey sends the cancel command at once; otherwise an alert
        // naming the tech and the hotkey asks first and sends the same command on confirm.
        if(!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning])) {
            GameUI.instance.alertPanelUI.Init("CancelResearchWarning".Translate().FormatString(building.techResearchData.GetActiveResearchProject().techId.ToName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()), () => {
                Game.instance.RecordUserCommand(new CancelTechResearchUserCommand(building), building.ownerData.owner);
            });
        }
        else {
            Game.instance.RecordUserCommand(new CancelTechResearchUserCommand(building), building.ownerData.owner);
        }
    }

    public void ClickGoTo() {
        // The building is copied to a local first, so the reference stays valid even if closing
        // the panel returns this row to the pool, which clears building.
        var goToBuilding = this.building;
        GameUI.instance.CloseTechResearchOverviewPanel(true);
        GameUI.instance.SelectEntity(goToBuilding);
        CameraManager.instance.CentreOnFloorPosition(goToBuilding, 0.35f);
    }

}
