/*
 * Progress icon for a train. On every QUICK refresh it derives a display state in a fixed order:
 * stuck, docked, in motion, has stops, otherwise unassigned. When that state changes, it swaps the
 * matching icon and tooltip. On every refresh it sets the fill bars from the journey progress.
 * Init casts the entity to Train, so any other entity type leaves train null.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldTrainOverlayProgressUI : InWorldEntityOverlayBaseUI
{
	private enum TrainState
	{
		Travel,
		Queue,
		Loading,
		Unassigned,
		Stuck,
		_None
	}

	public Image fillImg;

	public Image fillInsideImg;

	public Image fillNegImg;

	public Image loadingIconImg;

	public Image travelIconImg;

	public Image queueIconImg;

	public Image unassignedIconImg;

	public Image stuckIconImg;

	public TextMeshProUGUI amountLbl;

	private Train train;

	/// <summary>
	/// Starts at _None, so the first Refresh always counts as a change and sets up the icons.
	/// </summary>
	private TrainState trainState = TrainState._None;

	public override void Init(Entity entity, int priority)
	{
		// Set before base.Init; the cast yields null for any entity that is not a Train.
		train = entity as Train;
		base.Init(entity, priority);
	}

	public override void Activate()
	{
		base.Activate();
		StartRefresh(GameUI.RefreshType.QUICK);
	}

	public override void Deactivate()
	{
		train = null;
		base.Deactivate();
	}

	public override void Refresh()
	{
		// Keeps the previous state for the change test below.
		TrainState trainState = this.trainState;
		// The checks run in priority order, so a stuck train shows Stuck even if it is docked or
		// moving.
		if (train.isStuck)
		{
			this.trainState = TrainState.Stuck;
		}
		else if (train.IsDocked())
		{
			this.trainState = TrainState.Loading;
		}
		else if (train.state == Train.State.IN_MOTION)
		{
			this.trainState = TrainState.Travel;
		}
		else if (train.vehicleStops.Count > 0)
		{
			this.trainState = TrainState.Queue;
		}
		else
		{
			this.trainState = TrainState.Unassigned;
		}
		float progress = train.GetJourneyProgress();
		// Icons and the tooltip change only on a state change, while the fill amounts are updated
		// on every refresh.
		if (this.trainState != trainState)
		{
			loadingIconImg.gameObject.SetActive(value: false);
			travelIconImg.gameObject.SetActive(value: false);
			queueIconImg.gameObject.SetActive(value: false);
			unassignedIconImg.gameObject.SetActive(value: false);
			stuckIconImg.gameObject.SetActive(value: false);
			fillImg.gameObject.SetActive(value: true);
			fillNegImg.gameObject.SetActive(value: true);
			switch (this.trainState)
			{
			case TrainState.Loading:
				loadingIconImg.gameObject.SetActive(value: true);
				break;
			case TrainState.Travel:
				travelIconImg.gameObject.SetActive(value: true);
				break;
			case TrainState.Queue:
				queueIconImg.gameObject.SetActive(value: true);
				// On the refresh where the state becomes Queue or Unassigned, the bar shows empty.
				progress = 0f;
				break;
			case TrainState.Unassigned:
				unassignedIconImg.gameObject.SetActive(value: true);
				progress = 0f;
				break;
			// Stuck hides both fill bars and shows only its icon.
			case TrainState.Stuck:
				stuckIconImg.gameObject.SetActive(value: true);
				fillImg.gameObject.SetActive(value: false);
				fillNegImg.gameObject.SetActive(value: false);
				break;
			}
			UpdateTooltip();
		}
		// The positive and negative bars always sum to 1; for example, progress 0.3 gives 0.3 and
		// 0.7.
		fillImg.fillAmount = (fillInsideImg.fillAmount = progress);
		fillNegImg.fillAmount = 1f - progress;
	}

	private void UpdateTooltip()
	{
		// Stuck has no case here, so the tooltip is left as it was.
		switch (trainState)
		{
		case TrainState.Travel:
		{
			// Names the target station when one is set; otherwise it uses the generic moving text.
			string text = ((!(train.targetStation != null)) ? LocalizationManager.GetTranslation("TrainStateMoving") : ReusableData.FormatString(LocalizationManager.GetTranslation("TrainStateMovingTo"), train.targetStation.GetName()));
			GameUI.instance.uiTooltip2UI.Activate(this, text, "");
			break;
		}
		case TrainState.Loading:
			GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("VehicleStateLoadingResources"), "");
			break;
		case TrainState.Queue:
			GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("TrainStateQueueing"), "");
			break;
		case TrainState.Unassigned:
			GameUI.instance.uiTooltip2UI.Activate(this, LocalizationManager.GetTranslation("VehicleStateIdle"), "");
			break;
		}
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (ValidatePointerInteraction(eventData))
		{
			UpdateTooltip();
			base.OnPointerEnter(eventData);
		}
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		if (ValidatePointerInteraction(eventData) && ValidatePointerClick(eventData))
		{
			GameUI.instance.SelectEntity(train, EntityInfo2PanelUI.Section.BUILDING_MILITARY);
			base.OnPointerDown(eventData);
		}
	}
}
