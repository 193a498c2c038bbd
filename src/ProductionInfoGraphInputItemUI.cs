/*
 * Shows one input of a production graph node in one of two layouts. The rate layout has an icon,
 * an amount and a per-day rate; the simple layout has just an icon. Activate resets both layouts,
 * then fills one from the production requirement, or from the fuel requirement when there is no
 * production requirement.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProductionInfoGraphInputItemUI : BaseMonoBehaviour {

    [Header("Rate")]
    public GameObject rateGrp;
    public Image rateItemIconImg;
    public TextMeshProUGUI rateLbl;
    [Header("Simple")]
    public GameObject simpleGrp;
    public Image simpleItemIconImg;
    public TextMeshProUGUI amountLbl;

    /// <summary>
    /// Hides both layouts and clears the labels, so nothing from an earlier Activate shows through;
    /// if no case below matches, the item stays blank.
    /// </summary>
    private void Reset() {
        rateGrp.SetActive(false);
        simpleGrp.SetActive(false);
        rateLbl.text = "";
        amountLbl.text = "";
    }

    public void Activate(BuildingProductionDataInfo productionDataInfo, BuildingProductionRequirement productionRequirement, BuildingFuelConsumptionRequirement fuelRequirement) {
        Reset();
        // Fields are checked in a fixed order, and the first one not set to _NONE wins: item type,
        // item category, natural resource, individual natural resource, animal, then miscellaneous
        // category.
        if (productionRequirement != null) {
            if (productionRequirement.itemTypeId != ItemID._NONE) {
                rateGrp.SetActive(true);

                rateItemIconImg.sprite = IconManager.instance.GetSpriteIcon(productionRequirement.itemTypeId);
                amountLbl.text = productionRequirement.amount.ToString();
                // The rate needs production info; without it only the icon and amount are shown. A
                // rate of 2.34 shows as 2.3 followed by the translated per-day suffix.
                if (productionDataInfo != null) {
                    rateLbl.text = productionDataInfo.GetInputDisplayRate(productionRequirement.itemTypeId).ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
                return;
            } else if (productionRequirement.itemCategory != Item.Category._NONE) {
                rateGrp.SetActive(true);

                rateItemIconImg.sprite = IconManager.instance.GetSpriteIcon(productionRequirement.itemCategory);
                amountLbl.text = productionRequirement.amount.ToString();
                if (productionDataInfo != null) {
                    rateLbl.text = productionDataInfo.GetInputDisplayRate(productionRequirement.itemCategory).ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
                return;
            } else {
                if (productionRequirement.naturalResourceTypeId != NaturalResourceID._NONE) {
                    simpleGrp.SetActive(true);
                    simpleItemIconImg.sprite = IconManager.instance.GetSpriteIcon(productionRequirement.naturalResourceTypeId);
                    return;

                } else if (productionRequirement.individualNaturalResourceTypeId != NaturalResourceID._NONE) {
                    simpleGrp.SetActive(true);
                    simpleItemIconImg.sprite = IconManager.instance.GetSpriteIcon(productionRequirement.individualNaturalResourceTypeId);
                    return;

                } else if (productionRequirement.animalTypeId != AnimalID._NONE) {
                    simpleGrp.SetActive(true);
                    simpleItemIconImg.sprite = IconManager.instance.GetSpriteIcon(productionRequirement.animalTypeId);
                    return;

                } else if (productionRequirement.miscCatTypeId != Game.MiscellaneousCategory._NONE) {
                    simpleGrp.SetActive(true);
                    simpleItemIconImg.sprite = IconManager.instance.GetSpriteIcon(productionRequirement.miscCatTypeId);
                    return;
                }
            }
        } else if (fuelRequirement != null) {
            rateGrp.SetActive(true);

            // If the fuel requirement names neither an item nor a category, the icon keeps the
            // sprite it had before.
            if (fuelRequirement.itemTypeId != ItemID._NONE) {
                rateItemIconImg.sprite = IconManager.instance.GetSpriteIcon(fuelRequirement.itemTypeId);
            } else if (fuelRequirement.itemCategory != Item.Category._NONE) {
                rateItemIconImg.sprite = IconManager.instance.GetSpriteIcon(fuelRequirement.itemCategory);
            }
            rateLbl.text = fuelRequirement.usageRatePerDay.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
        }
    }

}
