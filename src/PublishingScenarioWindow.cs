/*
 * Shows the progress and outcome of publishing a scenario map to the Steam Workshop, writing all
 * status text to one label and choosing which buttons show. ProcessOpen stores the parameters and
 * hides every button. When the fade-in completes, the window requests the publish and starts
 * PublishGame, and the static event handler subscribed in Enable sets publishComplete to end the
 * polling loop. The final text and RefreshButtons then depend on the EResult and on whether the
 * workshop agreement still needs accepting.
 */
using TMPro;
using UnityEngine;
using Steamworks;
using MiroRix.UI;

public class PublishingScenarioWindowParams : WindowParams
{
	public int visibility;
	public ScenarioFile scenarioFile;
	public bool isNew;
	public string changeNotes;
	public string message = "Publishing scenario";
}

public class PublishingScenarioWindow : ProjectRomeWindow
{
	public TextMeshProUGUI messageLbl;

	protected override void Enable()
	{
		base.Enable();
		WorkshopManager.onScenarioPublishComplete += WorkshopManagerOnScenarioPublishComplete;
	}

    protected override void Disable()
	{
		base.Disable();
		WorkshopManager.onScenarioPublishComplete -= WorkshopManagerOnScenarioPublishComplete;
	}

	//======================================================================================================
	//Methods
	//======================================================================================================
	PublishingScenarioWindowParams param;

	bool publishComplete;
	EResult result;
    bool doesNeedAgreement;
	ulong workshopPublishedFileId;
    public GameObject openAgreementButtonGrp;
	public GameObject openWorkshopItemPageButtonGrp;
	public GameObject okButtonGameObject;

    /// <summary>
    /// The stored item id comes from scenarioGame.workshopPublishedFileId, not from the publishedId
    /// argument, and it is the id that ClickWorkshopItemLink opens.
    /// </summary>
    private void WorkshopManagerOnScenarioPublishComplete(ScenarioFile scenarioFile, ScenarioGame scenarioGame, ulong publishedId, EResult result, bool doesNeedAgreement)
	{
		publishComplete = true;
		this.result = result;
		this.workshopPublishedFileId = scenarioGame.workshopPublishedFileId;
        this.doesNeedAgreement = doesNeedAgreement;
    }

    int dotIndex;
    float dotTimer;
	System.Collections.IEnumerator PublishGame()
	{
		yield return new WaitForSeconds(0.1f);

	    while (!publishComplete)
		{
            dotTimer += Time.unscaledDeltaTime;
            // A dot is added every 0.4 s of unscaled time, and the count wraps from three back to
            // none.
            if (dotTimer > 0.4f)
			{
				dotIndex++;
				if (dotIndex > 3)
				{
					dotIndex = 0;
				}
                dotTimer = 0;
			}

			var txt = I2.Loc.LocalizationManager.GetTranslation("PublishingMap");
			for (int i = 0; i < dotIndex; i++)
			{
				txt += ".";
			}
			messageLbl.text = txt;

			yield return null;
		}
        
		//finished call to publish, now see if it worked
		if (result == EResult.k_EResultOK)
		{
            if (doesNeedAgreement)
            {
                messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("MapPublishedTermsWarning");
            }
            else
            {
                messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("MapPublished") + "\n\n" + (param.isNew ? I2.Loc.LocalizationManager.GetTranslation("MapPublishedNew") : I2.Loc.LocalizationManager.GetTranslation("MapPublishedChanges"));
            }
		}
		else
		{
			messageLbl.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("PublishMapError"), result.ToString());
		}

		RefreshButtons();
	}

	/// <summary>
	/// Exactly one of the agreement button and the item page button shows, and OK becomes available
	/// only once publishing has finished.
	/// </summary>
	void RefreshButtons()
	{
        openAgreementButtonGrp.SetActive(doesNeedAgreement);
		openWorkshopItemPageButtonGrp.SetActive(!doesNeedAgreement);
		okButtonGameObject.SetActive(true);
	}

	protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as PublishingScenarioWindowParams;

		messageLbl.text = param.message;

		publishComplete = false;
        dotIndex = 0;
        dotTimer = 0;
        // All buttons stay hidden until PublishGame ends, so OK can't be pressed during the
        // publish.
        openAgreementButtonGrp.SetActive(false);
        openWorkshopItemPageButtonGrp.SetActive(false);
        okButtonGameObject.SetActive(false);

		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		
		ResourceSingleton<WorkshopManager>.Instance.PublishMap(param.scenarioFile, param.visibility, param.changeNotes);
        StartCoroutine(PublishGame());
	}

	public void ClickWorkshopTerms()
	{
		SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
        // After the terms open, the label switches to the same published text that a success
        // without the warning shows, and the buttons swap to the item page link.
        messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("MapPublished") + "\n\n" + (param.isNew ? I2.Loc.LocalizationManager.GetTranslation("MapPublishedNew") : I2.Loc.LocalizationManager.GetTranslation("MapPublishedChanges"));

        doesNeedAgreement = false;
        RefreshButtons();
    }

	public void ClickWorkshopItemLink()
	{
		SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + workshopPublishedFileId.ToString());
	}

	public void ClickOK()
    {
        CloseSelf();
    }
}
