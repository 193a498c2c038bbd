/*
 * Shows a road or bridge segment's build time in game days, coloured by the player's construction
 * speed bonus, and its costs as icon and amount pairs spread over up to three rows.
 */
using static Game;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionInfoPanelRoadBridgeSegmentCostsUI : BaseMonoBehaviour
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
        {
            timeLbl.color = timeBonusCol;
        }
        else
        {
            timeLbl.color = timeDefaultCol;
        }
        timeLbl.text = buildTime.ToGameDaysFromSeconds().ToString("0.0");

        // With 3 costs, rows 1 and 2 are shown and slots 0 to 2 are filled; row 3 needs 5 or more
        // costs.
        row2Grp.SetActive(buildCosts.Count > 2);
        row3Grp.SetActive(buildCosts.Count > 4);
        // amountLbls is indexed by the icons length, so it needs at least as many entries as
        // icons; costs past icons.Length are not shown.
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i].gameObject.SetActive(i < buildCosts.Count);
            amountLbls[i].gameObject.SetActive(i < buildCosts.Count);
            if(i < buildCosts.Count)
            {
                icons[i].sprite = IconManager.instance.GetSpriteIcon(buildCosts[i].itemTypeId);
                amountLbls[i].text = buildCosts[i].quantity.ToString();
            }
        }

        gameObject.SetActive(true);
    }
}
