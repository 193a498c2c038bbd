/*
 * Shows one opposing player in a domination condition, either still in play or out. Init stores
 * the player and draws at once. While the row is active it redraws on each game-complete event.
 * Deactivate stops listening and drops the player before the row returns to the pool.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class GameScenarioPanelDominationRowUI : AssetPoolItem
{
	public TextMeshProUGUI playerNameLbl;
	public Color activePlayerNameCol;
	public Color defeatedPlayerNameCol;

	public GameObject activeGrp;
	public GameObject defeatedGrp;

	Player player;

	public void Init(Player otherPlayer)
	{
		player = otherPlayer;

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
		player = null;
		base.Deactivate();
	}

	public void Refresh()
	{
		if (player.gameplayState == Player.GameplayState.Active)
		{
			playerNameLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("VictoryCondition_Domination"), player.name);
		}
		else
		{
			playerNameLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("VictoryCondition_DominationDone"), player.name);
		}
		// Any state other than Active gets the defeated colour and text. defeatedGrp shows only
		// for Defeated, so any other state shows neither group.
		playerNameLbl.color = player.gameplayState == Player.GameplayState.Active ? activePlayerNameCol : defeatedPlayerNameCol;

		activeGrp.SetActive(player.gameplayState == Player.GameplayState.Active);
		defeatedGrp.SetActive(player.gameplayState == Player.GameplayState.Defeated);
	}
}
