/*
 * Drives the repair sub-panel of a military building with the same graph layout: up to two input
 * slots from the repair item requirements, the repair unit's state in the middle, arrows, and one
 * output. Init subscribes to unit updates and repair-state changes. It builds the graph only when
 * the building's info allows repair, and otherwise shows the cant-repair group. A repair-state
 * change triggers a full Refresh, while a unit update only re-reads the repair unit, which then
 * shows on the next Refresh. Close removes both subscriptions and deactivates the slots and
 * output.
 */
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingMilitarySubPanelRepairUI : MonoBehaviour
{
    [Header("Main Groups")]
    public GameObject cantRepairGrp;
    public GameObject repairGraphGrp;

    [Header("Input")]
    public ProductionGraphInputItemUI[] itemInputUIs;

    [Header("Input Arrows")]
    public ProductionGraphInputArrowUI[] inputArrowUIs;
    public GameObject inputBlockedGrp;

    [Header("Middle")]
    public Image workerUnitStateIconImg;
    public Image workerUnitProgressCircleImg;

    [Header("Output Arrows")]
    public GameObject outputArrowStraightNormalGrp;
    public GameObject outputArrowStraightActiveGrp;
    public GameObject outputArrowStraightBlockedGrp;
    public GameObject outputBlockedGrp;

    [Header("Output")]
    public MilitaryRepairGraphBuildingOutputUI outputItemUI;

    public Building building { get; private set; }
    public BuildingMilitaryData buildingMilitaryData { get; private set; }
    /// <summary>
    /// Taken from the building's repair unit; stays null if it has none.
    /// </summary>
    public Unit workerUnit { get; private set; }

    private List<ProductionGraphInputItemUI> activeInputItems = new List<ProductionGraphInputItemUI>();
    private ProductionGraphInputArrowUI currentInputArrowUI;
    /// <summary>
    /// Cached at Init; while false, Refresh returns at once.
    /// </summary>
    private bool canRepair;

    public void Init(Building building)
    {
        this.building = building;
        this.buildingMilitaryData = building.militaryData;

        // Both subscriptions are removed in Close, so each Init needs a matching Close.
        building.onUnitsUpdated += Building_onUnitsUpdated;
        building.militaryData.onRepairStateChanged += MilitaryData_onRepairStateChanged;

        CheckWorkerUnit();

        canRepair = building.militaryData.GetInfo().canRepair;

        cantRepairGrp.SetActive(!canRepair);
        repairGraphGrp.SetActive(canRepair);

        if (canRepair)
        {
            // The slot count is capped at two. For example, 3 requirements show slots 0 and 1 and
            // pick arrow index 1. With 0 requirements no slot is shown and no arrow is picked.
            int requirementCount = buildingMilitaryData.GetInfo().repairItemRequirements.Count;
            int inputIterator = Mathf.Min(requirementCount, 2);

            // Input
            activeInputItems.Clear();
            {
                for (int i = 0; i < 2; i++)
                {
                    if (i < requirementCount)
                    {
                        ProductionGraphInputItemUI itemInput = itemInputUIs[i];

                        itemInput.gameObject.SetActive(true);
                        // Each slot gets its requirement and its own index i.
                        itemInput.Activate(buildingMilitaryData.building, buildingMilitaryData.GetInfo().repairItemRequirements[i], i, true);
                        activeInputItems.Add(itemInput);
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
            if (inputIterator > 0)
            {
                currentInputArrowUI = inputArrowUIs[(inputIterator - 1)];
                currentInputArrowUI.gameObject.SetActive(true);
            }

            // Middle
            RefreshMiddle();

            // Output Arrows
            RefreshOutputArrows();

            // Output
            outputItemUI.gameObject.SetActive(true);
            // The output is bound before RefreshOutputItems so the refresh has data to draw.
            outputItemUI.Init(building.militaryData);
            RefreshOutputItems();
        }
        
        gameObject.SetActive(true);
    }

    public void Close()
    {
        if (building != null)
        {
            building.onUnitsUpdated -= Building_onUnitsUpdated;
            building.militaryData.onRepairStateChanged -= MilitaryData_onRepairStateChanged;

            building = null;
            workerUnit = null;
        }

        foreach (ProductionGraphInputItemUI itemInputUI in itemInputUIs)
        {
            itemInputUI.Deactivate();
        }

        outputItemUI.UnInit();
    }

    /// <summary>
    /// The event's arguments are ignored. Only the stored repair unit is updated here; nothing is
    /// redrawn until the next Refresh.
    /// </summary>
    private void Building_onUnitsUpdated(Building.UnitAction arg1, Unit arg2)
    {
        CheckWorkerUnit();
    }

    private void MilitaryData_onRepairStateChanged(bool obj)
    {
        Refresh();
    }

    private void CheckWorkerUnit()
    {
        // A null repair unit never clears a unit already stored.
        if (buildingMilitaryData.repairUnit != null)
        {
            workerUnit = buildingMilitaryData.repairUnit;
        }
    }

    private void RefreshInputItems()
    {
        int i = activeInputItems.Count;
        while (i-- > 0)
        {
            activeInputItems[i].Refresh();
        }
    }

    private void RefreshInputArrows()
    {
        // Null when no input arrow was chosen in Init.
        if (currentInputArrowUI == null) return;

        // The input arrow shows blocked only when the unit sleeps and the building needs repair.
        // In every other case it shows normal, and it never shows active.
        if (workerUnit != null && workerUnit.isSleeping && building.militaryData.DoesNeedRepair())
        {
            currentInputArrowUI.normalGrp.SetActive(false);
            currentInputArrowUI.activeGrp.SetActive(false);
            currentInputArrowUI.blockedGrp.SetActive(true);
        }
        else
        {
            currentInputArrowUI.normalGrp.SetActive(true);
            currentInputArrowUI.activeGrp.SetActive(false);
            currentInputArrowUI.blockedGrp.SetActive(false);
        }
    }

    private void RefreshMiddle()
    {
        // The construction check comes first, so an unfinished building shows the unknown icon
        // even if it has a repair unit.
        if (buildingMilitaryData.building.IsUnderConstruction())
        {
            workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateUnknownSpr;
            workerUnitProgressCircleImg.fillAmount = 0;
        }
        else if (workerUnit != null)
        {
            switch (workerUnit.state)
            {
                // Only the processing state fills the progress circle with the unit's progress;
                // every other state resets it to 0.
                case Unit.State.WORKER_PROCESSING:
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
        // The arrow is Active only for an awake unit that is processing repairs.
        if (workerUnit != null && !workerUnit.isSleeping && workerUnit.state == Unit.State.WORKER_PROCESSING)
        {
            outputArrowState = OutputState.Active;
        }

        // The blocked overlay shows when the unit sleeps or repair is disabled, whatever the arrow
        // state.
        outputBlockedGrp.gameObject.SetActive((workerUnit != null && workerUnit.isSleeping) || !building.militaryData.IsRepairEnabled());

        outputArrowStraightNormalGrp.SetActive(outputArrowState == OutputState.Normal);
        outputArrowStraightActiveGrp.SetActive(outputArrowState == OutputState.Active);
    }

    private void RefreshOutputItems()
    {
        outputItemUI.Refresh();
    }

    public void Refresh()
    {
        // Unlike the attack panel, this Refresh also redraws the input and output arrows, so
        // repair-state events keep the whole graph current.
        if (!canRepair) return;
        if (building == null) return;

        RefreshInputArrows();

        RefreshInputItems();

        RefreshMiddle();

        RefreshOutputArrows();

        RefreshOutputItems();
    }
}
