/*
 * Notification history panel with one toggle per section, which tracks the current section and
 * redraws when it changes. InitGame builds the section-to-toggle map on first use, then turns on
 * the current section's toggle. The toggle handlers switch sections only when their toggle turns
 * on. Drawing returns every pooled row in notificationItems to the AssetPoolManager and empties
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationHistoryPanelUI : CorePanelUI 
{
	public enum Section 
	{
		ALL = 0,
		CONSTRUCTION,
		NATURAL_RESOURCES,
		MILITARY,
		OPPONENT
	}

	#region Inspector Variables
	[Header("Toggles")]
	public NotificationHistoryPanelSectionToggleUI allTgl;
	public NotificationHistoryPanelSectionToggleUI constructionTgl;
	public NotificationHistoryPanelSectionToggleUI naturalResourcesTgl;
	public NotificationHistoryPanelSectionToggleUI militaryTgl;
	public NotificationHistoryPanelSectionToggleUI opponentTgl;
	#endregion

	#region Run-time Variables
	/// <summary>
	/// Filled from the five inspector toggles on first InitGame; the count check there means it is
	/// built only once.
	/// </summary>
	private Dictionary<Section, NotificationHistoryPanelSectionToggleUI> toggleDict = new Dictionary<Section, NotificationHistoryPanelSectionToggleUI>();
	private List<NotificationItemUI> notificationItems = new List<NotificationItemUI>();

	public Section currentSection = Section.ALL;
	#endregion

	#region Core Methods
	public override void InitGame() 
	{
		if (this.toggleDict.Count == 0)
			this.PopulateToggleDict();

		// Unity's Toggle raises onValueChanged only when isOn actually changes, so an already-on
		// toggle would not trigger a redraw. That case calls ChangeSection directly.
		if (!this.toggleDict[this.currentSection].mainTgl.isOn)
			this.toggleDict[this.currentSection].mainTgl.isOn = true;
		else
			this.ChangeSection(this.currentSection);

		base.InitGame();
	}

	public override void Activate(float customRefreshDelay = -1f) 
	{
		// The requested delay is ignored; the base class always receives 1.
		base.Activate(1f);
	}

	public override void UnInitGame()
	{
		base.UnInitGame();
	}
	#endregion

	#region Custom Methods
	private void PopulateToggleDict() 
	{
		this.toggleDict[Section.ALL] = this.allTgl;
		this.toggleDict[Section.CONSTRUCTION] = this.constructionTgl;
		this.toggleDict[Section.NATURAL_RESOURCES] = this.naturalResourcesTgl;
		this.toggleDict[Section.MILITARY] = this.militaryTgl;
		this.toggleDict[Section.OPPONENT] = this.opponentTgl;
	}

	public void ForceClickToggle(Section section) 
	{
		this.toggleDict[section].mainTgl.isOn = true;
	}

	public void ChangeSection(Section newSection) 
	{
		this.currentSection = newSection;
		DrawNotifications();
	}

	private void ClearNotifcations() 
	{
		var i = notificationItems.Count;
		// Walks the list from the end and returns each item to the pool, then empties the list so
		// no stale reference stays behind.
		while (i-- > 0) 
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<NotificationItemUI>(notificationItems[i]);
		}
		notificationItems.Clear();
	}
	
	private void DrawNotifications() 
	{
		ClearNotifcations();
	}

	protected override void CustomRefresh() 
	{
		base.CustomRefresh();
	}
	#endregion

	/// <summary>
	/// The handlers act only when isOn is true, so a toggle's off event does not change the
	/// section.
	/// </summary>
	public void ClickAllSection(bool isOn) 
	{
		if (isOn)
			this.ChangeSection(Section.ALL);
	}

	public void ClickConstructionSection(bool isOn)
	{
		if (isOn)
			this.ChangeSection(Section.CONSTRUCTION);
	}

	public void ClickNaturalResourceSection(bool isOn)
	{
		if (isOn)
			this.ChangeSection(Section.NATURAL_RESOURCES);
	}

	public void ClickMilitarySection(bool isOn)
	{
		if (isOn)
			this.ChangeSection(Section.MILITARY);
	}
}
