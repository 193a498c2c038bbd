/*
 * Sends game setup to players joining a live game and waits until every human player is set up. It
 * then closes and resumes the game.
 */
using System.Collections;
using MiroRix.Network;
using UnityEngine;

public class WaitingForMultiplayerPlayersToLoadWindow : ProjectRomeWindow
{
	private IEnumerator ProcessCo()
	{
		yield return new WaitForSeconds(0.1f);
		GameNetworkManager.instance.SendGameSetupToPlayersJoiningLiveGame();
		// Example: four players including one AI need a SetupPlayerCount of three.
		while (GameNetworkManager.instance.SetupPlayerCount != Game.instance.playerManager.playerCount - Game.instance.playerManager.aiPlayerCount)
		{
			yield return null;
		}
		SetCloseFunc(delegate
		{
			GameNetworkManager.instance.OnResumeGame();
		});
		CloseSelf();
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		StartCoroutine(ProcessCo());
	}
}
