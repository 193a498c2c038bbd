/*
 * Selection marker that floats 0.8 units above a stored world point and is placed there again on
 * each CustomUpdate. Init sets the point and the selection state. ChangeSelected swaps the
 * selectable and selected groups and stops the Animation while selected. ChangeHover swaps the
 * default and hover groups.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InWorldSelectableIndicatorOverlayUI : InWorldOverlayUI
{
	public GameObject[] defaultGrps;

	public GameObject[] hoverGrps;

	public GameObject selectableGrp;

	public GameObject selectedGrp;

	private Vector3 pos;

	public void Init(Vector3 pos, bool isSelected)
	{
		this.pos = pos;
		ChangeSelected(isSelected);
	}

	public override void Activate()
	{
		GameUI.instance.AddActiveInWorldOverlay(this);
		base.Activate();
	}

	public override void Deactivate()
	{
		GameUI.instance.RemoveActiveInWorldOverlay(this);
		// Restores the non-hover look, so a pooled instance starts un-hovered the next time it is
		// used.
		foreach (GameObject defaultGrp in defaultGrps)
		{
			defaultGrp.SetActive(value: true);
		}
		foreach (GameObject hoverGrp in hoverGrps)
		{
			hoverGrp.SetActive(value: false);
		}
		base.Deactivate();
	}

	public void ChangeSelected(bool isSelected)
	{
		selectableGrp.SetActive(!isSelected);
		selectedGrp.SetActive(isSelected);
		GetComponent<Animation>().enabled = !isSelected;
	}

	public void ChangeHover(bool isHover)
	{
		foreach (GameObject defaultGrp in defaultGrps)
		{
			defaultGrp.SetActive(!isHover);
		}
		foreach (GameObject hoverGrp in hoverGrps)
		{
			hoverGrp.SetActive(isHover);
		}
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();
		SetPosition(pos + new Vector3(0f, 0.8f, 0f));
	}
}
