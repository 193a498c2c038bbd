/*
 * Runs a crop field through a seed, grow and harvest cycle, worked by an assigned unit and paced
 * by timestamp actions. A startGrowthTimestamp of -1 means the field needs seeding. StartSeeding
 * sets the timestamps to 0, CompleteSeeding schedules STRUCTURE_START_GROWTH, StartGrowth records
 * the growth window, and CompleteHarvest resets everything to -1. Harvesting queues tiles and
 * removes one per PLANTABLE_FIELD_HARVEST_TILE action. GetFarmingFieldTiles can build a
 * back-and-forth tile order for that queue.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class PlantableField : Structure {
    public int startGrowthTimestamp = -1; // Used for animation
    public int completeGrowthTimestamp = -1; // Used for animation

    public int expirationTimestamp = -1;

    /// <summary>
    /// Bounds of the base offsets. CalculateSize recomputes them on creation and on load, because
    /// they are not saved.
    /// </summary>
    int minX;
    int maxX;
    int minY;
    int maxY;

    public int width {
        get; private set;
    }

    public int height {
        get; private set;
    }

    public int plantTypeIndex = 0;
    
    public Unit assignedUnit {
        get; private set;
    }
    /// <summary>
    /// Unit uid from Deserialise, resolved in OnPostDeserialise; -1 means no unit.
    /// </summary>
    int ppAssignedUnitUId = -1;

    private List<FloorTileLayer> queuedHarvestLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Queued tiles as saved references, turned back into layers in OnPostDeserialise.
    /// </summary>
    private List<FloorTileLayerRef> ppQueuedHarvestLayerRefs = new List<FloorTileLayerRef>();

    private bool zzz_hasExpired = false;

    public override void OnCreation(Player owner, Building parentBuilding, FloorTileLayer layer, FloorIntVector2 rotation) {
        UnityEngine.Debug.Log("PlantableField.OnCreation()");

        base.OnCreation(owner, parentBuilding, layer, rotation);

        // Timestamp data must exist before seeding or growth can schedule actions.
        CreateTimestampData();

        this.CalculateSize();
        // With shouldMatchFieldId true, only tiles of this same field connect to each other.
        RefreshNeighbours(true, true);
    }

    public override void OnPostDeserialise() {
        base.OnPostDeserialise();

        // Only a growth that has started, with both timestamps positive, needs its animation
        // flagged again; 0 means seeded but not yet growing.
        if(startGrowthTimestamp > 0 && completeGrowthTimestamp > 0) {
            SetDirty(EntityDirtyType.ANIMATION);
        }

        foreach(FloorTileLayerRef layerRef in ppQueuedHarvestLayerRefs) {
            queuedHarvestLayers.Add(layerRef.GetLayer());
        }

        if(ppAssignedUnitUId > -1) {
            assignedUnit = Game.instance.GetEntityByUId<Unit>(ppAssignedUnitUId);
        }

        // Size is not saved, so it is rebuilt here before the neighbour refresh, like in
        // OnCreation.
        CalculateSize();
        RefreshNeighbours(true, true);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // A unit still working here is stopped and the building's processing is cancelled, the
        // same as in StartDestruction.
        if(assignedUnit != null) {
            assignedUnit.CancelProduction();

            if(parentBuilding != null) {
                parentBuilding.productionData.OnCancelBuildingProcessing();
            }
        }
    }

    private void CalculateSize() {
        // Bounds start at 0, so offset (0,0) always lies inside the box. Example: offsets with x
        // in 0..2 and y in -1..0 give minX 0, maxX 2, minY -1, maxY 0, so width is 3 and height is
        // 2.
        minX = 0;
        maxX = 0;
        minY = 0;
        maxY = 0;

        foreach(BuildingBaseOffset offset in GetInfo<PlantableFieldInfo>().baseOffsets) {
            if(offset.coord.x < minX) {
                minX = offset.coord.x;
            }
            if(offset.coord.x > maxX) {
                maxX = offset.coord.x;
            }
            if(offset.coord.y < minY) {
                minY = offset.coord.y;
            }
            if(offset.coord.y > maxY) {
                maxY = offset.coord.y;
            }
        }

        width = maxX - minX + 1;
        height = maxY - minY + 1;
    }

    /// <summary>
    /// Cancels any worker, runs OnLose to drop the building link and the owner, then starts the
    /// timed destruction.
    /// </summary>
    public override void StartDestruction(Player destroyer = null) {
        if(assignedUnit != null) {
            assignedUnit.CancelProduction();

            if(parentBuilding != null) {
                parentBuilding.productionData.OnCancelBuildingProcessing();
            }
        }

        this.OnLose();
        this.OnDestructionStart();
    }

    public override bool ShouldDestroyOnLose() {
        return false;
    }

    public Unit.SubState GetUnitProcessSubState() {
        if(DoesNeedSeeding() == true) {
            return Unit.SubState.WORKER_PROCESSING_FARM_SEEDING;
        } else {
            return Unit.SubState.WORKER_PROCESSING_FARM_HARVESTING;
        }
    }

    public void OnStartWorkerProcessing(Unit unit, List<FloorTileLayer> layers) {
        // Substates other than farm seeding and farm harvesting are ignored.
        switch(unit.subState) {
            case Unit.SubState.WORKER_PROCESSING_FARM_SEEDING:
                StartSeeding();
                break;
            case Unit.SubState.WORKER_PROCESSING_FARM_HARVESTING:
                StartHarvesting(layers);
                break;
        }
    }

    public override bool ProcessAction(int action) {
        // The base handles destruction completion and returns true for it. This field's own
        // actions run only when the base returns false, and the method still returns that false.
        bool ret = base.ProcessAction(action);
        if(ret == false) {
            switch((TimestampAction)action) {
                case TimestampAction.STRUCTURE_START_GROWTH:
                StartGrowth();
                break;
                case TimestampAction.STRUCTURE_COMPLETE_GROWTH:
                CompleteGrowth();
                break;
                case TimestampAction.PLANTABLE_FIELD_HARVEST_TILE:
                HarvestTile();
                break;
            }
        }
        return ret;
    }

    public void GetFarmingFieldTiles(FloorTileLayer startLayer, ref List<FloorTileLayer> resultTiles) {
        // Appends the field's tiles to resultTiles row by row, switching direction on each row,
        // starting from the corner where startLayer sits. Missing offsets are skipped, a
        // startLayer on no corner adds nothing, and the list is not cleared first.
        FloorTileLayer tile;

        // From offset (0,0), rows run from minY to maxY, the first left to right. Example with x
        // 0..2 and y 0..1: (0,0),(1,0),(2,0),(2,1),(1,1),(0,1).
        if(startLayer == occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, 0))) {
            int mode = 1;
            for(int i = minY; i <= maxY; i++) {
                if(mode == 1) {
                    for(int j = minX; j <= maxX; j++) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                } else {
                    for(int j = maxX; j >= minX; j--) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                }
                // Switch direction for the next row.
                mode = (mode == 1 ? -1 : 1); 
            }
        } else if(startLayer == occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(0, height))) {
            int mode = 1;
            for(int i = height; i >= 0; i--) {
                if(mode == 1) {
                    for(int j = 0; j <= width; j++) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                } else {
                    for(int j = width; j >= 0; j--) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                }
                mode = (mode == 1 ? -1 : 1);
            }
        } else if(startLayer == occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(width, 0))) {
            int mode = -1;
            for(int i = 0; i <= height; i++) {
                if(mode == 1) {
                    for(int j = 0; j <= width; j++) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                } else {
                    for(int j = width; j >= 0; j--) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                }
                mode = (mode == 1 ? -1 : 1);
            }
        } else if(startLayer == occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(width, height))) {
            int mode = -1;
            for(int i = height; i >= 0; i--) {
                if(mode == 1) {
                    for(int j = 0; j <= width; j++) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                } else {
                    for(int j = width; j >= 0; j--) {
                        tile = occupierData.GetAdditionalLayerByOffset(new FloorIntVector2(j, i));
                        if(tile != null) {
                            resultTiles.Add(tile);
                        }
                    }
                }
                mode = (mode == 1 ? -1 : 1);
            }
        }
    }

    public void StartGrowth() {
        // completeGrowthTimestamp takes the value that MarkNextTimestamp returns, and GetGrowth
        // and IsFullyGrown compare it against gameTick.
        this.startGrowthTimestamp = Game.instance.gameTick;
        this.completeGrowthTimestamp = this.timestampData.MarkNextTimestamp(TimestampAction.STRUCTURE_COMPLETE_GROWTH, this.GetInfo<PlantableFieldInfo>().growthTime);
        this.SetDirty(EntityDirtyType.ANIMATION);
    }

    void CompleteGrowth() {
        // Asks the parent building to look for idle worker units once growth is done.
        parentBuilding.CheckForIdleWorkerUnits();
        ClearDirty();
    }

    public bool DoesNeedSeeding() {
        // -1 marks an unseeded field; 0 (seeding started) and positive ticks both count as seeded.
        return startGrowthTimestamp < 0;
    }

    void StartSeeding() {
        // 0 marks the field as being seeded, so DoesNeedSeeding turns false while GetGrowth and
        // GetStatus still treat it as not growing.
        this.startGrowthTimestamp = 0;
        this.completeGrowthTimestamp = 0;
        this.expirationTimestamp = 0;
        this.AddEvent(EntityEvent.Type.StateChange);
    }

    public void CompleteSeeding() {
        // Growth starts seedTime later through STRUCTURE_START_GROWTH, and the unit is freed now.
        this.timestampData.MarkNextTimestamp(TimestampAction.STRUCTURE_START_GROWTH, this.GetInfo<PlantableFieldInfo>().seedTime);

        UnassignUnit();
    }

    void StartHarvesting(List<FloorTileLayer> layers) {
        // Removing a pending growth completion keeps CompleteGrowth from running during the
        // harvest. The layers are copied into the queue, so later changes to the caller's list
        // don't affect it.
        this.timestampData.RemoveNextTimestamp(TimestampAction.STRUCTURE_COMPLETE_GROWTH);
        this.queuedHarvestLayers.Clear();
        foreach(FloorTileLayer layer in layers) {
            this.queuedHarvestLayers.Add(layer);
        }

        this.timestampData.MarkNextTimestamp(TimestampAction.PLANTABLE_FIELD_HARVEST_TILE, this.GetInfo<PlantableFieldInfo>().harvestTileTime);
    }

    void HarvestTile() {
        // A harvest action that arrives with an empty queue does nothing.
        if(queuedHarvestLayers.Count == 0) {
            return;
        }
        FloorTileLayer layer = queuedHarvestLayers[0];
        queuedHarvestLayers.RemoveAt(0);
        this.AddVegetableFieldHarvestTileEvent(layer.coord);
        
        // The last queued tile ends the chain here.
        if(queuedHarvestLayers.Count == 0) {
            return;
        }

        this.timestampData.MarkNextTimestamp(TimestampAction.PLANTABLE_FIELD_HARVEST_TILE, this.GetInfo<PlantableFieldInfo>().harvestTileTime);
    }

    public bool CompleteHarvest() {
        // A field that is being destroyed, or already is, is not reset, and false is returned.
        if(state == State.UNDER_DESTRUCTION_1 || state == State.DESTRUCTION_COMPLETE) {
            return false;
        }

        // -1 puts the field back into needing seeding.
        this.startGrowthTimestamp = -1;
        this.completeGrowthTimestamp = -1;
        this.expirationTimestamp = -1;
        this.AddEvent(EntityEvent.Type.StateChange);

        UnassignUnit();

        return true;
    }

    public float GetGrowth() {
        // Example: start 100, complete 300, gameTick 200 gives (200-100)/200 = 0.5. A start of 0
        // or -1 gives 0.
        if(startGrowthTimestamp > 0) {
            if(Game.instance.gameTick < completeGrowthTimestamp) {
                return (Game.instance.gameTick - startGrowthTimestamp) / (float)(completeGrowthTimestamp - startGrowthTimestamp);
            } else {
                return 1f;
            }
        }

        return 0f;
    }

    public bool IsFullyGrown() {
        // Only completeGrowthTimestamp is checked, so a field counts as grown once gameTick
        // reaches it.
        if(completeGrowthTimestamp > 0) {
            return Game.instance.gameTick >= completeGrowthTimestamp;
        }

        return false;
    }

    public override string GetStatus() {
        // Growth shows as a truncated whole percent, so 0.876 shows as 87. A field that is not
        // growing shows an empty status.
        if(completeGrowthTimestamp > 0) {
            return string.Format(LocalizationManager.GetTranslation("FloraGrowthProgress"), (int)(GetGrowth() * 100));
        }

        return "";
    }

    public void AssignUnit(Unit unit) {
        assignedUnit = unit;
    }

    public void UnassignUnit() {
        assignedUnit = null;
    }

    public override int Serialise(byte[] buffer, int offset) {
        // Order must match Deserialise. queuedHarvestLayers is written as layers here and read
        // back as FloorTileLayerRef entries.
        offset = DataEncoder.Encode(startGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Encode(completeGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Encode(expirationTimestamp, buffer, offset);
        offset = DataEncoder.Encode(zzz_hasExpired, buffer, offset);
        offset = DataEncoder.Encode((assignedUnit != null ? assignedUnit.uid : -1), buffer, offset);


        offset = DataEncoder.Encode(queuedHarvestLayers, buffer, offset);

        offset = DataEncoder.Encode(plantTypeIndex, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        UnityEngine.Debug.LogFormat("PlantableField.Deserialise()");

        offset = DataEncoder.Decode(out startGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Decode(out completeGrowthTimestamp, buffer, offset);
        offset = DataEncoder.Decode(out expirationTimestamp, buffer, offset);
        offset = DataEncoder.Decode(out zzz_hasExpired, buffer, offset);
        offset = DataEncoder.Decode(out ppAssignedUnitUId, buffer, offset);

        // Bundle version gates the fields: the harvest queue is read from 491 on, and
        // plantTypeIndex from 1035 on.
        if(Game.instance.currentBundleVersion >= 491) {
            offset = DataEncoder.Decode(out ppQueuedHarvestLayerRefs, buffer, offset);
        }

        // Vegetable_Field data from bundle versions 700 to 1034 holds an extra int, which is read
        // only to move the offset past it.
        if(typeId == StructureID.Vegetable_Field && Game.instance.currentBundleVersion >= 700 && Game.instance.currentBundleVersion < 1035) {
            int i;
            offset = DataEncoder.Decode(out i, buffer, offset);

        }
        if(Game.instance.currentBundleVersion >= 1035) {
            offset = DataEncoder.Decode(out plantTypeIndex, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }


}
