/*
 * Shows a details panel for one item: where it came from, where it is being delivered and how far
 * along that delivery is. Init stores the item, fills the labels through CustomRefresh, draws the
 * route and progress through RefreshRouteOverlay, highlights the item's render and then opens the
 * panel. A destination change refreshes the labels at once, while flag and building arrivals
 * refresh both labels and route one frame later. Close clears the route overlay and the highlight
 * and drops the item, so the click handlers and refresh paths expect Init to have run first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class EntityItemDetailsUI : EntitySubInfoUI
{
	[Header("Source")]
	public Image sourceBuildingIconImg;
	public TextMeshProUGUI sourceBuildingNameLbl;

	[Header("Progress")]
	public GameObject progressGrp;
	public Image progressImg;
	public TextMeshProUGUI progressDepartureHeaderLbl;
	public TextMeshProUGUI progressDepartureTimeLbl;
	public TextMeshProUGUI progressArrivalHeaderLbl;
	public TextMeshProUGUI progressArrivalTimeLbl;

	[Header("Destination")]
	public GameObject destinationBuildingGrp;
	public Image destinationBuildingIconImg;
	public TextMeshProUGUI destinationBuildingNameLbl;

	//Data
	private Item item;
	
	//Listeners /////////////////////////////////
	protected override void AddListeners()
	{
		// Dereferences item without a null check, so listeners can only be added after Init has
		// stored the item.
		item.onDestinationChanged += Item_onDestinationChanged;
		item.onFlagArrival += Item_onFlagArrival;
		item.onBuildingArrival += Item_onBuildingArrival;
	}

	protected override void RemoveListeners()
	{
		// Close sets item to null, so removal is skipped when no item is held.
		if(item != null)
		{
			item.onDestinationChanged -= Item_onDestinationChanged;
			item.onFlagArrival -= Item_onFlagArrival;
			item.onBuildingArrival -= Item_onBuildingArrival;
		}
	}

	private void Item_onDestinationChanged(Building newDestination)
	{
		CustomRefresh();
	}

	private void Item_onFlagArrival(Flag obj)
	{
		// Arrivals defer the refresh through a coroutine instead of refreshing inside the event
		// itself.
		StartCoroutine(DelayedRefreshCo());
	}

	private void Item_onBuildingArrival(Building obj)
	{
		StartCoroutine(DelayedRefreshCo());
	}


	//Externals /////////////////////////////

	public void Init(Item item)
	{
		this.item = item;

		CustomRefresh();
		RefreshRouteOverlay();

		EntityRender entityRender;
		if(item.TryGetRender(out entityRender))
		{
			// The render returned for an item is cast to ItemRender to reach its highlighter
			// overlay.
			ItemRender itemRender = (ItemRender)entityRender;
			itemRender.AddHighlighterOverlay(item, true);
		}

		Open();

	}

	/// <summary>
	/// Left empty: this panel updates from item events through CustomRefresh and the delayed
	/// coroutine instead.
	/// </summary>
	public override void Refresh()
	{
	}


	/////////////////////////////////////////
	void CustomRefresh()
	{
		//Source

		if(item.sourceBuilding != null)
		{
			sourceBuildingIconImg.gameObject.SetActive(true);
			sourceBuildingIconImg.sprite = IconManager.instance.GetSpriteIcon(item.sourceBuilding.typeId, item.sourceBuilding.age);
			sourceBuildingNameLbl.text = item.sourceBuilding.GetName();
		}
		else
		{
			// With no source building the icon is hidden and a localized placeholder name is
			// shown.
			sourceBuildingIconImg.gameObject.SetActive(false);
			sourceBuildingNameLbl.text = I2.Loc.LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding");
		}
		//Progress

		progressGrp.SetActive(false);
		// Every progress-related element starts hidden and is re-shown only once a destination is
		// known, so values left from a previous item do not stay visible.
		destinationBuildingIconImg.gameObject.SetActive(false);
		progressDepartureHeaderLbl.gameObject.SetActive(false);
		progressDepartureTimeLbl.gameObject.SetActive(false);

		progressArrivalHeaderLbl.gameObject.SetActive(false);
		progressArrivalTimeLbl.gameObject.SetActive(false);

		// A start tick of zero or below means delivery has not begun; the name label shows the
		// waiting text and the progress elements stay hidden.
		if(item.destinationDeliveryStartTick <= 0)
		{
			destinationBuildingNameLbl.text = I2.Loc.LocalizationManager.GetTranslation("ItemDetails_WaitingAssignment");
			return;
		}

		if(item.destinationBuilding != null)
		{
			progressGrp.SetActive(true);
			destinationBuildingIconImg.gameObject.SetActive(true);
			progressDepartureHeaderLbl.gameObject.SetActive(true);
			progressDepartureTimeLbl.gameObject.SetActive(true);
			progressArrivalHeaderLbl.gameObject.SetActive(true);
			progressArrivalTimeLbl.gameObject.SetActive(true);

			destinationBuildingIconImg.sprite = IconManager.instance.GetSpriteIcon(item.destinationBuilding.typeId, item.destinationBuilding.age);
			// With dev tools on, the building uid is appended, e.g. a building called Name with
			// uid 42 gives "Name [42]".
			destinationBuildingNameLbl.text = ResourceSingleton<DevTools>.Instance.isOn ? ReusableData.FormatString("{0} [{1}]", item.destinationBuilding.GetName(), item.destinationBuilding.uid) : item.destinationBuilding.GetName();
		}
		else
		{
			// No destination building reference, so the arrival building is looked up by uid; if
			// that lookup finds nothing the item is still shown as waiting.
			Building targetBuilding = Game.instance.GetEntityByUId<Building>(item.destinationArrivalBuildingUId);
			if(targetBuilding != null)
			{
				progressGrp.SetActive(true);
				destinationBuildingIconImg.gameObject.SetActive(true);
				progressDepartureHeaderLbl.gameObject.SetActive(true);
				progressDepartureTimeLbl.gameObject.SetActive(true);
				progressArrivalHeaderLbl.gameObject.SetActive(true);
				progressArrivalTimeLbl.gameObject.SetActive(true);

				destinationBuildingIconImg.sprite = IconManager.instance.GetSpriteIcon(targetBuilding.typeId, targetBuilding.age);
				destinationBuildingNameLbl.text = targetBuilding.GetName();
				destinationBuildingNameLbl.text = ResourceSingleton<DevTools>.Instance.isOn ? ReusableData.FormatString("{0} [{1}]", targetBuilding.GetName(), targetBuilding.uid) : targetBuilding.GetName();
			}
			else
			{
				destinationBuildingNameLbl.text = I2.Loc.LocalizationManager.GetTranslation("ItemDetails_WaitingAssignment");
			}

		}
	}

	IEnumerator DelayedRefreshCo()
	{
		// Yielding null waits one frame, so the refresh runs after the arrival event handler has
		// returned.
		yield return null;

		CustomRefresh();
		RefreshRouteOverlay();
	}

	private void RefreshRouteOverlay()
	{
		item.RefreshRouteOverlay();

		//Progress
		float progressFill = 1f;
		// The bar stays full (fill 1) when delivery has not started or there is no destination
		// building reference.
		if(item.destinationDeliveryStartTick > 0)
		{
			if(item.destinationBuilding != null)
			{
				int ticksToArrival = Game.instance.gameTick + item.estimatedTicksToDestination;
				// Negative sums are clamped to 0 before they are used in the fill.
				if(ticksToArrival < 0)
				{
					ticksToArrival = 0;
				}

				// Ticks elapsed since delivery start; the fill divides this by ticksToArrival
				// minus the start tick, e.g. gameTick 100, start 40 and estimate 60 give 60 / (160
				// - 40) = 0.5.
				int departedTick = Game.instance.gameTick - item.destinationDeliveryStartTick;

				//Init Render
				progressDepartureHeaderLbl.gameObject.SetActive(true);
				progressDepartureTimeLbl.gameObject.SetActive(true);

				// The localized DaysAgoAlt format receives the elapsed game days with one decimal.
				progressDepartureTimeLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("DaysAgoAlt"), departedTick.ToGameDays().ToString("0.0"));

				progressArrivalTimeLbl.text = item.estimatedTicksToDestination.ToGameDays().ToString("0.0") + " " + LocalizationManager.GetTranslation("Days").ToLower();
				progressArrivalHeaderLbl.text = LocalizationManager.GetTranslation("ItemDetails_ArrivingIn");

				//Calc Progress
				progressFill = departedTick / (float)(ticksToArrival - item.destinationDeliveryStartTick);
			}
			else
			{
				// Without a destination building reference, only the total journey time (arrival
				// tick minus start tick) is shown.
				progressDepartureHeaderLbl.gameObject.SetActive(false);
				progressDepartureTimeLbl.gameObject.SetActive(false);

				progressArrivalHeaderLbl.text = LocalizationManager.GetTranslation("ItemDetails_JourneyTime");
				progressArrivalTimeLbl.text = (item.destinationArrivalTick - item.destinationDeliveryStartTick).ToGameDays().ToString("0.0") + " " + LocalizationManager.GetTranslation("Days").ToLower();
			}
		}
		progressImg.fillAmount = progressFill;

	}

	public override void Close()
	{
		base.Close();
		// Clears every overlay held by the shared route overlay manager, not only those belonging
		// to this panel.
		GameRender.instance.floorRender.routeOverlayRenderManager.Clear();

		EntityRender entityRender;
		// item is checked because Close can run when no item is held; it is nulled only after the
		// highlight is removed.
		if(item != null && item.TryGetRender(out entityRender))
		{
			ItemRender itemRender = (ItemRender)entityRender;
			itemRender.RemoveHighlighterOverlay();
		}

		item = null;
	}

	public void ClickSourceBuilding()
	{
		if(item.sourceBuilding != null)
		{
			CameraManager.instance.CentreOnFloorPosition(item.sourceBuilding);
		}
	}

	public void ClickDestinationBuilding()
	{
		// Only the direct destination reference is used; an item whose destination is known only
		// by arrival uid gives no camera move.
		if(item.destinationBuilding != null)
		{
			CameraManager.instance.CentreOnFloorPosition(item.destinationBuilding);
		}
	}

	public void ClickDestroy()
	{
		// Destroys the item, passing Player.me as the acting player.
		Game.instance.DestroyItem(Player.me, item);
	}



}
