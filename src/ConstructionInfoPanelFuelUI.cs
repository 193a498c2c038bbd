/*
 * Shows the icon of the first fuel requirement: its specific item if set, otherwise its item
 * category. With neither, the previous sprite stays, and fuelRequirements must have at least one
 * entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstructionInfoPanelFuelUI : BaseMonoBehaviour
{
    [Header("Info")]
    public Image icon;

    public void Init(BuildingFuelConsumptionDataInfo info)
    {
        if (info.fuelRequirements[0].itemTypeId != ItemID._NONE)
            this.icon.sprite = IconManager.instance.GetSpriteIcon(info.fuelRequirements[0].itemTypeId);
        else if (info.fuelRequirements[0].itemCategory != Item.Category._NONE)
            this.icon.sprite = IconManager.instance.GetSpriteIcon(info.fuelRequirements[0].itemCategory);

        this.gameObject.SetActive(true);
    }
}
