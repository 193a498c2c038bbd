/*
 * Fills a pooled row with localized time-limit text and tints its text and icon with the given
 * colour.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class FrontierTimeLimitRowUI : AssetPoolItem
{
    // Assigned via prefab
    public Image iconImg;
    public TextMeshProUGUI nameText;
    
    /*
     * METHODS 
     */
    public void Init(int tickLimit, Color col)
    {
        // The tick count is formatted as rounded, wordy game time and inserted into the translated
        // template.
        nameText.text = ReusableData.FormatString(LocalizationManager.GetTranslation("ScenTimeLimit"), tickLimit.FormatGameTimeRoundedWordy());
        nameText.color = col;
        iconImg.color = col;
    }

    /*
     * EVENTS 
     */
}
