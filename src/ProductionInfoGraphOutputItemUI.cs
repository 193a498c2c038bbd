/*
 * Shows one output of a building's production: an icon, a rate label and an optional amount label.
 * The Init overload decides whether the output is an item stack or a miscellaneous category.
 * Refresh recomputes the rate for item outputs and otherwise shows a fixed custom string. UnInit
 * clears the references when the item is released.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProductionInfoGraphOutputItemUI : BaseMonoBehaviour {

    public Image itemIconImg;
    public TextMeshProUGUI rateLbl;
    public TextMeshProUGUI amountLbl;

    private BuildingID buildingTypeId;
    public BuildingProductionDataInfo productionDataInfo { get; private set; }
    public ItemStack itemStack { get; private set; }
    public Game.MiscellaneousCategory miscCategory { get; private set; }
    /// <summary>
    /// Empty except for blessing bestower outputs, where it holds the bonus percentage.
    /// </summary>
    private string customRateStr = "";

    public void Init(BuildingID buildingTypeId, BuildingProductionDataInfo productionDataInfo, ItemStack itemStack) {
        this.buildingTypeId = buildingTypeId;
        this.productionDataInfo = productionDataInfo;
        this.itemStack = itemStack;
        customRateStr = "";
        itemIconImg.sprite = IconManager.instance.GetSpriteIcon(itemStack.itemTypeId);
        Refresh();
    }
    public void Init(BuildingID buildingTypeId, BuildingProductionDataInfo productionDataInfo, Game.MiscellaneousCategory miscCategory) {
        this.buildingTypeId = buildingTypeId;
        this.productionDataInfo = productionDataInfo;
        this.miscCategory = miscCategory;
        this.itemStack = null;
        customRateStr = "";
        if (productionDataInfo is BuildingProductionBlessingBestowerDataInfo blessingBestowerDataInfo) {
            // The factor is rounded down to a whole percent, so 0.257 becomes +25%.
            customRateStr = ReusableData.FormatString<int>("+{0}%", Mathf.FloorToInt(blessingBestowerDataInfo.blessingFactor * 100f));
        }
        itemIconImg.sprite = IconManager.instance.GetSpriteIcon(miscCategory);
        Refresh();
    }
    public void UnInit() {
        this.productionDataInfo = null;
        this.itemStack = null;
        this.miscCategory = Game.MiscellaneousCategory._NONE;
    }
    public void Refresh() {
        // Item outputs with a positive quantity are recomputed on each call using the player's
        // current speed multiplier for this building type; any other output shows the custom
        // string.
        if (this.itemStack != null && this.itemStack.quantity > 0) {
            var mult = Player.me.GetBuildingProductionSpeedMultiplier(buildingTypeId);
            rateLbl.text = productionDataInfo.GetUncachedOutputDisplayRate(this.itemStack.itemTypeId, mult);  
            // A multiplier above 1 tints the rate with the monument boost colour.
            rateLbl.color = mult > 1f ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;
            // The amount label is optional, so both branches check it before use.
            if (amountLbl != null) {
                // A quantity of 3 shows as x3.
                amountLbl.text = ReusableData.FormatString<string>("x{0}", this.itemStack.quantity.ToString());
            }
        } else {
            rateLbl.text = customRateStr;
            if (amountLbl != null) {
                amountLbl.text = "";
            }
        }
    }
}
