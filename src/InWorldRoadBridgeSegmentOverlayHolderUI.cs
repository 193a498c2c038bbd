/*
 * Shows a floating name tag and status icons for a road bridge, placed at the bridge's world
 * midpoint and moved there again on every CustomUpdate. Init stores the segment, its parent bridge
 * and its render, and must run before Activate. Activate subscribes to depot changes and segment
 * destruction; Deactivate unsubscribes, returns the icons to the asset pool and clears the
 * segment. Pointer hover, render rollover and force-expand each hold the tag open. Redraw rebuilds
 * the icon list from the static GetOverlays, sorts it, and sets visibility and label placement.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldRoadBridgeSegmentOverlayHolderUI : InWorldOverlayUI, IPointerDownHandler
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
	/// Label anchor used when icons are present. It sits 36 units above the no-icon anchor (76
	/// against 40), so the name clears the icon row.
	/// </summary>
	private static Vector2 nameGrpTfmWithIconsPos = new Vector2(30f, 76f);

	private static Vector2 nameGrpTfmWithoutIconsPos = new Vector2(30f, 40f);

	private RoadBridgeSegment roadBridgeSegment;

	private RoadBridge roadBridge;

	private EntityRender entityRender;

	/// <summary>
	/// Records whether the last Redraw ran in expanded mode, so Expand and Contract redraw only
	/// when that actually changes.
	/// </summary>
	private bool isExpanded;

	private bool isMouseOver;

	private bool isEntityRollOver;

	public List<InWorldEntityOverlayBaseUI> icons { get; private set; }

	public bool isForceExpand { get; private set; }

	public virtual void Init(RoadBridgeSegment roadBridgeSegment, EntityRender entityRender)
	{
		icons = new List<InWorldEntityOverlayBaseUI>();
		this.roadBridgeSegment = roadBridgeSegment;
		roadBridge = roadBridgeSegment.parentRoadBridge;
		this.entityRender = entityRender;
		SetPosition(roadBridge.GetWorldMidLocation());
		nameLbl.text = roadBridgeSegment.parentRoadBridge.GetName();
		nameGrp.SetActive(false);
	}

	public override void Activate()
	{
		roadBridgeSegment.parentRoadBridge.onConstructionDepotChanged += ParentRoadBridgeOnonConstructionDepotChanged;
		roadBridgeSegment.onDestroyed += RoadBridgeSegmentOnDestroyed;
		GameUI.instance.AddActiveInWorldOverlay(this);
		base.Activate();
	}

	public override void Deactivate()
	{
		roadBridgeSegment.parentRoadBridge.onConstructionDepotChanged -= ParentRoadBridgeOnonConstructionDepotChanged;
		roadBridgeSegment.onDestroyed -= RoadBridgeSegmentOnDestroyed;
		if (icons != null)
		{
			// GetOverlays took these icons from the pool; each is handed back, last to first,
			// before the list is emptied.
			int i = icons.Count;
			while (i-- > 0)
			{
				ResourceSingleton<AssetPoolManager>.Instance.ResetItem(icons[i]);
			}
			icons.Clear();
		}
		// Deactivate reads this field before clearing it, so Init must run again before the next
		// Activate.
		roadBridgeSegment = null;
		isForceExpand = false;
		GameUI.instance.RemoveActiveInWorldOverlay(this);
		base.Deactivate();
	}

	/// <summary>
	/// Drops the icons and hides the tag but leaves the event handlers attached; they stay until
	/// Deactivate.
	/// </summary>
	private void RoadBridgeSegmentOnDestroyed(Entity obj)
	{
		Clear();
		Hide();
	}

	private void ParentRoadBridgeOnonConstructionDepotChanged()
	{
		Redraw(RefreshTypes._ALL);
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
		base.gameObject.SetActive(true);
	}

	private void Hide()
	{
		GameUI.instance.RemoveActiveInWorldOverlay(this);
		base.gameObject.SetActive(false);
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
		// When icons exist, Redraw shows the holder itself, so an explicit Show is needed here
		// only in the empty or forced case.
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
		// Any one of the three reasons keeps the tag expanded. For example, if the pointer leaves
		// while the render is still rolled over, nothing happens.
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

	public override void CustomUpdate()
	{
		SetPosition(roadBridge.GetWorldMidLocation());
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
		// Each redraw starts from freshly pooled icons rather than updating the existing ones.
		Clear();
		nameLbl.text = roadBridgeSegment.parentRoadBridge.GetName();
		icons.Clear();
		GetOverlays(icons, roadBridgeSegment.parentRoadBridge, refreshTypes, isExpanded ? FilterMode.FULL : FilterMode.NONE);
		// Sorts by descending priority, so an icon with priority 50 comes before one with 49.
		icons.Sort((InWorldEntityOverlayBaseUI o1, InWorldEntityOverlayBaseUI o2) => o2.priority.CompareTo(o1.priority));
		int count = icons.Count;
		for (int i = 0; i < count; i++)
		{
			icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.WORLD);
			icons[i].Activate(iconHolderTfm);
		}
		nameGrpTfm.anchoredPosition = ((count > 0) ? nameGrpTfmWithIconsPos : nameGrpTfmWithoutIconsPos);
		// An expanded tag with no icons stays visible to show the name; only a collapsed, empty
		// tag is hidden.
		if (icons.Count == 0 && !isExpanded)
		{
			Hide();
			return;
		}
		// The backdrop behind the icon row appears only when there are two or more icons.
		iconHolderBackgroundGrp.SetActive(icons.Count > 1);
		Show();
	}

	/// <summary>
	/// Takes a pooled overlay and initialises it with the bridge and a priority. The caller owns
	/// the result and must return it through ResetItem, as Clear does.
	/// </summary>
	private static InWorldEntityOverlayBaseUI AddNoConstructionYardOverlay<T>(InWorldEntityOverlayBaseUI.Type type, RoadBridge roadBridge, int priority) where T : InWorldRoadBridgeSegmentOverlayNoConstructionYardUI
	{
		T overlay = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
		overlay.Init(roadBridge, priority);
		return overlay;
	}

	private static InWorldEntityOverlayBaseUI AddConstructionOverlay<T>(InWorldEntityOverlayBaseUI.Type type, RoadBridge roadBridge, int priority) where T : InWorldRoadBridgeSegmentOverlayConstructionUI
	{
		T overlay = ResourceSingleton<AssetPoolManager>.Instance.Get<T>();
		overlay.Init(roadBridge, priority);
		return overlay;
	}

	public static void GetOverlays(List<InWorldEntityOverlayBaseUI> matchList, RoadBridge roadBridge, RefreshTypes refreshTypes, FilterMode filterMode = FilterMode.NONE)
	{
		// Only bridges whose owner reports IsMe get icons; for any other bridge, matchList is left
		// unchanged.
		if (!roadBridge.ownerData.owner.IsMe())
		{
			return;
		}
		// A bridge under construction with no depot yields two icons: the alert at priority 50 and
		// the construction overlay at 49. With a depot, only the 49 icon is added. Any other state
		// yields none.
		if (roadBridge.state == RoadBridge.State.UNDER_CONSTRUCTION)
		{
			if (roadBridge.constructionDepot == null)
			{
				matchList.Add(AddNoConstructionYardOverlay<InWorldRoadBridgeSegmentOverlayNoConstructionYardUI>(InWorldEntityOverlayBaseUI.Type.ROADBRIDGE_NO_CONSTRUCTION_YARD, roadBridge, 50));
			}
			matchList.Add(AddConstructionOverlay<InWorldRoadBridgeSegmentOverlayConstructionUI>(InWorldEntityOverlayBaseUI.Type.ROADBRIDGE_NO_CONSTRUCTION_YARD, roadBridge, 49));
		}
	}

	protected bool ValidatePointerInteraction(PointerEventData eventData)
	{
		// Pointer actions count only while input is in SELECT mode.
		return InputManager.instance.currentInputState.inputMode == InputManager.InputMode.SELECT;
	}

	protected bool ValidatePointerClick(PointerEventData eventData)
	{
		return eventData.button == PointerEventData.InputButton.Left;
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		// A left click in select mode opens the parent bridge in the info panel.
		if (ValidatePointerInteraction(eventData) && ValidatePointerClick(eventData))
		{
			GameUI.instance.SelectEntity(roadBridgeSegment.parentRoadBridge, EntityInfo2PanelUI.Section.ROADBRIDGE_MAIN);
		}
	}
}
