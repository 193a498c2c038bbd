/*
 * Pooled row comparing an active need before and after a residence upgrade. The icon and name come
 * from the future need, and a null current need marks the entry as new.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityResidenceUpgradeActiveNeedChangeRowUI : AssetPoolItem
{
    public TextMeshProUGUI nameLbl;
    public TextMeshProUGUI rateChangeLbl;
    public TextMeshProUGUI energyLbl;
    public UnityEngine.UI.Image iconImg;

    public void Init (BuildingActiveNeedInfo currentActiveNeedInfo, BuildingActiveNeedInfo futureActiveNeedInfo)
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(futureActiveNeedInfo.itemCategory);
        nameLbl.text = futureActiveNeedInfo.itemCategory.ToName() + (currentActiveNeedInfo == null ? " (NEW)" : "");
        // Energy is energyPotential divided by 30, shown to one decimal, so 45 shows as 1.5 per
        // day; a new need gets a leading plus sign.
        energyLbl.text = (currentActiveNeedInfo == null ? "+" : "") + (futureActiveNeedInfo.energyPotential / 30f).ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");

        // With a current need, the old rate is shown in grey, followed by an arrow and the new
        // rate; otherwise only the new rate is shown.
        if (currentActiveNeedInfo != null)
        {           
            rateChangeLbl.text = "<color=#999999>" + currentActiveNeedInfo.consumptionTime.ToGameDayRateFromSeconds().ToString("0.0") + "/d -> </color>" + futureActiveNeedInfo.consumptionTime.ToGameDayRateFromSeconds().ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
        }
        else
        {
            rateChangeLbl.text = futureActiveNeedInfo.consumptionTime.ToGameDayRateFromSeconds().ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
        }
    }

}
