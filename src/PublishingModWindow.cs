/*
 * Shows the progress and outcome of publishing a mod to the Steam Workshop. ProcessOpen stores the
 * parameters and hides all result groups. Once the fade-in finishes, OnOpenComplete starts the
 * publish and a coroutine that animates dots until the static publish event, subscribed while the
 * window is enabled, sets publishComplete. RefreshContent then shows the success, agreement or
 * error group. The buttons open the legal agreement or the published item in the Steam overlay.
 */
using TMPro;
using UnityEngine;
using Steamworks;
using MiroRix.UI;

public class PublishingModWindowParams : WindowParams
{
	public int visibility;
	public ModEntry modEntry;
	public bool isNew;
	public string changeNotes;
	public string message = "Publishing mod";
}

public class PublishingModWindow : ProjectRomeWindow
{
	public TextMeshProUGUI messageLbl;

	public GameObject publishAgreementNeededGrp;
	public GameObject publishOkGrp;
	public TextMeshProUGUI publishOkMessageLbl;
	public GameObject publishErrorGrp;
	public TextMeshProUGUI publishErrorMessageLbl;

	protected override void Enable()
	{
		base.Enable();
		WorkshopManager.onModPublishComplete += WorkshopManagerOnScenarioPublishComplete;
	}

	protected override void Disable()
	{
		base.Disable();
		WorkshopManager.onModPublishComplete -= WorkshopManagerOnScenarioPublishComplete;
	}

	//======================================================================================================
	//Methods
	//======================================================================================================
	PublishingModWindowParams param;

	bool publishComplete;
	EResult result;
    bool doesNeedAgreement;
	ulong publishedItemId;

	/// <summary>
	/// Called from the WorkshopManager event, it only records the outcome; PublishGame picks it up
	/// on its next frame.
	/// </summary>
	private void WorkshopManagerOnScenarioPublishComplete(ModEntry modEntry, ulong publishedItemId, EResult result, bool doesNeedAgreement)
	{
		publishComplete = true;
		this.result = result;
		this.publishedItemId = publishedItemId;
        this.doesNeedAgreement = doesNeedAgreement;
    }

    int dotIndex;
    float dotTimer;
	System.Collections.IEnumerator PublishGame()
	{
		// This delay uses scaled time, and until it ends the label still shows param.message.
		yield return new WaitForSeconds(0.1f);
        
		while (!publishComplete)
        {
            dotTimer += Time.unscaledDeltaTime;

			// Every 0.4 s of unscaled time one more dot is added, wrapping after three. The suffix
			// cycles through none, one, two and three dots, about 1.6 s per cycle.
			if (dotTimer > 0.4f)
		    {
			    dotIndex++;
			    if (dotIndex > 3)
			    {
				    dotIndex = 0;
			    }
			    dotTimer = 0;
		    }

		    var txt = I2.Loc.LocalizationManager.GetTranslation("PublishingMod");
		    for (int i = 0; i < dotIndex; i++)
		    {
			    txt += ".";
		    }
		    messageLbl.text = txt;

            yield return null;
        }

		//finished call to publish, now see if it worked
		RefreshContent();
	}

	void RefreshContent()
	{
		// The plain message label stays visible only while result still equals k_EResultNone.
		messageLbl.gameObject.SetActive(result == EResult.k_EResultNone);
		publishOkGrp.SetActive(false);
		publishAgreementNeededGrp.SetActive(false);
		publishErrorGrp.SetActive(false);

		// On success, exactly one of the agreement group and the ok group shows. Any other result
		// shows the error group, with the EResult name put into the translated format.
		if (result == EResult.k_EResultOK)
		{
            publishAgreementNeededGrp.SetActive(doesNeedAgreement);
            publishOkGrp.SetActive(!doesNeedAgreement);

            if (!doesNeedAgreement)
            {
                publishOkMessageLbl.text = I2.Loc.LocalizationManager.GetTranslation("ModPublished") +
                    "\n\n" + (param.isNew ? I2.Loc.LocalizationManager.GetTranslation("ModPublishedNew") : I2.Loc.LocalizationManager.GetTranslation("ModPublishedChanges"));
            }
		}
		else
		{
			publishErrorMessageLbl.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("PublishModError"), result.ToString());
			publishErrorGrp.SetActive(true);
		}
	}

	protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
	{
		// The cast gives null for any other parameter type, so callers must pass
		// PublishingModWindowParams.
		param = parameters as PublishingModWindowParams;

		messageLbl.text = param.message;

		publishComplete = false;
        dotIndex = 0;
        dotTimer = 0;

		publishAgreementNeededGrp.SetActive(false);
		publishOkGrp.SetActive(false);
		publishErrorGrp.SetActive(false);

		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();

		// Publishing starts only after the fade-in, and the polling coroutine starts right after
		// the request.
		ResourceSingleton<WorkshopManager>.Instance.PublishMod(param.modEntry, param.visibility, param.changeNotes);
        StartCoroutine(PublishGame());
    }

    
    public void ClickWorkshopTerms()
	{
		SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement");

        // Clearing the flag and refreshing swaps the agreement group for the ok group with the
        // published message.
        doesNeedAgreement = false;
        RefreshContent();
    }
    
	public void ClickOpenInSteamWorkshop()
	{
		SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + publishedItemId.ToString());
	}

	public void ClickOK()
    {
        CloseSelf();
    }
}
