/*
 * Writes an energy demand figure into a label.
 */
using UnityEngine;
using TMPro;

public class ConstructionInfoPanelEnergyConsumptionUI : BaseMonoBehaviour
{
    public TextMeshProUGUI amountLbl;

    public void Init(EntityEnergyConsumptionDataInfo consumptionInfo)
    {
        // A positive max shows a range such as 5-10, a max below -10 shows (variable), and any
        // other value shows energyDemand alone.
        if (consumptionInfo.maxEnergyDemand > 0)
            this.amountLbl.text = consumptionInfo.energyDemand.ToString() + "-" + consumptionInfo.maxEnergyDemand.ToString();
        else if (consumptionInfo.maxEnergyDemand < -10)
            this.amountLbl.text = "(variable)";
        else this.amountLbl.text = consumptionInfo.energyDemand.ToString();
    }
}
