/*
 * Draws one tree-type row in the forester's tree-choice panel. Init stores the panel, building and
 * flora type, fills in the name and icon, then calls Refresh. Refresh compares this type with the
 * forester's current tree type to show either the select button or the selected marker. It also
 * prints the growth time after any coppicing research. Click hands the row back to the panel, and
 * Deactivate drops the references before the row goes back to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class EntityInfoSelectTreeTypeRowUI : AssetPoolItem {
    public Image iconImg;
    public TextMeshProUGUI mainLbl;
    public TextMeshProUGUI terrainTypeLbl;
    public TextMeshProUGUI growthTimeLbl;
    public Button selectBtn;
    public GameObject selectedGrp;
    public GameObject lockedGrp;
    public Color mainTextCol;
    public Color lockedTextCol;

    /// <summary>
    /// The panel reads this when the row is clicked, to know which flora type to confirm.
    /// </summary>
    public FloraID floraTypeId { get; private set; }
    EntityInfoSelectTreeTypeUI sidePanelUI;
    Building forester;
    bool isToggled;

    /// <summary>
    /// Must run before Refresh or Click, since both use forester and sidePanelUI.
    /// </summary>
    public void Init(EntityInfoSelectTreeTypeUI sidePanelUI, Building forester, FloraID floraTypeId) {
        this.sidePanelUI = sidePanelUI;
        this.forester = forester;
        this.floraTypeId = floraTypeId;

        mainLbl.text = floraTypeId.ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(floraTypeId);
        
        Refresh();
    }

    /// <summary>
    /// Clears the references so a pooled row keeps no building or panel alive; Init must run again
    /// before the row is reused.
    /// </summary>
    public override void Deactivate() {
        isToggled = false;
        sidePanelUI = null;
        forester = null;
        base.Deactivate();
    }

    public void Refresh() {
        var isEnabled = true;


        // The cast assumes the forester's production data is forestry data; the current type
        // decides which of the select and selected groups is shown.
        var curTreeTypeId = ((BuildingProductionForestryData)forester.productionData).currentTreeTypeId;

        selectBtn.gameObject.SetActive(isEnabled && curTreeTypeId != floraTypeId);
        lockedGrp.SetActive(!isEnabled);
        selectedGrp.gameObject.SetActive(isEnabled && curTreeTypeId == floraTypeId);

        terrainTypeLbl.gameObject.SetActive(true);
        terrainTypeLbl.text = Lexicon.GetValidTerrainDescription(floraTypeId);

        //  Growth time.
        var growthTime = floraTypeId.ToInfo().growthTime;

        // Only the highest researched coppicing level applies, so the bonuses don't stack. The
        // bonus is taken as a fraction of the base time: a base of 100 with a bonus of 0.25
        // becomes 100 - 25 = 75.
        if (forester.ownerData.owner.HasResearchedTech(TechID.COPPICING_3)) {
            growthTime -= growthTime * TechID.COPPICING_3.ToInfo<CoppicingTechInfo>().growthSpeedBonus;
        }
        else if (forester.ownerData.owner.HasResearchedTech(TechID.COPPICING_2)) {
            growthTime -= growthTime * TechID.COPPICING_2.ToInfo<CoppicingTechInfo>().growthSpeedBonus;
        }
        else if (forester.ownerData.owner.HasResearchedTech(TechID.COPPICING_1)) {
            growthTime -= growthTime * TechID.COPPICING_1.ToInfo<CoppicingTechInfo>().growthSpeedBonus;
        }


        // The formatted game time is substituted into the translated template.
        growthTimeLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("TreeGrowthTime"), growthTime.FormatGameTime());

        mainLbl.color = isEnabled ? mainTextCol : lockedTextCol;
    }

    public void Click() {
        sidePanelUI.OnRowClicked(this);
    }
}
