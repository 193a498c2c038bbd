/*
 * Panel showing one pooled PlayersPanelRowUI per player, kept current through game events while
 * enabled. An added player triggers Draw, which rebuilds all rows. Active-player changes,
 * relationship changes and the dev tools toggle only trigger Refresh, which updates the existing
 * rows and the debug add-player button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTaskListPanelUI : CorePanelUI
{
	[Header("Header")]
	public Text titleLbl;

	[Header("Content")]
	public Transform rowHolder;

	[Header("Debug")]
	public Button debugAddPlayerBtn;

	List<PlayersPanelRowUI> rows = new List<PlayersPanelRowUI>();

	public void Init()
	{
	}

	private void OnEnable()
	{
		// OnDisable removes these listeners by event name, so any event added here needs a
		// matching StopListening there.
		GameEventAggregator.Listen(this, "playerAdded", () => {
			Draw();
		});
		GameEventAggregator.Listen(this, "activePlayerChanged", () => {
			Refresh();
		});
		GameEventAggregator.Listen(this, "playerRelationshipChanged", () => {
			Refresh();
		});
		DevTools.onToggled += DevTools_onToggled;
	}

	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "playerAdded");
		GameEventAggregator.StopListening(this, "activePlayerChanged");
		GameEventAggregator.StopListening(this, "playerRelationshipChanged");
		DevTools.onToggled -= DevTools_onToggled;
	}

	private void Player_onActivePlayerChanged(Player previousPlayer, Player newPlayer)
	{
		Refresh();
	}

	private void DevTools_onToggled(bool obj)
	{
		Refresh();
	}

	void ClearRows()
	{
		// Rows go back to the shared pool before the list is cleared, so Draw never stacks new
		// rows on old ones.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayersPanelRowUI>();
		rows.Clear();
	}

	private void Draw()
	{
		ClearRows();
		// Creates one row per player, from players[0] to players[playerCount-1], in that order.
		for (int i = 0; i < Game.instance.playerManager.playerCount; i++)
		{
			PlayersPanelRowUI playersPanelRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayersPanelRowUI>();
			playersPanelRowUI.Init(Game.instance.playerManager.players[i]);
			playersPanelRowUI.Activate(rowHolder, true);
			rows.Add(playersPanelRowUI);
		}
	}

	private void Refresh()
	{
		int count = rows.Count;
		for (int i = 0; i < count; i++)
		{
			rows[i].Refresh();
		}
		// The debug add-player button is visible only while DevTools is on.
		debugAddPlayerBtn.gameObject.SetActive(ResourceSingleton<DevTools>.Instance.isOn);
	}

	protected override void CustomRefresh()
	{
		Draw();
	}

	public void ClickAddPlayer()
	{
		// Adding a player goes through a recorded user command attributed to Player.me, not a
		// direct change to the player manager.
		Game.instance.RecordUserCommand(new AddPlayerUserCommand(), Player.me);
	}
}
