/*
 * Shows one output of a building's production: either an item stack's icon with its optimal
 * per-day rate, or a miscellaneous category's icon, where church blessings show their blessing
 * factor as a percentage. Each Init overload stores the data, sets the sprite and calls Refresh;
 * UnInit clears the stored state, after which Refresh does nothing.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static Game;

public class ProductionGraphOutputItemUI : BaseMonoBehaviour {

    public Image itemIconImg;

    public TextMeshProUGUI rateLbl;

    public BuildingProductionData productionData {
        get;
        private set;
    }

    public ItemStack itemStack {
        get;
        private set;
    }

    public MiscellaneousCategory miscCategory {
        get;
        private set;
    }

    public void Init(BuildingProductionData productionData, ItemStack itemStack) {

        this.productionData = productionData;

        this.itemStack = itemStack;

        itemIconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);

        Refresh();
    }

    public void Init(BuildingProductionData productionData, MiscellaneousCategory miscCategory) {

        this.productionData = productionData;

        this.miscCategory = miscCategory;

        itemIconImg.sprite = IconManager.instance.GetSpriteIcon(miscCategory);

        Refresh();
    }

    public void UnInit() {

        productionData = null;

        itemStack = null;

        miscCategory = MiscellaneousCategory._NONE;

    }

    public void Refresh() {

        if (productionData == null)
            return;

        // The item stack is checked before the category, so reusing this row for a category relies
        // on UnInit having cleared the stack.
        if (itemStack != null) {
            // Tinted with the boost colour when the building has a proximity boost or when its
            // owner's speed multiplier for this building type is above 1.
            rateLbl.color = productionData.building.HasProximityBoost() || productionData.building.ownerData.owner.GetBuildingProductionSpeedMultiplier(productionData.building.typeId) > 1f ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;

            rateLbl.text = "{0}{1}".FormatString(productionData.optimalItemProductionRates[itemStack.itemTypeId].ToString("0.0"), I2.Loc.LocalizationManager.GetTranslation("PerDayShort"));
        }
        else if (miscCategory == MiscellaneousCategory.CHURCH_BLESSING) {

            // The factor is scaled to a percentage and floored; for example, 0.25 shows +25%.
            rateLbl.text = "+{0}%".FormatString(Mathf.FloorToInt((productionData as BuildingProductionBlessingBestowerData).GetMyInfo().blessingFactor * 100));
        }
        else {
            rateLbl.text = "";
        }
    }

}
