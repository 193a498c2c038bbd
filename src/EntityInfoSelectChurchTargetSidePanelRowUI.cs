/*
 * A pooled row naming a target building for a church, with its icon chosen by building type and
 * age. The enabled flag given to Init or UpdateState picks between two states. True shows the
 * default background and the select button. False shows the selected background and the remove
 * button. Add and remove clicks are passed to the owning panel, while a plain click centres the
 * camera on the target. Hover swaps the default and hover group arrays, and Deactivate clears
 * hover so a reused row does not start highlighted.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityInfoSelectChurchTargetSidePanelRowUI : AssetPoolItem
{
    private EntityInfoSelectChurchTargetSidePanelUI sidePanelUI;
    public GameObject[] defaultGrps;
    public GameObject[] hoverGrps;
    public Image iconImg;
    public GameObject defaultBackgroundGrp;
    public GameObject selectedBackgroundGrp;
    public TextMeshProUGUI mainLbl;
    public GameObject subErrorGrp;
    public TextMeshProUGUI subErrorLbl;
    public Button selectBtn;
    public Button removeBtn;
    private bool isToggled;
    private bool isSelected;

    public Building sourceBuilding
    {
        get;
        private set;
    }

    public Building targetBuilding
    {
        get;
        private set;
    }

    public void Init(EntityInfoSelectChurchTargetSidePanelUI sidePanelUI, Building sourceBuilding, Building targetBuilding, bool isEnabled, string isEnabledMessage)
    {
        this.sidePanelUI = sidePanelUI;
        this.sourceBuilding = sourceBuilding;
        this.targetBuilding = targetBuilding;
        mainLbl.text = targetBuilding.GetName();
        iconImg.sprite = IconManager.instance.GetSpriteIcon(targetBuilding.typeId, targetBuilding.age);
        // isSelected simply holds the enabled flag. RefreshState uses it as "can be added": true
        // offers select, and false offers remove.
        isSelected = isEnabled;
        // The error line is shown only when the row is disabled, with the message the caller
        // passes. UpdateState later changes the buttons but never this error line.
        if (isEnabled)
        {
            subErrorGrp.SetActive(value: false);
        }
        else
        {
            subErrorLbl.text = isEnabledMessage;
            subErrorGrp.SetActive(value: true);
        }
        RefreshState();
    }

    public override void Deactivate()
    {
        isToggled = false;
        sidePanelUI = null;
        sourceBuilding = null;
        targetBuilding = null;
        // Resetting hover before returning to the pool means the next Init starts with the default
        // groups visible.
        ChangeHover(isHover: false);
        base.Deactivate();
    }

    public void UpdateState(bool isEnabled)
    {
        isSelected = isEnabled;
        RefreshState();
    }

    private void RefreshState()
    {
        defaultBackgroundGrp.gameObject.SetActive(isSelected);
        selectedBackgroundGrp.gameObject.SetActive(!isSelected);
        selectBtn.gameObject.SetActive(isSelected);
        removeBtn.gameObject.SetActive(!isSelected);
    }

    public void ChangeHover(bool isHover)
    {
        // Every default group is set to the opposite of every hover group, so exactly one set
        // shows.
        foreach (GameObject defaultGrp in defaultGrps)
        {
            defaultGrp.SetActive(!isHover);
        }
        foreach (GameObject hoverGrp in hoverGrps)
        {
            hoverGrp.SetActive(isHover);
        }
    }

    public void Click()
    {
        // Clicking the row body only moves the camera to the target building. Adding or removing
        // goes through ClickAdd and ClickRemove.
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
