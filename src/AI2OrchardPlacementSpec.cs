/*
 * Plans where an AI player's orchard goes and which tiles become its fields, following the same
 * candidate search as the cow farm. It differs in three ways: the field search starts at the
 * entrance tile, the result is kept as separate main and all-layer lists, and a short field set is
 * accepted when the search reports a limiting reason. TryAllocateBuilding fills the plan from
 * reused scratch collections. Reserve then claims every tile in fieldAllLayers. Serialise and
 * Deserialise save the plan in matching order, and OnPostDeserialise resolves stored layer refs
 * back to layers.
 */
using System;
using System.Collections.Generic;

public class AI2OrchardPlacementSpec : AI2BuildingPlacementSpec
{
    /// <summary>
    /// Fixed search centre from OnCreation; entranceCoord moves to the accepted neighbouring tile.
    /// </summary>
    public FloorIntVector2 baseCoord;
    /// <summary>
    /// Main layers returned by the field search; fieldsCount counts these and ToString prints them.
    /// </summary>
    public List<FloorTileLayer> fieldMainLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Decoded refs read by OnPostDeserialise; refs that resolve to null are skipped.
    /// </summary>
    private List<FloorTileLayerRef> ppFieldMainLayerRefs = new List<FloorTileLayerRef>();
    /// <summary>
    /// Full layer list from the field search; Reserve claims these, and new candidates are compared
    /// against its size.
    /// </summary>
    public List<FloorTileLayer> fieldAllLayers = new List<FloorTileLayer>();
    private List<FloorTileLayerRef> ppFieldAllLayerRefs = new List<FloorTileLayerRef>();
    /// <summary>
    /// Not serialised, so after a load it stays 0 until TryAllocateBuilding accepts a candidate.
    /// </summary>
    public int fieldsCount;

