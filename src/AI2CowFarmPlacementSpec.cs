/*
 * Plans where an AI player's cow farm goes and which nearby tiles become its fields.
 * TryAllocateBuilding checks the 3x3 tiles around baseCoord in every direction in
 * FloorIntVector2.directions. For each valid placement it builds the footprint, a road path and a
 * field set grown from a tile offset (0, 4) ahead of the entrance. It accepts the first candidate
 * whose field set reaches the target. ReprocessFields later reruns the field search from the
 * stored start tile, footprint and path, and appends any new tiles. Reserve claims the field
 * tiles, and Deserialise plus OnPostDeserialise restore the saved plan.
 */
using System;
using System.Collections.Generic;
using I2.Loc;

public class AI2CowFarmPlacementSpec : AI2BuildingPlacementSpec
{
    /// <summary>
    /// Fixed search centre taken from OnCreation; entranceCoord starts here but moves to whichever
    /// neighbouring tile is accepted.
    /// </summary>
    public FloorIntVector2 baseCoord;
    /// <summary>
    /// Field tiles of the accepted plan: rebuilt by TryAllocateBuilding, grown by ReprocessFields,
    /// and after a load refilled from fieldLayerRefs without the refs that no longer resolve to a
    /// layer.
    /// </summary>
    public List<FloorTileLayer> fieldLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Holds decoded references only from Deserialise until OnPostDeserialise resolves them and
    /// clears the list.
    /// </summary>
    private List<FloorTileLayerRef> fieldLayerRefs = new List<FloorTileLayerRef>();
    /// <summary>
    /// Set to fieldLayers.Count after each accepted update and saved on its own, so after a load it
    /// can be larger than the resolved list if some refs resolved to null.
    /// </summary>
    public int fieldCount;

