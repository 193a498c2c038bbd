/*
 * Keeps the in-game notification feed and the standing alert badges in step with the local player.
 * InitGame hides every alert group and subscribes to notification created and destroyed events.
 * Those events add pooled NotificationItemUI rows under rowHolder or return them to the pool.
 * UnInitGame unsubscribes and clears the bookkeeping so the panel can serve the next game. The
 * Refresh and Toggle methods each hide a badge and show it again only when the player's counts
 * call for it. Each alert click handler refetches the matching entities and steps a remembered
 * index through them, centring the camera on the next one and selecting it.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class NotificationsPanelUI : BaseMonoBehaviour 
{
	#region Inspector Variables
	public Transform rowHolder;

	[Header("Alerts")]
	public GameObject treeAlertGrp;
	public TMPro.TextMeshProUGUI treeAlertLbl;
	public GameObject stoneAlertGrp;
	public TMPro.TextMeshProUGUI stoneAlertLbl;
	public GameObject trainAlertGrp;
	public TMPro.TextMeshProUGUI trainAlertLbl;
	public GameObject idleWorkshopAlertGrp;
	public TMPro.TextMeshProUGUI idleWorkshopAlertLbl;
	public GameObject idleBoatAlertGrp;
	public TMPro.TextMeshProUGUI idleBoatAlertLbl;
	public GameObject idleTrainAlertGrp;
	public TMPro.TextMeshProUGUI idleTrainAlertLbl;
	public GameObject collapsingBuildingAlertGrp;
	public Image collapsingBuildingAlertIconImg;
	public TMPro.TextMeshProUGUI collapsingBuildingAlertLbl;
	#endregion

	#region Run-time Variables
	/// <summary>
	/// Maps each shown notification to its pooled row so the destroyed event can find and return
	/// the right one.
	/// </summary>
	private Dictionary<Notification2, NotificationItemUI> notificationDict = new Dictionary<Notification2, NotificationItemUI>();
	private Notification2 lastNotification;

	private List<Building> idleWorkshops = new List<Building>();
	private Building lastSelectedIdleWorkshop;
	/// <summary>
	/// Each cycling index starts at -1 so the first click selects entry 0.
	/// </summary>
	private int lastSelectedIdleWorkshopIndex = -1;

	private List<TransportBoat> idleBoats = new List<TransportBoat>();
	private TransportBoat lastSelectedIdleBoat;
	private int lastSelectedIdleBoatIndex = -1;

	private List<Train> idleTrains = new List<Train>();
	private Train lastSelectedIdleTrain;
	private int lastSelectedIdleTrainIndex = -1;

	private List<Train> stuckTrains = new List<Train>();
	private Train lastSelectedStuckTrain;
	private int lastSelectedStuckTrainIndex = -1;

	private List<Building> collapsingWatchtowers = new List<Building>();
	private Building lastSelectedCollapsingWatchtower;
	private int lastSelectedCollapsingWatchtowerIndex = -1;
	#endregion

	#region Core Methods
	public void InitGame() 
	{
		// All seven alert groups start hidden; OnStartGame and the refresh methods show the ones
		// that apply.
		this.treeAlertGrp.SetActive(false);
		this.stoneAlertGrp.SetActive(false);
		this.trainAlertGrp.SetActive(false);
		this.idleWorkshopAlertGrp.SetActive(false);
		this.idleBoatAlertGrp.SetActive(false);
		this.idleTrainAlertGrp.SetActive(false);
		this.collapsingBuildingAlertGrp.SetActive(false);

		GameEventAggregator.Listen<Notification2>(this, "meNotificationCreated", this.Me_onNotificationCreated);
		GameEventAggregator.Listen<Notification2>(this, "meNotificationDestroyed", this.Me_onNotificationDestroyed);
	}

	public void OnStartGame() 
	{
		// Evaluates every alert once at game start. Otherwise the badges change only when these
		// methods are called again.
		Player.me.ProcessAvailableTreesAlert();
		Player.me.ProcessAvailableStoneAlert();
		RefreshIdleWorkshopAlert();
		RefreshIdleBoatAlert();
		RefreshCollapsingBuildingAlert();
		RefreshIdleTrainAlert();
		RefreshStuckTrainAlert();
	}

	public void UnInitGame() 
	{
		// The panel outlives the game, so the next game's InitGame must not find these still listening.
		GameEventAggregator.StopListening(this, "meNotificationCreated");
		GameEventAggregator.StopListening(this, "meNotificationDestroyed");

		if (this.notificationDict != null)
			this.notificationDict.Clear();

		this.lastNotification = null;

		// Emptying the lists and setting the indices back to -1 makes the next game's first click
		// start at entry 0.
		this.idleWorkshops.Clear();
		this.lastSelectedIdleWorkshop = null;
		this.lastSelectedIdleWorkshopIndex = -1;

		this.idleBoats.Clear();
		this.lastSelectedIdleBoat = null;
		this.lastSelectedIdleBoatIndex = -1;
	}
	#endregion

	#region Events
	private void Me_onNotificationCreated(Notification2 notification) 
	{
		// Notifications created at game tick 0 or earlier get no row, so they are not in
		// notificationDict when they are destroyed.
		if (Game.instance.gameTick <= 0)
			return;

		CreateNotificationItem(notification);
	}

	private void Me_onNotificationDestroyed(Notification2 notification) 
	{
		NotificationItemUI item;
		// Notifications without a row, such as those skipped above, are ignored here.
		if (this.notificationDict.TryGetValue(notification, out item)) 
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<NotificationItemUI>(item);
			this.notificationDict.Remove(notification);
		}
	}
	#endregion

	#region Custom Methods
	public void CreateNotificationItem(Notification2 notification) 
	{
		NotificationItemUI item = ResourceSingleton<AssetPoolManager>.Instance.Get<NotificationItemUI>();
		item.Init(notification);
		item.Activate(this.rowHolder, true);
		// Dictionary.Add throws if the same notification is created twice while its row is still
		// shown.
		this.notificationDict.Add(notification, item);
		// Remembered for GoToLastNotification, which jumps to this notification's target.
		this.lastNotification = notification;
	}

	public void GoToLastNotification() 
	{
		if (this.lastNotification != null)
			this.lastNotification.GoToTarget();
	}

	public void ToggleTreeAlert(bool isOn, int availableTreeCount) 
	{
		// activeSelf is read before the group is hidden. The warning sound therefore plays only
		// when the alert goes from hidden to shown, not on every refresh while it stays on.
		if (isOn && !this.treeAlertGrp.activeSelf)
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.warningLowTreesSFX);

		this.treeAlertGrp.SetActive(false);

		if (isOn) 
		{
			this.treeAlertGrp.SetActive(true);

			// The extra sentence depends on whether the player owns at least one Forestry.
			string extra = Player.me.buildingCountDict[BuildingID.Forestry] > 0
				? LocalizationManager.GetTranslation("NotificationLowTreesExtraHasForestries")
				: LocalizationManager.GetTranslation("NotificationLowTreesExtraNoForestries");

			// With zero trees the label uses the no-trees text with only the extra sentence.
			// Otherwise, for example with 5 trees, the template gets both the count and the extra
			// sentence.
			if (availableTreeCount == 0) 
			{
				this.treeAlertLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationLowTreesNoTreesDesc"), extra);
				return;
			}

			this.treeAlertLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationLowTreesSomeTreesDesc"), availableTreeCount, extra);
		}
	}

	public void ToggleStoneAlert(bool isOn, int availableStoneCount) 
	{
		if (this.stoneAlertGrp.activeSelf)
			this.stoneAlertGrp.SetActive(false);

		// The stone alert is never shown in scenario 0, whatever isOn says.
		if (isOn && Game.instance.scenarioData.scenarioId != 0) 
		{
			if (!this.stoneAlertGrp.activeSelf)
				DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(AudioManager.instance.warningLowTreesSFX);

			this.stoneAlertGrp.SetActive(true);

			// The label is the amount part, a space, then the description. Zero stone uses a fixed
			// none text in place of the count.
			string amountTxt = availableStoneCount == 0
				? LocalizationManager.GetTranslation("NotificationLowStoneNone")
				: ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationLowStoneAmount"), availableStoneCount.ToString());

			this.stoneAlertLbl.text = amountTxt + " " + LocalizationManager.GetTranslation("NotificationLowStoneDesc");
		}
	}

	public void RefreshIdleWorkshopAlert() 
	{
		int count = Player.me.GetIdleWorkshopCount();

		this.idleWorkshopAlertGrp.SetActive(false);

		// A count of 0 leaves the group hidden, 1 uses the singular text, and any other count
		// fills the plural template. The boat, train and collapsing-building alerts follow the
		// same pattern.
		if (count != 0) 
		{
			this.idleWorkshopAlertGrp.SetActive(true);

			if (count == 1) 
			{
				this.idleWorkshopAlertLbl.text = LocalizationManager.GetTranslation("NotificationIdleWorkshopOne");
				return;
			}

			this.idleWorkshopAlertLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationIdleWorkshopPlural"), count);
		}
	}

	public void RefreshIdleBoatAlert() 
	{
		int count = Player.me.GetIdleBoatCount();

		this.idleBoatAlertGrp.SetActive(false);

		if (count != 0) 
		{
			this.idleBoatAlertGrp.SetActive(true);

			if (count == 1) 
			{
				this.idleBoatAlertLbl.text = LocalizationManager.GetTranslation("NotificationIdleBoatOne");
				return;
			}

			this.idleBoatAlertLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationIdleBoatPlural"), count);
		}
	}

	public void RefreshIdleTrainAlert() 
	{
		int count = Player.me.GetIdleTrainCount();

		this.idleTrainAlertGrp.SetActive(false);

		if (count != 0) 
		{
			this.idleTrainAlertGrp.SetActive(true);

			if (count == 1) 
			{
				this.idleTrainAlertLbl.text = LocalizationManager.GetTranslation("NotificationIdleTrainOne");
				return;
			}

			this.idleTrainAlertLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationIdleTrainPlural"), count);
		}
	}

	public void RefreshStuckTrainAlert() 
	{
		// Only whether any train is stuck matters; the label carries no count.
		bool hasStuckTrains = Player.me.GetStuckTrainCount() != 0;

		this.trainAlertGrp.SetActive(false);

		if (hasStuckTrains) 
		{
			this.trainAlertGrp.SetActive(true);
			this.trainAlertLbl.text = LocalizationManager.GetTranslation("NotificationStuckTrainDesc");
		}
	}

	public void RefreshCollapsingBuildingAlert() 
	{
		Building building = null;
		// GetCollapsingBuildingCount also hands back one building through the ref argument. That
		// building's type and age pick the alert icon below.
		int count = Player.me.GetCollapsingBuildingCount(ref building);

		this.collapsingBuildingAlertGrp.SetActive(false);

		if (count != 0) 
		{
			this.collapsingBuildingAlertGrp.SetActive(true);
			this.collapsingBuildingAlertIconImg.sprite = IconManager.instance.GetSpriteIcon(building.typeId, building.age);

			if (count == 1) 
			{
				this.collapsingBuildingAlertLbl.text = LocalizationManager.GetTranslation("NotificationCollapsingWatchtowerOne");
				return;
			}

			this.collapsingBuildingAlertLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("NotificationCollapsingWatchtowerPlural"), count);
		}
	}
	#endregion

	#region Button Events
	public void ClickNoTrees() 
	{
		// Opens the headquarters' production section from the no-trees alert.
		GameUI.instance.SelectEntity(Player.me.headquarters, EntityInfo2PanelUI.Section.BUILDING_PRODUCTION);
	}

	public void ClickLowStone() 
	{
		GameUI.instance.OpenMapOverviewPanel();
	}

	/// <summary>
	/// Refetches the idle workshops on every click and steps to the next one, wrapping to 0 past
	/// the end. With 3 workshops, clicks select 0, 1, 2, 0. If the list shrinks to 2 while the
	/// index is 2, the next click gives 3, which wraps to 0.
	/// </summary>
	public void ClickIdleWorkshops() 
	{
		this.idleWorkshops.Clear();
		Player.me.GetIdleWorkshops(this.idleWorkshops);

		if (this.idleWorkshops.Count > 0) 
		{
			this.lastSelectedIdleWorkshopIndex++;
			if (this.lastSelectedIdleWorkshopIndex >= this.idleWorkshops.Count)
				this.lastSelectedIdleWorkshopIndex = 0;

			CameraManager.instance.CentreOnFloorPosition(this.idleWorkshops[this.lastSelectedIdleWorkshopIndex], 0.35f);
			GameUI.instance.SelectEntity(this.idleWorkshops[this.lastSelectedIdleWorkshopIndex], EntityInfo2PanelUI.Section.BUILDING_TECH);
		}
	}

	/// <summary>
	/// Same cycling as ClickIdleWorkshops, over idle boats, and it opens the boat's ready section.
	/// </summary>
	public void ClickIdleBoats() 
	{
		this.idleBoats.Clear();
		Player.me.GetIdleBoats(this.idleBoats);

		if (this.idleBoats.Count > 0) 
		{
			this.lastSelectedIdleBoatIndex++;
			if (this.lastSelectedIdleBoatIndex >= this.idleBoats.Count)
				this.lastSelectedIdleBoatIndex = 0;

			CameraManager.instance.CentreOnFloorPosition(this.idleBoats[this.lastSelectedIdleBoatIndex], 0.35f);
			GameUI.instance.SelectEntity(this.idleBoats[this.lastSelectedIdleBoatIndex], EntityInfo2PanelUI.Section.TRANSPORT_BOAT_READY);
		}
	}

	/// <summary>
	/// Same cycling over idle trains, and it opens the transport connections section.
	/// </summary>
	public void ClickIdleTrains() 
	{
		this.idleTrains.Clear();
		Player.me.GetIdleTrains(this.idleTrains);

		if (this.idleTrains.Count > 0) 
		{
			this.lastSelectedIdleTrainIndex++;
			if (this.lastSelectedIdleTrainIndex >= this.idleTrains.Count)
				this.lastSelectedIdleTrainIndex = 0;

			CameraManager.instance.CentreOnFloorPosition(this.idleTrains[this.lastSelectedIdleTrainIndex], 0.35f);
			GameUI.instance.SelectEntity(this.idleTrains[this.lastSelectedIdleTrainIndex], EntityInfo2PanelUI.Section.TRANSPORT_CONNECTIONS);
		}
	}

	/// <summary>
	/// Same cycling over stuck trains, with its own index kept apart from the idle-train one.
	/// </summary>
	public void ClickStuckTrains() 
	{
		this.stuckTrains.Clear();
		Player.me.GetStuckTrains(this.stuckTrains);

		if (this.stuckTrains.Count > 0) 
		{
			this.lastSelectedStuckTrainIndex++;
			if (this.lastSelectedStuckTrainIndex >= this.stuckTrains.Count)
				this.lastSelectedStuckTrainIndex = 0;

			CameraManager.instance.CentreOnFloorPosition(this.stuckTrains[this.lastSelectedStuckTrainIndex], 0.35f);
			GameUI.instance.SelectEntity(this.stuckTrains[this.lastSelectedStuckTrainIndex], EntityInfo2PanelUI.Section.TRANSPORT_CONNECTIONS);
		}
	}

	/// <summary>
	/// Same cycling over the buildings returned by GetCollapsingBuildings, and it opens the
	/// military section.
	/// </summary>
	public void ClickCollapsingWatchtowers() 
	{
		this.collapsingWatchtowers.Clear();
		Player.me.GetCollapsingBuildings(this.collapsingWatchtowers);

		if (this.collapsingWatchtowers.Count > 0) 
		{
			this.lastSelectedCollapsingWatchtowerIndex++;
			if (this.lastSelectedCollapsingWatchtowerIndex >= this.collapsingWatchtowers.Count)
				this.lastSelectedCollapsingWatchtowerIndex = 0;

			CameraManager.instance.CentreOnFloorPosition(this.collapsingWatchtowers[this.lastSelectedCollapsingWatchtowerIndex], 0.35f);
			GameUI.instance.SelectEntity(this.collapsingWatchtowers[this.lastSelectedCollapsingWatchtowerIndex], EntityInfo2PanelUI.Section.BUILDING_MILITARY);
		}
	}
	#endregion
}
