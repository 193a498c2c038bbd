/*
 * A pooled row for one train type in the create-train side panel. Init fills name and icon. When
 * the local player cannot build the train yet, it shows the name of the tech in the type's first
 * requirement. It also subscribes to the station owner's research event so the row refreshes when
 * research completes. Deactivate removes that handler and clears the references, so the row must
 * be deactivated while the station is still set. Click forwards the row to its panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoCreateTrainSidePanelRowUI : AssetPoolItem {
    public Image iconImg;
    public TextMeshProUGUI mainLbl;
    public TextMeshProUGUI requirementLbl;
    public Button selectBtn;
    public GameObject selectedGrp;
    public GameObject lockedGrp;
    public Color mainTextCol;
    public Color lockedTextCol;

    public TrainID trainTypeId { get; private set; }

    EntityInfoCreateTrainSidePanelUI sidePanelUI;
    Building trainStation;
    bool isToggled;

    public void Init(EntityInfoCreateTrainSidePanelUI sidePanelUI, Building trainStation, TrainID trainTypeId) {
        this.sidePanelUI = sidePanelUI;
        this.trainStation = trainStation;
        this.trainTypeId = trainTypeId;

        mainLbl.text = trainTypeId.ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(trainTypeId);

        bool canBuild = Player.me.CanBuildTrain(trainTypeId);
        requirementLbl.gameObject.SetActive(!canBuild);
        if (!canBuild) {
            // The requirement text is set only here; Refresh later toggles its visibility but does
            // not rewrite it.
            requirementLbl.text = ((TechID)trainTypeId.ToInfo().requirements[0].targetId).ToName();
        }

        trainStation.ownerData.owner.onResearchedTech += Me_onResearchedTech;
        Refresh();
    }

    public override void Deactivate() {
        isToggled = false;
        trainStation.ownerData.owner.onResearchedTech -= Me_onResearchedTech;
        sidePanelUI = null;
        trainStation = null;

        base.Deactivate();
    }

    void Me_onResearchedTech(TechID obj) {
        Refresh();
    }

    public void Refresh() {
        bool canBuild = Player.me.CanBuildTrain(trainTypeId);

        requirementLbl.gameObject.SetActive(!canBuild);
        selectBtn.gameObject.SetActive(canBuild);
        lockedGrp.SetActive(!canBuild);
        // The selected group is shown alongside the select button whenever the train is buildable.
        selectedGrp.gameObject.SetActive(canBuild);

        mainLbl.color = canBuild ? mainTextCol : lockedTextCol;
    }

    public void Click() {
        sidePanelUI.OnRowClicked(this);
    }
}
