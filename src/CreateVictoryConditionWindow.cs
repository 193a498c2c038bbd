/*
 * Builds the list of victory-condition types that can be added to the group being edited on the
 * user profile, then moves to the next window once one is picked. ProcessOpen stores the params
 * and DrawRows fills rowHolderTfm with pooled row widgets: two rows when the params mark a time
 * limit, six otherwise. Each row is handed the group's condition list and reports a choice through
 * onAdd, which appends the condition, saves the profile and either goes back or opens the editor
 * for the new condition. ClearRows resets the row pools before each draw and again on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using UnityEngine;

public class CreateVictoryConditionWindow : ProjectRomeWindow
{
	public Transform rowHolderTfm;

	private CreateVictoryConditionWindowParams param;

	/// <summary>
	/// Resets the pool for each of the eight row types DrawRows can create, so a draw starts from
	/// the pool and teardown releases whichever set was shown.
	/// </summary>
	private void ClearRows()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryMostCashMoneyConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryMostVictoryPointsConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryDominationConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryConstructBuildingConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryCashMoneyBalanceConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryFulfilSupplyTaskConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryResourceStorageConditionRowUI>();
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<CreateVictoryRecoverCrashedColonyShipsConditionRowUI>();
	}

	private void DrawRows()
	{
		ClearRows();
		// A time-limit group is offered only the Most Cash Money and Most Victory Points rows; the
		// early return keeps the other six rows out of the list.
		if (param.isTimeLimit)
		{
			CreateVictoryMostCashMoneyConditionRowUI createVictoryMostCashMoneyConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryMostCashMoneyConditionRowUI>();
			// Every row is handed the same list object from the group currently being edited.
			createVictoryMostCashMoneyConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
			createVictoryMostCashMoneyConditionRowUI.Activate(rowHolderTfm);
			// Every row type sends its choice to the same handler, VictoryRowUIOnonAdd.
			createVictoryMostCashMoneyConditionRowUI.onAdd += VictoryRowUIOnonAdd;
			CreateVictoryMostVictoryPointsConditionRowUI createVictoryMostVictoryPointsConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryMostVictoryPointsConditionRowUI>();
			createVictoryMostVictoryPointsConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
			createVictoryMostVictoryPointsConditionRowUI.Activate(rowHolderTfm);
			createVictoryMostVictoryPointsConditionRowUI.onAdd += VictoryRowUIOnonAdd;
			return;
		}
		CreateVictoryDominationConditionRowUI createVictoryDominationConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryDominationConditionRowUI>();
		createVictoryDominationConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
		createVictoryDominationConditionRowUI.Activate(rowHolderTfm);
		createVictoryDominationConditionRowUI.onAdd += VictoryRowUIOnonAdd;
		CreateVictoryConstructBuildingConditionRowUI createVictoryConstructBuildingConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryConstructBuildingConditionRowUI>();
		// Only the construct-building row takes a preset; when param is null or has no preset, a
		// new default ScenarioVictoryConstructBuildingsInfo is passed instead.
		createVictoryConstructBuildingConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos, param?.presetConstructBuildingsInfo ?? new ScenarioVictoryConstructBuildingsInfo());
		createVictoryConstructBuildingConditionRowUI.Activate(rowHolderTfm);
		createVictoryConstructBuildingConditionRowUI.onAdd += VictoryRowUIOnonAdd;
		CreateVictoryCashMoneyBalanceConditionRowUI createVictoryCashMoneyBalanceConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryCashMoneyBalanceConditionRowUI>();
		createVictoryCashMoneyBalanceConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
		createVictoryCashMoneyBalanceConditionRowUI.Activate(rowHolderTfm);
		createVictoryCashMoneyBalanceConditionRowUI.onAdd += VictoryRowUIOnonAdd;
		CreateVictoryFulfilSupplyTaskConditionRowUI createVictoryFulfilSupplyTaskConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryFulfilSupplyTaskConditionRowUI>();
		createVictoryFulfilSupplyTaskConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
		createVictoryFulfilSupplyTaskConditionRowUI.Activate(rowHolderTfm);
		createVictoryFulfilSupplyTaskConditionRowUI.onAdd += VictoryRowUIOnonAdd;
		CreateVictoryResourceStorageConditionRowUI createVictoryResourceStorageConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryResourceStorageConditionRowUI>();
		createVictoryResourceStorageConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
		createVictoryResourceStorageConditionRowUI.Activate(rowHolderTfm);
		createVictoryResourceStorageConditionRowUI.onAdd += VictoryRowUIOnonAdd;
		CreateVictoryRecoverCrashedColonyShipsConditionRowUI createVictoryRecoverCrashedColonyShipsConditionRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<CreateVictoryRecoverCrashedColonyShipsConditionRowUI>();
		createVictoryRecoverCrashedColonyShipsConditionRowUI.Init(ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos);
		createVictoryRecoverCrashedColonyShipsConditionRowUI.Activate(rowHolderTfm);
		createVictoryRecoverCrashedColonyShipsConditionRowUI.onAdd += VictoryRowUIOnonAdd;
	}

	/// <summary>
	/// Adds the chosen condition to the edited group and saves the profile before any navigation,
	/// so the addition is stored whichever window opens next.
	/// </summary>
	private void VictoryRowUIOnonAdd(ScenarioVictoryConditionInfo victoryConditionInfo)
	{
		ProjectRomeUser.me.currentEditingVictoryConditionGroup.victoryConditionInfos.Add(victoryConditionInfo);
		ProjectRomeUser.me.Save();
		// These four types are added without the editor and DoBack picks the return window; any
		// other type opens EditVictoryConditionWindow with the new condition plus the time limit
		// and both group lists from this window's params.
		if (victoryConditionInfo.typeId == ScenarioVictoryID.None || victoryConditionInfo.typeId == ScenarioVictoryID.Recover_Crashed_Colony_Ship || victoryConditionInfo.typeId == ScenarioVictoryID.Most_Cash_Money || victoryConditionInfo.typeId == ScenarioVictoryID.Most_Victory_Points)
		{
			DoBack();
		}
		else
		{
			WindowManager.instance.OpenWindow<EditVictoryConditionWindow>(new EditVictoryConditionWindowParams
			{
				scenarioVictoryConditionInfo = victoryConditionInfo,
				timeLimitInMonths = param.timeLimitInMonths,
				victoryConditionGroups = param.victoryConditionGroups,
				timeLimitVictoryConditionGroups = param.timeLimitVictoryConditionGroups
			});
		}
	}

	/// <summary>
	/// Pooled rows are released before the base teardown runs.
	/// </summary>
	public override void FinaliseDestroy()
	{
		ClearRows();
		base.FinaliseDestroy();
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		// This is an explicit cast, so any params type other than
		// CreateVictoryConditionWindowParams throws here; DrawRows, the add handler and DoBack all
		// read from param.
		param = (CreateVictoryConditionWindowParams)parameters;
		DrawRows();
		return base.ProcessOpen(parameters);
	}

	protected override void OnRightClick()
	{
		DoBack();
	}

	/// <summary>
	/// In the scenario editor the window just closes; in any other mode it opens
	/// ManageVictoryConditionsWindow, passing back the time limit and both group lists so that
	/// window shows the same state.
	/// </summary>
	private void DoBack()
	{
		if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
		{
			CloseSelf();
		}
		else
		{
			WindowManager.instance.OpenWindow<ManageVictoryConditionsWindow>(new ManageVictoryConditionsWindowParams
			{
				timeLimitInMonths = param.timeLimitInMonths,
				victoryConditionGroups = param.victoryConditionGroups,
				timeLimitVictoryConditionGroups = param.timeLimitVictoryConditionGroups
			});
		}
	}

	public void ClickClose()
	{
		DoBack();
	}
}
