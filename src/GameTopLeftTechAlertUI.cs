/*
 * Badge showing how many of the local player's workshops have no active research project. It
 * starts hidden and shows only when that count is above zero.
 */
using TMPro;
using UnityEngine;

public class GameTopLeftTechAlertUI : BaseMonoBehaviour
{
    public TextMeshProUGUI mainLbl;

    public void InitGame()
    {
        gameObject.SetActive(false);
    }

    void Refresh()
    {
        var noOfFreeWorkshops = 0;
        foreach (var workshopBuilding in Player.me.buildingsDict[BuildingID.Workshop])
        {
            if (workshopBuilding.techResearchData.GetActiveResearchProject() == null)
            {
                noOfFreeWorkshops++;
            }
        }

        gameObject.SetActive(noOfFreeWorkshops > 0);

        if (noOfFreeWorkshops > 0)
        {
            mainLbl.text = noOfFreeWorkshops.ToString();
        }
    }
}
