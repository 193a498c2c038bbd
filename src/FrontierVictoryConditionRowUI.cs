/*
 * Fills a pooled row with a victory condition's description and tints its text and icon with the
 * given colour.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class FrontierVictoryConditionRowUI : AssetPoolItem
{
    // Assigned via prefab
    public Image iconImg;
    public TextMeshProUGUI nameText;
    
    /*
     * METHODS 
     */
    public void Init(ScenarioVictoryConditionInfo victoryConditionInfo, Color col)
    {
        nameText.text = victoryConditionInfo.GetDescription(false);
        nameText.color = col;
        iconImg.color = col;
    }

    /*
     * EVENTS 
     */
}
