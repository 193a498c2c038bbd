/*
 * Pooled row for one candidate building in the import side panel, showing its name, its icon and
 * an add or remove control. Init fills the row and records whether it is selectable, RefreshState
 * shows the matching background and button, and UpdateState changes that state later. Add and
 * remove clicks are passed on to the owning panel, while clicking the row itself centres the
 * camera on the target.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectImportBuildingSidePanelRowUI : AssetPoolItem
{
    public GameObject[] defaultGrps;
    public GameObject[] hoverGrps;
    public Image iconImg;
    public GameObject defaultBackgroundGrp;
    public GameObject selectedBackgroundGrp;
    public TMPro.TextMeshProUGUI mainLbl;
    public GameObject subErrorGrp;
    public TMPro.TextMeshProUGUI subErrorLbl;
    public Button selectBtn;
    public Button removeBtn;

    private EntityInfoSelectImportBuildingSidePanelUI sidePanelUI;

    public Building sourceBuilding { get; private set; }

    public Building targetBuilding { get; private set; }

    public ItemDemandBase.SourceType sourceType { get; private set; }

    private bool isToggled;
    private bool isSelectable;

    /// <summary>
    /// Unselectable rows show isEnabledMessage under the name, together with the selected
    /// background and the remove button.
    /// </summary>
    public void Init(EntityInfoSelectImportBuildingSidePanelUI sidePanelUI, Building sourceBuilding, Building targetBuilding, ItemDemandBase.SourceType sourceType, bool isSelectable, string isEnabledMessage)
    {
        this.sidePanelUI = sidePanelUI;
        this.sourceBuilding = sourceBuilding;
        this.targetBuilding = targetBuilding;
        this.sourceType = sourceType;

        mainLbl.text = targetBuilding.GetName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(targetBuilding.typeId, targetBuilding.age);
        this.isSelectable = isSelectable;
        if (isSelectable)
        {
            subErrorGrp.SetActive(false);
        }
        else
        {
            subErrorLbl.text = isEnabledMessage;
            subErrorGrp.SetActive(true);
        }

        RefreshState();
    }

    /// <summary>
    /// Clears the toggle, the references and the hover look, so a reused row starts clean before it
    /// goes back to the pool.
    /// </summary>
    public override void Deactivate()
    {
        isToggled = false;
        sidePanelUI = null;
        sourceBuilding = null;
        targetBuilding = null;
        ChangeHover(false);
        base.Deactivate();
    }

    public void UpdateState(bool isSelectable)
    {
        this.isSelectable = isSelectable;
        RefreshState();
    }

    /// <summary>
    /// Each pair is exclusive: a selectable row shows the default background and the select button,
    /// any other row shows the selected background and the remove button.
    /// </summary>
    private void RefreshState()
    {
        defaultBackgroundGrp.gameObject.SetActive(isSelectable);
        selectedBackgroundGrp.gameObject.SetActive(!isSelectable);
        selectBtn.gameObject.SetActive(isSelectable);
        removeBtn.gameObject.SetActive(!isSelectable);
    }

    /// <summary>
    /// Hovering swaps every default group for the hover groups, and leaving swaps them back.
    /// </summary>
    public void ChangeHover(bool isHover)
    {
        for (int i = 0; i < defaultGrps.Length; i++)
        {
            defaultGrps[i].SetActive(!isHover);
        }
        for (int i = 0; i < hoverGrps.Length; i++)
        {
            hoverGrps[i].SetActive(isHover);
        }
    }

    public void Click()
    {
        CameraManager.instance.CentreOnFloorPosition(targetBuilding, 0.35f);
    }

    public void ClickAdd()
    {
        sidePanelUI.OnRowClicked(this);
    }
    
    public void ClickRemove()
    {
        sidePanelUI.OnRemoveRowClicked(this);
    }
}