	/// <summary>
	/// Footprint coordinates of the accepted placement, copied from the scratch set on acceptance
	/// and passed to the field search in ReprocessFields.
	/// </summary>
	public HashSet<FloorIntVector2> buildingCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	// cow farms always have to process to find new fields and therefore requires knowing the field cord
	public FloorTileLayer buildingEntranceLayer; /* saved */
	/// <summary>
	/// Decoded reference, turned back into buildingEntranceLayer in OnPostDeserialise.
	/// </summary>
	private FloorTileLayerRef ppBuildingEntranceLayerRef;
	public FloorTileLayer buildingInitialFieldLayer; /* saved */
	private FloorTileLayerRef ppBuildingInitialFieldLayerRef;
    /*
	 * only need to reprocess process fields because BuildingEntranceLayer and BuildingInitialFieldLayer basically won't
	 * be changed
	 */
    public int lastProcessTick;
    /// <summary>
    /// Road path coordinates of the accepted placement, without the path's last tile, reused as an
    /// input by ReprocessFields.
    /// </summary>
    public HashSet<FloorIntVector2> pathCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// In TryAllocateBuilding the first short candidate records its reason only if none is set yet,
    /// and an accepted candidate overwrites it; ReprocessFields resets it and lets the search write
    /// it.
    /// </summary>
    private AI2BuildingPlacementSpec.LimitedReason limitedReason = AI2BuildingPlacementSpec.LimitedReason._Unset;
    // temp data
    private HashSet<FloorTileLayer> tempFieldLayerHash = new HashSet<FloorTileLayer>();
    /// <summary>
    /// Scratch sets for one candidate test; their contents are copied into the public fields only
    /// when a candidate is accepted.
    /// </summary>
    private HashSet<FloorIntVector2> tempBuildingCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private HashSet<FloorIntVector2> tempPathCheckCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private HashSet<FloorIntVector2> tempPathCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private List<FloorTileLayer> tempResultLayers = new List<FloorTileLayer>();
    private List<FloorTileLayer> tempResultMainLayers = new List<FloorTileLayer>();
    private HashSet<FloorTileLayer> tempResultMainLayerHash = new HashSet<FloorTileLayer>();
    private List<FloorTileLayer> tempResultAllLayers = new List<FloorTileLayer>();
    /// <summary>
    /// Not serialised: OnCreation or OnPostDeserialise must set it before allocation, reprocessing
    /// or ToString, which all read it.
    /// </summary>
    private Player player;
    /******************************* Custom ***********************************/
    public override byte byteTypeId
    {
        // Constant type id; the setter discards writes so the value can't change.
        get { return 5; }
        set { }
    }
    public void OnCreation(Player player, FloorIntVector2 coord)
    {
        this.player = player;
        // The entrance begins at the base coordinate and is replaced when TryAllocateBuilding
        // accepts a candidate.
        this.baseCoord = this.entranceCoord = coord;
    }
    /// <summary>
    /// Must run after Deserialise, because the layers and player are only known once the logic data
    /// exists.
    /// </summary>
    public override void OnPostDeserialise(AI2LogicData logicData)
    {
        base.OnPostDeserialise(logicData);
        this.player = logicData.player;
        foreach (FloorTileLayerRef fieldLayerRef in fieldLayerRefs)
        {
            FloorTileLayer layer = fieldLayerRef.GetLayer();
            if (layer == null) continue;
            fieldLayers.Add(layer);
        }
        fieldLayerRefs.Clear();
        // Both single layers are resolved directly, with no null filtering as is done for the
        // field list.
        this.buildingEntranceLayer = this.ppBuildingEntranceLayerRef.GetLayer();
        this.buildingInitialFieldLayer = this.ppBuildingInitialFieldLayerRef.GetLayer();
    }
    /******************************* Reserve ***********************************/
    public override void Reserve(AI2LogicData logicData, Entity entity = null)
    {
        // The base spec reserves its own coordinates first; each field tile then gets a separate
        // Cow_Farm entry tied to the same entity.
        base.Reserve(logicData, entity);

        // Starts at 1: index 0 is buildingInitialFieldLayer, the search start, which is not a field.
        for (int i = 1; i < this.fieldLayers.Count; ++i)
        {
            FloorTileLayer fieldLayer = this.fieldLayers[i];

            // doesn't matter if it throws as the update check (ai personality score) makes sure this doesn't happen
            AI2CoordReservationEntry reservationEntry = logicData.GetCoordReservationEntry();
            reservationEntry.type = AI2CoordReservationEntry.Type.Cow_Farm;
            reservationEntry.entity = entity;
            reservationEntry.isRoadPathBlocked = true;
            logicData.ReserveCoord(fieldLayer.coord, reservationEntry);
            // The entry is also kept on this spec together with its coordinate, besides being
            // registered in logicData.
            this.AddEntry(reservationEntry, fieldLayer.coord);
        }
    }
    /******************************* Allocation ***********************************/
    public bool TryAllocateBuilding()   // success
    {
        BuildingID buildingId = BuildingID.Cow_Farm;
        BuildingInfo info = buildingId.ToInfo();
        StructureInfo structureInfo = StructureID.Cow_Field.ToInfo();
        // Target counts tiles, not fields: allowance amount times base offsets per field, e.g. 2
        // fields of 4 offsets give a target of 8.
        int targetFieldCount = info.GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount * structureInfo.baseOffsets.Count;
        // With range 1 the loops test 9 entrance tiles, from (x-1, y-1) to (x+1, y+1) around
        // baseCoord.
        int range = 1;
        for (int k = -range; k <= range; ++k)
        {
            for (int l = -range; l <= range; ++l)
            {
                FloorIntVector2 possibleEntranceCoord = new FloorIntVector2(this.baseCoord.x + k, this.baseCoord.y + l);
                FloorTileLayer tileLayer = Game.instance.floorData.GetLandLayer(possibleEntranceCoord);
                // Coordinates without a land layer can't hold an entrance and are skipped.
                if (tileLayer == null) continue;
                foreach (FloorIntVector2 rotation in FloorIntVector2.directions)
                {
                    // Placement must be valid at level 1 on territory the player owns; other
                    // arguments are fixed for this check.
                    if (!Game.instance.IsValidBuildingPosition(this.player, tileLayer, buildingId, Age.LEVEL_1, rotation, false, 0, TerritoryOwnershipRequirementType.PlayerOwned, true, ref ReusableData.tempValidityResult, null, null, false, null, null))
                    {
                        continue;
                    }
                    this.tempBuildingCoordsHash.Clear();
                    foreach (BuildingBaseOffset occupiedCoord in info.baseOffsets)
                    {
                        // Each base offset is shifted one tile along +y before rotation, e.g.
                        // offset (0, 0) becomes (0, 1) and is then rotated to face the candidate
                        // direction.
                        FloorIntVector2 offset = FloorIntVector2.Rotate(occupiedCoord.coord + new FloorIntVector2(0, 1), rotation);
                        this.tempBuildingCoordsHash.Add(possibleEntranceCoord + offset);
                    }
                    // Path search from the entrance with limit 8, given the footprint; an empty
                    // result means no usable road, so the candidate is dropped.
                    List<FloorTileLayer> roadLayers = FloorTileLayerPathfinder.CalculateNearestAvailablePath(this.player, this.player.ai2, tileLayer, 8, this.tempBuildingCoordsHash);
                    if (roadLayers.Count <= 0)
                    {
                        continue;
                    }
                    // The path's final tile is removed, so it is never recorded in the path
                    // coordinates.
                    roadLayers.RemoveAt(roadLayers.Count - 1);
                    this.tempPathCoordsHash.Clear();
                    foreach (FloorTileLayer layer in roadLayers)
                    {
                        this.tempPathCoordsHash.Add(layer.coord);
                    }
                    FloorIntVector2 fieldSearchPosition = new FloorIntVector2(0, 4);
                    fieldSearchPosition = FloorIntVector2.Rotate(fieldSearchPosition, rotation);
                    // store this value because it's constant regardless of how many farms we have
                    this.buildingInitialFieldLayer = Game.instance.floorData.GetLandLayer(tileLayer.coord + fieldSearchPosition);    
                    this.tempFieldLayerHash.Clear();
                    // Seeding the hash with the start tile means its count includes that tile,
                    // which is why Reserve skips index 0.
                    this.tempFieldLayerHash.Add(this.buildingInitialFieldLayer);
                    this.tempResultLayers.Clear();
                    AI2BuildingPlacementSpec.LimitedReason reason = AI2BuildingPlacementSpec.LimitedReason._Unset;
                    // Field search with limit 28 that grows tempFieldLayerHash from the start tile
                    // and reports any limiting reason through reason.
                    FloorTileLayerPathfinder.CalculatePotentialCowFieldLayers(
                        this.player, this.player.ai2, structureInfo, this.buildingInitialFieldLayer,
                        targetFieldCount, 28, 
                        this.tempBuildingCoordsHash, this.tempPathCoordsHash,
                        this.tempFieldLayerHash,
                        this.tempResultMainLayers, this.tempResultMainLayerHash, this.tempResultAllLayers,
                        -1, ref reason
                    );
                    // store it because the add function needs it
                    lastProcessTick = Game.instance.gameTick;
                    // A candidate must yield more main layers than the plan already holds.
                    if (tempResultMainLayers.Count <= fieldLayers.Count) continue;
                    bool raceCheck = true;
                    // Short field sets are rejected; only the first reason seen is kept, so a
                    // later short candidate doesn't overwrite it.
                    if (tempFieldLayerHash.Count < targetFieldCount)
                    {
                        if (this.limitedReason == LimitedReason._Unset && reason != LimitedReason._Unset)
                        {
                            this.limitedReason = reason;
                        }
                        raceCheck = false;
                    }
                    if (!raceCheck) continue;
                    // Accepted: the scratch results become the saved plan, replacing any previous
                    // one.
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
                    this.fieldLayers.Clear();
                    foreach (FloorTileLayer ll in tempFieldLayerHash)
                    {
                        this.fieldLayers.Add(ll);
                    }
                    this.fieldCount = fieldLayers.Count;
                    this.entranceCoord = possibleEntranceCoord;
                    this.rotation = rotation;
                    this.isFlipped = false;
                    if (this.fieldCount < targetFieldCount) continue;
                    // Reaching here means the field set met the target, so the result is true
                    // whenever that target is above zero.
                    return this.fieldCount > 0;
                }
            }
        }
        if (this.fieldCount > 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns false when the new search finds no more tiles than fieldLayers holds; otherwise new
    /// tiles are appended and fieldCount updated.
    /// </summary>
    public bool ReprocessFields()   // processed
    {
        // store this
        lastProcessTick = Game.instance.gameTick;
        // building init info
        BuildingID buildingId = BuildingID.Cow_Farm;
        BuildingInfo info = buildingId.ToInfo();
        StructureInfo structureInfo = StructureID.Cow_Field.ToInfo();
        // As in the allocation, this target is multiplied by tiles per field.
        int targetFieldCount = info.GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount * structureInfo.baseOffsets.Count;

        // Unlike the allocation, the hash is not seeded with the start tile before the search.
        this.tempFieldLayerHash.Clear();
        tempResultLayers.Clear();
        // Reset so the stored reason reflects only this search.
        this.limitedReason = LimitedReason._Unset;
        // Uses the saved footprint and path with a limit of 30, so buildingInitialFieldLayer,
        // buildingCoordHash and pathCoordHash must already be set by allocation or a load.
        FloorTileLayerPathfinder.CalculatePotentialCowFieldLayers(
            this.player, this.player.ai2, structureInfo, this.buildingInitialFieldLayer,
            targetFieldCount, 30,
            this.buildingCoordHash, this.pathCoordHash,
            this.tempFieldLayerHash,
            this.tempResultMainLayers, this.tempResultMainLayerHash, this.tempResultAllLayers,
            -1, ref this.limitedReason
        );
        // Only a result larger than the current list is taken, and only its tiles not already in
        // fieldLayers are appended.
        if (tempFieldLayerHash.Count <= fieldLayers.Count) { return false; }
        // add new fields to main fieldLayers
        foreach (FloorTileLayer ll in tempFieldLayerHash)
        {
            // List.Contains is a linear scan, so merging costs about existing tiles times found
            // tiles.
            if (this.fieldLayers.Contains(ll)) continue;
            this.fieldLayers.Add(ll);
        }
        fieldCount = fieldLayers.Count;
        VerifyAsKeeping();
        return true;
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
        return ReusableData.FormatString("AIPotentialSheepFarmLocation, P:{0}, baseCoord:{1}, layersHash:{2}", this.player.gameId, this.baseCoord.ToString(), ArrayExtensions.PrintCoordList(this.fieldLayers));
    }
    #region Persistence
    public override Int32 Serialise(Byte[] buffer, Int32 offset)
    {
        // Write order must match Deserialise exactly: base coordinate, field list, count,
        // footprint, path, two layer refs, tick, reason, then the base spec's data.
        offset = DataEncoder.Encode(this.baseCoord, buffer, offset);
        offset = DataEncoder.Encode(this.fieldLayers, buffer, offset);
        offset = DataEncoder.Encode(this.fieldCount, buffer, offset);
        // stuff for potential to keeping
        offset = DataEncoder.Encode(this.buildingCoordHash, buffer, offset);
        offset = DataEncoder.Encode(this.pathCoordHash, buffer, offset);
        // GetRef is called on both layers, so they must be non-null when the spec is serialised.
        offset = DataEncoder.EncodeObj(this.buildingEntranceLayer.GetRef(), buffer, offset);
        offset = DataEncoder.EncodeObj(this.buildingInitialFieldLayer.GetRef(), buffer, offset);
        offset = DataEncoder.Encode(this.lastProcessTick, buffer, offset);
        offset = DataEncoder.Encode(this.limitedReason, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override Int32 Deserialise(Byte[] buffer, Int32 offset)
    {
        offset = DataEncoder.Decode(out this.baseCoord, buffer, offset);
        // Field layers come back as references only; OnPostDeserialise turns them into layers.
        offset = DataEncoder.Decode(out this.fieldLayerRefs, buffer, offset);
        offset = DataEncoder.Decode(out this.fieldCount, buffer, offset);
        // stuff for potential to keeping
        offset = DataEncoder.Decode(out this.buildingCoordHash, buffer, offset);
        offset = DataEncoder.Decode(out this.pathCoordHash, buffer, offset);
        offset = DataEncoder.DecodeObj(out this.ppBuildingEntranceLayerRef, buffer, offset);
        offset = DataEncoder.DecodeObj(out this.ppBuildingInitialFieldLayerRef, buffer, offset);
        offset = DataEncoder.Decode(out this.lastProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out this.limitedReason, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
    #endregion
}
