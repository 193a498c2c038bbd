/*
 * Lists tutorial objectives using a fixed set of item rows created in Awake. Refresh hides every
 * row, then fills rows in order: completed objectives first, active ones after.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialManagerUI : BaseMonoBehaviour
{
	public TutorialManagerItemUI prefab;

	List<TutorialManagerItemUI> items = new List<TutorialManagerItemUI>();

	void Awake()
	{
		Spawn();
	}

	private void Spawn()
	{
		// Counting from 20 down to 0 inclusive creates 21 rows. That caps how many objectives
		// Refresh can show.
		for (int i = 20; i >= 0; i -= 1)
		{
			TutorialManagerItemUI tutorialManagerItemUI = this.CustomInstantiate<TutorialManagerItemUI>(prefab, false);
			tutorialManagerItemUI.transform.SetParent(transform);
			tutorialManagerItemUI.transform.localScale = Vector3.one;
			items.Add(tutorialManagerItemUI);
		}
	}

	private void HideAll()
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			items[i].gameObject.SetActive(false);
		}
	}

	public void Refresh(List<TutorialObjective.Type> activeTypes, List<TutorialObjective.Type> completedTypes)
	{
		HideAll();
		int itemIndex = 0;
		for (int i = 0; i < completedTypes.Count; i++)
		{
			// _NONE entries among completed types are skipped and take no row. Active types are
			// not filtered.
			if (completedTypes[i] != TutorialObjective.Type._NONE)
			{
				items[itemIndex].Init(completedTypes[i], true);
				itemIndex++;
			}
		}
		// The index continues where the completed entries stopped. Completed (non-_NONE) plus
		// active types must therefore total at most 21.
		for (int j = 0; j < activeTypes.Count; j++)
		{
			items[itemIndex].Init(activeTypes[j], false);
			itemIndex++;
		}
	}

	public void ClickClose()
	{
		gameObject.SetActive(false);
	}
}
