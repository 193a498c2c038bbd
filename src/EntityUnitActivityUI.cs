/*
 * Shows a unit's status text, the x,y coordinates of its current layer, and a progress bar that is
 * filled only while the unit is in the WORKER_PROCESSING state. Init must run before Refresh, and
 * Close unbinds the unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityUnitActivityUI : EntitySubInfoUI
{
	public Text		statusLabel;
	public Text		infoLabel;
	public RawImage	progressBar;
	public int		maxWidth;

	Unit unit;

	// Use this for initialization
	public void Init(Unit unit)
	{
		this.unit = unit;
		Open();
	}

	public override void Refresh()
	{
		statusLabel.text = unit.GetStatus();
		infoLabel.text = unit.locomotorData.currentLayer.coord.x.ToString() + "," + unit.locomotorData.currentLayer.coord.y.ToString();

		var p = 0f;
		if (unit.state == Unit.State.WORKER_PROCESSING)
		{
			p = unit.GetProgress();
		}
		// The width is maxWidth times progress. Example: maxWidth 200 and progress 0.25 give 50.
		// Every other state gives width 0.
		progressBar.rectTransform.sizeDelta = new Vector2(maxWidth * p, progressBar.rectTransform.sizeDelta.y);
	}

	public override void Close()
	{
		base.Close();
		unit = null;
	}
}
