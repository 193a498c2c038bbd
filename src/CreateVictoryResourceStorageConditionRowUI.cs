/*
 * Pooled "create" row for the resource-storage victory condition. Init stores the scenario's
 * condition list and turns the add button on. Unlike the other create rows, it does not check for
 * an existing condition of this type. GenVictoryCondition produces a new, empty resource-storage
 * info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreateVictoryResourceStorageConditionRowUI : CreateVictoryConditionRowUI {

    public event Action<ScenarioVictoryConditionInfo> onSelect = null;

    private List<ScenarioVictoryConditionInfo> victoryConditionInfos;

    public void Init(List<ScenarioVictoryConditionInfo> victoryConditionInfos) {
        this.victoryConditionInfos = victoryConditionInfos;

        RefreshActive();
    }

    public override void Deactivate() {
        // Subscribers are dropped before the row returns to the pool, so a reused row starts with
        // no handlers.
        onSelect = null;
        base.Deactivate();
    }

    //================================
    // Internal
    //================================

    private void RefreshActive() {
        SetAddActive(true);
    }

    protected override void GenVictoryCondition() {
        scenarioVictoryConditionInfo = new ScenarioVictoryResourceStorageInfo();
    }
}
