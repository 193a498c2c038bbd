/*
 * Shows one trader reputation level required by a condition, switching between two groups
 * depending on whether Player.me.traderData has reached that level. The row draws in Init and
 * again on each game-complete event while it is active. Deactivate removes that listener.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameScenarioPanelTraderReputationRowUI : AssetPoolItem
{
	public TextMeshProUGUI traderReputationLbl;

	public GameObject unresearchedGrp;
	public GameObject researchedGrp;

	TraderReputation traderReputation;

	public void Init(TraderReputation traderReputation)
	{
		this.traderReputation = traderReputation;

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
		traderReputationLbl.text = traderReputation.ToName();

		unresearchedGrp.SetActive(!Player.me.traderData.HasReachedReputation(traderReputation));
		researchedGrp.SetActive(Player.me.traderData.HasReachedReputation(traderReputation));
	}
}
