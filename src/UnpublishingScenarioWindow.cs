/*
 * Shows progress while a Workshop map is unpublished, following the same flow as the mod window.
 * ProcessOpen resets state and hides OK, and OnOpenComplete calls WorkshopManager.UnpublishMap and
 * starts a polling coroutine. The scenario-unpublish event, subscribed only while enabled, sets
 * the flag and result the coroutine waits on. The coroutine ends by showing success or the EResult
 * and enabling the OK button that closes the window.
 */
using System.Collections;
using MiroRix.UI;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class UnpublishingScenarioWindow : ProjectRomeWindow
{
	public TMPro.TextMeshProUGUI messageLbl;

	private UnpublishingScenarioWindowParams param;

	private bool publishComplete;

	private EResult result;

	public GameObject okButtonGameObject;

	private int dotIndex;

	private float dotTimer;

	protected override void Enable()
	{
		base.Enable();
		WorkshopManager.onScenarioUnpublishComplete += WorkshopManagerOnScenarioUnpublishComplete;
	}

	protected override void Disable()
	{
		base.Disable();
		WorkshopManager.onScenarioUnpublishComplete -= WorkshopManagerOnScenarioUnpublishComplete;
	}

	/// <summary>
	/// Unlike the mod window, this handler does not touch the scenario file; it only records
	/// completion for the coroutine.
	/// </summary>
	private void WorkshopManagerOnScenarioUnpublishComplete(ScenarioFile scenarioFile, ScenarioGame scenarioGame, ulong publishedId, EResult result)
	{
		publishComplete = true;
		this.result = result;
	}

	private IEnumerator UnpublishGame()
	{
		yield return new WaitForSeconds(0.1f);
		while (!publishComplete)
		{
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
			string text = (messageLbl.text = "Unpublishing map");
			for (int i = 0; i < dotIndex; i++)
			{
				text += ".";
			}
			messageLbl.text = text;
			yield return null;
		}
		if (result == EResult.k_EResultOK)
		{
			messageLbl.text = "Map Unpublished!";
		}
		else
		{
			messageLbl.text = "Couldn't unpublish map - " + result;
		}
		okButtonGameObject.SetActive(true);
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as UnpublishingScenarioWindowParams;
		// Visible only until the loop, after its 0.1 s wait, overwrites the label with the
		// animated text.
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
		ResourceSingleton<WorkshopManager>.Instance.UnpublishMap(param.scenarioFile, param.publishedFileId);
		StartCoroutine(UnpublishGame());
	}

	public void ClickOK()
	{
		CloseSelf();
	}
}
