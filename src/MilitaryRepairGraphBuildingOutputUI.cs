/*
 * Shows a military building's repair rate, coloured differently while it is boosted. Refresh reads
 * militaryData, so it must run after Init and before UnInit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class MilitaryRepairGraphBuildingOutputUI : BaseMonoBehaviour
{
    public Image outputIconImg;
    public TextMeshProUGUI repairRateLbl;
	public Color repairRateDefaultCol;
	public Color repairRateBoostCol;

    public BuildingMilitaryData militaryData { get; private set; }

    public void Init(BuildingMilitaryData militaryData)
    {
        this.militaryData = militaryData;

        Refresh();
    }
    public void UnInit()
    {
        militaryData = null;
    }
    public void Refresh()
    {
		if (militaryData.IsRepairRateBoosted())
		{
			repairRateLbl.color = repairRateBoostCol;
		}
		else
        {
			repairRateLbl.color = repairRateDefaultCol;
		}

        // One optional decimal, so 3.0 reads "3" and 3.25 reads "3.3".
        repairRateLbl.text = militaryData.GetHitPointRepairRate().ToString("0.#");
    }
}
