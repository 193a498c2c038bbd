/*
 * Shows a localized territory-disabled row and tints its text and icon with the given colour.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class FrontierTerritoryDisabledRowUI : BaseMonoBehaviour
{
    public Image mainIconImg;
    public TextMeshProUGUI mainTxt;

    /*
     * METHODS 
     */
    public void Init(Color col)
    {
        mainTxt.text = LocalizationManager.GetTranslation("GameSetting_TerritoryDisabled");
        mainTxt.color = col;
        mainIconImg.color = col;
        // Init also makes the row visible, so callers need not activate it separately.
        gameObject.SetActive(true);
    }
    
    /*
     * EVENTS 
     */
}
