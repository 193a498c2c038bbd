/*
 * Shows a plant's growth in a tooltip as a fill and a whole percentage; Refresh does nothing until
 * Init has given it a plant.
 */
using TMPro;

/// <summary>
/// Tooltip extra for a plant: how far it has grown.
/// </summary>
public class TooltipExtraFloraUI : TooltipExtraUI
{
    public SlicedFilledImage growthImg;
    public TextMeshProUGUI growthLbl;

    private Flora flora;

    public void Init(Flora flora)
    {
        this.flora = flora;
        gameObject.SetActive(true);
        Refresh();
    }

    public override void Refresh()
    {
        if (flora == null)
        {
            return;
        }

        float progress = flora.GetGrowthProgress();
        growthImg.fillAmount = progress;
        // A progress of 0.456 fills 45.6% and reads "46%".
        growthLbl.text = ReusableData.FormatString("{0}%", UnityEngine.Mathf.RoundToInt(progress * 100f));
    }
}
