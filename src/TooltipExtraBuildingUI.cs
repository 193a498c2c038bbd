/*
 * Fills a tooltip line with the owner of a building; Init stores the building and shows the line,
 * and Refresh redraws it while a building is set.
 */
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Tooltip extra for a building: its owner's colony, in the owner's colour.
/// </summary>
public class TooltipExtraBuildingUI : TooltipExtraUI
{
    public Image ownerColourImg;
    public TextMeshProUGUI ownerLbl;

    private Building building;

    public void Init(Building building)
    {
        this.building = building;
        gameObject.SetActive(true);
        Refresh();
    }

    public override void Refresh()
    {
        if (building == null)
        {
            return;
        }

        Player owner = building.ownerData.owner;
        ownerColourImg.gameObject.SetActive(owner != null);
        // Colony name first, player name when it is empty; no owner hides the swatch and blanks
        // the label.
        ownerLbl.text = owner != null ? (string.IsNullOrEmpty(owner.colonyName) ? owner.name : owner.colonyName) : "";
        if (owner != null)
        {
            ownerColourImg.color = owner.colourId.ToColour1();
        }
    }
}
