/*
 * Pooled row naming one building that a military source building can target, shown with its
 * type-and-age icon. Refresh shows the select button unless the row's building is the source's
 * current target, in which case the selected markers show instead; Click hands the row to the
 * owning panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class EntityInfoSelectMilitaryTargetSidePanelRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI mainLbl;

    public Button selectBtn;
    public GameObject selectedIconGrp;
    public GameObject selectedGrp;

    public Color mainTextCol;
    public Color lockedTextCol;
    
    public Building targetBuilding { get; private set; }

    private EntityInfoSelectMilitaryTargetSidePanelUI sidePanelUI;
    private Building sourceBuilding;

    private bool isToggled;

    public void Init(EntityInfoSelectMilitaryTargetSidePanelUI sidePanelUI, Building sourceBuilding,
        Building targetBuilding)
    {
        this.sidePanelUI = sidePanelUI;
        this.sourceBuilding = sourceBuilding;
        this.targetBuilding = targetBuilding;
        mainLbl.text = targetBuilding.GetName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(targetBuilding.typeId, targetBuilding.age);
        Refresh();
    }

    /// <summary>
    /// Clears references and the toggle flag so that a reused row keeps nothing of its last target.
    /// </summary>
    public override void Deactivate()
    {
        isToggled = false;
        sidePanelUI = null;
        sourceBuilding = null;
        targetBuilding = null;
        base.Deactivate();
    }

    public void Refresh()
    {
        // p is true when this row's building is not the current target.
        bool p = sourceBuilding.militaryData.GetCurrentTargetEnemyBuilding() != targetBuilding;
        selectBtn.gameObject.SetActive(p);
        selectedIconGrp.SetActive(!p);
        selectedGrp.SetActive(!p);
    }

    public void Click()
    {
        sidePanelUI.OnRowClicked(this);
    }
}
