/*
 * Lists the current tutorial segment's objectives as pooled rows under rowHolder. It listens for
 * tutorial advances only while enabled and redraws on each advance. Its rows go back to the asset
 * pool on every redraw and on UnInitGame.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameScenarioTaskListPanelUI : BaseMonoBehaviour
{
	[Header("Header")]
	public Transform rowHolder;
	
	private List<TutorialDialoguePanelGameObjectiveRowUI> objectiveRows = new List<TutorialDialoguePanelGameObjectiveRowUI>();

    public void UnInitGame()
    {
		this.ClearRows();
	}

	private void OnEnable()
	{
		GameEventAggregator.Listen<TutorialSegment, TutorialSegment>(this, "tutorialSegmentAdvanced", this.OnTutorialAdvanced);
	}
	
	private void OnDisable()
	{
		GameEventAggregator.StopListening(this, "tutorialSegmentAdvanced");
	}

	private void OnTutorialAdvanced(TutorialSegment prevSegment, TutorialSegment newSegment)
	{
		// The first advance has no previous segment, so it draws nothing here.
		if (prevSegment == null)
			return;
		
		this.DrawObjectives(newSegment);
	}
	
	private void ClearRows()
	{
		var index = this.objectiveRows.Count;
		// Walks backwards through the list, resetting each pooled row, then empties the list in
		// one go.
		while (index-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this.objectiveRows[index]);
		}
		this.objectiveRows.Clear();
	}
	
	public void DrawObjectives(TutorialSegment currentSegment)
	{
		this.ClearRows();
		
		// Visibility uses the raw objective count, taken before the _Empty objectives are filtered
		// out below.
		this.rowHolder.gameObject.SetActive(currentSegment.objectives.Count > 0);
		
		foreach(GameObjective gameObjective in currentSegment.objectives)
		{
			// Objectives with an _Empty dialogue id get no row.
			if (gameObjective.dialogueId == TutorialDialogueID._Empty)
				continue;
			
			var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<TutorialDialoguePanelGameObjectiveRowUI>();
			rowUI.Init(gameObjective);
			rowUI.Activate(this.rowHolder, true);
			
			this.objectiveRows.Add(rowUI);
		}
	}
}
