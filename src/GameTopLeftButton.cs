/*
 * Top-left panel button that shows or hides its selected highlight for its panel type.
 */
using UnityEngine;

public class GameTopLeftButton : BaseMonoBehaviour
{
    public GameUI.TopLeftPanelType panelType;

    public GameObject selectedGrp;

    public void SetSelected(bool isOn)
    {
        selectedGrp.SetActive(isOn);
    }
}
