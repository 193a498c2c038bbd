/*
 * Shows a tutorial objective's text and keeps its tick in step through the objective's complete
 * and uncomplete events; Init subscribes, and Unsubscribe must run before reuse so a pooled row
 * never listens to two objectives.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// One objective of a tutorial segment: its dialogue text and a tick that follows the objective's
/// completion.
/// </summary>
public class TutorialDialoguePanelGameObjectiveRowUI : AssetPoolItem
{
	public TextMeshProUGUI mainLbl;
	public GameObject completeGrp;
	public GameObject incompleteGrp;

	GameObjective gameObjective;

	public void Init(GameObjective gameObjective)
	{
		// A row reused without Deactivate still drops its old objective's handlers first.
		Unsubscribe();

		this.gameObjective = gameObjective;
		this.gameObjective.onComplete += Refresh;
		this.gameObjective.onUncomplete += Refresh;

		mainLbl.text = Lexicon.GetTutorialDialogue(gameObjective.dialogueId).ParseGameText();
		Refresh();
	}

	public override void Deactivate()
	{
		Unsubscribe();
		base.Deactivate();
	}

	void Unsubscribe()
	{
		if (gameObjective == null) return;

		gameObjective.onComplete -= Refresh;
		gameObjective.onUncomplete -= Refresh;
		gameObjective = null;
	}

	void Refresh()
	{
		if (gameObjective == null) return;

		if (completeGrp != null) completeGrp.SetActive(gameObjective.isComplete);
		if (incompleteGrp != null) incompleteGrp.SetActive(!gameObjective.isComplete);
	}
}
