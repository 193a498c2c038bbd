/*
 * Shows progress while a Workshop mod is unpublished. ProcessOpen resets the state and hides the
 * OK button, and OnOpenComplete asks WorkshopManager to unpublish and starts a coroutine. The
 * coroutine animates dots until the completion event, subscribed only between Enable and Disable,
 * sets publishComplete and the result. It then shows success or the failure code and reveals OK,
 * which closes the window.
 */
using System.Collections;
using MiroRix.UI;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class UnpublishingModWindow : ProjectRomeWindow
{
	public TMPro.TextMeshProUGUI messageLbl;

	private UnpublishingModWindowParams param;

	private bool publishComplete;

	private EResult result;

	public GameObject okButtonGameObject;

	private int dotIndex;

	private float dotTimer;

	protected override void Enable()
	{
		base.Enable();
		WorkshopManager.onModUnpublishComplete += WorkshopManagerOnScenarioUnpublishComplete;
	}

	protected override void Disable()
	{
		base.Disable();
		WorkshopManager.onModUnpublishComplete -= WorkshopManagerOnScenarioUnpublishComplete;
	}

	/// <summary>
	/// Runs from the WorkshopManager event; the polling coroutine reads publishComplete and result
	/// on its next frame.
	/// </summary>
	private void WorkshopManagerOnScenarioUnpublishComplete(ModEntry modEntry, ulong publishedId, EResult result)
	{
		modEntry.OnUnpublish();
		publishComplete = true;
		this.result = result;
	}

	private IEnumerator UnpublishGame()
	{
		yield return new WaitForSeconds(0.1f);
		while (!publishComplete)
		{
			// Uses unscaled time, so the dots advance every 0.4 s even when timeScale is zero. The
			// index cycles 0,1,2,3,0, giving zero to three dots.
			dotTimer += Time.unscaledDeltaTime;
			if (dotTimer > 0.4f)
			{
				dotIndex++;
				if (dotIndex > 3)
				{
					dotIndex = 0;
				}
				dotTimer = 0f;
			}
			string text = (messageLbl.text = "Unpublishing mod");
			for (int i = 0; i < dotIndex; i++)
			{
				text += ".";
			}
			messageLbl.text = text;
			yield return null;
		}
		if (result == EResult.k_EResultOK)
		{
			messageLbl.text = "Mod Unpublished!";
		}
		else
		{
			messageLbl.text = "Couldn't unpublish mod - " + result;
		}
		okButtonGameObject.SetActive(true);
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as UnpublishingModWindowParams;
		messageLbl.text = param.message;
		publishComplete = false;
		dotIndex = 0;
		dotTimer = 0f;
		okButtonGameObject.SetActive(false);
		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		ResourceSingleton<WorkshopManager>.Instance.UnpublishMod(param.modEntry, param.publishedFileId);
		StartCoroutine(UnpublishGame());
	}

	public void ClickOK()
	{
		CloseSelf();
	}
}
