/*
 * Lists the local player and every player whose relationship with the local player is known, one
 * pooled row each. Draw rebuilds the set on the base panel's CustomRefresh and on a "playerAdded"
 * event. Activate, the other two events and DevTools toggles only refresh rows already present and
 * the debug button. OnEnable registers the listeners and OnDisable removes them under the same
 * event names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayersPanel : CorePanelUI
{
	[Header("Content")]
	public Transform rowHolder;

	[Header("Debug")]
	public Button debugAddPlayerBtn;

	List<PlayersPanelRowUI> rows = new List<PlayersPanelRowUI>();

	public override void Activate(float customRefreshDelay = -1)
	{
		Refresh();

		base.Activate(customRefreshDelay);
	}

	public override void UnInitGame()
	{
		ClearRows();

		base.UnInitGame();
	}

	void OnEnable()
	{
		// A relationship change only refreshes rows, so a player who just became known shows up at
		// the next Draw.
		GameEventAggregator.Listen(this, "playerAdded", () => { Draw(); });
		GameEventAggregator.Listen(this, "activePlayerChanged", () => { Refresh(); });
		GameEventAggregator.Listen(this, "playerRelationshipChanged", () => { Refresh(); });

		DevTools.onToggled += DevTools_onToggled;
	}

	void OnDisable()
	{
		GameEventAggregator.StopListening(this, "playerAdded");
		GameEventAggregator.StopListening(this, "activePlayerChanged");
		GameEventAggregator.StopListening(this, "playerRelationshipChanged");

		DevTools.onToggled -= DevTools_onToggled;
	}

	void Player_onActivePlayerChanged(Player previousPlayer, Player newPlayer)
	{
		Refresh();
	}

	void DevTools_onToggled(bool obj)
	{
		Refresh();
	}

	void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<PlayersPanelRowUI>();
		rows.Clear();
	}

	void Draw()
	{
		ClearRows();

		for (int i = 0; i < Game.instance.playerManager.playerCount; i++)
		{
			Player player = Game.instance.playerManager.players[i];
			// The local player always gets a row; any other player needs a known relationship with
			// Player.me.
			if (player.IsMe() || Player.me.GetRelationship(player).IsKnown())
			{
				PlayersPanelRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<PlayersPanelRowUI>();
				row.Init(Game.instance.playerManager.players[i]);
				row.Activate(rowHolder);
				rows.Add(row);
			}
		}
	}

	void Refresh()
	{
		for (int count = rows.Count, i = 0; i < count; i++)
		{
			rows[i].Refresh();
		}

		// The debug add-player button is shown only while DevTools is on.
		debugAddPlayerBtn.gameObject.SetActive(ResourceSingleton<DevTools>.Instance.isOn);
	}

	protected override void CustomRefresh()
	{
		Draw();
	}

	public void ClickAddPlayer()
	{

	}
}
