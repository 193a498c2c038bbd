/*
 * Base class for building parts placed on the floor grid. OnCreation rotates the info's base
 * offsets into land layers, occupies the flagged ones, adds marsh layers where asked, and
 * registers with the parent building. Destruction has two steps: OnDestructionStart enters
 * UNDER_DESTRUCTION_1 and schedules STRUCTURE_COMPLETE_DESTRUCTION_1 after a random delay, and
 * ProcessAction turns that action into the rubble state. RefreshNeighbours works out how each tile
 * connects to matching neighbours, so the floor render can choose a shape. The parent is saved by
 * uid and resolved in OnPostDeserialise.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class Structure : Entity {
    public enum State {
        ACTIVE,
        UNDER_CONSTRUCTION,
        UNDER_DESTRUCTION_1,
        DESTROYED,
        DESTRUCTION_COMPLETE
    }
    /// <summary>
    /// Parent uid from Deserialise, resolved in OnPostDeserialise; -1 means no parent.
    /// </summary>
    private int ppParentBuildingUId = -1;
    public Structure.State state;
    /// <summary>
    /// Tick at which destruction began, or -1; set by OnDestructionStart and saved.
    /// </summary>
    private int startedDestructionTick = -1;
    /// <summary>
    /// Taken when destruction starts, from this structure's construction state or the parent's
    /// construction state at that moment.
    /// </summary>
    public bool wasUnderConstructionWhenDestroyed = false;

    /// <summary>
    /// Cached by AssignDataComponent when a temporary occupier component is added, as
    /// OnTempCreation does.
    /// </summary>
    public EntityTemporaryOccupierData tempOccupierData;

    public Building parentBuilding {
        get; private set;
    }

    public enum Category {
        Fixed_Field,
        Custom_Field,
        Misc,
        None = 0xFF
    }

    public StructureID typeId;

    /// <summary>
    /// typeId is cast to byte, so structure ids must fit in 0..255.
    /// </summary>
    public override byte byteTypeId {
        get {
            return (byte)typeId;
        }
        set {
            typeId = (StructureID)value;
        }
    }

    public virtual void OnCreation(Player owner, Building parentBuilding, FloorTileLayer mainBaseLayer, FloorIntVector2 rotation) {
        this.SetOwner(owner);
        this.SetParentBuilding(parentBuilding);

        List<FloorTileLayer> occupiedLayers = new List<FloorTileLayer>();

        StructureInfo info = GetInfo<StructureInfo>();
        int count = info.baseOffsets.Count;
        for(int i = 0; i < count; i++)
        {
            BuildingBaseOffset offset = info.baseOffsets[i];
            // Each offset is rotated by the placement rotation and added to the main tile's coord.
            // Only offsets flagged isOccupy are passed on to SetOccupier.
            FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(offset.coord, rotation);
            FloorTileLayer layer = Game.instance.floorData.GetLandLayer(mainBaseLayer.coord + rotatedOffset);

            if(offset.isOccupy == true) {
                occupiedLayers.Add(layer);
            }

            // Only MARSH creation is handled: a marsh layer is added on the same tile, one below
            // the land layer's top height.
            if(offset.layerTypeToCreate != FloorTileLayer.Type._NONE && offset.layerTypeToCreate == FloorTileLayer.Type.MARSH) {
                FloorTileLayer newLayer = layer.parentTile.AddNonSeaLayer(FloorTileLayer.Type.MARSH, layer.topHeight - 1, layer);
            }
        }

        // Occupier data is set up before the parent learns of this structure, and base.OnCreation
        // runs last.
        SetOccupier(info.occupierType, mainBaseLayer, mainBaseLayer.coord, rotation, occupiedLayers);
        
        if(parentBuilding != null) {
            parentBuilding.AddStructure(this);
        }

        base.OnCreation();
    }

    public override void OnPostDeserialise() {
        // Subclasses call RefreshNeighbours after this, and that compares parent buildings, so the
        // parent must be resolved here first.
        if(ppParentBuildingUId > -1) {
            this.parentBuilding = Game.instance.GetEntityByUId<Building>(ppParentBuildingUId);
        }

        base.OnPostDeserialise();
    }

    protected override void OnDestroy() {
        if(this.parentBuilding != null) {
            this.parentBuilding.OnStructureDestroyed(this);
        }

        base.OnDestroy();
    }

    public override void SetPreparedDestroy() {
        List<FloorIntVector2> removedBaseOffsets = new List<FloorIntVector2>();
        // Collects the coords of every additional base layer, last one first. With no occupier
        // data the list is empty, but the removal event is still sent.
        for(int i = (this.occupierData != null) ? this.occupierData.additionalBaseLayers.Count : 0; i-- > 0;) {
            removedBaseOffsets.Add(this.occupierData.additionalBaseLayers[i].coord);
        }
        AddBuildingRemovedEvent(removedBaseOffsets);

        if(occupierData != null) {
            this.occupierData.SetPreparedDestroy();
        }

        base.SetPreparedDestroy();
    }

    public void OnLose() {
        if(this.parentBuilding != null) {
            // Detaches from the parent's bookkeeping first, then drops ownership.
            this.parentBuilding.OnStructureLost(this);
        }
        
        this.ownerData.RemoveOwner();
    }

    public virtual void OnConstructionComplete() {
        AddEvent(EntityEvent.Type.BuildingConstructionCompleted);
    }

    public virtual void OnTempCreation(int presetUId = 0) {
        // A preset maps to int.MaxValue minus the preset, so 5 gives int.MaxValue - 5. Otherwise
        // the uid is UID_TEMP_BUILDING minus this type's byte id, so each type gets its own
        // temporary uid.
        if(presetUId != 0) {
            uid = (int.MaxValue - presetUId);
        } else {
            this.uid = (UID_TEMP_BUILDING - byteTypeId);
        }

        CreateDataComponent(new EntityTemporaryOccupierData());

        this.SetOwner(Player.me);
    }

    void SetState(State newState) {
        // Setting the same state again does nothing.
        if(this.state == newState) {
            return;
        }

        this.state = newState;
    }

    public virtual bool ShouldDestroyOnLose() {
        return true;
    }

    public override bool CanRemove(out ValidityResultType resultType) {
        resultType = ValidityResultType.None;

        // A refusal from the base wins and keeps the base's result type.
        if(base.CanRemove(out resultType) == false) {
            return false;
        }
        if(this.isPreparedDestruction == true) {
            resultType = ValidityResultType.CantDestroy_CommandPrepared;
            return false;
        }

        // The result type is set before the test, so it reads CantDestroy_Burning even when true
        // is returned. Removal is refused only while the state is UNDER_DESTRUCTION_1.
        resultType = ValidityResultType.CantDestroy_Burning;
        return (this.state != Structure.State.UNDER_DESTRUCTION_1);
    }

    public void OnDestructionStart() {
        // Calls made during or after destruction do nothing, so the delay is scheduled only once.
        if((this.state == Structure.State.UNDER_DESTRUCTION_1) ||
            (this.state == State.DESTRUCTION_COMPLETE)
        ) {
            return;
        }

        // This must be read before UnsetParentBuilding below clears the parent.
        this.wasUnderConstructionWhenDestroyed = (this.state == Structure.State.UNDER_CONSTRUCTION) ||
            (this.parentBuilding != null && this.parentBuilding.state == Building.State.UNDER_CONSTRUCTION);

        this.SetState(Structure.State.UNDER_DESTRUCTION_1);

        // The delay is drawn between the codex's minimum and maximum destruction times, through
        // the owner's random source keyed by uid.
        float destructionTime = ownerData.owner.GetRandomRange(Game.instance.codex.globalInfo.minBuildingDestructionTime, Game.instance.codex.globalInfo.maxBuildingDestructionTime, this.uid);

        UnsetParentBuilding();
        
        // Pending timestamps, such as a subclass's growth or harvest actions, are cleared, so only
        // the destruction completion stays scheduled.
        CreateTimestampData();
        this.timestampData.ClearNextTimestamps();
        this.timestampData.MarkNextTimestamp(TimestampAction.STRUCTURE_COMPLETE_DESTRUCTION_1, destructionTime);
        this.startedDestructionTick = Game.instance.gameTick;

        AddEvent(EntityEvent.Type.StructureStartDestruction);
    }

    private void CompleteDestruction1() {
        // The structure is renamed to the translated Rubble text and then marked
        // DESTRUCTION_COMPLETE.
        this.SetName(LocalizationManager.GetTranslation("Rubble"), false);
        this.SetState(Structure.State.DESTRUCTION_COMPLETE);

        AddEvent(EntityEvent.Type.StructureDestructionComplete);
    }

    public virtual void SetParentBuilding(Building building) {
        this.parentBuilding = building;
    }

    public virtual void UnsetParentBuilding() {
        this.parentBuilding = null;
    }

    public void RefreshNeighbours(bool shouldMatchFieldId, bool isRefreshNeighbours = true) {
        // The list comes from the ReusableData pool, is cleared before each tile and is released
        // at the end. Tiles of both the placed and the temporary occupier are covered. With
        // isRefreshNeighbours true, each matching neighbour is refreshed once with false, which
        // stops the recursion there.
        List<FloorIntVector2> fieldNeighbourCoords = ReusableData.GetFloorIntVector2List();

        if(this.occupierData != null) {
            for(int i = this.occupierData.additionalBaseLayers.Count, j = 0; j < i; j++) {
                fieldNeighbourCoords.Clear();
                FloorTileLayer layer = this.occupierData.additionalBaseLayers[j];

                ParseLayerForNeighbours(layer, ref fieldNeighbourCoords, shouldMatchFieldId, isRefreshNeighbours);
            }
        }

        if(this.tempOccupierData != null) {
            for(int i = this.tempOccupierData.additionalBaseLayers.Count, j = 0; j < i; j++) {
                fieldNeighbourCoords.Clear();
                FloorTileLayer layer = this.tempOccupierData.additionalBaseLayers[j];

                ParseLayerForNeighbours(layer, ref fieldNeighbourCoords, shouldMatchFieldId, isRefreshNeighbours);
            }
        }

        ReusableData.Release(fieldNeighbourCoords);

        AddEvent(EntityEvent.Type.StructureRefresh);
    } 

    private void ParseLayerForNeighbours(FloorTileLayer layer, ref List<FloorIntVector2> fieldNeighbourCoords, bool shouldMatchFieldId, bool isRefreshNeighbours) {
        // For each of the four directions, finds the neighbour at exactly that offset. It counts
        // the neighbour when its occupier, or else its prepared occupier, has this typeId and the
        // same parent building; with shouldMatchFieldId set, it must also be this very structure.
        List<FloorTileLayer> neighbours = layer.GetNeighbours();
        for(int i = 0; i < 4; i++) {
            FloorIntVector2 coordDir = FloorIntVector2.GetDirection(i);
    
            int neighboursCount = neighbours.Count;
            while(neighboursCount-- > 0) {
                FloorTileLayer neighbourLayer = neighbours[neighboursCount];

                FloorIntVector2 deltaCoord = neighbourLayer.coord - layer.coord;
                if(deltaCoord == coordDir) {
                    
                    if(neighbourLayer.occupier != null && neighbourLayer.occupier.Is(typeId) == true) {
                        Structure neighbourStructure = neighbourLayer.occupier as Structure;
                        if(neighbourStructure.parentBuilding == this.parentBuilding &&
                            (shouldMatchFieldId == false || neighbourLayer.occupier == this)
                            ) {
                            fieldNeighbourCoords.Add(deltaCoord);
                            if(isRefreshNeighbours == true) {
                                neighbourStructure.RefreshNeighbours(shouldMatchFieldId, false);
                            }
                        }
                    } else if(neighbourLayer.preparedOccupier != null && neighbourLayer.preparedOccupier.Is(typeId) == true) {
                        Structure preparedStructure = neighbourLayer.preparedOccupier as Structure;
                        if(preparedStructure.parentBuilding == this.parentBuilding) {
                            if(shouldMatchFieldId == false || neighbourLayer.preparedOccupier == this) {
                                fieldNeighbourCoords.Add(deltaCoord);
                                if(isRefreshNeighbours == true) {
                                    preparedStructure.RefreshNeighbours(shouldMatchFieldId, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        // One connection gives an end piece turned toward the neighbour.
        if(fieldNeighbourCoords.Count == 1) {
            FloorIntVector2 neighbour = fieldNeighbourCoords[0];
            layer.neighbourStatus = FloorTileLayer.NeighbourStatus.START;

            if(neighbour.x == 1 && neighbour.y == 0) {
                layer.neighbourRotation = FloorDirection.EAST;
            } else if(neighbour.x == -1 && neighbour.y == 0) {
                layer.neighbourRotation = FloorDirection.WEST;
            } else if(neighbour.x == 0 && neighbour.y == -1) {
                layer.neighbourRotation = FloorDirection.SOUTH;
            } else if(neighbour.x == 0 && neighbour.y == 1) {
                layer.neighbourRotation = FloorDirection.NORTH;
            }
        } else if(fieldNeighbourCoords.Count == 2) {
            // The sum of two unit offsets tells the cases apart. Opposite offsets cancel, so
            // (1,0)+(-1,0) = (0,0) gives STRAIGHT. Perpendicular offsets such as (1,0)+(0,1) =
            // (1,1) give a TURN facing WEST.
            FloorIntVector2 fullNeighbour = fieldNeighbourCoords[1].Add(fieldNeighbourCoords[0]);

            if(fullNeighbour.y == 0 || fullNeighbour.x == 0) {
                layer.neighbourStatus = FloorTileLayer.NeighbourStatus.STRAIGHT;

                // A vertical pair faces NORTH and a horizontal pair faces WEST.
                if(fieldNeighbourCoords[0].y != 0) {
                    layer.neighbourRotation = FloorDirection.NORTH;
                } else {
                    layer.neighbourRotation = FloorDirection.WEST;
                }
            } else {
                layer.neighbourStatus = FloorTileLayer.NeighbourStatus.TURN;

                if(fullNeighbour.x == 1 && fullNeighbour.y == 1) {
                    layer.neighbourRotation = FloorDirection.WEST;
                } else if(fullNeighbour.x == 1 && fullNeighbour.y == -1) {
                    layer.neighbourRotation = FloorDirection.NORTH;
                } else if(fullNeighbour.x == -1 && fullNeighbour.y == -1) {
                    layer.neighbourRotation = FloorDirection.EAST;
                } else if(fullNeighbour.x == -1 && fullNeighbour.y == 1) {
                    layer.neighbourRotation = FloorDirection.SOUTH;
                }
            }
        } else if(fieldNeighbourCoords.Count == 3) {

            // With three connections, the one direction left after removing them sets the T's
            // rotation. For example, a missing (0,-1) gives SOUTH.
            List<FloorIntVector2> neighbourBlankCoords = new List<FloorIntVector2>();
            neighbourBlankCoords.Add(new FloorIntVector2(0, 1));    // NORTH
            neighbourBlankCoords.Add(new FloorIntVector2(0, -1));   // SOUTH
            neighbourBlankCoords.Add(new FloorIntVector2(1, 0));    // EAST
            neighbourBlankCoords.Add(new FloorIntVector2(-1, 0));   // WEST

            foreach(FloorIntVector2 neighbour in fieldNeighbourCoords) {
                neighbourBlankCoords.RemoveAll((FloorIntVector2 blankCoord) => { return blankCoord == neighbour; });
            }

            FloorIntVector2 blankNeighbour = neighbourBlankCoords[0];
            layer.neighbourStatus = FloorTileLayer.NeighbourStatus.T;

            if(blankNeighbour.x == 1 && blankNeighbour.y == 0) {
                layer.neighbourRotation = FloorDirection.EAST;
            } else if(blankNeighbour.x == -1 && blankNeighbour.y == 0) {
                layer.neighbourRotation = FloorDirection.WEST;
            } else if(blankNeighbour.x == 0 && blankNeighbour.y == -1) {
                layer.neighbourRotation = FloorDirection.SOUTH;
            } else if(blankNeighbour.x == 0 && blankNeighbour.y == 1) {
                layer.neighbourRotation = FloorDirection.NORTH;
            }
        } else if(fieldNeighbourCoords.Count == 4) {
            layer.neighbourStatus = FloorTileLayer.NeighbourStatus.CROSS;
        } else {
            // Zero connections leave the tile BLANK.
            layer.neighbourStatus = FloorTileLayer.NeighbourStatus.BLANK;
        }

        // Tells the tile to redraw its floor with the new shape.
        layer.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, false);
    }

    protected override void AssignDataComponent(EntityDataComponent dataComp) {
        base.AssignDataComponent(dataComp);

        if(dataComp.typeId == EntityDataComponent.TypeID.Temp_Occupier) {
            tempOccupierData = dataComp as EntityTemporaryOccupierData;
        }
    }


    public override bool ProcessAction(int action)
    {
        // The base result is ignored. True is returned only for destruction completion, so a
        // subclass handles any action for which this returns false.
        base.ProcessAction(action);
        switch((TimestampAction)action) {
            case TimestampAction.STRUCTURE_COMPLETE_DESTRUCTION_1:
            CompleteDestruction1();
            return true;
        }
        return false;
    }

    public override int Serialise(byte[] buffer, int offset) {
        // Order must match Deserialise, and subclasses write their own fields before calling this.
        offset = DataEncoder.Encode(this.parentBuilding != null ? this.parentBuilding.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(state, buffer, offset);
        offset = DataEncoder.Encode(startedDestructionTick, buffer, offset);
        offset = DataEncoder.Encode(wasUnderConstructionWhenDestroyed, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out ppParentBuildingUId, buffer, offset);

        // state and startedDestructionTick are read from bundle version 291 on, and
        // wasUnderConstructionWhenDestroyed from 293 on. Data from earlier versions leaves these
        // fields at their defaults.
        if(Game.instance.currentBundleVersion >= 291) {
            offset = DataEncoder.Decode(out state, buffer, offset);
        }

        if(Game.instance.currentBundleVersion >= 291) {
            offset = DataEncoder.Decode(out startedDestructionTick, buffer, offset);
        }

        if(Game.instance.currentBundleVersion >= 293) {
            offset = DataEncoder.Decode(out wasUnderConstructionWhenDestroyed, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }

}
