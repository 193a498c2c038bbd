/*
 * Floating name tag and status icons that follow a train's render position. Init must run before
 * Activate, which subscribes to the train's stuck and destroyed events. Deactivate undoes those
 * subscriptions, returns the pooled icons and clears the train. Pointer hover, render rollover and
 * force-expand each keep the tag open, and Contract collapses it only when all three are false.
 * Redraw rebuilds the icons from GetOverlays; GetRuleOverlays builds one transport-rule icon per
 * rule at each vehicle stop when called in RULES mode.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldTrainOverlayHolderUI : InWorldOverlayUI, IPointerDownHandler
{
	[Flags]
	public enum RefreshTypes
	{
		NONE = 1,
		_ALL = 2,
		RULES = 4
	}

	public enum FilterMode
	{
		NONE,
		FULL,
		FLAG_ROW,
		RULES
	}

	public Transform iconHolderTfm;

	public GameObject iconHolderBackgroundGrp;

	public GameObject nameGrp;

	public RectTransform nameGrpTfm;

	public TextMeshProUGUI nameLbl;

	public Image pointerImg;

	public Color pointerDefaultCol;

	public Color pointerFullCol;

	/// <summary>
	/// With icons present, the name anchor sits 36 units higher (76 against 40) so it clears the
	/// icon row.
	/// </summary>
	private static Vector2 nameGrpTfmWithIconsPos = new Vector2(30f, 76f);

	private static Vector2 nameGrpTfmWithoutIconsPos = new Vector2(30f, 40f);

	private Train train;

	private EntityRender entityRender;

	/// <summary>
	/// Records the mode of the last Redraw, so Expand and Contract redraw only on a real change.
	/// </summary>
	private bool isExpanded;

	private bool isMouseOver;

	private bool isEntityRollOver;

	public List<InWorldEntityOverlayBaseUI> icons { get; private set; }

	public bool isForceExpand { get; private set; }

	public virtual void Init(Train train, EntityRender entityRender)
	{
		icons = new List<InWorldEntityOverlayBaseUI>();
		this.train = train;
		this.entityRender = entityRender;
		SetPosition(entityRender.GetInWorldOverlayPosition());
		nameLbl.text = train.GetName();
		nameGrp.SetActive(false);
	}

	public override void Activate()
	{
		train.onStuckChanged += Train_onStuckChanged;
		train.onDestroyed += Train_onDestroyed;
		GameUI.instance.AddActiveInWorldOverlay(this);
		base.Activate();
	}

	public override void Deactivate()
	{
		train.onStuckChanged -= Train_onStuckChanged;
		train.onDestroyed -= Train_onDestroyed;
		if (icons != null)
		{
			// Hands each pooled icon back, last to first, before emptying the list.
			int i = icons.Count;
			while (i-- > 0)
			{
				ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
			}
			icons.Clear();
		}
		// Deactivate reads the train before clearing it, so Init must run again before another
		// Activate.
		train = null;
		isForceExpand = false;
		GameUI.instance.RemoveActiveInWorldOverlay(this);
		base.Deactivate();
	}

	/// <summary>
	/// A change in stuck status can alter what the progress icon shows, so the whole list is
	/// rebuilt.
	/// </summary>
	private void Train_onStuckChanged(bool obj)
	{
		Redraw(RefreshTypes._ALL);
	}

	/// <summary>
	/// Drops the icons and hides the tag, but the event handlers stay attached until Deactivate.
	/// </summary>
	private void Train_onDestroyed(Entity obj)
	{
		Clear();
		Hide();
	}

	private void Flag_onTransportRulesUpdated(Flag obj)
	{
		Redraw(RefreshTypes.RULES);
	}

	public virtual void OnPointerEnter(PointerEventData eventData)
	{
		isMouseOver = true;
	}

	public virtual void OnPointerExit(PointerEventData eventData)
	{
		isMouseOver = false;
		Contract();
	}

	public void AddEntityRenderRollover()
	{
		isEntityRollOver = true;
		Expand();
	}

	public void RemoveEntityRenderRollover()
	{
		isEntityRollOver = false;
		Contract();
	}

	private void Show()
	{
		GameUI.instance.AddActiveInWorldOverlay(this);
		base.gameObject.SetActive(value: true);
	}

	private void Hide()
	{
		GameUI.instance.RemoveActiveInWorldOverlay(this);
		base.gameObject.SetActive(value: false);
	}

	public void ToggleForceExpand(bool isForceExpand)
	{
		this.isForceExpand = isForceExpand;
		if (isForceExpand)
		{
			Expand();
		}
		else
		{
			Contract();
		}
	}

	public void Expand()
	{
		// When icons exist, Redraw shows the holder, so an explicit Show is needed here only for
		// the empty or forced case.
		if (icons.Count == 0 || isForceExpand)
		{
			Show();
		}
		nameGrp.SetActive(true);
		pointerImg.color = pointerFullCol;
		if (!isExpanded)
		{
			isExpanded = true;
			Redraw(RefreshTypes._ALL);
		}
	}

	public void Contract()
	{
		// The tag stays open while any of pointer hover, render rollover or force-expand holds.
		// For example, if the pointer exits during a rollover, the tag stays expanded.
		if (!isMouseOver && !isEntityRollOver && !isForceExpand)
		{
			if (icons.Count == 0)
			{
				Hide();
			}
			nameGrp.SetActive(false);
			pointerImg.color = pointerDefaultCol;
			if (isExpanded)
			{
				isExpanded = false;
				Redraw(RefreshTypes._ALL);
			}
		}
	}

	/// <summary>
	/// Runs every update, moving the tag to the render's current overlay position so it tracks the
	/// moving train.
	/// </summary>
	public override void CustomUpdate()
	{
		entityRender.GetInWorldOverlayPosition();
		SetPosition(entityRender.GetInWorldOverlayPosition());
		base.CustomUpdate();
	}

	private void Clear()
	{
		int i = icons.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
		}
		icons.Clear();
	}

	public void Redraw(RefreshTypes refreshTypes)
	{
		// Icons are rebuilt from fresh pooled instances each time, not updated in place.
		Clear();
		nameLbl.text = train.GetName();
		icons.Clear();
		GetOverlays(icons, train, refreshTypes, isExpanded ? FilterMode.FULL : FilterMode.NONE);
		// Sorts by descending priority, so icons with higher numbers are activated first under
		// iconHolderTfm.
		icons.Sort((InWorldEntityOverlayBaseUI o1, InWorldEntityOverlayBaseUI o2) => o2.priority.CompareTo(o1.priority));
		int count = icons.Count;
		for (int i = 0; i < count; i++)
		{
			icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.WORLD);
			icons[i].Activate(iconHolderTfm);
		}
		nameGrpTfm.anchoredPosition = ((count > 0) ? nameGrpTfmWithIconsPos : nameGrpTfmWithoutIconsPos);
		// The holder is hidden whenever no icon results, even while expanded, so the name tag is
		// not shown on its own.
		if (icons.Count == 0)
		{
			Hide();
			return;
		}
		// The backdrop appears only when there are two or more icons.
		iconHolderBackgroundGrp.SetActive(icons.Count > 1);
		Show();
	}

	/// <summary>
	/// Takes a pooled flag transport-rule overlay and initialises it; the caller must return it to
	/// the pool.
	/// </summary>
	private static InWorldEntityOverlayBaseUI AddTransportRuleOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Flag flag, ItemID itemTypeId, TransportRuleType transportRuleType, int priority) where T : InWorldFlagOverlayTransportRuleUI
	{
		T overlay = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
		overlay.Init(flag, priority, itemTypeId, transportRuleType);
		return overlay;
	}

	private static InWorldEntityOverlayBaseUI AddProgressOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Train train, int priority) where T : InWorldTrainOverlayProgressUI
	{
		T overlay = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
		overlay.Init(train, priority);
		return overlay;
	}

	/// <summary>
	/// Builds a train-level rule icon with its direction set to _Unset. The returned instance
	/// belongs to the caller until ResetItem.
	/// </summary>
	private static InWorldEntityOverlayBaseUI AddTrainTransportRuleOverlay<T>(InWorldEntityOverlayBaseUI.Type type, Train train, ItemID itemTypeId, TransportRuleType transportRuleType, int priority) where T : InWorldEntityOverlayTransportRuleUI
	{
		T overlay = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
		overlay.Init(train, priority, itemTypeId, transportRuleType, TransportRuleDirection._Unset);
		return overlay;
	}

	public static void GetOverlays(List<InWorldEntityOverlayBaseUI> matchList, Train train, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
	{
		// Only a train whose owner reports IsMe gets the progress icon, at priority 50; for any
		// other train, nothing is added.
		if (train.ownerData.owner.IsMe())
		{
			matchList.Add(AddProgressOverlay<InWorldTrainOverlayProgressUI>(InWorldEntityOverlayBaseUI.Type.TRAIN_PROGRESS, train, 50));
		}
	}

	public static void GetRuleOverlays(List<InWorldEntityOverlayBaseUI> matchList, Train train, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
	{
		// Returns early unless the owner reports IsMe and filterMode is RULES.
		if (!train.ownerData.owner.IsMe() || filterMode != FilterMode.RULES)
		{
			return;
		}
		// For each stop, icons are added per rule kind: priority 100 for banned full, 99 for
		// banned except storage, 98 for allowed full and 97 for allowed only storage. For example,
		// a stop that bans one item and allows two full yields 100, 98, 98.
		foreach (VehicleStop vehicleStop in train.vehicleStops)
		{
			foreach (ItemID bannedFullItemTypeId in vehicleStop.bannedFullItemTypeIds)
			{
				matchList.Add(AddTrainTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, train, bannedFullItemTypeId, TransportRuleType.BLACKLIST_FULL, 100));
			}
			foreach (ItemID bannedExceptStorageItemTypeId in vehicleStop.bannedExceptStorageItemTypeIds)
			{
				matchList.Add(AddTrainTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, train, bannedExceptStorageItemTypeId, TransportRuleType.BLACKLIST_EXCEPTSTORAGE, 99));
			}
			// The allowed lists may be null and are then skipped; the banned lists are iterated
			// directly.
			if (vehicleStop.allowedFullItemTypeIds != null)
			{
				foreach (ItemID allowedFullItemTypeId in vehicleStop.allowedFullItemTypeIds)
				{
					matchList.Add(AddTrainTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, train, allowedFullItemTypeId, TransportRuleType.WHITELIST_FULL, 98));
				}
			}
			// A null only-storage list ends work on this stop and moves on to the next one.
			if (vehicleStop.allowedOnlyStorageItemTypeIds == null)
			{
				continue;
			}
			foreach (ItemID allowedOnlyStorageItemTypeId in vehicleStop.allowedOnlyStorageItemTypeIds)
			{
				matchList.Add(AddTrainTransportRuleOverlay<InWorldEntityOverlayTransportRuleUI>(InWorldEntityOverlayBaseUI.Type.BOAT_TRANSPORT_RULES, train, allowedOnlyStorageItemTypeId, TransportRuleType.WHITELIST_ONLY_STORAGE, 97));
			}
		}
	}

	protected bool ValidatePointerInteraction(PointerEventData eventData)
	{
		return InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT;
	}

	protected bool ValidatePointerClick(PointerEventData eventData)
	{
		return eventData.button == PointerEventData.InputButton.Left;
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		// A left click in select mode opens the train in the info panel at its flag rules section.
		if (ValidatePointerInteraction(eventData) && ValidatePointerClick(eventData))
		{
			GameUI.instance.SelectEntity(train, EntityInfo2PanelUI.Section.FLAG_RULES);
		}
	}
}
