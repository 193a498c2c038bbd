/*
 * Shows one technology required by a research condition, switching between the unresearched and
 * researched groups based on Player.me.HasResearchedTech. The row draws in Init and again on each
 * game-complete event while it is active.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelTechResearchRowUI : AssetPoolItem
{
	public TextMeshProUGUI techNameLbl;

	public GameObject unresearchedGrp;
	public GameObject researchedGrp;

	TechID techId;

	public void Init(TechID techId)
	{
		this.techId = techId;

		Refresh();
	}

	public override void Activate()
	{
		base.Activate();
		GameEventAggregator.Listen(this, "meGameCompleteRegistered",() =>
		{
			Refresh();
		});
	}

	public override void Deactivate()
	{
		GameEventAggregator.StopListening(this, "meGameCompleteRegistered");
		base.Deactivate();
	}

	public void Refresh()
	{
		techNameLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("VictoryCondition_Research"), techId.ToName());

		unresearchedGrp.SetActive(!Player.me.HasResearchedTech(techId));
		researchedGrp.SetActive(Player.me.HasResearchedTech(techId));
	}
}
