/*
 * Waits for the multiplayer host to submit its score, then fetches the scenario's high scores and
 * opens GameCompleteWindow when the response arrives.
 */
using System.Collections;
using MiroRix.Network;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;

public class WaitingForHostSubmissionWindow : ProjectRomeWindow
{
	public TMPro.TextMeshProUGUI messageLbl;

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		messageLbl.text = LocalizationManager.GetTranslation("MPWaitingForHostSubmission");
		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		StartCoroutine(CheckForCompleteCo());
	}

	private IEnumerator CheckForCompleteCo()
	{
		// Polled once per frame with no timeout, so the window stays open until the flag is set.
		while (!GameNetworkManager.instance.hasHostSubmittedScore)
		{
			yield return null;
		}
		DoFetch();
	}

	private void DoFetch()
	{
		Debug.LogFormat("DoFetch");
		ResourceSingleton<HighScoreManager>.Instance.FetchScores(Game.instance.scenarioData.scenarioId, OnFetchComplete).Send();
	}

	private void OnFetchComplete(ServerResponse obj)
	{
		Debug.LogFormat("OnFetchComplete");
		// Opens GameCompleteWindow whatever the response contains.
		WindowManager.instance.OpenWindow<GameCompleteWindow>();
	}

	protected override IEnumerator ProcessClose()
	{
		// Sets the inherited close duration to one second before the base close runs.
		animationLength = 1f;
		yield return StartCoroutine(base.ProcessClose());
	}
}
