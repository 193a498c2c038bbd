/*
 * One tile of a road bridge, occupying a floor layer that is either passable at once (free or auto
 * construction) or blocked until delivered items cover its running construction costs.
 * AdvanceConstruction folds queued item stacks into those costs and, once nothing more is needed,
 * opens the layer and tells the parent bridge. The index helpers locate the segment in the
 * parent's list and measure its place relative to the split at floor(count / 2). Preview segments
 * come from OnTempCreation, which adds them to a bridge's list without occupying a layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class RoadBridgeSegment : Entity
{
    public enum State
    {
        Active,
        UnderConstruction,
    }

    public RoadBridge parentRoadBridge;
    /// <summary>
    /// Parent uid kept from Deserialise until OnPostDeserialise resolves it.
    /// </summary>
    private int ppParentRoadBridgeUId;
    /// <summary>
    /// One running cost per entry of the bridge's per-segment cost list; currentAmount grows as
    /// items are applied.
    /// </summary>
    public List<RunningCost> runningConstructionCosts = new List<RunningCost>();
    /// <summary>
    /// Items delivered but not yet counted; AdvanceConstruction applies them and then empties this
    /// list.
    /// </summary>
    public List<ItemStack> activeConstructionItemStacks = new List<ItemStack>();
    [FormerlySerializedAs("tempLayerHeight")]
    public RoadBridgeSegmentLayerResult tempLayerResult;
    public int tempOverrideHeight;
    public FloorIntVector2 tempRotation;
    public bool tempIsError;
    /// <summary>
    /// Tells us if this transport segment is in preview (selection) mode.
    /// This is not sent to network as the state is a result of local inputs only
    /// </summary>
    public bool isTemp = false;
    public RoadBridgeSegmentID typeId;
    public event Action onConstructionChanged;

    public State state {
        get;
        protected set;
    }

    public override byte byteTypeId {
        get {
            return (byte)typeId;
        }
        set {
            typeId = (RoadBridgeSegmentID)value;
        }
    }

    public void OnCreation(Player owner, RoadBridge parentBridge, FloorTileLayer layer, FloorIntVector2 rotation, bool isAutoConstruction) {
        SetOwner(owner);

        parentRoadBridge = parentBridge;

        SetOccupier(FloorTileLayer.OccupierType.SOFT, layer, layer.coord, rotation);

        // Free or auto construction skips the build phase and turns the layer into a passable road
        // bridge layer straight away.
        if (Game.instance.isFreeConstruction || isAutoConstruction) {
            state = State.Active;
            occupierData.mainBaseLayer.SetType(FloorTileLayer.Type.ROAD_BRIDGE);
            occupierData.mainBaseLayer.isPassable = true;
            occupierData.mainBaseLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
        }
        else {
            state = State.UnderConstruction;
            // The layer stays impassable until AdvanceConstruction sees every cost met.
            occupierData.mainBaseLayer.isPassable = false;
            var costs = parentBridge.GetInfo().costsPerSegment;
            runningConstructionCosts = Cost.CreateRunningCosts(costs);
        }

        // Bans the rotation turned by one and by three steps as neighbour directions;
        // CalculateNeighbours must run after these bans so it leaves them out.
        layer.AddBannedNeighbourDirection(FloorIntVector2.Rotate(rotation, 1));
        layer.AddBannedNeighbourDirection(FloorIntVector2.Rotate(rotation, 3));

        layer.CalculateNeighbours();

        base.OnCreation();
    }

    public void OnTempCreation(RoadBridge roadBridge, RoadBridgeSegmentLayerResult floorTileLayerResult, int overrideHeight, FloorIntVector2 rotation) {
        parentRoadBridge = roadBridge;
        // A preview segment adds itself to the bridge's list, so length and index helpers also
        // work on previews.
        parentRoadBridge.segments.Add(this);
        this.tempLayerResult = floorTileLayerResult;
        this.tempOverrideHeight = overrideHeight;
        this.tempRotation = rotation;
        this.tempIsError = floorTileLayerResult.isError;
        isTemp = true;
    }

    public override void OnPostDeserialise() {
        base.OnPostDeserialise();
        parentRoadBridge = Game.instance.GetEntityByUId<RoadBridge>(ppParentRoadBridgeUId);
    }

    protected override void OnDestroy() {
        /* NO UNLINKING NEIGHBOURS */
        if (occupierData.mainBaseLayer.flag != null) {
            Game.instance.DestroyFlag(occupierData.mainBaseLayer.flag);
        }
        else if (occupierData.mainBaseLayer.IsRoadOrPath() && occupierData.mainBaseLayer.landRouteTypeId.IsRoad()) {
            var numRoads = occupierData.mainBaseLayer.roads.Count;
            while (numRoads-- > 0) {
                Game.instance.DestroyLandRoute(occupierData.mainBaseLayer.roads[numRoads], true, false);
            }
        }

        var floorTile = Game.instance.floorData.GetFloorTile(occupierData.mainBaseLayer.coord);
        // The layer is removed from its tile when the tile still exists.
        if (floorTile != null) floorTile.RemoveLayer(occupierData.mainBaseLayer, occupierData.mainBaseLayer);

        base.OnDestroy();
    }

    /// <summary>
    /// Sum of delivered amounts over sum of needed quantities; e.g. costs of 10 and 5 with 4 and 1
    /// delivered give 5 / 15 ≈ 0.33. With no running costs this is 0 / 0, which float division
    /// makes NaN.
    /// </summary>
    public float GetConstructionProgress() {
        var cost = 0f;
        var progress = 0f;

        foreach (var cons in runningConstructionCosts) {
            cost += cons.cost.quantity;
            progress += cons.currentAmount;
        }
        return progress / cost;
    }

    public void AdvanceConstruction() {
        foreach (ItemStack activeConstructionItemStack in activeConstructionItemStacks) {
            // The first running cost with the same item type takes the stack's whole quantity.
            var runningCost = runningConstructionCosts.Find((RunningCost _cost) => _cost.cost.itemTypeId == activeConstructionItemStack.itemTypeId);
            if (runningCost == null) {
                // Stacks with no matching cost are logged, then dropped by the Clear below.
                Debug.LogErrorFormat("Shouldn't be advancing construction cost for a resource that isn't a running cost: {0}", activeConstructionItemStack);
            }
            else {
                runningCost.currentAmount += activeConstructionItemStack.quantity;
            }
        }
        activeConstructionItemStacks.Clear();

        var constructionComplete = true;
        // Complete only when no cost still has amountNeeded above zero; an empty cost list counts
        // as complete.
        foreach (var runningCost in runningConstructionCosts) {
            if (runningCost.amountNeeded > 0) {
                constructionComplete = false;
            }
        }

        // Listeners are told on every call, complete or not.
        if (onConstructionChanged != null) onConstructionChanged();

        if (constructionComplete) {
            // State is set Active before the parent is told, so this segment already counts as
            // built when the parent scans its segments.
            state = State.Active;

            parentRoadBridge.OnSegmentConstructionComplete();

            occupierData.mainBaseLayer.SetType(FloorTileLayer.Type.ROAD_BRIDGE);
            occupierData.mainBaseLayer.isPassable = true;
            occupierData.mainBaseLayer.OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);

            AddEvent(EntityEvent.Type.RoadBridgeSegmentCompleted);
        }
    }

    public int GetBridgeLength() {
        return parentRoadBridge.segments.Count;
    }

    public bool IsEndSegment() {
        var myIndex = GetIndex();
        return myIndex == 0 || myIndex == parentRoadBridge.segments.Count - 1;
    }

    /// <summary>
    /// A segment not found in the parent's list also returns 0, the same as the first segment.
    /// </summary>
    public int GetIndex() {
        var count = parentRoadBridge.segments.Count;
        for (int i = 0; i < count; i++) {
            if (parentRoadBridge.segments[i] == this) return i;
        }
        return 0;
    }

    // returns the distance from the middle split, where 0 is next to it
    public int GetSegmentIndex() {
        var length = parentRoadBridge.segments.Count;
        int index = 0;
        for (int i = 0; i < length; i++) {
            if (parentRoadBridge.segments[i] == this) {
                index = i;
                break;
            }
        }
        var twoWaySplitIndex = Mathf.FloorToInt(length / 2f);
        var indexFromSplit = 0;
        if (index < twoWaySplitIndex) {
            indexFromSplit = (twoWaySplitIndex - 1) - index;
        }
        else {
            indexFromSplit = index - twoWaySplitIndex;
        }
        return indexFromSplit;
    }

    // returns 1 before the middle split, -1 from it onwards
    public int GetSegmentDirection() {
        var length = parentRoadBridge.segments.Count;
        int index = 0;
        for (int i = 0; i < length; i++) {
            if (parentRoadBridge.segments[i] == this) {
                index = i;
                break;
            }
        }
        var twoWaySplitIndex = Mathf.FloorToInt(length / 2f);
        var directionFromMiddle = (index < twoWaySplitIndex) ? 1 /* left */  : -1 /* right */;
        return directionFromMiddle;
    }

    protected override void AssignDataComponent(EntityDataComponent dataComp) {
        base.AssignDataComponent(dataComp);
        switch (dataComp.typeId) {

        }
    }

    public override string ToString() {
        return "[RoadBridgeSegment(" + uid + ")(" + GetSegmentIndex() + ")]";
    }

    /// <summary>
    /// Field order here must match Deserialise, with the parent written as an entity reference.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode((byte)state, buffer, offset);
        offset = DataEncoder.EncodeEntity(this.parentRoadBridge, buffer, offset);
        offset = DataEncoder.EncodeList(this.runningConstructionCosts, buffer, offset);
        offset = DataEncoder.EncodeList(this.activeConstructionItemStacks, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// The parent is read only as a uid here and resolved in OnPostDeserialise.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset) {
        byte state = 0;
        offset = DataEncoder.Decode(out state, buffer, offset);
        this.state = (RoadBridgeSegment.State)state;
        offset = DataEncoder.DecodeEntity(out this.ppParentRoadBridgeUId, buffer, offset);
        offset = DataEncoder.DecodeList(out this.runningConstructionCosts, buffer, offset);
        offset = DataEncoder.DecodeList(out this.activeConstructionItemStacks, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
