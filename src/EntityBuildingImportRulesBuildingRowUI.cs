/*
 * A pooled row that names one building in an import-rule list, along with a storage type and a
 * selection highlight. Either a storage panel or a port expedition panel owns it, depending on
 * which Init overload runs. Clicking the row raises onClick with the row itself, and remove passes
 * the building and storage type to whichever owner is set. Deactivate clears both owners, the
 * building, the selection and all onClick subscribers before the row goes back to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityBuildingImportRulesBuildingRowUI : AssetPoolItem
{
    #region FIELDS
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    
    public GameObject selectedGrp;

    private bool isSelected = false;
    #endregion

    public Building building { get; private set; }
    /// <summary>
    /// The storage type is kept so that remove can identify which of the building's import rules to
    /// drop.
    /// </summary>
    public EntityStorageData.StorageType storageType { get; private set; }

    private EntityBuildingStorageUI parentStorageUI;
    private EntityPortExpeditionUI parentPortExpeditionUI;

    public event System.Action<EntityBuildingImportRulesBuildingRowUI> onClick;

    #region Init
    public void Init(EntityBuildingStorageUI parentStorageUI, Building building, EntityStorageData.StorageType storageType)
    {
        this.parentStorageUI = parentStorageUI;
        this.building = building;
        this.storageType = storageType;
        RefreshMain();
        RefreshSelected();
    }

    public void Init(EntityPortExpeditionUI parentPortExpeditionUI, Building building, EntityStorageData.StorageType storageType)
    {
        this.parentPortExpeditionUI = parentPortExpeditionUI;
        this.building = building;
        this.storageType = storageType;
        RefreshMain();
        RefreshSelected();
    }

    /// <summary>
    /// Both overloads share this method, and it needs a non-null building.
    /// </summary>
    private void RefreshMain()
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(building.typeId, building.age);
        titleLbl.text = building.GetName();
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
        parentPortExpeditionUI = null;
        building = null;
        isSelected = false;
        onClick = null;
        base.Deactivate();
    }
    #endregion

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
        // Each overload sets only one owner and Deactivate clears both, so normally only one of
        // these two calls runs. If neither owner is set, nothing happens.
        parentStorageUI?.OnRemoveBuildingImportRule(building, storageType);
        parentPortExpeditionUI?.OnRemoveBuildingImportRule(building, storageType);
    }
    #endregion

}
