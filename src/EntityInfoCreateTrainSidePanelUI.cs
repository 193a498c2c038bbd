/*
 * A draggable side panel listing the train types that fit one platform of a train station. Open
 * stores the station and platform index and draws one pooled row per fitting type. Clicking a row
 * records a create-train command and closes the panel. Close returns all rows to the pool, so each
 * row's research handler is released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class EntityInfoCreateTrainSidePanelUI : DraggablePanel {
    public Transform rowHolder;

    List<EntityInfoCreateTrainSidePanelRowUI> boatRows = new List<EntityInfoCreateTrainSidePanelRowUI>();
    List<TrainID> sortedTrainTypes = new List<TrainID>();
    Building trainStation;
    /// <summary>
    /// Chooses which platform the length filter and the recorded command refer to.
    /// </summary>
    int platformIndex;

    public void Open(Building trainStation, int platformIndex) {
        this.trainStation = trainStation;
        this.platformIndex = platformIndex;

        DrawTrains();
        Refresh();

        gameObject.SetActive(true);
    }

    public override void Close() {
        ClearRows();
        trainStation = null;

        gameObject.SetActive(false);
    }

    void ClearRows() {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityInfoCreateTrainSidePanelRowUI>();
        boatRows.Clear();
    }

    void DrawTrains() {
        ClearRows();

        sortedTrainTypes.Clear();
        BuildingTrainStationPlatform platform = trainStation.trainStationData.GetPlatform(platformIndex);
        foreach (var info in Game.instance.codex.GetTrains()) {
            // A train needs its hopper count plus 2 platform structures; for example, 3 hoppers
            // need at least 5.
            if (info.amountOfHoppers + 2 > platform.platformStructures.Count) {
                continue;
            }

            sortedTrainTypes.Add(info.typeId);
        }

        foreach (var trainTypeId in sortedTrainTypes) {
            EntityInfoCreateTrainSidePanelRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityInfoCreateTrainSidePanelRowUI>();
            rowUI.Init(this, trainStation, trainTypeId);
            rowUI.Activate(rowHolder, true);
            boatRows.Add(rowUI);
        }
    }

    void Refresh() {
        int i = boatRows.Count;
        // Refreshes rows back to front; each row re-checks whether the local player can build its
        // type.
        while (i-- > 0) {
            boatRows[i].Refresh();
        }
    }

    void Confirm(TrainID trainTypeId) {
        // The command is recorded for the station's owner, not for Player.me.
        Game.instance.RecordUserCommand(new CreateTrainUserCommand(trainStation, platformIndex, trainTypeId), trainStation.ownerData.owner);
        Close();
    }

    public void OnRowClicked(EntityInfoCreateTrainSidePanelRowUI rowUI) {
        Confirm(rowUI.trainTypeId);
    }

    public void ClickClose() {
        Close();
    }
}
