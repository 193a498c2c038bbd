/*
 * Fills the build cost section with the construction time, adjusted for the player's speed bonus,
 * and one icon and amount per cost item. Rows are shown only as the number of costs requires.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConstructionInfoPanelCostsUI : BaseMonoBehaviour
{
    [Header("Rows")]
    public GameObject row1Grp;
    public GameObject row2Grp;
    public GameObject row3Grp;

    [Header("Info")]
    public Color timeBonusCol;
    public Color timeDefaultCol;
    public TextMeshProUGUI timeLbl;
    public Image[] icons;
    public TextMeshProUGUI[] amountLbls;

    public void Init(List<Cost> buildCosts, float buildTime)
    {
        if (Player.me.HasBuildingConstructionSpeedBonus())
            this.timeLbl.color = this.timeBonusCol;
        else this.timeLbl.color = this.timeDefaultCol;

        // Time is divided by the speed multiplier before conversion to game days, so 60 seconds
        // with a multiplier of 2 becomes 30 seconds, then shown with one decimal.
        this.timeLbl.text = (buildTime / Player.me.GetBuildingConstructionSpeedMultiplier()).ToGameDaysFromSeconds().ToString("0.0");
        // Two costs fit per row: 3 or 4 costs show row 2, and 5 or more also show row 3.
        this.row2Grp.SetActive(buildCosts.Count > 2);
        this.row3Grp.SetActive(buildCosts.Count > 4);

        // amountLbls must be at least as long as icons. Costs beyond icons.Length are not shown,
        // and unused slots are hidden.
        for (int iconCounter = 0; iconCounter < this.icons.Length; iconCounter++)
        {
            this.icons[iconCounter].gameObject.SetActive(iconCounter < buildCosts.Count);
            this.amountLbls[iconCounter].gameObject.SetActive(iconCounter < buildCosts.Count);

            if (iconCounter < buildCosts.Count)
            {
                this.icons[iconCounter].sprite = IconManager.instance.GetSpriteIcon(buildCosts[iconCounter].itemTypeId);
                this.amountLbls[iconCounter].text = buildCosts[iconCounter].quantity.ToString();
            }
        }

        this.gameObject.SetActive(true);
    }
}
