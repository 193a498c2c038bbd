/*
 * A pooled list row showing one train's state relative to a given station. Init stores the station
 * and train, Refresh redraws the label, icon and progress fill, and the hover handlers drive a
 * shared tooltip keyed by this row. Deactivate drops both references and that tooltip when the row
 * goes back to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityStationTrainsRowUI : AssetPoolItem
{
	public Button mainBtn;
	public TextMeshProUGUI nameLabel;
	public Image progressImg;
	public Image dockedImg;
	public Image sailingImg;

	// Passed in references
	private Building trainStation;
	private Train train;

	public void Init(Building trainStation, Train train)
	{
		this.trainStation = trainStation;
		this.train = train;
	}

	/// <summary>
	/// Called from the pool, so there won't already be any passed in references
	/// </summary>
	public override void Deactivate()
	{
		trainStation = null;
		train = null;
		GameUI.instance.uiTooltip2UI.Deactivate(this);
		base.Deactivate();
	}

	public void Refresh()
	{
		nameLabel.text = train.GetName();
		dockedImg.gameObject.SetActive(false);
		sailingImg.gameObject.SetActive(false);


		if (train.IsDocked())
		{
			dockedImg.gameObject.SetActive(true);
			// The docked icon and the progress bar share one colour: the highlight colour when the
			// train's dockedStation is this station, white otherwise.
			dockedImg.color = progressImg.color = (train.dockedStation == trainStation) ? ResourceSingleton<GameColours>.Instance.UI_PORT_BOAT_CURRENT : Color.white;
		}
		else
		{
			sailingImg.gameObject.SetActive(true);
			sailingImg.color = progressImg.color = (train.dockedStation == trainStation) ? ResourceSingleton<GameColours>.Instance.UI_PORT_BOAT_CURRENT : Color.white;
		}
		progressImg.fillAmount = train.GetProgress();
	}

	public void Click()
	{
		CameraManager.instance.CentreOnFloorPosition(train, 0.35f);
	}

	public void OnMouseEnterIcon()
	{
		string textStr = "";
		if (train.IsDocked())
		{
			textStr = "Loading & Unloading";
		}
		else
		{
			// Only reached while the train is moving; the tooltip names the target station unless
			// the target is this one.
			if(train.targetStation == trainStation)
			{
				textStr = "Heading here";
			}
			else
			{
				textStr = ReusableData.FormatString("Heading to {0}", train.targetStation.GetName());
			}
		}

		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, textStr);
	}

	public void OnMouseExitIcon()
	{
		GameUI.instance.uiTooltip2UI.Deactivate(this);
	}
}
