/*
 * A road bridge entity that owns an ordered list of segment entities laid end to end along one
 * direction, plus the ground layers just beyond each end that act as its entrances. OnCreation
 * builds one segment per layer result, applies and re-sorts the layer adjustments, then finds the
 * entrances; OnDestroy removes the segments, resets the entrance layers and releases any
 * construction depot. Each segment reports back through OnSegmentConstructionComplete, which makes
 * the bridge active once no segment is still under construction. Serialisation writes segments,
 * depot and entrances as references, which OnPostDeserialise turns back into live objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoadBridge : Entity
{
    public enum State
    {
        ACTIVE,
        TEMPORARY,
        UNDER_CONSTRUCTION,
        DESTROYED
    }

    public List<FloorTileLayer> entranceLayers = new List<FloorTileLayer>();
    public List<RoadBridgeSegment> segments = new List<RoadBridgeSegment>();
    /// <summary>
    /// Entrance layer references decoded by Deserialise and held only until OnPostDeserialise
    /// rebuilds entranceLayers from them; a null list just leaves no entrances.
    /// </summary>
    private List<FloorTileLayerRef> ppEntranceLayerRefs;
    public bool isConstructionPaused = false;
    /// <summary>
    /// Segment uids in bridge order, kept from Deserialise until OnPostDeserialise resolves them,
    /// so the rebuilt list keeps the saved order that the index helpers rely on.
    /// </summary>
    private int[] ppSegmentUIds;
    private int ppConstructionDepotUId;
    public RoadBridgeID typeId;
    public event Action onConstructionDepotChanged;

    public State state {
        get;
        protected set;
    }

    public Building constructionDepot {
        get;
        private set;
    }

    public override byte byteTypeId {
        get {
            return (byte)typeId;
        }
        set {
            typeId = (RoadBridgeID)value;
        }
    }

    public RoadBridgeInfo GetInfo() {
        return GetInfo<RoadBridgeInfo>();
    }

    public virtual void OnCreation(Player owner, FloorIntVector2 direction, List<RoadBridgeSegmentLayerResult> layerResults, List<FloorTileLayerAdjustment> layerAdjustments, bool isAutoConstruction) {
        // Auto construction makes the bridge active at once; otherwise it stays under construction
        // until every segment reports completion.
        SetState(isAutoConstruction ? State.ACTIVE : State.UNDER_CONSTRUCTION);
        SetOwner(owner);
        var floorTileLayers = new List<FloorTileLayer>();
        foreach (var layerResult in layerResults) {
            var layer = Game.instance.floorData.GetFloorTile(layerResult.coord).AddRoadBridgeLayer(layerResult.height, 4);
            floorTileLayers.Add(layer);
            var segment = Game.instance.CreateRoadBridgeSegment(owner, this, RoadBridgeSegmentID.Default, layer, direction, isAutoConstruction);
            segments.Add(segment);
        }
        // Every adjustment is applied before any tile is re-sorted, so each sort sees the final
        // layer values; a tile named by several adjustments is sorted once per adjustment.
        foreach (var layerAdjustment in layerAdjustments) {
            layerAdjustment.ApplyAdjustment();
        }
        foreach (var layerAdjustment in layerAdjustments) {
            Game.instance.floorData.GetFloorTile(layerAdjustment.layer.coord).SortLayers();
        }
        // calculate entrances
        var startLayer = segments[0].occupierData.mainBaseLayer;
        // The start entrance is the top solid layer one step behind the first segment (against the
        // direction), the end entrance the one a step past the last segment; an empty layerResults
        // list fails here on segments[0].
        var startLayerLower = Game.instance.floorData.GetTopSolidLayer(startLayer.coord - direction);
        var endLayer = segments[segments.Count - 1].occupierData.mainBaseLayer;
        var endLayerLower = Game.instance.floorData.GetTopSolidLayer(endLayer.coord + direction);

        entranceLayers.Add(startLayerLower);
        entranceLayers.Add(endLayerLower);

        // Base creation runs last, once segments and entrances are in place.
        base.OnCreation();
    }

    public void OnTempCreation() {
        // Subtracting the type id from the temporary-bridge constant gives each bridge type its
        // own temporary uid.
        uid = UID_TEMP_BRIDGE - byteTypeId;
        SetState(State.TEMPORARY);
        SetOwner(Player.me);
    }

    public override void OnPostDeserialise() {
        base.OnPostDeserialise();
        foreach (var segUId in ppSegmentUIds) {
            var seg = Game.instance.GetEntityByUId<RoadBridgeSegment>(segUId);
            segments.Add(seg);
        }
        constructionDepot = Game.instance.GetEntityByUId<Building>(ppConstructionDepotUId);
        if (ppEntranceLayerRefs != null) {
            foreach (var floorTileLayerRef in ppEntranceLayerRefs) {
                entranceLayers.Add(floorTileLayerRef.GetLayer());
            }
        }
    }

    protected override void OnDestroy() {
        // Destroys by index from last to first, so the loop stays valid even if destroying a
        // segment removes it from this list.
        var numSegments = segments.Count;
        while (numSegments-- > 0) {
            Game.instance.DestroyRoadBridgeSegment(segments[numSegments]);
        }
        // With the segments gone, each entrance layer has its height reset and the heights above
        // it confirmed.
        foreach (var entranceLayer in entranceLayers) {
            entranceLayer.TryResetToOriginalHeightOrNeighbours();
            entranceLayer.ConfirmUpperHeights();
        }
        // The depot's production data is told to drop this bridge before the link is cleared here,
        // so neither side keeps a reference.
        if (constructionDepot != null) {
            (constructionDepot.productionData as BuildingProductionRoadBridgeConstructionDepotData).UnsetRoadBridge();
            constructionDepot = null;
        }
        base.OnDestroy();
    }

    public void SetState(State newState) {
        state = newState;
    }

    public void OnSegmentConstructionComplete() {
        // Called by a segment as it finishes; the bridge only turns active when no segment is
        // still UnderConstruction.
        bool allSegmentsAreConstructed = true;
        foreach (var segment in segments) {
            if (segment.state == RoadBridgeSegment.State.UnderConstruction) {
                allSegmentsAreConstructed = false;
                break;
            }
        }
        if (allSegmentsAreConstructed) {
            SetState(State.ACTIVE);
            (constructionDepot.productionData as BuildingProductionRoadBridgeConstructionDepotData).UnsetRoadBridge();
            UnsetConstructionDepot();
            ownerData.owner.CreateRoadBridgeCompletedNotification(this);
        }
    }

    public void SetConstructionDepot(Building constructionDepot) {
        this.constructionDepot = constructionDepot;
        // Listeners hear about every depot change, both set and unset.
        onConstructionDepotChanged?.Invoke();
    }

    public void UnsetConstructionDepot() {
        constructionDepot = null;
        onConstructionDepotChanged?.Invoke();
    }

    /// <summary>
    /// Clears the shared scratch collections, then runs a path search from each entrance for the
    /// owner up to the configured maximum path length; results from both entrances collect in the
    /// same shared results list. Does nothing for a destroyed bridge.
    /// </summary>
    public void ReassignTransportConnections() {
        Debug.LogFormat("ReassignTransportConnections");
        if (state == State.DESTROYED) return;
        var reusableFlagsList = ReusableData.GetFlagList();
        ReusableData.tempBuildingHash.Clear();
        ReusableData.tempFlagsHash1.Clear();
        ReusableData.tempFlagsHash2.Clear();
        ReusableData.tempBuildingTransportConnectionResults.Clear();

        foreach (var entranceLayer in entranceLayers) {
            FloorTileLayerPathfinder.CalculateFlagsAndBuildingsOnPath(ownerData.owner, entranceLayer,
                    Game.instance.codex.globalInfo.maxPathToFlagLength,
                    ref ReusableData.tempBuildingTransportConnectionResults);
        }
    }


    public RoadBridgeSegment GetMiddleSegment() {
        // Index is floor(count / 2): with 5 segments that is 2, the exact centre; with 4 it is 2,
        // the first segment of the second half.
        return segments[Mathf.FloorToInt(segments.Count / 2f)];
    }

    public Vector3 GetWorldMidLocation() {
        var middleLayer = GetMiddleSegment().occupierData.mainBaseLayer;
        var offset = new FloorVector2(0, 0);
        // An odd count uses the centre tile as is; an even count adds half a tile, rotated by the
        // step from the first segment to the second, to move from the middle segment's tile toward
        // the seam between the two central segments.
        if (segments.Count % 2 == 1) {
            middleLayer = segments[Mathf.FloorToInt(segments.Count / 2f)].occupierData.mainBaseLayer;
        }
        else {
            offset = new FloorVector2(0, 0.5f);
            var localRotation = segments[1].occupierData.mainBaseLayer.coord - segments[0].occupierData.mainBaseLayer.coord;
            offset = FloorVector2.Rotate(offset, localRotation);
        }
        var floorMiddlePosition = middleLayer.coord.ToFloorVector2();
        // Height comes from the layer's top height scaled to world units.
        return new Vector3(floorMiddlePosition.x + offset.x, middleLayer.topHeight * FloorTileLayerRender.HEIGHT_SCALE, floorMiddlePosition.y + offset.y);
    }

    /// <summary>
    /// Active segments count as 1 and building ones as their own fraction; e.g. 4 segments with 2
    /// active, one at 0.5 and one at 0 give 2.5 / 4 = 0.625.
    /// </summary>
    public float GetConstructionProgress() {
        var progress = 0f;
        foreach (var segment in segments) {
            if (segment.state == RoadBridgeSegment.State.Active) progress += 1;
            if (segment.state == RoadBridgeSegment.State.UnderConstruction) progress += segment.GetConstructionProgress();
        }
        var constructionProgress = progress / segments.Count;
        return constructionProgress;
    }


    public override string ToString() {
        return "[RoadBridge(" + uid + ") state:" + state + "]";
    }

    /// <summary>
    /// Field order here must match Deserialise exactly, with the base entity's data written last.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode((byte)state, buffer, offset);
        offset = DataEncoder.Encode(isConstructionPaused, buffer, offset);
        offset = DataEncoder.EncodeEntities(segments, buffer, offset);
        offset = DataEncoder.EncodeEntity(constructionDepot, buffer, offset);
        offset = DataEncoder.Encode(entranceLayers, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Segments, depot and entrances are read only as uids or layer references here; they become
    /// objects in OnPostDeserialise.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset) {
        byte state = 0;
        offset = DataEncoder.Decode(out state, buffer, offset);
        this.state = (State)state;
        offset = DataEncoder.Decode(out isConstructionPaused, buffer, offset);
        offset = DataEncoder.DecodeEntities(out ppSegmentUIds, buffer, offset);
        offset = DataEncoder.DecodeEntity(out ppConstructionDepotUId, buffer, offset);
        offset = DataEncoder.Decode(out ppEntranceLayerRefs, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
