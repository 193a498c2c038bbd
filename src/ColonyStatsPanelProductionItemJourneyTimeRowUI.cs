/*
 * A pooled list row that shows one item delivery record: the item icon, the source and destination
 * building names, how many game days ago the item arrived, and the journey time factor as a
 * percentage with one of three status groups. Init stores the record and fills every widget from
 * it. The owning panel sets the selection highlight through ChangedSelected and hears about clicks
 * through onClick. Before the row goes back to the pool, Deactivate drops the record, the
 * highlight and all click subscribers, so a reused row starts with no handlers.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColonyStatsPanelProductionItemJourneyTimeRowUI : AssetPoolItem
{
    public GameObject selectedGrp;
    public Image iconImg;
    public TextMeshProUGUI sourceLbl;
    public TextMeshProUGUI destinationLbl;
    public TextMeshProUGUI whenLbl;
    public TextMeshProUGUI timeFactorLbl;
    public GameObject onTimeGrp;
    public GameObject warningTimeGrp;
    public GameObject alertTimeGrp;

    public BuildingItemArrivalRecord itemArrivalRecord { get; private set; }

    public event Action<ColonyStatsPanelProductionItemJourneyTimeRowUI> onClick;

    public void Init(BuildingItemArrivalRecord itemArrivalRecord)
    {
        this.itemArrivalRecord = itemArrivalRecord;
        Refresh();
    }

    public override void Deactivate()
    {
        itemArrivalRecord = null;
        selectedGrp.SetActive(false);
        onClick = null;

        base.Deactivate();
    }

    private void Refresh()
    {
        iconImg.sprite = IconManager.instance.GetSpriteIcon(itemArrivalRecord.itemTypeId);
        Building building = Game.instance.GetEntityByUId<Building>(itemArrivalRecord.sourceBuildingUId);
        // If the source uid does not resolve to a Building, the lookup returns null and a
        // localized unknown-building label is shown instead. The destination is handled the same
        // way.
        sourceLbl.text = building != null ? building.GetShortName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding");
        building = Game.instance.GetEntityByUId<Building>(itemArrivalRecord.destinationBuildingUId);
        destinationLbl.text = building != null ? building.GetShortName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding");

        // The ticks elapsed since arrival are converted to game days and floored, so 1.9 days
        // shows as 1.
        whenLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("DaysAgoAlt"),
            Mathf.FloorToInt((Game.instance.gameTick - itemArrivalRecord.arrivalTick).ToGameDays()));

        // A factor of 0.8 displays as 80, and 1.25 displays as 125.
        timeFactorLbl.text = Mathf.RoundToInt(itemArrivalRecord.journeyTimeFactor * 100).ToString();

        warningTimeGrp.gameObject.SetActive(false);
        alertTimeGrp.gameObject.SetActive(false);

        // Bands: above 1 shows the alert group, above 0.75 up to 1 shows the warning group, and
        // 0.75 or less shows on time. The panel's filters and route overlay colours use the same
        // bands.
        if (itemArrivalRecord.journeyTimeFactor > 1)
        {
            onTimeGrp.SetActive(false);
            warningTimeGrp.SetActive(false);
            alertTimeGrp.SetActive(true);            
        }
        else if (itemArrivalRecord.journeyTimeFactor > 0.75f)
        {
            onTimeGrp.SetActive(false);
            warningTimeGrp.SetActive(true);
            alertTimeGrp.SetActive(false);
        }
        else
        {
            onTimeGrp.SetActive(true);
            warningTimeGrp.SetActive(false);
            alertTimeGrp.SetActive(false);
        }
    }

    public void ChangedSelected(bool isOn) { selectedGrp.SetActive(isOn); }

    public void Click()
    {
        if (onClick != null)
            onClick(this);
    }
}
