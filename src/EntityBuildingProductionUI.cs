/*
 * Builds and refreshes a building's production panel. It shows input slots for required items and
 * fuel, a middle block for the first worker's state, output arrows and output item slots. It also
 * holds controls for halting, clearance mode, output ratio, and a target natural resource, tree or
 * road bridge. Init lays everything out from the building's production data and opens the panel,
 * and Refresh then updates the parts that follow the worker and production. Production data events
 * update the rate, clearance and ratio controls or rerun Init. Buttons change nothing on the
 * building directly but record user commands for Player.me, and Close releases all slot widgets
 * and forgets the building and worker.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using static Game;

public class EntityBuildingProductionUI : EntitySubInfoUI
{
    /// <summary>
    /// Building shown by the panel; set by Init and set to null by Close, which Refresh,
    /// RemoveListeners and OnProductionRatioValueChanged check for.
    /// </summary>
    public Building building { get; private set; }

    /// <summary>
    /// RefreshOutputArrows picks Active only while the worker is awake and in WORKER_PROCESSING,
    /// and Normal otherwise.
    /// </summary>
    private enum ProductionState { Normal, Active, Blocked }

    [Header("Input")]
    public ProductionGraphInputItemUI[] itemInputUIs;
    /// <summary>
    /// Input slots activated by the last Init, in slot order: item requirements first, then fuel
    /// requirements; RefreshInputItems refreshes only these.
    /// </summary>
    private List<ProductionGraphInputItemUI> activeInputItems = new List<ProductionGraphInputItemUI>();

    [Header("Input Arrows")]
    public ProductionGraphInputArrowUI[] inputArrowUIs;
    public GameObject inputBlockedGrp;
    /// <summary>
    /// Arrow variant matching the number of inputs, picked by Init; stays null until an Init sees
    /// at least one input.
    /// </summary>
    private ProductionGraphInputArrowUI currentInputArrowUI;

    [Header("Middle")]
    public Image workerUnitStateIconImg;
    public Image workerUnitProgressCircleImg;
    public Sprite energyBackgroundBlueSpr;
    public Sprite energyBackgroundGreenSpr;
    public Sprite energyBackgroundNormalSpr;
    public Sprite energyBackgroundYellowSpr;
    public Sprite energyBackgroundRedSpr;
    public Image energyBackgroundImg;
    public GameObject energyDisabledGrp;
    public TextMeshProUGUI energyCurrentLbl;
    public TextMeshProUGUI energyMaximumLbl;

    [Header("Output Arrows")]
    public GameObject outputArrowStraightNormalGrp;
    public GameObject outputArrowStraightActiveGrp;
    public GameObject outputArrowStraightBlockedGrp;
    public GameObject outputArrowTopNormalGrp;
    public GameObject outputArrowTopActiveGrp;
    public GameObject outputArrowTopBlockedGrp;
    public GameObject outputArrowBottomNormalGrp;
    public GameObject outputArrowBottomActiveGrp;
    public GameObject outputArrowBottomBlockedGrp;
    public GameObject outputStaggeredProgressNumbersGrp;
    public TextMeshProUGUI outputStaggeredProgressCurrentLbl;
    public TextMeshProUGUI outputStaggeredProgressTotalLbl;
    public GameObject outputBlockedGrp;

    [Header("Output")]
    public GameObject mainOutputItemsGrp; // contains all items even the grps below
    /// <summary>
    /// One container per output group, at most two; index 0 holds the output1ItemUIs slots and
    /// index 1 the output2ItemUIs slots.
    /// </summary>
    public GameObject[] outputItemGrps;
    /// <summary>
    /// One slot per stack of the first output group; at most two stacks get a slot.
    /// </summary>
    public ProductionGraphOutputItemUI[] output1ItemUIs;
    public ProductionGraphOutputItemUI[] output2ItemUIs;
    /// <summary>
    /// Output slots filled by the last Init; RefreshOutputItems refreshes only these, and Close
    /// clears the list.
    /// </summary>
    private List<ProductionGraphOutputItemUI> activeOutputItems = new List<ProductionGraphOutputItemUI>();
    /// <summary>
    /// Set by Init when the building produces no item stack groups but has a miscellaneous
    /// category; Close resets it to _NONE, and RefreshOutputArrows uses it to show the straight
    /// arrow.
    /// </summary>
    private MiscellaneousCategory miscCategoryProduced = MiscellaneousCategory._NONE;
    /// <summary>
    /// Cached by Init from the production data; RefreshOutputArrows reads its Count, so it must be
    /// set before that method runs.
    /// </summary>
    private List<ItemStackGroup> itemStackGroupsProduced;
    public GameObject outputClearanceModeGrp;

    [Header("Sleeping Message")]
    public GameObject sleepingGrp;
    public TextMeshProUGUI sleepingLbl;

    [Header("Production Rate")]
    public GameObject productionRateGrp;
    public Button haltProductionBtn;
    public Button resumeProductionBtn;
    public GameObject clearanceModeGrp;
    public Button changeToClearanceModeBtn;
    public Button changeToProductionModeBtn;
    public Slider productionRateSld;
    bool isDraggingSlider;
    public TextMeshProUGUI productionRateEnergyLbl;

    [Header("Production Ratio")]
    public GameObject productionRatioGrp;
    public Image productionRatioItemIcon1aImg;
    public Image productionRatioItemIcon1bImg;
    public Image productionRatioItemIcon2aImg;
    public Image productionRatioItemIcon2bImg;
    public Slider productionRatioSld;
    public Color iconEnabledCol;
    public Color iconDisabledCol;
    /// <summary>
    /// Converts between balance and slider value: slider = balance / 25 - sliderOffset and balance
    /// = (slider + sliderOffset) * 25. Balances 0, 25, 50, 75 and 100 therefore map to slider
    /// values -2 to 2.
    /// </summary>
    private int sliderOffset = 2;

    [Header("Target Natural Resource")]
    public GameObject naturalResourceGrp;

    [Header("Target Tree")]
    public GameObject treeGrp;
    public Image treeIconImg;
    public TextMeshProUGUI treeNameLbl;
    public TextMeshProUGUI treeTerrainLbl;
    public TextMeshProUGUI treeGrowthLbl;

    [Header("Target Road Bridge")]
    public GameObject roadBridgeGrp;
    public GameObject activeRoadBridgeGrp;
    public TextMeshProUGUI activeRoadBridgeLbl;
    public GameObject noActiveRoadBridgeGrp;

    /// <summary>
    /// First worker of the building, picked by CheckWorkerUnit and null after Close; read by the
    /// middle block, sleeping message and output arrow refreshes.
    /// </summary>
    public Unit workerUnit { get; private set; }

    /// <summary>
    /// Lays out the whole panel for a building, then opens it. The worker is looked up first so
    /// that RefreshMiddle and RefreshOutputArrows can use it, and itemStackGroupsProduced is cached
    /// before RefreshOutputArrows reads it. The natural resource and flora change handlers also
    /// rerun this to rebuild the layout.
    /// </summary>
    public void Init(Building building)
    {
        this.building = building;
        
        CheckWorkerUnit();

        // Production info, used below to find a miscellaneous output category when there are no
        // item groups.
        var bpdInfo = building.productionData != null ? building.productionData.GetInfo() : null;

        // inputs

        int itemInputCount = building.productionData.itemRequirements.Count;
        var fcdInfo = building.fuelConsumptionData != null ? building.fuelConsumptionData.GetInfo() : null;
        int fuelInputCount = fcdInfo != null ? fcdInfo.fuelRequirements.Count : 0;
        int totalInputCount = itemInputCount + fuelInputCount;

        // Cleared so that a repeated Init does not keep slots from the previous layout.
        activeInputItems.Clear();

        for(int i = 0; i < 5; i++) // max item input is 4 but array is 5 to avoid null errors
        {
            if(i < itemInputCount)
            {
                itemInputUIs[i].gameObject.SetActive(true);
                // The last argument tells the slot whether it is the building's only input.
                itemInputUIs[i].Activate(building, building.productionData.itemRequirements[i], i, totalInputCount == 1);
                activeInputItems.Add(itemInputUIs[i]);
            }
            else
            {
                itemInputUIs[i].gameObject.SetActive(false);
            }
            
        }

        fuelInputCount = fcdInfo != null ? fcdInfo.fuelRequirements.Count : 0;

        for(int i = 0; i < fuelInputCount; i++)
        {
            // Fuel slots continue after the item slots and reactivate indices the loop above has
            // just hidden.
            int index = i + itemInputCount;
            itemInputUIs[index].gameObject.SetActive(true);
            itemInputUIs[index].Activate(building, fcdInfo.fuelRequirements[i], index, totalInputCount == 1);
            activeInputItems.Add(itemInputUIs[index]);
        }

        // hide all arrows

        for (int i = 0; i < inputArrowUIs.Length; i++)
        {
            inputArrowUIs[i].gameObject.SetActive(false);
        }

        // select the arrows we need

        if (totalInputCount > 0)
        {
            // Arrow variants are indexed by input count minus one, so three inputs select
            // inputArrowUIs[2].
            currentInputArrowUI = inputArrowUIs[totalInputCount - 1];
            currentInputArrowUI.gameObject.SetActive(true);
        }

        // Depends on workerUnit, which CheckWorkerUnit set at the start.
        RefreshMiddle();

        // outputs

        itemStackGroupsProduced = building.productionData.itemStackGroupsProduced;
        RefreshOutputArrows();

        activeOutputItems.Clear();
        int itemOutputGroupsCount = itemStackGroupsProduced.Count;

        // With no item groups, both group containers and all four slots are hidden; a
        // miscellaneous category, if any, then takes only the first slot of group 0.
        if (itemOutputGroupsCount == 0)
        {
            outputItemGrps[0].gameObject.SetActive(false);
            outputItemGrps[1].gameObject.SetActive(false);

            output1ItemUIs[0].gameObject.SetActive(false);
            output1ItemUIs[1].gameObject.SetActive(false);
            output2ItemUIs[0].gameObject.SetActive(false);
            output2ItemUIs[1].gameObject.SetActive(false);

            // special miscellaneous category show at first slot only

            if (bpdInfo.miscCatProduced != MiscellaneousCategory._NONE)
            {
                this.miscCategoryProduced = bpdInfo.miscCatProduced;

                outputItemGrps[0].gameObject.SetActive(true);
                var outputItemUI = output1ItemUIs[0];
                outputItemUI.gameObject.SetActive(true);
                outputItemUI.Init(building.productionData, this.miscCategoryProduced);
                activeOutputItems.Add(outputItemUI);
            }
        }
        else
        {
            // Shows up to two groups with up to two stacks each; group 0 goes into output1ItemUIs
            // and group 1 into output2ItemUIs. Unused slots and groups are hidden, and further
            // groups or stacks get no slot.
            for (int i = 0; i < 2; i++) // item group index
            {
                if (i < itemOutputGroupsCount)
                {
                    outputItemGrps[i].gameObject.SetActive(true);

                    for (int j = 0; j < 2; j++) // item stage index
                    {
                        if (j < itemStackGroupsProduced[i].stacks.Count)
                        {
                            ProductionGraphOutputItemUI productionGraphOutputItemUI = i == 0 ? output1ItemUIs[j] : output2ItemUIs[j];

                            productionGraphOutputItemUI.gameObject.SetActive(true);
                            productionGraphOutputItemUI.Init(building.productionData, building.productionData.itemStackGroupsProduced[i].stacks[j]);
                            activeOutputItems.Add(productionGraphOutputItemUI);
                        }
                        else
                        {
                            (i == 0 ? output1ItemUIs[j] : output2ItemUIs[j]).gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    outputItemGrps[i].gameObject.SetActive(false);
                }
            }
        }

        // Refreshes every output slot activated above.
        RefreshOutputItems();

        // sleeping warning

        RefreshSleepingGroup();

        // production rate/halt

        RefreshProductionRate();

        // clearance mode

        RefreshProductionClearanceMode();

        // The rate slider accepts input only when scenarioId differs from its default value.
        productionRateSld.interactable = (Game.instance.scenarioData.scenarioId != default(ScenarioID));

        // prodution ratio

        productionRatioGrp.SetActive(false);

        // Ratio controls appear only with more than one output group and ratio control available;
        // otherwise the group stays hidden by the line above.
        var ratioItemStackGroups = building.productionData.GetInfo().itemStackGroupsProduced;

        if (ratioItemStackGroups.Count > 1 && building.productionData.GetInfo().isRatioControlAvailable)
        {
            productionRatioGrp.SetActive(true);

            // All four icons are hidden first, then shown only where a group and stack exist.
            // Group i, stack j maps to icon 1a, 1b, 2a or 2b, and stacks beyond these are ignored.
            productionRatioItemIcon1aImg.gameObject.SetActive(false);
            productionRatioItemIcon1bImg.gameObject.SetActive(false);
            productionRatioItemIcon2aImg.gameObject.SetActive(false);
            productionRatioItemIcon2bImg.gameObject.SetActive(false);

            for (int i = 0; i < ratioItemStackGroups.Count; i++)
            {
                ItemStackGroup itemStackGroup = ratioItemStackGroups[i];

                for (int j = 0; j < itemStackGroup.stacks.Count; j++)
                {
                    if (i == 0)
                    {
                        if (j == 0)
                        {
                            productionRatioItemIcon1aImg.gameObject.SetActive(true);
                            productionRatioItemIcon1aImg.sprite = IconManager.instance.GetSpriteIcon(itemStackGroup.stacks[j].itemTypeId);
                        }
                        else if (j == 1)
                        {
                            productionRatioItemIcon1bImg.gameObject.SetActive(true);
                            productionRatioItemIcon1bImg.sprite = IconManager.instance.GetSpriteIcon(itemStackGroup.stacks[j].itemTypeId);
                        }
                    }
                    else if (i == 1)
                    {
                        if (j == 0)
                        {
                            productionRatioItemIcon2aImg.gameObject.SetActive(true);
                            productionRatioItemIcon2aImg.sprite = IconManager.instance.GetSpriteIcon(itemStackGroup.stacks[j].itemTypeId);
                        }
                        else if (j == 1)
                        {
                            productionRatioItemIcon2bImg.gameObject.SetActive(true);
                            productionRatioItemIcon2bImg.sprite = IconManager.instance.GetSpriteIcon(itemStackGroup.stacks[j].itemTypeId);
                        }
                    }
                }
            }

            // Syncs the slider position and icon colours with the current balance, reusing the
            // balance event handler.
            ProductionData_onProductionRatioChanged(building.productionData.productionBalance);
        }

        // target natural resource

        if(building.typeId.IsSurfaceMine())
        {
            naturalResourceGrp.SetActive(true);
        }
        else
        {
            naturalResourceGrp.SetActive(false);
        }

        // target road bridge

        RefreshRoadBridgeConstruction();

        // target tree

        RefreshForestry();

        Open();
    }

    /// <summary>
    /// Subscribes to six building and production data events; RemoveListeners unsubscribes the same
    /// handlers, so the two lists must match.
    /// </summary>
    protected override void AddListeners()
    {
        building.onUnitsUpdated += Building_onUnitsUpdated;
        building.productionData.onProductionStateUpdated += ProductionData_onProductionStateUpdated;
        building.productionData.onProductionClearanceModeUpdated += ProductionData_onProductionClearanceModeUpdated;
        building.productionData.onProductionBalanceUpdated += ProductionData_onProductionRatioChanged;
        building.productionData.onTargetNaturalResourceChanged += ProductionData_onTargetNaturalResourceChanged;
        building.productionData.onFloraTypeIdChanged += ProductionData_onFloraTypeIdChanged;
    }

    /// <summary>
    /// Mirrors AddListeners, handler for handler.
    /// </summary>
    protected override void RemoveListeners()
    {
        if (building != null) // if building destroyed, skip event removal
        {
            building.onUnitsUpdated -= Building_onUnitsUpdated;
            building.productionData.onProductionStateUpdated -= ProductionData_onProductionStateUpdated;
            building.productionData.onProductionClearanceModeUpdated -= ProductionData_onProductionClearanceModeUpdated;
            building.productionData.onProductionBalanceUpdated -= ProductionData_onProductionRatioChanged;
            building.productionData.onTargetNaturalResourceChanged -= ProductionData_onTargetNaturalResourceChanged;
            building.productionData.onFloraTypeIdChanged -= ProductionData_onFloraTypeIdChanged;
        }
    }

    /// <summary>
    /// A halt or resume only swaps the halt and resume buttons.
    /// </summary>
    private void ProductionData_onProductionStateUpdated(bool obj)
    {
        RefreshProductionRate();
    }

    private void ProductionData_onProductionClearanceModeUpdated(bool obj)
    {
        RefreshProductionClearanceMode();
    }

    /// <summary>
    /// A unit change only re-picks the worker; the middle block and arrows show it on the next
    /// Refresh.
    /// </summary>
    private void Building_onUnitsUpdated(Building.UnitAction arg1, Unit arg2)
    {
        CheckWorkerUnit();
    }

    /// <summary>
    /// A new target resource or tree type rebuilds the whole panel through Init, which also calls
    /// Open again.
    /// </summary>
    private void ProductionData_onTargetNaturalResourceChanged(NaturalResourceID obj)
    {
        Init(building);
    }

    private void ProductionData_onFloraTypeIdChanged(FloraID obj)
    {
        Init(building);
    }

    /// <summary>
    /// Takes the first worker if there is one; with no workers, workerUnit keeps its current value,
    /// which Close resets to null.
    /// </summary>
    private void CheckWorkerUnit()
    {
        if(building.workerUnits.Count > 0)
        {
            workerUnit = building.workerUnits[0];
        }
    }

    /// <summary>
    /// Shows the normal variant of the chosen input arrow and keeps the active and blocked variants
    /// hidden.
    /// </summary>
    private void RefreshInputArrows()
    {
        if(currentInputArrowUI == null)
        {
            return;
        }

        currentInputArrowUI.normalGrp.SetActive(true);
        currentInputArrowUI.activeGrp.SetActive(false);
        currentInputArrowUI.blockedGrp.SetActive(false);
    }

    /// <summary>
    /// Walks the list from last to first and refreshes each active input slot.
    /// </summary>
    private void RefreshInputItems()
    {
        int i = activeInputItems.Count;

        while(i-- > 0)
        {
            activeInputItems[i].Refresh();
        }
    }

    /// <summary>
    /// Shows the worker state icon and progress ring. During construction, or with no worker, it
    /// shows the unknown icon and an empty ring. Otherwise the icon follows the worker state, and
    /// only the two processing states fill the ring with the worker's progress.
    /// </summary>
    private void RefreshMiddle()
    {
        if (building.IsUnderConstruction())
        {
            // During construction the energy label shows a dash over the normal energy background.
            energyDisabledGrp.SetActive(false);
            energyCurrentLbl.text = "-";
            energyBackgroundImg.sprite = energyBackgroundNormalSpr;

            workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateUnknownSpr;
            workerUnitProgressCircleImg.fillAmount = 0;
        }
        else if (workerUnit != null)
        {
            switch (workerUnit.state)
            {
                case Unit.State.WORKER_PROCESSING:
                case Unit.State.WORKER_PROCESSING_2:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateWorkingSpr;
                    workerUnitProgressCircleImg.fillAmount = workerUnit.GetProgress();
                    break;
                case Unit.State.WORKER_TO_PROCESSING:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateGoingSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
                case Unit.State.WORKER_FROM_PROCESSING:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateComingSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
                // Assigning uses the same icon as returning from processing.
                case Unit.State.WORKER_ASSIGNING:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateComingSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
                case Unit.State.IDLE:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateIdleSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
                default:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateDefaultSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
            }
        }
        else
        {
            workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateUnknownSpr;
            workerUnitProgressCircleImg.fillAmount = 0;
        }
    }

    /// <summary>
    /// Shown only while the worker is IDLE, with text naming the worker and the building's idle
    /// reason.
    /// </summary>
    private void RefreshSleepingGroup()
    {
        if(workerUnit != null && workerUnit.state == Unit.State.IDLE)
        {
            sleepingGrp.SetActive(true);

            var reason = building.GetReasonForIdleWorker();
            string reasonLexiconEntry = Lexicon.GetIdleReason(reason);
            if(reason.reasonType == BuildingIdleWorkerReason.ReasonType.NoNaturalResources)
            {
                // Only the no-natural-resources reason has its <natres> placeholder filled, using
                // the name of the targeted natural resource.
                reasonLexiconEntry = reasonLexiconEntry.Replace("<natres>", building.productionData.targetNaturalResourceTypeId.ToName());
            }

            // The translated BotSleepingReason template gets the worker name and the reason, then
            // goes through game-text parsing.
            sleepingLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("BotSleepingReason"), workerUnit.GetName(), reasonLexiconEntry).ParseGameText();
        }
        else
        {
            sleepingGrp.SetActive(false);
        }
    }

    /// <summary>
    /// Picks which output arrows show. Straight arrows appear for a miscellaneous output or for one
    /// or three item groups. With two or more groups, the top arrow (group 0) and bottom arrow
    /// (group 1) mark the group in production as active and the next group as normal.
    /// </summary>
    private void RefreshOutputArrows()
    {
        ProductionState productionState = ProductionState.Normal;

        // WORKER_PROCESSING_2 and a sleeping worker both leave the state at Normal.
        if (workerUnit != null && !workerUnit.isSleeping)
        {
            if (workerUnit.state == Unit.State.WORKER_PROCESSING)
            {
                productionState = ProductionState.Active;
            }
        }

        bool isPreparedEnabled = building.productionData.IsPreparedEnabled();

        // The blocked marker shows when the worker sleeps or when production is not
        // prepared-enabled.
        outputBlockedGrp.gameObject.SetActive((workerUnit != null && workerUnit.isSleeping) || !isPreparedEnabled);

        outputArrowStraightNormalGrp.SetActive((miscCategoryProduced != MiscellaneousCategory._NONE || itemStackGroupsProduced.Count == 1 || itemStackGroupsProduced.Count == 3) && productionState == ProductionState.Normal);
        outputArrowStraightActiveGrp.SetActive((miscCategoryProduced != MiscellaneousCategory._NONE || itemStackGroupsProduced.Count == 1 || itemStackGroupsProduced.Count == 3) && productionState == ProductionState.Active);
        outputArrowStraightBlockedGrp.SetActive(false);

        outputArrowTopNormalGrp.SetActive(false);
        outputArrowTopActiveGrp.SetActive(false);
        outputArrowTopBlockedGrp.SetActive(false);

        outputArrowBottomNormalGrp.SetActive(false);
        outputArrowBottomActiveGrp.SetActive(false);
        outputArrowBottomBlockedGrp.SetActive(false);

        if (itemStackGroupsProduced.Count > 1)
        {
            // For example, with group 0 next and group 1 in production while Active, pass 0 turns
            // the top normal arrow on and continues. Pass 1 then turns the bottom active arrow on,
            // turns the top normal arrow off and stops. When not Active, the loop stops at the
            // next group, so only its normal arrow shows, and groups past index 1 set no arrow.
            for (int i = 0; i < itemStackGroupsProduced.Count; i++)
            {
                bool isInProductionGroup = productionState == ProductionState.Active && building.productionData.itemStackGroupInProduction != null && building.productionData.itemStackGroupInProduction.id == itemStackGroupsProduced[i].id;
                bool isNextGroup = building.productionData.GetNextItemStackGroupToProduce().id == itemStackGroupsProduced[i].id;

                if (isInProductionGroup)
                {
                    if(i == 0)
                    {
                        outputArrowTopActiveGrp.SetActive(true);
                        outputArrowBottomNormalGrp.SetActive(false); // since we now show 0 and 1 in grp 1
                    }
                    else if(i == 1)
                    {
                        outputArrowBottomActiveGrp.SetActive(true);
                        outputArrowTopNormalGrp.SetActive(false); // since we now show 0 and 1 in grp 1
                    }
                    break;
                }
                else if (isNextGroup)
                {
                    if (i == 0)
                    {
                        outputArrowTopNormalGrp.SetActive(true);
                    }
                    else if (i == 1)
                    {
                        outputArrowBottomNormalGrp.SetActive(true);
                    }

                    if (productionState != ProductionState.Active)
                    {
                        break;
                    }
                }
            }
        }

        // staggered production

        outputStaggeredProgressNumbersGrp.SetActive(building.productionData.GetInfo().zzz_isStaggered);

        // When the production info marks staggered production, the labels show the current amount
        // against the total, such as 3 of 10.
        if (building.productionData.GetInfo().zzz_isStaggered)
        {
            outputStaggeredProgressCurrentLbl.text = building.productionData.GetStaggeredCurrentAmount().ToString();
            outputStaggeredProgressTotalLbl.text = building.productionData.GetStaggeredTotalAmount().ToString();
        }
    }

    /// <summary>
    /// Walks the list from last to first and refreshes each active output slot.
    /// </summary>
    private void RefreshOutputItems()
    {
        int i = activeOutputItems.Count;

        while (i-- > 0)
        {
            activeOutputItems[i].Refresh();
        }
    }

    /// <summary>
    /// Halt shows while production is prepared-enabled and Resume shows otherwise, so exactly one
    /// of the two is visible.
    /// </summary>
    private void RefreshProductionRate()
    {
        bool isPreparedEnabled = building.productionData.IsPreparedEnabled();

        haltProductionBtn.gameObject.SetActive(isPreparedEnabled);
        resumeProductionBtn.gameObject.SetActive(!isPreparedEnabled);
    }

    /// <summary>
    /// Clearance controls show only if the production info allows clearance mode; the two mode
    /// buttons and the output marker follow isClearanceModeEnabled.
    /// </summary>
    private void RefreshProductionClearanceMode()
    {
        outputClearanceModeGrp.SetActive(building.productionData.isClearanceModeEnabled);
        clearanceModeGrp.SetActive(building.productionData.GetInfo().isClearanceModeAvailable);
        changeToClearanceModeBtn.gameObject.SetActive(!building.productionData.isClearanceModeEnabled);
        changeToProductionModeBtn.gameObject.SetActive(building.productionData.isClearanceModeEnabled);
    }

    /// <summary>
    /// Integer division snaps the balance to a slider step: 60 / 25 = 2, and minus sliderOffset 2
    /// gives slider 0; a balance of 100 gives 2 and 0 gives -2.
    /// </summary>
    private void ProductionData_onProductionRatioChanged(int newBalance)
    {
        productionRatioSld.value = (newBalance/25) - sliderOffset;
        RefreshProductionRatioIcons();
    }
    /// <summary>
    /// Group 1 icons dim at balance 100 and group 2 icons dim at balance 0; any balance in between
    /// keeps all four in the enabled colour.
    /// </summary>
    private void RefreshProductionRatioIcons()
    {
        productionRatioItemIcon1aImg.color   = building.productionData.productionBalance != 100 ? iconEnabledCol : iconDisabledCol;
        productionRatioItemIcon1bImg.color = building.productionData.productionBalance != 100 ? iconEnabledCol : iconDisabledCol;

        productionRatioItemIcon2aImg.color = building.productionData.productionBalance != 0 ? iconEnabledCol : iconDisabledCol;
        productionRatioItemIcon2bImg.color = building.productionData.productionBalance != 0 ? iconEnabledCol : iconDisabledCol;
    }

    /// <summary>
    /// Shown only for tree planters other than LargeSnowbotBuilder, and only when scenarioId is not
    /// default; productionData is cast to forestry data to get the current tree type.
    /// </summary>
    private void RefreshForestry()
    {
        if(building.typeId.IsTreePlanter() && Game.instance.scenarioData.scenarioId != default(ScenarioID) && building.typeId != BuildingID.LargeSnowbotBuilder)
        {
            var forestryData = building.productionData as BuildingProductionForestryData;
            var treeTypeId = forestryData.currentTreeTypeId;
            treeIconImg.sprite = IconManager.instance.GetSpriteIcon(treeTypeId);
            treeNameLbl.text = treeTypeId.ToName();
            treeTerrainLbl.text = Lexicon.GetValidTerrainDescription(treeTypeId);
            var growthTime = treeTypeId.ToInfo().growthTime;

            // factor in coppicings being researched
            if (building.ownerData.owner.HasResearchedTech(TechID.COPPICING_3))
            {
                // Only the highest researched coppicing tier applies, checked from tier 3 down, so
                // the bonuses never add up. For example, a bonus of 0.25 turns a growth time of
                // 100 into 75.
                growthTime -= growthTime * TechID.COPPICING_3.ToInfo<CoppicingTechInfo>().growthSpeedBonus;
            }
            else if (building.ownerData.owner.HasResearchedTech(TechID.COPPICING_2))
            {
                growthTime -= growthTime * TechID.COPPICING_2.ToInfo<CoppicingTechInfo>().growthSpeedBonus;
            }
            else if (building.ownerData.owner.HasResearchedTech(TechID.COPPICING_1))
            {
                growthTime -= growthTime * TechID.COPPICING_1.ToInfo<CoppicingTechInfo>().growthSpeedBonus;
            }

            // The adjusted growth time is formatted as game time into the TreeGrowthTime template.
            treeGrowthLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("TreeGrowthTime"), growthTime.FormatGameTime());

            treeGrp.SetActive(true);
        }
        else
        {
            treeGrp.SetActive(false);
        }
    }

    /// <summary>
    /// Shown only for road bridge construction depots; it names the assigned bridge or shows the
    /// group for no assigned bridge.
    /// </summary>
    private void RefreshRoadBridgeConstruction()
    {
        if(building.productionData.typeId == EntityDataComponent.TypeID.Building_Production_Road_Bridge_Construction_Depot)
        {
            var depotData = building.productionData as BuildingProductionRoadBridgeConstructionDepotData;

            if(depotData.targetRoadBridge != null)
            {
                activeRoadBridgeGrp.SetActive(true);
                noActiveRoadBridgeGrp.SetActive(false);
                activeRoadBridgeLbl.text = depotData.targetRoadBridge.GetName();
            }
            else
            {
                activeRoadBridgeGrp.SetActive(false);
                noActiveRoadBridgeGrp.SetActive(true);
            }

            roadBridgeGrp.SetActive(true);
        }
        else
        {
            roadBridgeGrp.SetActive(false);
        }
    }

    /// <summary>
    /// Updates the parts that follow the worker and production; the rate, clearance and ratio
    /// controls are left to their event handlers.
    /// </summary>
    public override void Refresh()
    {
        if(building == null) // e.g. during clear this gets called
        {
            return;
        }

        RefreshInputArrows();
        RefreshInputItems();
        RefreshMiddle();
        RefreshOutputArrows();
        RefreshOutputItems();
        RefreshSleepingGroup();
    }

    /// <summary>
    /// UnInitGame shows this group again.
    /// </summary>
    public void HideProductionRate()
    {
        productionRateGrp.gameObject.SetActive(false);
    }

    /// <summary>
    /// Releases every input slot and every output slot, not only the active ones. It then forgets
    /// the building, worker and miscellaneous category, so the next Init starts from null and
    /// _NONE.
    /// </summary>
    public override void Close()
    {
        base.Close();

        foreach (var iui in itemInputUIs)
        {
            iui.Deactivate();
        }

        foreach (var oui in output1ItemUIs)
        {
            oui.UnInit();
        }
        foreach (var oui in output2ItemUIs)
        {
            oui.UnInit();
        }
        activeOutputItems.Clear();

        building = null;
        workerUnit = null;
        miscCategoryProduced = MiscellaneousCategory._NONE;
    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        productionRateGrp.gameObject.SetActive(true);
    }

    public void ClickStartDrag()
    {
        isDraggingSlider = true;
    }

    public void ClickEndDrag()
    {
        isDraggingSlider = false;
    }

    public void OnProductionValueChanged(float newValue)
    {
    }

    /// <summary>
    /// Turns the slider value back into a balance, rounded: (value + 2) * 25, so -1 becomes 25. The
    /// balance is recorded as a user command rather than written to the data, and the call is
    /// ignored when no building is shown.
    /// </summary>
    public void OnProductionRatioValueChanged(float newValue)
    {
        if(building == null)
        {
            return;
        }
        Game.instance.RecordUserCommand(new ChangeBuildingProductionBalanceUserCommand(building, Mathf.RoundToInt((newValue + sliderOffset)*25)), Player.me);
    }

    public void ClickHaltProduction()
    {
        // Records the production state change as a command; the buttons swap when the production
        // data raises onProductionStateUpdated.
        Game.instance.RecordUserCommand(new ChangeBuildingProductionStateUserCommand(building, false), Player.me);
    }

    public void ClickResumeProduction()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingProductionStateUserCommand(building, true), Player.me);
    }

    public void ClickChangeToClearanceMode()
    {
        // Records the mode change as a command; the controls follow once
        // onProductionClearanceModeUpdated fires.
        Game.instance.RecordUserCommand(new ChangeBuildingProductionClearanceModeUserCommand(building, true), Player.me);
    }

    public void ClickChangeToProductionMode()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingProductionClearanceModeUserCommand(building, false), Player.me);
    }

    // target natural resource

    public void ClickChangeNaturalResource()
    {
        // A changed target raises onTargetNaturalResourceChanged, which reruns Init.
        GameUI.instance.entityInfoPanel2UI.OpenSelectNaturalResourceSidePanel(building);
    }

    // target tree

    public void ClickChangeTree()
    {
        // A changed tree type raises onFloraTypeIdChanged, which reruns Init.
        GameUI.instance.entityInfoPanel2UI.OpenSelectTreeSidePanel(building);
    }

    // worker

    public void ClickWorkerIcon()
    {
        // Centres the camera only when a worker is known.
        if(workerUnit != null)
        {
            CameraManager.instance.CentreOnFloorPosition(workerUnit);
        }
    }

    // help

    public void ClickHaltProductionHelp()
    {
        GameUI.instance.entityInfoPanel2UI.OpenHelpPanel(Lexicon.HelpType.EntityInfoPanel_HaltProduction);
    }

    public void ClickClearanceModeHelp()
    {
        GameUI.instance.entityInfoPanel2UI.OpenHelpPanel(Lexicon.HelpType.EntityInfoPanel_CLearanceMode);
    }

    // target road bridge

    public void ClickUnassignRoadBridge()
    {
        // Records the unassign command for the depot's current bridge, then refreshes the bridge
        // group right after recording.
        var depotData = building.productionData as BuildingProductionRoadBridgeConstructionDepotData;
        Game.instance.RecordUserCommand(new UnassignRoadBridgeConstructionDepotUserCommand(depotData.targetRoadBridge, building), Player.me);

        RefreshRoadBridgeConstruction();
    }

    public void ClickActiveConstructionYard()
    {
        // Centres the camera on the bridge assigned to this depot.
        var depotData = building.productionData as BuildingProductionRoadBridgeConstructionDepotData;
        CameraManager.instance.CentreOnFloorPosition(depotData.targetRoadBridge);
    }
}
