/*
 * Lets the map editor edit the current scenario's victory conditions and its time limit, all
 * stored on the scenario data. Activate first moves any conditions still held under NORMAL
 * difficulty in the per-difficulty dictionary into a single group. It then draws pooled group rows
 * and subscribes to the window manager's all-windows-closed event. Draw reads
 * timeLimitVictoryConditionGroups when the time limit is above zero and victoryConditionGroups
 * otherwise, and every path that changes the time limit, the groups or the conditions rebuilds the
 * rows with Draw. Close returns the pooled rows and removes the subscription that Activate added.
 */
using System.Collections.Generic;
using MiroRix.UI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorVictoryConditionsPanelUI : BaseMonoBehaviour 
{
    public GameObject timeLimitGrp;
    public Button timeLimitIncBtn;
    public Button timeLimitDecBtn;
    public TextMeshProUGUI timeLimitTxt;
    
    public Transform rowHolder;
    public GameObject emptyGrp;
    public GameObject addNewGrp;
    public GameObject limitReachedGrp;

    /// <summary>
    /// Condition types offered in the type picker when the time limit is zero, meaning no limit.
    /// </summary>
    private List<ScenarioVictoryID> defaultAvailableVictoryTypeIds = new()
    {
        ScenarioVictoryID.Domination,
        ScenarioVictoryID.Construct_Building,
        ScenarioVictoryID.Cash_Money_Balance,
        ScenarioVictoryID.Recover_Crashed_Colony_Ship,
        ScenarioVictoryID.Fulfil_Supply_Task,
        ScenarioVictoryID.Resource_Storage,
    };

    /// <summary>
    /// Condition types offered in the type picker when the time limit is above zero.
    /// </summary>
    private List<ScenarioVictoryID> timeLimitAvailableVictoryTypeIds = new()
    {
        ScenarioVictoryID.Most_Cash_Money,
        ScenarioVictoryID.Most_Victory_Points,
    };
    
    /// <summary>
    /// Cleared in ClearRows together with a pool reset of all condition rows of this type.
    /// </summary>
    private List<MapEditorVictoryConditionsPanelRowUI> rows = new List<MapEditorVictoryConditionsPanelRowUI>();
    private Dictionary<VictoryMedalType, int> medalBoundaryTicksDict;
    /// <summary>
    /// Separator and group rows are kept here so ClearRows can hand each instance back to the pool
    /// one by one.
    /// </summary>
    private List<HostMultiplayerVictoryConditionGroupSepRowUI> victoryConditionGroupSepRows = new();
    private List<HostMultiplayerVictoryConditionGroupRowUI> victoryConditionGroupRows = new();

    private int defaultVictoryConditionLimit = 3;
    private int timeLimitVictoryConditionLimit = 1;

    public void Activate()
    {
        // Conditions found under NORMAL replace whatever groups already exist, becoming the only
        // group. The dictionary is then cleared, so a later Activate finds nothing to move and
        // leaves the groups as they are.
        if (Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionsDict.TryGetValue(ScenarioDifficulty.NORMAL, out var victoryConditionInfos))
        {
            Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Clear();
            Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
            foreach (var victoryConditionInfo in victoryConditionInfos)
            {
                Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups[0].victoryConditionInfos.Add(victoryConditionInfo);
            }
            Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionsDict.Clear();
        }

        Draw();
        
        // Removing the handler before adding it keeps repeated Activate calls from stacking
        // handlers, which would make one window close trigger several redraws.
        WindowManager.instance.OnAllWindowsClosed -= InstanceOnOnAllWindowsClosed;
        WindowManager.instance.OnAllWindowsClosed += InstanceOnOnAllWindowsClosed;

        // Without this the label would keep showing a stale value from an earlier scenario.
        RefreshTimeLimit();
        
        gameObject.SetActive(true);
    }

    private void InstanceOnOnAllWindowsClosed()
    {
        Draw();
    }

    /// <summary>
    /// The result is clamped at zero: decrementing from 0 gives -1, which is reset to 0, so the
    /// limit stays "Off". Draw runs afterwards because crossing zero switches which group list is
    /// displayed.
    /// </summary>
    private void ChangeTimeLimit(int change)
    {
        Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths += change;
        if (Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths < 0)
        {
            Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths = 0;
        }
        RefreshTimeLimit();
        Draw();
    }
    
    /// <summary>
    /// A value of zero or less shows the localized "Off" text. Otherwise months are converted to
    /// game ticks before formatting, so 3 months becomes 3 * monthTicks.
    /// </summary>
    private void RefreshTimeLimit()
    {
        var timeLimitInMonths = Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths;
        if (timeLimitInMonths <= 0)
        {
            timeLimitTxt.text = LocalizationManager.GetTranslation("Off");
            return;
        }
        var timeLimitInTicks = NumberExtensions.monthTicks * timeLimitInMonths;
        timeLimitTxt.text = timeLimitInTicks.FormatGameTime();
    }
    
    private void RefreshLimit()
    {
        addNewGrp.SetActive(false);
        limitReachedGrp.SetActive(false);
    }

    /// <summary>
    /// Condition rows go back to the pool in one call for the whole type. Separator and group rows
    /// are reset individually from the tracked lists, walking from the end to the start, and the
    /// lists are then emptied.
    /// </summary>
    private void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorVictoryConditionsPanelRowUI>();
        rows.Clear();

        var count = victoryConditionGroupSepRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<HostMultiplayerVictoryConditionGroupSepRowUI>(victoryConditionGroupSepRows[count]);
        }
        victoryConditionGroupSepRows.Clear();

        count = victoryConditionGroupRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<HostMultiplayerVictoryConditionGroupRowUI>(victoryConditionGroupRows[count]);
        }
        victoryConditionGroupRows.Clear();
    }

    /// <summary>
    /// Rebuilds the panel from scratch on every call, so rows always reflect the current scenario
    /// data.
    /// </summary>
    private void Draw()
    {
        ClearRows();

        List<ScenarioVictoryConditionGroup> victoryConditionGroups = Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0
            ? Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups
            : Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups;

        // An empty list gets an empty group added to the scenario data itself, so drawing also
        // changes the data.
        if (victoryConditionGroups.Count == 0)
        {
            victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
        }
        
        int index = 0;
        foreach (var victoryConditionGroup in victoryConditionGroups)
        {
            // A separator goes between consecutive groups but not before the first one, so 3
            // groups produce 2 separators.
            if (index > 0)
            {
                var victoryConditionGroupSepRow = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                victoryConditionGroupSepRow.Activate(rowHolder, true);
                victoryConditionGroupSepRows.Add(victoryConditionGroupSepRow);
            }
            var victoryConditionGroupRow = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
            // The row receives the total group count, the whole list and its own group, plus
            // whether time-limit mode is active.
            victoryConditionGroupRow.Init(victoryConditionGroups.Count, victoryConditionGroups, victoryConditionGroup, Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0, true, false);
            victoryConditionGroupRow.Activate(rowHolder, true);
            victoryConditionGroupRow.onRemove += RowUIOnonRemove;
            victoryConditionGroupRow.onChange += RowUIOnonChange;
            victoryConditionGroupRows.Add(victoryConditionGroupRow);
            
            index++;
        }
        
        // The list was padded to at least one group above, so index is at least 1 at this point.
        emptyGrp.SetActive(index == 0);

        RefreshLimit();
    }

    private void RowUIOnonChange()
    {
        Draw();
    }

    /// <summary>
    /// The group is removed from the list that matches the current time-limit mode, which is the
    /// same list Draw displayed the row from.
    /// </summary>
    private void RowUIOnonRemove(HostMultiplayerVictoryConditionGroupRowUI obj)
    {
        var victoryConditionGroups = Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0
            ? Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups
            : Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups;
        
        victoryConditionGroups.Remove(obj.victoryConditionGroup);
        Draw();
    }

    /// <summary>
    /// In time-limit mode the condition is taken out of the first time-limit group. Otherwise
    /// removal goes through the scenario data for NORMAL difficulty.
    /// </summary>
    private void PlayerRow_onRemove(ScenarioVictoryConditionInfo victoryCond)
    {
        if (Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0)
        {
            Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups[0].victoryConditionInfos.Remove(victoryCond);
        }
        else
        {
            Game.instance.editorCurrentScenarioGame.scenarioData.RemoveVictoryCondition(ScenarioDifficulty.NORMAL, victoryCond);
        }
        Draw();
    }

    /// <summary>
    /// Mirrors Activate: it returns the pooled rows and unsubscribes so a hidden panel no longer
    /// redraws when windows close.
    /// </summary>
    public void Close()
    {
        ClearRows();

        WindowManager.instance.OnAllWindowsClosed -= InstanceOnOnAllWindowsClosed;
        
        gameObject.SetActive(false);
    }
    
    public void ClickIncreaseTimeLimit()
    {
        ChangeTimeLimit(1);
    }

    public void ClickDecreaseTimeLimit()
    {
        ChangeTimeLimit(-1);
    }

    public void ClickClose()
    {
    }

    /// <summary>
    /// A group is added only when the list for the current mode is empty, so this creates at most
    /// the first group.
    /// </summary>
    public void ClickAddGroup()
    {
        if (Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0)
        {
            if (Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups.Count == 0)
            {
                Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
            }
        }
        else
        {
            if (Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Count == 0)
            {
                Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
            }
        }
        Draw();
    }

    public void ClickAddCondition()
    {
        // The picker receives the existing NORMAL-difficulty conditions and the type list for the
        // current mode. Its confirm callback builds the chosen condition and appends it to the
        // first group of the active list.
        WindowManager.instance.OpenWindow<SelectVictoryConditionTypeWindow>(
            new SelectVictoryConditionTypeWindow.SelectVictoryConditionTypeWindowParam()
            {
                existingVictoryConditionInfos = Game.instance.editorCurrentScenarioGame.scenarioData.GetVictoryConditions(ScenarioDifficulty.NORMAL),
                availableVictoryIds = Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0 
                    ? timeLimitAvailableVictoryTypeIds 
                    : defaultAvailableVictoryTypeIds,
                confirmFunc = (victoryConditionId) =>
                {
                    // The condition instance is created from the chosen enum's byte value through
                    // the serialisation factory.
                    var victoryConditionInfo = SerialiseFactory.Create<ScenarioVictoryConditionInfo>((byte)victoryConditionId);
                    
                    if(Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths > 0)
                    {
                        if (Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups.Count == 0)
                        {
                            Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
                        }
                        Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups[0].victoryConditionInfos.Add(victoryConditionInfo);
                    }
                    else
                    {
                        // When there is no time limit, a new supply-task condition starts with one
                        // stack of 100 gold.
                        if (victoryConditionInfo is ScenarioVictoryFulfilSupplyTaskInfo victoryFulfilSupplyTaskInfo)
                        {
                            victoryFulfilSupplyTaskInfo.itemStacks.Add(new ItemStack()
                            {
                                itemTypeId = ItemID.GOLD,
                                quantity = 100
                            });
                        }
                        
                        // The first group is created when missing, so indexing [0] below has an
                        // element to use.
                        if (Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Count == 0)
                        {
                            Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
                        }
                        Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups[0].victoryConditionInfos.Add(victoryConditionInfo);
                    }
                    Draw();
                }
            });
    }

    /// <summary>
    /// The window receives the scenario's live group lists and the time limit. Once all windows
    /// close, this panel redraws through InstanceOnOnAllWindowsClosed.
    /// </summary>
    public void ClickEditVictoryConditions()
    {
        WindowManager.instance.OpenWindow<ManageVictoryConditionsWindow>(new ManageVictoryConditionsWindowParams()
        {
            timeLimitInMonths = Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitInMonths,
            victoryConditionGroups = Game.instance.editorCurrentScenarioGame.scenarioData.victoryConditionGroups,
            timeLimitVictoryConditionGroups = Game.instance.editorCurrentScenarioGame.scenarioData.timeLimitVictoryConditionGroups,
        });
    }
}
