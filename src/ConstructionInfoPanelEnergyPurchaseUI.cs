/*
 * Shows the energyCost from the building construction component for the given age.
 */
using UnityEngine;
using TMPro;

public class ConstructionInfoPanelEnergyPurchaseUI : BaseMonoBehaviour
{
    public TextMeshProUGUI amountLbl;

    public void Init(BuildingInfo buildingInfo, Age age)
    {
        this.amountLbl.text = buildingInfo.GetAgeCompInfo<BuildingConstructionDataInfo>(age, EntityDataComponent.TypeID.Building_Construction).energyCost.ToString();
    }
}
