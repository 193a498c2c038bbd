/*
 * Shows one slot per active need and a total energy figure per day.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;

public class ConstructionInfoPanelGenerationUI : BaseMonoBehaviour
{
    public List<ProductionItemUI> prodXTo1ItemReqs;
    public TextMeshProUGUI energyAmountLbl;

    public void Init(BuildingActiveNeedsInfo activeNeedsInfo)
    {
        // Needs beyond the number of slots are not shown, and unused slots are hidden.
        for (int counter = 0; counter < prodXTo1ItemReqs.Count; counter++)
        {
            var icon = prodXTo1ItemReqs[counter];

            if (counter < activeNeedsInfo.needs.Count)
            {
                icon.gameObject.SetActive(true);
                icon.Init(activeNeedsInfo.needs[counter]);
            }
            else icon.gameObject.SetActive(false);
        }

        // Total potential is divided by 30 and shown with one decimal and the per-day suffix; a
        // potential of 45 gives 1.5.
        this.energyAmountLbl.text = (activeNeedsInfo.GetTotalEnergyPotential() / 30f).ToString("0.0") + LocalizationManager.GetTranslation("PerDayShort");
    }
}
