/*
 * Shows a storage building's total capacity as a plain number, then shows the panel.
 */
using static Game;
using TMPro;
using UnityEngine;

public class ConstructionInfoPanelStorageUI : BaseMonoBehaviour
{
    [Header("Info")]
    public TextMeshProUGUI amountLbl;

    public void Init(BuildingStorageDataInfo info)
    {
        amountLbl.text = info.GetTotalStorageCapacity().ToString();
        gameObject.SetActive(true);
    }
}
