/*
 * Shows a road bridge's maximum length, or a localized no-limit text when the value is negative.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class ConstructionInfoPanelRoadBridgeMaxLengthUI : BaseMonoBehaviour
{
    public TextMeshProUGUI maxLengthLbl;

    public void Init(int maxLength)
    {
        // Zero counts as a real limit and is shown as "0".
        if(maxLength >= 0)
        {
            maxLengthLbl.text = maxLength.ToString();
        }
        else
        {
            maxLengthLbl.text = LocalizationManager.GetTranslation("RoadBridgeMaxLengthNoLimit");
        }
        gameObject.SetActive(true);
    }
}
