/*
 * Summarises one building type as a clickable row with its plural name, its count and, if enabled,
 * the average productivity of those buildings. Click passes the type and age to any onClick
 * subscriber. Deactivate clears onClick so a pooled row keeps no old listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingsPanelBuildingTypeRowUI : AssetPoolItem {
    public event System.Action<BuildingID, Age> onClick;

    public Image iconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI countLbl;

    // Production
    public GameObject productivityGrp;
    public Image productivityFillImg;
    public Image productivityFill2Img;
    public TextMeshProUGUI productivityLbl;

    List<Building> buildings;
    BuildingID buildingTypeId;
    Age age;

    bool overrideShowProductivity;

    public void Init(BuildingID buildingTypeId, Age age, List<Building> buildings, bool overrideShowProductivity) {
        this.buildingTypeId = buildingTypeId;
        this.age = age;
        this.overrideShowProductivity = overrideShowProductivity;

        titleLbl.text = Lexicon.GetPluralName(buildingTypeId);
        countLbl.text = buildings.Count.ToString();

        // The icon always uses the level-one sprite, whatever age was passed in.
        iconImg.sprite = IconManager.instance.GetSpriteIcon(buildingTypeId, Age.LEVEL_1);

        this.buildings = buildings;

        Refresh();
    }

    public override void Deactivate() {
        onClick = null;
        buildings = null;

        base.Deactivate();
    }

    /// <summary>
    /// Averages the current productivity factor over buildings that have production data and
    /// ignores the rest, so factors 0.5 and 1.0 give 0.75, shown as "75". showProductivity becomes
    /// true only when valCount is above zero, so the division never divides by zero.
    /// </summary>
    public void Refresh() {
        float val = 0;
        int valCount = 0;
        bool showProductivity = false;

        if (overrideShowProductivity) {
            foreach (Building building in buildings) {
                if (building.productionData != null) {
                    val += building.productionData.GetProductivityFactor(ItemStatsMode.NOW);
                    valCount++;
                    showProductivity = true;
                }
            }
        }

        if (showProductivity) {
            productivityGrp.SetActive(true);

            float factor = val / valCount;

            productivityFillImg.fillAmount = productivityFill2Img.fillAmount = factor;
            productivityLbl.text = Mathf.RoundToInt((factor * 100)).ToString();
        }
        else {
            productivityGrp.SetActive(false);
        }
    }

    public void Click() {
        if (onClick != null) {
            onClick(buildingTypeId, age);
        }
    }
}
