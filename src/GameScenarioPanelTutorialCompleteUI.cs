/*
 * Puts the tutorial-complete condition's description in descriptionLbl and activates the panel.
 * UnInitGame only drops the stored condition and leaves the panel's active state unchanged.
 */
using UnityEngine;
using TMPro;

public class GameScenarioPanelTutorialCompleteUI : BaseMonoBehaviour
{
	ScenarioVictoryTutorialCompleteInfo tutorialCompleteInfo;

	public TextMeshProUGUI descriptionLbl;

	public void Init(ScenarioVictoryTutorialCompleteInfo tutorialCompleteInfo)
	{
		this.tutorialCompleteInfo = tutorialCompleteInfo;
		descriptionLbl.text = tutorialCompleteInfo.GetDescription(false, null);
		gameObject.SetActive(true);
	}

	public void UnInitGame()
	{
		tutorialCompleteInfo = null;
	}
}
