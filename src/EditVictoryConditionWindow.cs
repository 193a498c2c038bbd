/*
 * Opens an editor for one scenario victory condition by choosing the row UI that matches the
 * condition's type and drawing it from the asset pool under rowHolderTfm. ProcessOpen stores the
 * EditVictoryConditionWindowParams and then DrawRows builds the row; confirming the row saves the
 * user data and goes back. Going back closes the window in the scenario editor, and otherwise
 * reopens ManageVictoryConditionsWindow with the time limit and groups carried in the params.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;
using System.Collections.Generic;

/// <summary>
/// Windows Dependency - WindowParams
/// </summary>
public class EditVictoryConditionWindowParams : WindowParams {
	/// <summary>
	/// The condition being edited; its typeId chooses the row type in DrawRows.
	/// </summary>
	public ScenarioVictoryConditionInfo scenarioVictoryConditionInfo;
	/// <summary>
	/// This value and the two group lists are only carried through, to be handed back to
	/// ManageVictoryConditionsWindow when the window goes back outside the scenario editor.
	/// </summary>
	public int timeLimitInMonths;
	public List<ScenarioVictoryConditionGroup> victoryConditionGroups;
	public List<ScenarioVictoryConditionGroup> timeLimitVictoryConditionGroups;
}

public class EditVictoryConditionWindow : ProjectRomeWindow {

	public Transform rowHolderTfm;

	public EditVictoryConditionWindowParams param { get; private set; }

	public static ScenarioVictoryConditionInfo scenarioVictoryConditionInfo;

	/// <summary>
	/// Returns the pooled rows of all four row types, so a redraw or teardown leaves none behind.
	/// </summary>
	void ClearRows() {
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EditVictoryConstructBuildingConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EditVictoryCashMoneyBalanceConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EditVictoryFulfilSupplyTaskConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EditVictoryResourceStorageConditionRowUI>();
	}

	/// <summary>
	/// One row is drawn for each recognised typeId and none for any other. The row gets the current
	/// editing group's condition list plus the info cast to its subtype; the as-cast yields null if
	/// the info's class does not match the type id.
	/// </summary>
	void DrawRows() {
		ClearRows();
		switch (param.scenarioVictoryConditionInfo.typeId) {
		case ScenarioVictoryID.Cash_Money_Balance:
			EditVictoryCashMoneyBalanceConditionRowUI rowHolderCashMoneyBalance = ResourceSingleton<AssetPoolManager>.Instance.Get<EditVictoryCashMoneyBalanceConditionRowUI>();
			rowHolderCashMoneyBalance.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos, param.scenarioVictoryConditionInfo as ScenarioVictoryCashMoneyBalanceInfo);
			rowHolderCashMoneyBalance.Activate(rowHolderTfm, true);
			rowHolderCashMoneyBalance.onConfirm += VictoryRowUIOnonConfirm;
			break;
		case ScenarioVictoryID.Construct_Building:
			EditVictoryConstructBuildingConditionRowUI rowHolderConstructBuilding = ResourceSingleton<AssetPoolManager>.Instance.Get<EditVictoryConstructBuildingConditionRowUI>();
			rowHolderConstructBuilding.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos, param.scenarioVictoryConditionInfo as ScenarioVictoryConstructBuildingsInfo);
			rowHolderConstructBuilding.Activate(rowHolderTfm, true);
			rowHolderConstructBuilding.onConfirm += VictoryRowUIOnonConfirm;
			break;
		case ScenarioVictoryID.Fulfil_Supply_Task:
			EditVictoryFulfilSupplyTaskConditionRowUI rowHolderFulfilSupplyTask = ResourceSingleton<AssetPoolManager>.Instance.Get<EditVictoryFulfilSupplyTaskConditionRowUI>();
			rowHolderFulfilSupplyTask.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos, param.scenarioVictoryConditionInfo as ScenarioVictoryFulfilSupplyTaskInfo);
			rowHolderFulfilSupplyTask.Activate(rowHolderTfm, true);
			rowHolderFulfilSupplyTask.onConfirm += VictoryRowUIOnonConfirm;
			break;
		case ScenarioVictoryID.Resource_Storage:
			EditVictoryResourceStorageConditionRowUI rowHolderResourceStorage = ResourceSingleton<AssetPoolManager>.Instance.Get<EditVictoryResourceStorageConditionRowUI>();
			rowHolderResourceStorage.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos, param.scenarioVictoryConditionInfo as ScenarioVictoryResourceStorageInfo);
			rowHolderResourceStorage.Activate(rowHolderTfm, true);
			rowHolderResourceStorage.onConfirm += VictoryRowUIOnonConfirm;
			break;
		}
	}

	/// <summary>
	/// Saves the user data before leaving so the confirmed edit is kept; the info argument is not
	/// read.
	/// </summary>
	void VictoryRowUIOnonConfirm(ScenarioVictoryConditionInfo info) {
		ProjectRomeUser.me.Save();
		DoBack();
	}

	public override void FinaliseDestroy() {
		// Rows go back to the pool before the base teardown.
		ClearRows();
		base.FinaliseDestroy();
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters) {
		param = (EditVictoryConditionWindowParams)parameters;
		DrawRows();
		return base.ProcessOpen(parameters);
	}

	protected override void OnRightClick() {
		DoBack();
	}

	void DoBack() {
		// Outside the scenario editor, leaving means opening ManageVictoryConditionsWindow with
		// the values held in the params.
		if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR) {
			CloseSelf();
		} else {
			WindowManager.instance.OpenWindow<ManageVictoryConditionsWindow>(new ManageVictoryConditionsWindowParams() { timeLimitInMonths = param.timeLimitInMonths, victoryConditionGroups = param.victoryConditionGroups, timeLimitVictoryConditionGroups = param.timeLimitVictoryConditionGroups });
		}
	}

	public void ClickClose() {
		DoBack();
	}
}
