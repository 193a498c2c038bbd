/*
 * Draws one research project like a production graph. Input slots are filled by running costs and
 * then fuel needs, and one input arrow is chosen by the number of inputs. A worker-state icon, an
 * output arrow with progress percent, and pause or resume buttons complete the view. Init
 * subscribes to the building's unit and research-state events, fills the slots, refreshes every
 * part and activates the object. Refresh updates the inputs, worker state and output, while the
 * events update the tracked worker and the pause buttons. Close unsubscribes, deactivates every
 * input slot and releases the output item.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EntityBuildingTechResearchSubPanelProgressUI : MonoBehaviour
{
	public Building building { get; private set; }

	public BuildingTechResearchProject techResearchProject { get; private set; }

	public Unit workerUnit { get; private set; }

	public void Init(Building building, BuildingTechResearchProject techResearchProject)
	{
		// Events are subscribed only when no project is held yet, so repeated Init calls do not
		// subscribe twice. Close clears the project, so a new Init after Close subscribes again.
		if (this.techResearchProject == null)
		{
			building.onUnitsUpdated += this.Building_onUnitsUpdated;
			building.techResearchData.onStateChanged += this.TechResearchDataOnonStateChanged;
		}
		this.building = building;
		this.techResearchProject = techResearchProject;
		this.CheckWorkerUnit();
		if (building.productionData != null)
		{
			building.productionData.GetInfo();
		}
		// Running costs take the first slots and fuel requirements follow them. Activate is told
		// whether this is the only input. For example, 2 costs and 1 fuel fill slots 0 to 2 and
		// leave slots 3 and 4 hidden.
		int runningCostCount = techResearchProject.runningCosts.Count;
		BuildingFuelConsumptionDataInfo fuelInfo = building.fuelConsumptionData.GetInfo();
		int fuelCount = (fuelInfo != null) ? fuelInfo.fuelRequirements.Count : 0;
		int maxInputCount = 5;
		int inputCount = runningCostCount + fuelCount;
		// This list is rebuilt on each Init and is what RefreshInputItems refreshes.
		this.activeInputItems.Clear();
		// Five slots are walked, and any slot past the running costs is hidden here, including
		// slots the fuel loop re-shows next.
		for (int i = 0; i < maxInputCount; i++)
		{
			if (i < runningCostCount)
			{
				this.itemInputUIs[i].gameObject.SetActive(true);
				this.itemInputUIs[i].Activate(building, techResearchProject.runningCosts[i], i, inputCount == 1);
				this.activeInputItems.Add(this.itemInputUIs[i]);
			}
			else
			{
				this.itemInputUIs[i].gameObject.SetActive(false);
			}
		}
		int fuelRequirementCount = (fuelInfo != null) ? fuelInfo.fuelRequirements.Count : 0;
		for (int j = 0; j < fuelRequirementCount; j++)
		{
			int index = j + runningCostCount;
			// Fuel entries that would fall past the end of the slot array get no slot.
			if (index < this.itemInputUIs.Length)
			{
				this.itemInputUIs[index].gameObject.SetActive(true);
				this.itemInputUIs[index].Activate(building, fuelInfo.fuelRequirements[j], index, inputCount == 1);
				this.activeInputItems.Add(this.itemInputUIs[index]);
			}
		}
		foreach (ProductionGraphInputArrowUI productionGraphInputArrowUI in this.inputArrowUIs)
		{
			productionGraphInputArrowUI.gameObject.SetActive(false);
		}
		if (inputCount > 0)
		{
			// The arrow is picked by input count: 3 inputs show arrow index 2. With no inputs, or
			// more inputs than arrows, every arrow stays hidden.
			int arrowIndex = inputCount - 1;
			if (arrowIndex < this.inputArrowUIs.Length)
			{
				this.currentInputArrowUI = this.inputArrowUIs[arrowIndex];
				this.currentInputArrowUI.gameObject.SetActive(true);
			}
		}
		this.RefreshMiddle();
		this.RefreshOutputArrows();
		this.activeOutputItem = this.outputItemUI;
		this.activeOutputItem.Init(techResearchProject);
		this.RefreshOutputItems();
		this.RefreshState();
		base.gameObject.SetActive(true);
	}

	private void TechResearchDataOnonStateChanged(bool obj)
	{
		this.RefreshState();
	}

	private void RefreshState()
	{
		// Exactly one of the pause and resume buttons is shown, according to the building's pause
		// state.
		bool isPaused = this.building.techResearchData.IsPreparedPaused();
		this.pauseResearchBtn.gameObject.SetActive(!isPaused);
		this.resumeResearchBtn.gameObject.SetActive(isPaused);
	}

	private void Building_onUnitsUpdated(Building.UnitAction arg1, Unit arg2)
	{
		this.CheckWorkerUnit();
	}

	private void CheckWorkerUnit()
	{
		// The tracked worker is the building's first worker. When the building has none, the
		// previously tracked unit is kept.
		if (this.building.workerUnits.Count > 0)
		{
			this.workerUnit = this.building.workerUnits[0];
		}
	}

	public void Close()
	{
		// Unsubscribing happens only when a project is held, mirroring the guard in Init, so a
		// repeated Close does not unsubscribe twice.
		if (this.techResearchProject != null)
		{
			this.techResearchProject = null;
			this.workerUnit = null;
			this.building.onUnitsUpdated -= this.Building_onUnitsUpdated;
			this.building.techResearchData.onStateChanged -= this.TechResearchDataOnonStateChanged;
		}
		foreach (ProductionGraphInputItemUI productionGraphInputItemUI in this.itemInputUIs)
		{
			productionGraphInputItemUI.Deactivate();
		}
		this.outputItemUI.UnInit();
	}

	private void RefreshInputItems()
	{
		foreach (ProductionGraphInputItemUI productionGraphInputItemUI in this.activeInputItems)
		{
			productionGraphInputItemUI.Refresh();
		}
	}

	private void RefreshMiddle()
	{
		// A building under construction shows the unknown icon whatever its worker is doing.
		if (this.building.IsUnderConstruction())
		{
			this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateUnknownSpr;
			this.workerUnitProgressCircleImg.fillAmount = 0f;
			return;
		}
		if (this.workerUnit != null)
		{
			switch (this.workerUnit.state)
			{
			case Unit.State.IDLE:
				this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateIdleSpr;
				this.workerUnitProgressCircleImg.fillAmount = 0f;
				return;
			case Unit.State.WORKER_ASSIGNING:
				this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateComingSpr;
				this.workerUnitProgressCircleImg.fillAmount = 0f;
				return;
			case Unit.State.WORKER_TO_PROCESSING:
				this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateGoingSpr;
				this.workerUnitProgressCircleImg.fillAmount = 0f;
				return;
			case Unit.State.WORKER_PROCESSING:
				this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateWorkingSpr;
				// Only the processing state fills the circle, using the worker's own progress.
				// States not listed fall through to the default sprite, and having no worker gives
				// the unknown sprite.
				this.workerUnitProgressCircleImg.fillAmount = this.workerUnit.GetProgress();
				return;
			case Unit.State.WORKER_FROM_PROCESSING:
				this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateComingSpr;
				this.workerUnitProgressCircleImg.fillAmount = 0f;
				return;
			}
			this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateDefaultSpr;
			this.workerUnitProgressCircleImg.fillAmount = 0f;
			return;
		}
		this.workerUnitStateIconImg.sprite = IconManager.instance.workerUnitStateUnknownSpr;
		this.workerUnitProgressCircleImg.fillAmount = 0f;
	}

	private void RefreshOutputArrows()
	{
		EntityBuildingTechResearchSubPanelProgressUI.OutputState outputState = EntityBuildingTechResearchSubPanelProgressUI.OutputState.Normal;
		// The active arrow is shown only for a worker that is awake and processing. Every other
		// case shows the normal arrow.
		if (this.workerUnit != null && !this.workerUnit.isSleeping && this.workerUnit.state == Unit.State.WORKER_PROCESSING)
		{
			outputState = EntityBuildingTechResearchSubPanelProgressUI.OutputState.Active;
		}
		bool isPaused = this.building.techResearchData.IsPreparedPaused();
		// The blocked overlay is shown when the worker is sleeping or the research is paused,
		// independently of which arrow is showing.
		this.outputBlockedGrp.gameObject.SetActive((this.workerUnit != null && this.workerUnit.isSleeping) || isPaused);
		this.outputArrowStraightNormalGrp.SetActive(outputState == EntityBuildingTechResearchSubPanelProgressUI.OutputState.Normal);
		this.outputArrowStraightActiveGrp.SetActive(outputState == EntityBuildingTechResearchSubPanelProgressUI.OutputState.Active);
		// The percentage is floored, so 0.999 shows 99 and 100 appears only at full progress.
		this.outputProgressPercentageLbl.text = Mathf.FloorToInt(this.techResearchProject.GetProgress() * 100f).ToString();
	}

	private void RefreshOutputItems()
	{
	}

	public void Refresh()
	{
		this.RefreshInputItems();
		this.RefreshMiddle();
		this.RefreshOutputArrows();
		this.RefreshOutputItems();
	}

	public void ClickCancelTechResearch()
	{
		// Without the skip-warning hotkey held, a confirmation names the tech and the hotkey, and
		// the cancel command is recorded only on confirm. Holding the key records it at once.
		if (!Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
		{
			GameUI.instance.alertPanelUI.Init(ReusableData.FormatString<string, string>(LocalizationManager.GetTranslation("CancelResearchWarning", true, 0, true, false, null, null), this.building.techResearchData.GetActiveResearchProject().techId.ToName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()), delegate()
			{
				Game.instance.RecordUserCommand(new CancelTechResearchUserCommand(this.building), this.building.ownerData.owner);
			}, null);
			return;
		}
		Game.instance.RecordUserCommand(new CancelTechResearchUserCommand(this.building), this.building.ownerData.owner);
	}

	public void ClickPauseTechResearch()
	{
		// Pause sends true and resume sends false. The visible button changes when the research
		// state event reaches RefreshState.
		Game.instance.RecordUserCommand(new ChangeBuildingResearchStatusUserCommand(this.building, true), this.building.ownerData.owner);
	}

	public void ClickResumeTechResearch()
	{
		Game.instance.RecordUserCommand(new ChangeBuildingResearchStatusUserCommand(this.building, false), this.building.ownerData.owner);
	}

	public void ClickPauseResearchHelp()
	{
		GameUI.instance.entityInfoPanel2UI.OpenHelpPanel(Lexicon.HelpType.EntityInfoPanel_PauseResearch);
	}

	public void ClickCancelResearchHelp()
	{
		GameUI.instance.entityInfoPanel2UI.OpenHelpPanel(Lexicon.HelpType.EntityInfoPanel_CancelResearch);
	}

	[Header("Main Groups")]
	public GameObject attackGraphGrp;

	[Header("Input")]
	public ProductionGraphInputItemUI[] itemInputUIs;

	[Header("Input Arrows")]
	public ProductionGraphInputArrowUI[] inputArrowUIs;

	public GameObject inputBlockedGrp;

	private ProductionGraphInputArrowUI currentInputArrowUI;

	private List<ProductionGraphInputItemUI> activeInputItems = new List<ProductionGraphInputItemUI>();

	[Header("Middle")]
	public Image workerUnitStateIconImg;

	public Image workerUnitProgressCircleImg;

	[Header("Enabled")]
	public Button pauseResearchBtn;

	public Button resumeResearchBtn;

	[Header("Output Arrows")]
	public GameObject outputArrowStraightNormalGrp;

	public GameObject outputArrowStraightActiveGrp;

	public GameObject outputArrowStraightBlockedGrp;

	public TextMeshProUGUI outputProgressPercentageLbl;

	public GameObject outputBlockedGrp;

	[Header("Output")]
	public TechResearchGraphTargetBuildingOutputUI outputItemUI;

	private TechResearchGraphTargetBuildingOutputUI activeOutputItem;

	private enum OutputState
	{
		Normal,
		Active,
		Blocked
	}
}
