/*
 * Draws one building's row: its icon and name, how much of the chosen item or item category it
 * stores, shown with two fill bars, and overlay icons for its state. Init must run before
 * Activate, because Activate subscribes to events on the building that Init stores. Any demand
 * added to or removed from that building rebuilds the overlay icons. Deactivate unsubscribes,
 * returns the icons to the asset pool and forgets the building, so the pooled row can be reused
 * for another one. Refresh recomputes only the amount and the bars, and is called from Init and by
 * the parent list.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class ItemInfoStorageBuildingTypeRowUI : AssetPoolItem
{

    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI quantityLbl;
    public Image fillImg1;
    public Image fillImg2;
    public Transform iconHolderTfm;

    public Building building;

    ItemID itemTypeId;
    Item.Category itemCategory;

    /// <summary>
    /// Overlay icons currently placed under iconHolderTfm; GetOverlays fills this list and
    /// ClearIcons empties it.
    /// </summary>
    List<InWorldEntityOverlayBaseUI> icons = new List<InWorldEntityOverlayBaseUI>();

    public void Init(Building building, ItemID itemTypeId, Item.Category itemCategory)
    {
        this.building = building;
        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;

        iconImg.sprite = IconManager.instance.GetSpriteIcon(building);
        titleLbl.text = building.GetName();

        Refresh();

        RefreshIcons();
    }

    public override void Activate()
    {
        building.onItemDemandAdded += Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded += Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved += Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved += Building_onItemCategoryDemandRemoved;
        base.Activate();
    }

    public override void Deactivate()
    {
        building.onItemDemandAdded -= Building_onItemDemandAdded;
        building.onItemCategoryDemandAdded -= Building_onItemCategoryDemandAdded;
        building.onItemDemandRemoved -= Building_onItemDemandRemoved;
        building.onItemCategoryDemandRemoved -= Building_onItemCategoryDemandRemoved;
        ClearIcons();
        building = null;
        base.Deactivate();
    }

    public void Refresh()
    {
        int quantity = 0;
        int capacity = 0;

        // A specific item takes precedence over a category; if both are _NONE, the row shows 0 and
        // empty bars.
        if (itemTypeId != ItemID._NONE)
        {
            // Outgoing storage is preferred; temporary storage is read only when the building has
            // no outgoing storage, and with neither the row stays at 0 of 0.
            if (building.outgoingStorageData != null)
            {
                quantity = building.outgoingStorageData.GetAmountOfItem(itemTypeId);
                capacity = building.outgoingStorageData.GetCapacityForItem(itemTypeId);
            }
            else if (building.temporaryStorageData != null)
            {
                quantity = building.temporaryStorageData.GetAmountOfItem(itemTypeId);
                capacity = building.temporaryStorageData.GetCapacityForItem(itemTypeId);
            }
        }
        else if (itemCategory != Item.Category._NONE)
        {
            if (building.outgoingStorageData != null)
            {
                quantity = building.outgoingStorageData.GetAmountOfItem(itemCategory);
                capacity = building.outgoingStorageData.GetCapacityForItem(itemCategory);
            }
            else if (building.temporaryStorageData != null)
            {
                quantity = building.temporaryStorageData.GetAmountOfItem(itemCategory);
                capacity = building.temporaryStorageData.GetCapacityForItem(itemCategory);
            }
        }

        float fillAmount = 0;

        // Zero capacity leaves the bars empty and avoids dividing by zero; otherwise the ratio is
        // capped at 1, so 150 of 100 fills the bars fully while the label still shows 150.
        if (capacity > 0)
        {
            fillAmount = (float)quantity / capacity;

            if (fillAmount > 1)
            {
                fillAmount = 1;
            }
        }

        fillImg1.fillAmount = fillAmount;
        fillImg2.fillAmount = fillAmount;

        quantityLbl.text = quantity.ToString();
    }

    /// <summary>
    /// The demand argument is ignored; any demand change rebuilds the whole icon set.
    /// </summary>
    void Building_onItemDemandAdded(ItemDemand obj)
    {
        RefreshIcons();
    }

    void Building_onItemCategoryDemandAdded(ItemCategoryDemand obj)
    {
        RefreshIcons();
    }

    void Building_onItemDemandRemoved(ItemDemand obj)
    {
        RefreshIcons();
    }

    void Building_onItemCategoryDemandRemoved(ItemCategoryDemand obj)
    {
        RefreshIcons();
    }

    void ClearIcons()
    {

        int j = icons.Count;

        while (j-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[j]);
        }

        icons.Clear();
    }

    void RefreshIcons()
    {
        ClearIcons();

        // GetOverlays adds into the icons list that ClearIcons has just emptied; each icon is then
        // switched to UI mode before it is placed under the row.
        InWorldEntityOverlayHolderUI.GetOverlays(icons, building, InWorldEntityOverlayHolderUI.RefreshTypes._ALL, InWorldEntityOverlayHolderUI.FilterMode.BUILDING_ROW);

        int j = icons.Count;

        for (int i = 0; i < j; i++)
        {
            icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.UI);
            icons[i].Activate(iconHolderTfm);
        }
    }

    public void ClickGoTo()
    {
        // Centres on the ground position of the building's main base layer, then selects the
        // building so its panel opens with the section chosen automatically.
        CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(building.occupierData.mainBaseLayer), 0.35f);

        GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section._AUTO);
    }
}
