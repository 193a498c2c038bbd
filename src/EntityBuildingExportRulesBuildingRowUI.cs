/*
 * A pooled row that names one building in an export-rule list, showing its icon, its title and a
 * selection highlight. Clicking the row raises onClick with the row itself. Clicking remove asks
 * the owning storage panel to drop that building's export rule. Deactivate clears the owner, the
 * building, the selection and every onClick subscriber, so a reused row carries nothing over from
 * its last use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityBuildingExportRulesBuildingRowUI : AssetPoolItem
{
    #region FIELDS
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    
    public GameObject selectedGrp;

    private bool isSelected = false;
    #endregion

    public Building building { get; private set; }
    
    private List<InWorldEntityOverlayBaseUI> icons = new List<InWorldEntityOverlayBaseUI>();

    private EntityBuildingStorageUI parentStorageUI;

    public event System.Action<EntityBuildingExportRulesBuildingRowUI> onClick;

    #region Init
    public void Init(EntityBuildingStorageUI parentStorageUI, Building building)
    {
        this.parentStorageUI = parentStorageUI;
        this.building = building;
        iconImg.sprite = IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        titleLbl.text = building.GetName();
        RefreshSelected();
    }
    #endregion

    #region BasePoolItem
    public override void Activate()
    {
        base.Activate();
    }

    public override void Deactivate()
    {
        parentStorageUI = null;
        building = null;
        isSelected = false;
        onClick = null;
        base.Deactivate();
    }
    #endregion

    /// <summary>
    /// SetSelected only changes the highlight. The owner decides which row is selected.
    /// </summary>
    public void SetSelected(bool isOn)
    {
        isSelected = isOn;
        RefreshSelected();
    }

    private void RefreshSelected()
    {
        selectedGrp.SetActive(isSelected);
    }

    #region Actions
    public void ClickGoTo()
    {
        if(onClick != null)
        {
            onClick(this);
        }
    }

    public void ClickRemove()
    {
        // This relies on Init having set parentStorageUI; after Deactivate it is null.
        parentStorageUI.OnRemoveBuildingExportRule(building);
    }
    #endregion

}
