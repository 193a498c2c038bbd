using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One cost of a tech: the item's icon, its amount and the rate it is used at while researching.
/// </summary>
public class TechResearchCostRowUI : AssetPoolItem {

    #region Public Variables
    public Image iconImg;
    public TextMeshProUGUI amountLbl;
    public TextMeshProUGUI rateLbl;
    #endregion

    /// <summary>
    /// researchTimeRate is in seconds and is shown as a game-day rate with one decimal place.
    /// </summary>
    public void Init(Cost cost, float researchTimeRate) {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(cost.itemTypeId);
        amountLbl.text = cost.quantity.ToString();
        rateLbl.text = NumberExtensions.ToGameDayRateFromSeconds(researchTimeRate).ToString("0.0");
    }

}
