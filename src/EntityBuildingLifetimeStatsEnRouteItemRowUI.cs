/*
 * Shows one row of the list of items currently travelling to a building, with an icon, source
 * building, last storage building, days since delivery started and a progress bar. Init subscribes
 * to the item's arrival and destination-change events and Deactivate unsubscribes, so the two must
 * stay paired as rows move in and out of the pool. A destination change refreshes at once, while
 * flag or building arrivals refresh one frame later through a coroutine run on CoreManager. Clicks
 * either select the row through the parent panel or record a destroy command.
 */
#region --- using ---
using System.Collections;
using UnityEngine;
using I2.Loc;
using TMPro;
using UnityEngine.UI;
#endregion

public class EntityBuildingLifetimeStatsEnRouteItemRowUI : AssetPoolItem
{
    #region --- VARIABLES ---

    #region --- Public ---

    public GameObject selectedGrp;
    public Image iconImg;
    public TextMeshProUGUI sourceBuildingLbl;
    public TextMeshProUGUI viaBuildingLbl;
    public TextMeshProUGUI departedTimeLbl;

    public Image journeyTimeFillBG;
    public Image journeyTimeFill1Img;
    public Image journeyTimeFill2Img;
    public TextMeshProUGUI journeyTimeLbl;

    [Header("Colours")]
    public Color greyCol;
    public Color blueCol;
    public Color blueCol2;
    public Color greenCol;
    public Color redCol;
    public Color redCol2;

    #endregion

    #region --- Private ---

    private bool isSelected;
    private int overlayId = -1;

    private EntityBuildingLifetimeStatsUI parentPanelUI;

    #endregion


    #region --- GET/SET ---

    /// <summary>
    /// Set in Init and nulled in Deactivate; Refresh returns early on null, so a delayed refresh
    /// that runs after the row went back to the pool does nothing.
    /// </summary>
    public Item item {get; private set; }
    #endregion

    #endregion

    #region --- METHODS ---

    /// <summary>
    /// Icon and source label are set once here; everything that changes as the item moves is left
    /// to Refresh.
    /// </summary>
    public void Init(EntityBuildingLifetimeStatsUI parentPanelUI, Item item, bool isSelected)
    {
        this.parentPanelUI = parentPanelUI;
        this.item = item;
        this.isSelected = isSelected;
        
        item.onBuildingArrival += Item_onBuildingArrival;
        item.onFlagArrival += Item_onFlagArrival;
        item.onDestinationChanged += Item_onDestinationChanged;
        
        iconImg.sprite = IconManager.instance.GetSpriteIcon(item.typeId);
        sourceBuildingLbl.text = item.sourceBuilding != null ? item.sourceBuilding.GetName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding");

        RefreshBG();
        Refresh();
    }

    /// <summary>
    /// Handlers are removed before item is nulled; otherwise the item's events would keep calling
    /// into a pooled row.
    /// </summary>
    public override void Deactivate()
    {
        parentPanelUI = null;

        item.onBuildingArrival -= Item_onBuildingArrival;
        item.onFlagArrival -= Item_onFlagArrival;
        item.onDestinationChanged -= Item_onDestinationChanged;

        item = null;
        isSelected = false;
        base.Deactivate();
    }

    private void Item_onDestinationChanged(Building obj)
    {
        Refresh();
    }

    private void Item_onFlagArrival(Flag obj)
    {
        // The coroutine runs on CoreManager rather than on this row, so it can outlive the row's
        // deactivation; the null check in Refresh covers that.
        CoreManager.instance.StartCoroutine(DelayedRefreshCo());
    }

    private void Item_onBuildingArrival(Building obj)
    {
        CoreManager.instance.StartCoroutine(DelayedRefreshCo());
    }

    private IEnumerator DelayedRefreshCo()
    {
        //NOTE: When an Item arrives at a building, there is no storageBuilding set until other logic sets it.  So, we
        //      must delay the processing of this Refresh() to avoid odd behaviours
        yield return null;
        Refresh();
    }

    public void Refresh()
    {
        if (item == null)
            return;

        Building lastStorageBuilding = null;
        // A uid of -1 or lower means no storage building, so the lookup is skipped and the via
        // label is hidden.
        if (item.lastStorageBuildingUId > -1)
        {
            lastStorageBuilding = Game.instance.GetEntityByUId<Building>(item.lastStorageBuildingUId);
        }

        viaBuildingLbl.gameObject.SetActive(lastStorageBuilding != null);
        viaBuildingLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Route_Via"), lastStorageBuilding != null ? lastStorageBuilding.GetName() : LocalizationManager.GetTranslation("ItemDetails_UnknownBuilding"));

        int timeTagoTick = Game.instance.gameTick - item.destinationDeliveryStartTick;
        departedTimeLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("DaysAgoAlt"), Mathf.FloorToInt(timeTagoTick.ToGameDays()));

        // Defaults to a full bar when delivery has not started or there is no destination.
        // Otherwise progress is elapsed / (estimated arrival - start): start 100, now 160, 40
        // ticks remaining gives arrival 200 and 60 / 100 = 0.6. The label shows only the remaining
        // estimate in game days.
        float journeyPer = 1f;
        if (item.destinationDeliveryStartTick > 0 && item.destinationBuilding != null)
        {
            int destinationArrivalTick = Game.instance.gameTick + item.estimatedTicksToDestination;
            // A negative sum is clamped to zero before it is used as the arrival tick.
            if (destinationArrivalTick < 0)
                destinationArrivalTick = 0;
            
            int curr = Game.instance.gameTick - item.destinationDeliveryStartTick;
            journeyTimeLbl.text = item.estimatedTicksToDestination.ToGameDays().ToString("0.0");
            journeyPer = (float)(curr) / (destinationArrivalTick - item.destinationDeliveryStartTick);
        }

        journeyTimeFillBG.color = greyCol;
        journeyTimeFill1Img.color = blueCol2;
        journeyTimeFill2Img.color = blueCol;
        journeyTimeFill2Img.fillAmount = journeyPer;
        journeyTimeFill1Img.fillAmount = journeyPer;
        
    }

    private void RefreshBG()
    {
        selectedGrp.SetActive(isSelected);
    }

    public void Select()
    {
        isSelected = true;
        RefreshBG();
    }
    public void Deselect()
    {
        isSelected = false;
        RefreshBG();
    }
    public void Click()
    {
        parentPanelUI.SelectRow(this);
    }

    public void ClickDestroy()
    {
        // Unless the skip-warning hotkey is held, a confirmation alert naming that hotkey is
        // shown; its callback rechecks item because the row may have been deactivated before the
        // player confirms. Holding the key records the destroy command at once.
        if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
        {
            GameUI.instance.alertPanelUI.Init(ReusableData.FormatString(LocalizationManager.GetTranslation("DestroyResourceWarning"), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()), () =>
            {
                if (item != null)
                {
                    Game.instance.RecordUserCommand(new DestroyItemUserCommand(item), Player.me);
                }
            }, null);
            return;
        }

        Game.instance.RecordUserCommand(new DestroyItemUserCommand(item), Player.me);

    }
    #endregion
}
