/*
 * One row in the tutorial objective list. Completed rows get the completed tint and a close
 * button; closing removes the row's type from the local player's tutorial manager's completed
 * types and hides the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialManagerItemUI : BaseMonoBehaviour
{
	public Color defaultCol;
	public Color completedCol;
	public RawImage background;
	public TextMeshProUGUI mainLbl;
	public Button closeBtn;

	TutorialObjective.Type type;
	bool isCompleted;

	public void Init(TutorialObjective.Type type, bool isCompleted)
	{
		this.type = type;
		background.color = isCompleted ? completedCol : defaultCol;
		mainLbl.text = "";
		closeBtn.gameObject.SetActive(isCompleted);
		gameObject.SetActive(true);
	}

	public void ClickClose()
	{
		Player.me.tutorialManager.completeTypes.Remove(type);
		gameObject.SetActive(false);
	}
}
