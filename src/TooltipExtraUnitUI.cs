using TMPro;

/// <summary>
/// Tooltip extra for a unit: the goods it carries, if any.
/// </summary>
public class TooltipExtraUnitUI : TooltipExtraUI
{
    public TextMeshProUGUI carryingLbl;

    private Unit unit;

    public void Init(Unit unit)
    {
        this.unit = unit;
        gameObject.SetActive(true);
        Refresh();
    }

    public override void Refresh()
    {
        if (unit == null)
        {
            return;
        }

        Item carryingItem = unit.carryingItem;
        carryingLbl.gameObject.SetActive(carryingItem != null);
        if (carryingItem != null)
        {
            carryingLbl.text = carryingItem.typeId.ToName();
        }
    }
}
