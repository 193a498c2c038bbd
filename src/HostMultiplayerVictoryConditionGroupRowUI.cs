/*
 * Init stores this group, shows or hides the edit and compact parts, and DrawEntries rebuilds the
 * entry rows from the pool. Each entry's onRemove lands in OnRemoveEntry, which edits the group's
 * condition list in place. It then redraws and raises onChange, or raises onRemove for the whole
 * group when the list becomes empty. Deactivate returns every entry row and drops all handlers, so
 * a pooled row carries nothing over to its next use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One group of victory conditions (all must be met), with one entry row per condition. When
/// editable, a condition can be removed; removing the last condition
/// removes the group (the owner handles onRemove).
/// </summary>
public class HostMultiplayerVictoryConditionGroupRowUI : AssetPoolItem
{
    public Transform entryRowHolderTfm;
    public GameObject editGrp;
    public Button removeBtn;
    public GameObject compactGrp;

    public ScenarioVictoryConditionGroup victoryConditionGroup { get; private set; }

    public event System.Action<HostMultiplayerVictoryConditionGroupRowUI> onRemove;
    public event System.Action onChange;

    private List<ScenarioVictoryConditionGroup> victoryConditionGroups;
    private bool isTimeLimit;
    private bool isEditable;

    private List<HostMultiplayerVictoryConditionGroupRowEntryRowUI> entryRows = new List<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();

    public void Init(int groupCount, List<ScenarioVictoryConditionGroup> victoryConditionGroups, ScenarioVictoryConditionGroup victoryConditionGroup, bool isTimeLimit, bool isEditable, bool isCompact)
    {
        this.victoryConditionGroups = victoryConditionGroups;
        this.victoryConditionGroup = victoryConditionGroup;
        this.isTimeLimit = isTimeLimit;
        this.isEditable = isEditable;

        editGrp.SetActive(isEditable);
        removeBtn.gameObject.SetActive(isEditable);
        compactGrp.SetActive(isCompact);

        DrawEntries();
    }

    private void ClearEntries()
    {
        // Rows go back to the pool from last to first, and the list is cleared only after all of
        // them are returned.
        int i = entryRows.Count;
        while (i-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem<HostMultiplayerVictoryConditionGroupRowEntryRowUI>(entryRows[i]);
        }
        entryRows.Clear();
    }

    private void DrawEntries()
    {
        // DrawEntries always clears first, so redrawing never leaves duplicate rows.
        ClearEntries();

        foreach (ScenarioVictoryConditionInfo victoryConditionInfo in victoryConditionGroup.victoryConditionInfos)
        {
            HostMultiplayerVictoryConditionGroupRowEntryRowUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowEntryRowUI>();
            row.Init(victoryConditionInfo, isEditable, "");
            row.onRemove += OnRemoveEntry;
            row.Activate(entryRowHolderTfm, true);
            entryRows.Add(row);
        }
    }

    public override void Deactivate()
    {
        ClearEntries();
        onRemove = null;
        onChange = null;
        victoryConditionGroup = null;
        victoryConditionGroups = null;
        base.Deactivate();
    }

    private void OnRemoveEntry(HostMultiplayerVictoryConditionGroupRowEntryRowUI row)
    {
        // The condition is removed from the group's own list, so the change is visible to anyone
        // holding this group object.
        victoryConditionGroup.victoryConditionInfos.Remove(row.victoryConditionInfo);

        if (victoryConditionGroup.victoryConditionInfos.Count == 0)
        {
            // An empty group raises onRemove instead of onChange and is not redrawn; removing the
            // group itself is left to the owner's handler.
            ClickRemove();
            return;
        }

        DrawEntries();
        RaiseChange();
    }

    private void RaiseChange()
    {
        onChange?.Invoke();
    }

    public void ClickRemove()
    {
        onRemove?.Invoke(this);
    }
}
