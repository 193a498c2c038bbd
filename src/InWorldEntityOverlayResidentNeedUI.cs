/*
 * Draws a marker for one active need of a building. It is white when the need's state is Full and
 * uses the low-supply colour otherwise, with a mini group shown while items of that category are
 * en route. It refreshes on events rather than a timer: Activate subscribes to the building's
 * incoming-storage expectation changes and, when a category demand was given, to that demand's
 * amount changes, and each callback reruns Refresh. Deactivate removes the same handlers before
 * clearing its references, so it must run while building and itemCategoryDemand are still set.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InWorldEntityOverlayResidentNeedUI : InWorldEntityOverlayBaseUI {
	public Image backgroundCircleImg;
	public Image iconImg;
	public GameObject demandGrp;
	public TMPro.TextMeshProUGUI demandLbl;
	public GameObject enRouteGrp;
	public TMPro.TextMeshProUGUI enRouteLbl;
	public GameObject enRouteMiniGrp;

	/// <summary>
	/// These are readable from outside but set only here; both are assigned in Init and nulled in
	/// Deactivate.
	/// </summary>
	public Building building { get; private set; }
	public BuildingActiveNeed activeNeed { get; private set; }

	private ItemCategoryDisplayProps itemDisplayProps;
	private ItemCategoryDemand itemCategoryDemand;
	private ItemDemandUrgency demandPriority;
	/// <summary>
	/// Refresh caches this value and OnPointerEnter reads it, so the tooltip shows the count from
	/// the latest refresh rather than a fresh query.
	/// </summary>
	private int enRouteCount;
	private BuildingActiveNeed.State prevState;

	public void Init(Entity entity, BuildingActiveNeed activeNeed, ItemCategoryDemand itemCategoryDemand, int priority) {
		this.building = entity as Building;
		this.activeNeed = activeNeed;
		this.itemCategoryDemand = itemCategoryDemand;
		iconImg.sprite = IconManager.instance.GetSpriteIcon(activeNeed.info.itemCategory);

		base.Init(entity, priority);

		// Refresh runs here so the colour and the en-route group are right before any event fires.
		// Init must precede Activate, because Activate reads building.
		prevState = BuildingActiveNeed.State.None;
		Refresh();
	}

	private void InWorldEntityOverlayResidentNeedUI_onExpectItemChanged(EntityStorageData storageData, Item arg1, EntityStorageData.ExpectChangeType expectChangeType) {
		Refresh();
	}

	private void ItemCategoryDemand_onAmountChanged(ItemDemandBase obj) {
		Refresh();
	}

	public override void Activate() {
		this.building.incomingStorageData.onExpectItemChanged += InWorldEntityOverlayResidentNeedUI_onExpectItemChanged;
		// itemCategoryDemand may be null. The matching null checks here and in Deactivate keep the
		// subscribe and unsubscribe steps paired.
		if (itemCategoryDemand != null) {
			itemCategoryDemand.onAmountChanged += ItemCategoryDemand_onAmountChanged;
		}
		base.Activate();
	}

    public override void Deactivate() {
		this.building.incomingStorageData.onExpectItemChanged -= InWorldEntityOverlayResidentNeedUI_onExpectItemChanged;
		if (itemCategoryDemand != null) {
			itemCategoryDemand.onAmountChanged -= ItemCategoryDemand_onAmountChanged;
		}
		itemDisplayProps = null;
		itemCategoryDemand = null;
		this.building = null;
		this.activeNeed = null;
		this.prevState = BuildingActiveNeed.State.None;

		base.Deactivate();
	}

    public override void Refresh() {
		if (this.activeNeed.state == BuildingActiveNeed.State.Full) {
			backgroundCircleImg.color = Color.white;
		} else {
			backgroundCircleImg.color = ResourceSingleton<GameColours>.Instance.LOW_SUPPLY;
		}

		enRouteCount = building.incomingStorageData.GetDestinedAmountOfItem(activeNeed.info.itemCategory);
		enRouteMiniGrp.SetActive(enRouteCount > 0);
    }

    public override void OnPointerEnter(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}

		StringBuilder sb = new StringBuilder();
		// Each part that is present starts with a line break. With a demand of 3 and 2 en route,
		// the body is an empty line, then "3 ... needed", then "2 ... en route". Water uses the
		// item tag and the water item name instead of the category.
		if (itemCategoryDemand != null) {
			sb.AppendLine();
            if (activeNeed.info.itemCategory == Item.Category.WATER) {
                sb.AppendFormat("{0} <it>{1}</it> needed", itemCategoryDemand.amount, Lexicon.GetName(ItemID.WATER));
            } else {
                sb.AppendFormat("{0} <cat>{1}</cat> needed", itemCategoryDemand.amount, Lexicon.GetName(activeNeed.info.itemCategory));
            }
        }
		
		if (enRouteCount > 0) {
			sb.AppendLine();

            if (activeNeed.info.itemCategory == Item.Category.WATER) {
                sb.AppendFormat("{0} <it>{1}</it> en route", enRouteCount, Lexicon.GetName(ItemID.WATER));
            } else {
                sb.AppendFormat("{0} <cat>{1}</cat> en route", enRouteCount, Lexicon.GetName(activeNeed.info.itemCategory));
            }
        }

		GameUI.instance.uiTooltip2UI.Activate(
			this,
			activeNeed.info.itemCategory,
			sb.ToString().ParseGameText()
		);
		base.OnPointerEnter(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData) {
		if (!ValidatePointerInteraction(eventData)) {
			return;
		}
		if (!ValidatePointerClick(eventData)) {
			return;
		}

		// Residences open their needs section, and any other building opens its production
		// section.
		if ((entity as Building).IsResidence()) {
			GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_RESIDENCE_NEEDS);
		} else {
			GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
		}
		base.OnPointerDown(eventData);
	}
}
