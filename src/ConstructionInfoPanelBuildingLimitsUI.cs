/*
 * Shows how many of a building type the player owns against that type's limit, and flags when the
 * limit is reached.
 */
using UnityEngine;
using TMPro;

public class ConstructionInfoPanelBuildingLimitsUI : BaseMonoBehaviour
{
    [Header("Info")]
    public GameObject warningGrp;
    public TextMeshProUGUI currentLbl;
    public TextMeshProUGUI maxLbl;
    public TextMeshProUGUI buildingNameLbl;

    public void Init(BuildingInfo info)
    {
        // If no limit entry exists, maxAmount stays 0, so the warning shows and the max label
        // reads 0; buildingCountDict must hold the type or its indexer throws.
        Player.me.buildingCountLimitDict.TryGetValue(info.typeId, out var maxAmount);

        this.warningGrp.SetActive(Player.me.buildingCountDict[info.typeId] >= maxAmount);
        this.currentLbl.text = Player.me.buildingCountDict[info.typeId].ToString();
        this.maxLbl.text = maxAmount.ToString();
        this.buildingNameLbl.text = Lexicon.GetPluralName(info.typeId);

        this.gameObject.SetActive(true);
    }
}
