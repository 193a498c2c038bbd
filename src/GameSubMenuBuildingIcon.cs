/*
 * Represents one building choice in the build menu. Init stores the building info and shows its
 * name. The toggle can be clicked only when the local player meets the building's requirements;
 * otherwise the label turns grey.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class GameSubMenuBuildingIcon : BaseMonoBehaviour
{
    public BuildingInfo buildingInfo {get; private set;}

    public Color defautCol;
    public Color residenceCol;
    public Color productionCol;

    public RawImage backgroundImg;

    public Toggle mainTgl;
    public Text mainLbl;

    public void Init(BuildingInfo buildingInfo)
    {
        this.buildingInfo = buildingInfo;

        mainLbl.text = buildingInfo.GetName();
        mainTgl.interactable = Requirement.CheckRequirements(Player.me, buildingInfo.requirements);
        mainLbl.color = mainTgl.interactable ? Color.white : Color.gray;
    }

    public void ClickHelp()
    {
    }
}