	/// <summary>
	/// Footprint coordinates of the accepted placement, copied from the scratch set on acceptance.
	/// </summary>
	public HashSet<FloorIntVector2> buildingCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	// orchards always have to process to find new fields and therefore requires knowing the field cord
	public FloorTileLayer buildingEntranceLayer; /* saved */
	private FloorTileLayerRef ppBuildingEntranceLayerRef;
	/*
	 * only need to reprocess process fields because BuildingEntranceLayer and BuildingInitialFieldLayer basically won't
	 * be changed
	 */
    public int lastProcessTick;
    /// <summary>
    /// Road path coordinates of the accepted placement, without the path's last tile.
    /// </summary>
    public HashSet<FloorIntVector2> pathCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Set only when a candidate is accepted, to the reason the field search reported for it.
    /// </summary>
    public LimitedReason limitedReason = LimitedReason._Unset;
    // temp data
    private HashSet<FloorTileLayer> tempFieldLayerHash = new HashSet<FloorTileLayer>();
    /// <summary>
    /// Scratch collections for one candidate test, cleared per candidate and copied into the public
    /// fields on acceptance.
    /// </summary>
    private HashSet<FloorIntVector2> tempBuildingCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private HashSet<FloorIntVector2> tempPathCheckCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private HashSet<FloorIntVector2> tempPathCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private List<FloorTileLayer> tempResultMainLayers = new List<FloorTileLayer>();
    private HashSet<FloorTileLayer> tempResultMainLayerHash = new HashSet<FloorTileLayer>();
    private List<FloorTileLayer> tempResultAllLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Not serialised: OnCreation or OnPostDeserialise must set it before allocation or ToString.
    /// </summary>
    private Player player;
    /******************************* Custom ***********************************/
    public override byte byteTypeId
    {
        // Constant type id; the setter discards writes.
        get { return 3; }
        set { }
    }
    public void OnCreation(Player player, FloorIntVector2 coord)
    {
        this.player = player;
        this.baseCoord = this.entranceCoord = coord;
    }
    /// <summary>
    /// Must run after Deserialise, because the layer refs and player can only be resolved against
    /// live game data.
    /// </summary>
    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
        this.player = logicData.player;
        foreach (FloorTileLayerRef ppFieldMainLayerRef in ppFieldMainLayerRefs)
        {
            FloorTileLayer layer = ppFieldMainLayerRef.GetLayer();
            if (layer == null) continue;
            fieldMainLayers.Add(layer);
        }
        foreach (FloorTileLayerRef ppFieldAllLayerRef in ppFieldAllLayerRefs)
        {
            FloorTileLayer layer = ppFieldAllLayerRef.GetLayer();
            if (layer == null) continue;
            fieldAllLayers.Add(layer);
        }
        this.buildingEntranceLayer = this.ppBuildingEntranceLayerRef.GetLayer();
    }

    /******************************* Reserve ***********************************/
    public override void Reserve(AI2LogicData logicData, Entity entity = null)
    {
        base.Reserve(logicData, entity);

        // Starts at 0: every tile of the full result is reserved, none is treated as a search
        // start.
        for (int i = 0; i < this.fieldAllLayers.Count; ++i)
        {
            FloorTileLayer fieldLayer = this.fieldAllLayers[i];

            // doesn't matter if it throws as the update check (ai personality score) makes sure this doesn't happen
            AI2CoordReservationEntry reservationEntry = logicData.GetCoordReservationEntry();
            reservationEntry.type = AI2CoordReservationEntry.Type.Orchard;
            reservationEntry.entity = entity;
            reservationEntry.isRoadPathBlocked = true;
            logicData.ReserveCoord(fieldLayer.coord, reservationEntry);
            this.AddEntry(reservationEntry, fieldLayer.coord);
        }
    }
    /******************************* Allocation ***********************************/
    public bool TryAllocateBuilding()   // success
    {
        BuildingID buildingId = BuildingID.Orchard;
        Age age = Age.LEVEL_1;
        BuildingInfo info = buildingId.ToInfo();
        StructureInfo structureInfo = StructureID.Orchard_Field.ToInfo();
        // Target is the raw allowance amount, compared with the tile count of tempFieldLayerHash
        // and not multiplied by offsets per field.
        int targetFieldCount = info.GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;
        // With range 1 the loops test 9 entrance tiles around baseCoord.
        int range = 1;
        for (int k = -range; k <= range; ++k)
        {
            for (int l = -range; l <= range; ++l)
            {
                FloorIntVector2 possibleEntranceCoord = new FloorIntVector2(this.baseCoord.x + k, this.baseCoord.y + l);
                FloorTileLayer tileLayer = Game.instance.floorData.GetLandLayer(possibleEntranceCoord);
                if (tileLayer == null) continue;
                foreach (FloorIntVector2 rotation in FloorIntVector2.directions)
                {
					// Placement must be valid at level 1 on territory the player owns.
					if (!Game.instance.IsValidBuildingPosition(this.player, tileLayer, buildingId, age, rotation, false, 0, TerritoryOwnershipRequirementType.PlayerOwned, true, ref ReusableData.tempValidityResult, null, null, false, null, null))
                    {
                        continue;
                    }
                    this.tempBuildingCoordsHash.Clear();
                    foreach (BuildingBaseOffset occupiedCoord in info.baseOffsets)
                    {
                        // Base offsets are shifted one tile along +y before rotation, e.g. (0, 0)
                        // becomes (0, 1), then rotated to the candidate direction.
                        FloorIntVector2 offset = FloorIntVector2.Rotate(occupiedCoord.coord + new FloorIntVector2(0, 1), rotation);
                        this.tempBuildingCoordsHash.Add(possibleEntranceCoord + offset);
                    }
                    // An empty path means no usable road from this entrance, so the candidate is
                    // dropped.
                    List<FloorTileLayer> roadLayers = FloorTileLayerPathfinder.CalculateNearestAvailablePath(this.player, this.player.ai2, tileLayer, 8, this.tempBuildingCoordsHash);
                    if (roadLayers.Count <= 0)
                    {
                        continue;
                    }
                    // The path's final tile is removed before the path coordinates are recorded.
                    roadLayers.RemoveAt(roadLayers.Count - 1);
                    this.tempPathCoordsHash.Clear();
                    foreach (FloorTileLayer layer in roadLayers)
                    {
                        this.tempPathCoordsHash.Add(layer.coord);
                    }
                    this.tempResultMainLayers.Clear();
                    // The field hash is cleared here so each candidate is counted on its own.
                    this.tempFieldLayerHash.Clear();
                    this.tempResultMainLayerHash.Clear();
                    this.tempResultAllLayers.Clear();
                    LimitedReason reason = LimitedReason._Unset;
                    // The field search starts at the entrance tile itself with limit 18 and avoids
                    // nothing beyond the footprint and path sets passed in.
                    FloorTileLayerPathfinder.CalculatePotentialOrchardFieldLayers(
                        this.player, this.player.ai2, structureInfo, tileLayer, targetFieldCount, 18,
                        this.tempBuildingCoordsHash, this.tempPathCoordsHash, 
                        this.tempFieldLayerHash,
                        this.tempResultMainLayers, this.tempResultMainLayerHash, this.tempResultAllLayers,
                        -1, ref reason
                    );
                    // store it because the add function needs it
                    lastProcessTick = Game.instance.gameTick;
                    // A candidate must find more tiles than the current plan's full layer list, so
                    // a later candidate only replaces an accepted one when it is larger.
                    if (tempFieldLayerHash.Count <= fieldAllLayers.Count) continue;
                    bool raceCheck = true;
                    // Fewer than 8 tiles is always rejected; between 8 and the target is accepted
                    // only when the pathfinder reports a limiting reason.
                    if (tempFieldLayerHash.Count < 8)
                    {
                        raceCheck = false;
                    }
                    else if (tempFieldLayerHash.Count < targetFieldCount && reason == LimitedReason._Unset)
                    {
                        // Worked case with target 12: 7 tiles fail, 10 tiles with no reason fail,
                        // 10 tiles with a reason pass, 12 tiles pass.
                        raceCheck = false;
                    }
                    if (!raceCheck) continue;
                    // Accepted: the scratch results replace the stored plan, entrance, rotation
                    // and reason.
                    this.buildingEntranceLayer = tileLayer;
                    this.limitedReason = reason;
                    this.buildingCoordHash.Clear();
                    foreach (FloorIntVector2 buildingCoordinate in tempBuildingCoordsHash)
                    {
                        this.buildingCoordHash.Add(buildingCoordinate);
                    }
                    this.pathCoordHash.Clear();
                    foreach (FloorIntVector2 pathCoordinate in this.tempPathCoordsHash)
                    {
                        this.pathCoordHash.Add(pathCoordinate);
                    }
                    this.fieldMainLayers.Clear();
                    foreach (FloorTileLayer fieldCoordinate in this.tempResultMainLayers)
                    {
                        this.fieldMainLayers.Add(fieldCoordinate);
                    }
                    this.fieldsCount = fieldMainLayers.Count;
                    this.fieldAllLayers.Clear();
                    foreach (FloorTileLayer fieldCoordinate in this.tempResultAllLayers)
                    {
                        this.fieldAllLayers.Add(fieldCoordinate);
                    }
                    this.entranceCoord = possibleEntranceCoord;
                    this.rotation = rotation;
                    this.isFlipped = false;
                    // Too few main layers keeps this plan but goes on testing other candidates,
                    // e.g. with target 12 and 9 main layers the search continues.
                    if (this.fieldsCount < targetFieldCount) continue;
                    return true;
                }
            }
        }
        // If no accepted plan reached the target, this returns false even though the fields hold
        // the last accepted plan.
        if (this.fieldsCount >= targetFieldCount)
        {
            return true;
        }
        return false;
    }

    public void VerifyAsKeeping()
    {
        // no need to verify this
    }
    public void Deactivate()
    {
    }
    /******************************* Debug ***********************************/
    public override String ToString()
    {
        return ReusableData.FormatString("AIPotentialOrchardLocation, P:{0}, entranceCoord:{1}, layersHash:{2}", this.player.gameId, this.entranceCoord.ToString(), ArrayExtensions.PrintCoordList(this.fieldMainLayers));
    }
    #region Persistence
    public override Int32 Serialise(Byte[] buffer, Int32 offset)
    {
        // Write order must match Deserialise: base coordinate, main and all layers, footprint,
        // path, entrance ref, tick, reason, then base data.
        offset = DataEncoder.Encode(this.baseCoord, buffer, offset);
        offset = DataEncoder.Encode(this.fieldMainLayers, buffer, offset);
        offset = DataEncoder.Encode(this.fieldAllLayers, buffer, offset);
        // stuff for potential to keeping
		offset = DataEncoder.Encode(this.buildingCoordHash, buffer, offset);
		offset = DataEncoder.Encode(this.pathCoordHash, buffer, offset);
       // GetRef is called on the entrance layer, so it must be non-null when serialising.
       offset = DataEncoder.EncodeObj(this.buildingEntranceLayer.GetRef(), buffer, offset);
        offset = DataEncoder.Encode(this.lastProcessTick, buffer, offset);
        offset = DataEncoder.Encode(this.limitedReason, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override Int32 Deserialise(Byte[] buffer, Int32 offset)
    {
        offset = DataEncoder.Decode(out this.baseCoord, buffer, offset);
        // Both field lists come back as refs only; OnPostDeserialise resolves them into layers.
        offset = DataEncoder.Decode(out this.ppFieldMainLayerRefs, buffer, offset);
        offset = DataEncoder.Decode(out this.ppFieldAllLayerRefs, buffer, offset);
        // stuff for potential to keeping
        offset = DataEncoder.Decode(out this.buildingCoordHash, buffer, offset);
        offset = DataEncoder.Decode(out this.pathCoordHash, buffer, offset);
        offset = DataEncoder.DecodeObj(out this.ppBuildingEntranceLayerRef, buffer, offset);
        offset = DataEncoder.Decode(out this.lastProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out this.limitedReason, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
    #endregion
}
