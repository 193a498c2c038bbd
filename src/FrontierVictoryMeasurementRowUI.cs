/*
 * Fills a pooled row with a victory measurement's description and tints its text and icon with the
 * given colour.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class FrontierVictoryMeasurementRowUI : AssetPoolItem
{
    // Assigned via prefab
    public Image iconImg;
    public TextMeshProUGUI nameText;
    
    /*
     * METHODS 
     */
    public void Init(ScenarioVictoryMeasurementInfo victoryMeasurementInfo, Color col)
    {
        nameText.text = victoryMeasurementInfo.GetDescription();
        nameText.color = col;
        iconImg.color = col;
    }

    /*
     * EVENTS 
     */
}
