/*
 * Shows the proximity boost as a floored whole percentage after the player's multiplier; 0.25 with
 * multiplier 2 shows 50.
 */
using static Game;
using TMPro;
using UnityEngine;

public class ConstructionInfoPanelProximityBoostUI : BaseMonoBehaviour
{
    [Header("Info")]
    public TextMeshProUGUI amountLbl;

    public void Init(BuildingProximityBoostDataInfo info)
    {
        amountLbl.text = Mathf.FloorToInt(info.boost * Player.me.proximityBoostMultipler * 100).ToString();
        gameObject.SetActive(true);
    }
}
