/*
 * Shows a time limit and how much of it has passed. Init writes the limit as worded time and
 * starts a loop on CoreManager.instance that calls Refresh every half second. Because that loop
 * runs on another object, Close must be called to stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GameScenarioPanelTimeLimitRowUI : BaseMonoBehaviour
{
	public TextMeshProUGUI mainLbl;

	public GameObject progressGrp;
	public Image widthBar;
	public GameObject completeGrp;

	public int maxWidth;

	int targetTicks;

	Coroutine refreshCo;

	public void Init(int targetTicks)
	{
		mainLbl.text = targetTicks.FormatGameTimeRoundedWordy();

		this.targetTicks = targetTicks;

		// A loop still running is stopped first, so a repeated Init does not leave two loops
		// updating the same bar.
		if (refreshCo != null)
		{
			CoreManager.instance.StopCoroutine(refreshCo);
		}
		refreshCo = CoreManager.instance.StartCoroutine(RefreshCo());
	}

	public void Close()
	{
		if (refreshCo != null)
		{
			CoreManager.instance.StopCoroutine(refreshCo);
		}
		refreshCo = null;
	}

	IEnumerator RefreshCo()
	{
		while (true)
		{
			Refresh();
			yield return new WaitForSeconds(0.5f);
		}
	}

	public void Refresh()
	{
		int gameTick = Game.instance.gameTick;
		float filledRatio = 1f;
		// Once the tick reaches the limit, the ratio stays 1 and the complete group shows. A limit
		// of 0 also takes this path, so there is no divide by zero. At tick 300 of 1200 the ratio
		// is 0.25.
		if (gameTick < targetTicks)
		{
			filledRatio = gameTick / (float)targetTicks;
		}
		else
		{
			gameTick = targetTicks;
		}

		if (filledRatio >= 1f)
		{
			progressGrp.SetActive(false);
			completeGrp.SetActive(true);
		}
		else
		{
			progressGrp.SetActive(true);
			completeGrp.SetActive(false);
		}

		Vector2 offsetMax = widthBar.rectTransform.offsetMax;
		offsetMax.x = -maxWidth + maxWidth * filledRatio;
		widthBar.rectTransform.offsetMax = offsetMax;
	}
}
