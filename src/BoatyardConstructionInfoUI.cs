/*
 * Fills a boatyard build-info panel from a BoatInfo: localized labels for the boat's dimensions,
 * storage capacity and top speed, its build time, and one cost icon with an amount per build cost.
 * Init is the single entry point. It picks the cost list once, using an empty list under free
 * construction. That list's count then decides whether the second row shows and which icon slots
 * are active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class BoatyardConstructionInfoUI : BaseMonoBehaviour {
    [Header("Rows")]
    public GameObject row1Grp;
    public GameObject row2Grp;

    [Header("Info")]
    public TextMeshProUGUI dimensionsLbl;
    public TextMeshProUGUI capacityLbl;
    public TextMeshProUGUI speedLbl;
    public GameObject timeGrp;
    public TextMeshProUGUI timeLbl;
    public Image[] icons;
    public TextMeshProUGUI[] amountLbls;

    /// <summary>
    /// Set in Init to either the BoatInfo's own cost list (the same list object) or a new empty
    /// list.
    /// </summary>
    private List<Cost> buildCosts;

    public void Init(BoatInfo boatInfo) {
        dimensionsLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityBoatyardDockBoatDimensions").FormatString(boatInfo.length, boatInfo.breadth);
        capacityLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityBoatyardDockBoatCapacity").FormatString(boatInfo.GetCompInfo<EntityStorageDataInfo>(EntityDataComponent.TypeID.Storage).GetTotalStorageCapacity());
        speedLbl.text = I2.Loc.LocalizationManager.GetTranslation("EntityBoatyardDockBoatSpeed").FormatString(boatInfo.GetCompInfo<BoatLocomotorDataInfo>(EntityDataComponent.TypeID.Boat_Locomotor).maxSpeed.ToSpeedDisplay());
        timeLbl.text = boatInfo.buildTime.ToGameDaysDisplayFromSeconds();

        // Under free construction nothing is charged, so the costs become empty and the build-time
        // group is hidden.
        if (!Game.instance.isFreeConstruction) {
            buildCosts = boatInfo.buildCosts;
            timeGrp.SetActive(true);
        } else {
            buildCosts = new List<Cost>();
            timeGrp.SetActive(false);
        }

        // The first row holds three cost slots, so a fourth cost needs row two; for example, 4
        // costs show row 2 and activate slots 0 to 3.
        row2Grp.SetActive(buildCosts.Count > 3);
        // Runs over icons.Length, so amountLbls must be at least as long as icons, and costs past
        // the last slot are not shown; slots past the cost count are hidden.
        for (int i = 0; i < icons.Length; i++) {
            icons[i].gameObject.SetActive(i < buildCosts.Count);
            amountLbls[i].gameObject.SetActive(i < buildCosts.Count);

            if (i < buildCosts.Count) {
                icons[i].sprite = IconManager.instance.GetSpriteIcon(buildCosts[i].itemTypeId);
                amountLbls[i].text = buildCosts[i].quantity.ToString();
            }
        }
    }
}
