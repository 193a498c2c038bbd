/*
 * Pooled row for one natural resource type that a surface miner could collect. Refresh puts the
 * row into one of three states, based on the miner's collector info and current target: locked,
 * already selected, or selectable. Click hands the row to the owning panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EntityInfoSelectNaturalResourceTypeRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI mainLbl;
    public TextMeshProUGUI requirementsLbl;

    public Button selectBtn;
    public GameObject selectedGrp;
    public GameObject lockedGrp;

    public Color mainTextCol;
    public Color lockedTextCol;
    
    public NaturalResourceID naturalResourceTypeId { get; private set; }

    private EntityInfoSelectNaturalResourceTypeUI sidePanelUI;
    private Building surfaceMiner;

    private bool isToggled;

    public void Init(EntityInfoSelectNaturalResourceTypeUI sidePanelUI, Building surfaceMiner, NaturalResourceID naturalResourceTypeId)
    {
        this.sidePanelUI = sidePanelUI;
        this.surfaceMiner = surfaceMiner;
        this.naturalResourceTypeId = naturalResourceTypeId;
        mainLbl.text = naturalResourceTypeId.ToName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceTypeId);
        Refresh();
    }

    public override void Deactivate()
    {
        isToggled = false;
        sidePanelUI = null;
        surfaceMiner = null;
        base.Deactivate();
    }

    public void Refresh()
    {
        // productionData is cast to the resource-collector data and its info; the row relies on
        // the miner having that kind of production data.
        var info = (surfaceMiner.productionData as BuildingProductionResourceCollectorData).GetInfo() as
            BuildingProductionResourceCollectorDataInfo;
        // Example: a type the info cannot mine is locked, so it has no select button, shows the
        // locked group and requirements, and uses greyed text. A mineable type equal to the
        // current target shows only the selected group.
        bool isLocked = !info.CanMineNaturalResourceTypeId(naturalResourceTypeId);
        selectBtn.gameObject.SetActive(!isLocked && !(surfaceMiner.productionData.targetNaturalResourceTypeId == naturalResourceTypeId));
        lockedGrp.SetActive(isLocked);
        selectedGrp.gameObject.SetActive(!isLocked && surfaceMiner.productionData.targetNaturalResourceTypeId == naturalResourceTypeId);

        requirementsLbl.gameObject.SetActive(isLocked);
        if (isLocked)
        {
            // The requirement text names the age the codex gives for mining this type, followed by
            // the miner's type name.
            Age p = Game.instance.codex.GetResourceCollectorAgeToMine(naturalResourceTypeId);
            requirementsLbl.text =
                ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("NatResReq"),
                    p.ToName(), surfaceMiner.typeId.ToName());
        }

        mainLbl.color = isLocked ? lockedTextCol : mainTextCol;
    }

    public void Click()
    {
        sidePanelUI.OnRowClicked(this);
    }
}
