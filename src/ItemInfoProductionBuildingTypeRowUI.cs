using UnityEngine.UI;
using UnityEngine;
using TMPro;

/// <summary>
/// One producing building in an item's production info: icon, name, how much of the item waits in
/// its outgoing storage, and whether its production is paused.
/// </summary>
public class ItemInfoProductionBuildingTypeRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI quantityLbl;
    public Image fillImg;
    public GameObject pausedGrp;

    public Building building;

    ItemID itemTypeId;
    Item.Category itemCategory;

    public void Init(Building building, ItemID itemTypeId, Item.Category itemCategory)
    {
        this.building = building;
        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(building);
        titleLbl.text = building.GetName();

        Refresh();
    }

    public override void Deactivate()
    {
        building = null;
        base.Deactivate();
    }

    /// <summary>
    /// A specific item takes precedence over a category; a building without outgoing storage shows
    /// 0 and an empty bar.
    /// </summary>
    public void Refresh()
    {
        if (building == null)
        {
            return;
        }

        int quantity = 0;
        int capacity = 0;

        if (building.outgoingStorageData != null)
        {
            if (itemTypeId != ItemID._NONE)
            {
                quantity = building.outgoingStorageData.GetAmountOfItem(itemTypeId);
                capacity = building.outgoingStorageData.GetCapacityForItem(itemTypeId);
            }
            else if (itemCategory != Item.Category._NONE)
            {
                quantity = building.outgoingStorageData.GetAmountOfItem(itemCategory);
                capacity = building.outgoingStorageData.GetCapacityForItem(itemCategory);
            }
        }

        fillImg.fillAmount = capacity > 0 ? Mathf.Min(1f, (float)quantity / capacity) : 0f;
        quantityLbl.text = quantity.ToString();
        pausedGrp.SetActive(building.productionData != null && !building.productionData.isEnabled);
    }

    public void ClickGoTo()
    {
        CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(building.occupierData.mainBaseLayer), 0.35f);

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section._AUTO);
    }
}
