/*
 * A pooled toggle for one build category. Init assigns the toggle group and one sprite to both
 * icon states, and switching the toggle on clears the prompt and raises onClick with the category.
 * Deactivate resets the entry before it goes back to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ConstructionPanelBuildCategoryEntryUI : AssetPoolItem
{
	public Toggle mainTgl;
	public Image iconOffImg;
	public Image iconOnImg;
	public GameObject newGrp;
	public Animator anim;

	public ConstructionPanelUI.BuildCategory buildCategory{ get; private set; }
	public event Action<ConstructionPanelUI.BuildCategory> onClick;

	public void Init(ConstructionPanelUI.BuildCategory buildCategory, ToggleGroup toggleGroup)
	{
		this.buildCategory = buildCategory;

		mainTgl.group = toggleGroup;

		iconOffImg.sprite = iconOnImg.sprite = IconManager.instance.GetSpriteIcon(buildCategory);

		newGrp.SetActive(false);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		newGrp.SetActive(false);
		mainTgl.GetComponent<UIMatchToggle>().Reset();
		// Dropping subscribers stops a reused entry from calling handlers from its earlier use.
		onClick = null;
	}

	public void Prompt()
	{
		anim.SetBool("Prompt", true);
	}

	public void Unprompt()
	{
		anim.SetBool("Normal", true);
	}

	public void SetNewVisible(bool isOn)
	{
		newGrp.SetActive(isOn);
	}

	public void ClickToggle(bool isOn)
	{
		if(!isOn)
		{
			return;
		}

		Unprompt();
		onClick?.Invoke(buildCategory);
	}
}
