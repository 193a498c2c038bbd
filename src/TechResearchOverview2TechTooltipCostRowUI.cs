/*
 * Shows one tech cost in a tooltip: the item icon, the quantity and a per-day rate built from a
 * seconds-based time supplied by the caller.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TechResearchOverview2TechTooltipCostRowUI : AssetPoolItem {

    #region Public Variables
    public Image iconImg;
    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI rateLbl;
    #endregion

    public void Init(Cost cost, float researchTimeRate) {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(cost.itemTypeId);
        amountLbl.text = cost.quantity.ToString();
        // The caller's value in seconds is converted with ToGameDayRateFromSeconds and shown with
        // one decimal place.
        rateLbl.text = NumberExtensions.ToGameDayRateFromSeconds(researchTimeRate).ToString("0.0");
    }

    public override void Deactivate() {
        base.Deactivate();
    }

}
