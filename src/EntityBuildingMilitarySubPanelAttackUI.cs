/*
 * Drives the attack sub-panel of a military building, laid out like a production graph. It shows
 * one input slot for the attack item requirement, a middle icon with the soldier unit's state and
 * progress, output arrows, and one target-building output. Init binds the building and subscribes
 * to attack-enabled changes. It builds the graph only when the building's info allows attacking,
 * and it always sets the description and target button. Refresh updates only the middle and output
 * items, and the enable/disable buttons follow the event. Player actions are sent as recorded user
 * commands, not written to the building directly.
 */
using System;
using System.Collections.Generic;

using I2.Loc;


using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingMilitarySubPanelAttackUI : MonoBehaviour
{
    [Header("Main Groups")]
    public TextMeshProUGUI descriptionLbl;
    public Button changeTargetBtn;
    public GameObject attackGraphGrp;

    [Header("Input")]
    public ProductionGraphInputItemUI[] itemInputUIs;

    [Header("Input Arrows")]
    public ProductionGraphInputArrowUI[] inputArrowUIs;
    public GameObject inputBlockedGrp;

    [Header("Middle")]
    public Image workerUnitStateIconImg;
    public Image workerUnitProgressCircleImg;

    [Header("Enabled")]
    public Button disableAttackBtn;
    public Button enableAttackBtn;

    [Header("Output Arrows")]
    public GameObject outputArrowStraightNormalGrp;
    public GameObject outputArrowStraightActiveGrp;
    public GameObject outputArrowStraightBlockedGrp;
    public GameObject outputBlockedGrp;

    [Header("Output")]
    public GameObject[] outputItemGrps;
    public MilitaryAttackGraphTargetBuildingOutputUI[] outputItemUIs;

    public Building building { get; private set; }
    /// <summary>
    /// Set from the building's soldier unit; stays null if the building has none.
    /// </summary>
    public Unit workerUnit { get; private set; }

    private List<ProductionGraphInputItemUI> activeInputItems = new List<ProductionGraphInputItemUI>();
    private ProductionGraphInputArrowUI currentInputArrowUI;
    /// <summary>
    /// Cached at Init; while false, Refresh returns at once.
    /// </summary>
    private bool canAttack;

    private List<MilitaryAttackGraphTargetBuildingOutputUI> activeOutputItems = new List<MilitaryAttackGraphTargetBuildingOutputUI>();

    public void Init(Building building)
    {
        this.building = building;

        // Close is the only place this handler is removed, so each Init must be paired with a
        // Close.
        building.militaryData.onAttackEnabledChanged += MilitaryData_onAttackEnabledChanged;

        // Must run before the graph is drawn, because RefreshMiddle and RefreshOutputArrows read
        // workerUnit.
        CheckWorkerUnit();

        canAttack = building.militaryData.GetInfo().canAttack;

        attackGraphGrp.SetActive(canAttack);

        if (canAttack)
        {
            // Attacking uses the single attackItemRequirement, so one input slot is used. The
            // arrow index becomes 1 - 1 = 0, the first arrow.
            int requirementCount = 1;
            int inputIterator = requirementCount;

            // Input
            activeInputItems.Clear();
            {
                // With one requirement, i = 0 shows and activates slot 0 and i = 1 hides slot 1.
                // This needs at least two entries in itemInputUIs.
                for (int i = 0; i < 2; i++)
                {
                    if (i < requirementCount)
                    {
                        itemInputUIs[i].gameObject.SetActive(true);
                        itemInputUIs[i].Activate(building, building.militaryData.GetInfo().attackItemRequirement, i, true);
                        activeInputItems.Add(itemInputUIs[i]);
                    }
                    else
                    {
                        itemInputUIs[i].gameObject.SetActive(false);
                    }
                }
            }

            // Input Arrows
            foreach (ProductionGraphInputArrowUI inputArrow in inputArrowUIs)
                inputArrow.gameObject.SetActive(false);
            // All arrows were hidden above, so only the arrow matching the input count is shown.
            if (inputIterator > 0)
            {
                currentInputArrowUI = inputArrowUIs[(inputIterator - 1)];
                currentInputArrowUI.gameObject.SetActive(true);
            }

            // Middle
            RefreshMiddle();

            RefreshAttackEnabled();

            // Output Arrows
            RefreshOutputArrows();

            // Output
            activeOutputItems.Clear();
            // One output: outputItemGrps[0] is shown and outputItemUIs[0] is bound to the
            // building's military data.
            int outputIterator = 1;
            {
                for (int i = 0; i < 1; i++)
                {
                    if (i < outputIterator)
                    {
                        outputItemGrps[i].gameObject.SetActive(true);
                        MilitaryAttackGraphTargetBuildingOutputUI itemOutputUI = outputItemUIs[0];
                        itemOutputUI.gameObject.SetActive(true);
                        itemOutputUI.Init(building.militaryData);
                        activeOutputItems.Add(itemOutputUI);
                    }
                    else
                    {
                        outputItemGrps[i].gameObject.SetActive(false);
                    }
                }
            }
            
            RefreshOutputItems();

            // Raised only for buildings that can attack.
            building.AddEvent(EntityEvent.Type.MilitaryToggleRangeIndicator);
        }

        // Runs whether or not the building can attack, so the description and target button always
        // reflect the current building.
        RefreshMilitaryTargets();
        
        gameObject.SetActive(true);
    }

    public void Close()
    {
        // Unsubscribing happens only when a building is bound. The slot and output cleanup below
        // still runs when nothing is bound.
        if (building != null)
        {
            building.militaryData.onAttackEnabledChanged -= MilitaryData_onAttackEnabledChanged;

            building = null;
            workerUnit = null;
        }

        // Deactivates every slot, not only the ones Init activated.
        foreach (ProductionGraphInputItemUI itemInputUI in itemInputUIs)
        {
            itemInputUI.Deactivate();
        }

        foreach (MilitaryAttackGraphTargetBuildingOutputUI itemOutputUI in outputItemUIs)
        {
            itemOutputUI.UnInit();
        }
    }

    private void MilitaryData_onAttackEnabledChanged(bool isOn)
    {
        RefreshAttackEnabled();
    }

    /// <summary>
    /// Only replaces workerUnit when a soldier exists, so a null soldier never clears a unit
    /// already stored.
    /// </summary>
    private void CheckWorkerUnit()
    {
        if (building.militaryData.soldierUnit != null)
        {
            workerUnit = building.militaryData.soldierUnit;
        }
    }

    private void RefreshAttackEnabled()
    {
        // Exactly one of the two buttons is visible, matching the building's current attack state.
        disableAttackBtn.gameObject.SetActive(building.militaryData.IsAttackEnabled());
        enableAttackBtn.gameObject.SetActive(!building.militaryData.IsAttackEnabled());
    }

    private void RefreshMiddle()
    {
        // The construction check comes first, so a building under construction shows the unknown
        // icon even if it has a unit.
        if (building.IsUnderConstruction())
        {
            workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateUnknownSpr;
            workerUnitProgressCircleImg.fillAmount = 0;
        }
        else if (workerUnit != null)
        {
            switch (workerUnit.state)
            {
                // Only the processing state fills the progress circle. Every other state resets it
                // to 0.
                case Unit.State.WORKER_PROCESSING:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateWorkingSpr;
                    workerUnitProgressCircleImg.fillAmount = workerUnit.GetProgress();
                    break;
                case Unit.State.WORKER_FROM_PROCESSING:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateComingSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
                case Unit.State.WORKER_TO_PROCESSING:
                    workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateGoingSpr;
                    workerUnitProgressCircleImg.fillAmount = 0;
                    break;
                // Assigning uses the same coming icon as returning from processing.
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

    private enum OutputState
    {
        Normal,
        Active,
        Blocked,
    }

    private void RefreshOutputArrows()
    {
        OutputState outputArrowState = OutputState.Normal;
        // The arrow is Active only for an awake unit that is processing; without a unit, or with a
        // sleeping one, it stays Normal.
        if (workerUnit != null && !workerUnit.isSleeping && workerUnit.state == Unit.State.WORKER_PROCESSING)
        {
            outputArrowState = OutputState.Active;
        }

        // The blocked overlay is set apart from the arrow state: it shows when the unit sleeps or
        // attacking is disabled.
        outputBlockedGrp.gameObject.SetActive((workerUnit != null && workerUnit.isSleeping) || !building.militaryData.IsAttackEnabled());

        outputArrowStraightNormalGrp.SetActive(outputArrowState == OutputState.Normal);
        outputArrowStraightActiveGrp.SetActive(outputArrowState == OutputState.Active);
    }

    private void RefreshOutputItems()
    {
        int i = activeOutputItems.Count;
        while (i-- > 0)
        {
            activeOutputItems[i].Refresh();
        }
    }

    public void SelectTargetBuilding(Building newTargetBuilding)
    {
        // Sends the chosen target as a command for the local player.
        Game.instance.RecordUserCommand(new SetBuildingMilitaryPriorityBuildingUserCommand(building, newTargetBuilding), Player.me);
    }

    public void RefreshMilitaryTargets()
    {
        if (building.militaryData.GetInfo().canAttack)
        {
            // For example, a count of 1 gives the singular text, while 0 or 3 give the plural text
            // with that count. At 0 the change-target button is shown but can't be clicked.
            int buildingsInRangeCount = building.militaryData.allBuildingsInRange.Count;
            if (buildingsInRangeCount == 1)
            {
                descriptionLbl.text = LocalizationManager.GetTranslation("MilitaryWatchtowersInRange_Single");
            }
            else
            {
                descriptionLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("MilitaryWatchtowersInRange_Plural"), buildingsInRangeCount);
            }

            changeTargetBtn.gameObject.SetActive(true);
            changeTargetBtn.interactable = buildingsInRangeCount > 0;
            return;
        }

        // This branch is for buildings that can't attack; the text depends on
        // IsAttackingMilitaryBuilding, and the change-target button is hidden.
        if(building.IsAttackingMilitaryBuilding())
        {
            descriptionLbl.text = LocalizationManager.GetTranslation("WatchtowerCantAttack");
        }
        else
        {
            descriptionLbl.text = LocalizationManager.GetTranslation("CantAttack");
        }
        
        changeTargetBtn.gameObject.SetActive(false);
    }

    public void Refresh()
    {
        // The arrows and description are not redrawn here; they change only in Init.
        if (!canAttack) return;
        if (building == null) return;

        RefreshMiddle();

        RefreshOutputItems();
    }

    public void ClickSelectTargetBuilding()
    {
        // Opens the side panel for picking a military target for this building.
        GameUI.instance.entityInfoPanel2UI.OpenSelectMilitaryTargetSidePanel(building);
    }

    public void ClickEnableAttacking()
    {
        // Enabling and disabling both go through the same arming command; the buttons then update
        // when onAttackEnabledChanged fires.
        Game.instance.RecordUserCommand(new ChangeBuildingMilitaryArmingUserCommand(building, true), Player.me);
    }

    public void ClickDisableAttacking()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingMilitaryArmingUserCommand(building, false), Player.me);
    }
}
