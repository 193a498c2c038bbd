/*
 * Finds and holds a wheat farm site with its fields around a base coordinate. OnCreation sets the
 * player and base. TryAllocateBuilding tries entrance positions and rotations, copying the kept
 * candidate's building tiles, path tiles and field layers into the public fields. Reserve then
 * claims every field tile in the logic data. After loading, Deserialise leaves only layer
 * references, and OnPostDeserialise must run next to turn them into layers and restore the player.
 */
using System;
using System.Collections.Generic;

public class AI2WheatFarmPlacementSpec : AI2BuildingPlacementSpec {

	/* MEMEBERS */
	public FloorIntVector2 baseCoord;
	/// <summary>
	/// Filled from the main-layer result of the field search. Its count is what TryAllocateBuilding
	/// measures against the required field count.
	/// </summary>
	public List<FloorTileLayer> fieldMainLayers = new List<FloorTileLayer>();
	/// <summary>
	/// Set to fieldMainLayers.Count whenever a candidate is kept, and it decides
	/// TryAllocateBuilding's result.
	/// </summary>
	public int fieldsCount;
	/// <summary>
	/// Every field tile found. Reserve claims these, and a new candidate must have more tiles than
	/// this list to replace it.
	/// </summary>
	public List<FloorTileLayer> fieldAllLayers = new List<FloorTileLayer>();
	public FloorTileLayer buildingEntranceLayer;
	public HashSet<FloorIntVector2> buildingCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	public HashSet<FloorIntVector2> pathCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	public int lastProcessTick;
	private AI2BuildingPlacementSpec.LimitedReason limitedReason = AI2BuildingPlacementSpec.LimitedReason._Unset;

	private Player player;
	/// <summary>
	/// Hold decoded references until OnPostDeserialise resolves them into layers.
	/// </summary>
	private FloorTileLayerRef ppBuildingEntranceLayerRef;
    private List<FloorTileLayerRef> ppFieldMainLayerRefs = new List<FloorTileLayerRef>();
    private List<FloorTileLayerRef> ppFieldAllLayerRefs = new List<FloorTileLayerRef>();

    public override byte byteTypeId { get { return (byte)AI2BuildingPlacementSpec.Type.Wheat_Farm; } set { } }


	/* FUNCTIONS */
	public void OnCreation(Player player, FloorIntVector2 coord){
		this.player = player;
		// The entrance starts at the base coordinate and moves when a candidate is kept.
		this.entranceCoord = this.baseCoord = coord;
	}

	public override void OnPostDeserialise(AI2LogicData logicData) {
		base.OnPostDeserialise(logicData);

		this.player = logicData.player;

		// References whose layer no longer resolves are dropped, so the lists can come back
		// shorter than they were saved. Resolved layers are appended to the existing lists.
		foreach(FloorTileLayerRef ppFieldLayer in this.ppFieldMainLayerRefs) {
			FloorTileLayer fieldLayer = ppFieldLayer.GetLayer();
			if( fieldLayer != null ) {
				this.fieldMainLayers.Add(fieldLayer);
			}
		}

		foreach(FloorTileLayerRef ppFieldLayer in this.ppFieldAllLayerRefs) {
			FloorTileLayer fieldLayer = ppFieldLayer.GetLayer();
			if(fieldLayer != null) {
				this.fieldAllLayers.Add(fieldLayer);
			}
		}

		this.buildingEntranceLayer = this.ppBuildingEntranceLayerRef.GetLayer();
	}


	public override void Reserve(AI2LogicData logicData, Entity entity = null) {
		base.Reserve(logicData, entity);
		// Starts at index 0, so every tile in fieldAllLayers gets a reservation that blocks road
		// paths. Each entry is also recorded on this spec via AddEntry.
		for( int i = 0; i < this.fieldAllLayers.Count; ++i ) {
			FloorTileLayer floorLayer = this.fieldAllLayers[i];

			AI2CoordReservationEntry entry = logicData.GetCoordReservationEntry();
			entry.type = AI2CoordReservationEntry.Type.Wheat_Farm;
			entry.entity = entity;
			entry.isRoadPathBlocked = true;

			logicData.ReserveCoord(floorLayer.coord, entry);
			this.AddEntry(entry, floorLayer.coord);
		}
	}

	/// <summary>
	/// Same 3x3-by-direction search as the sheep farm, with two extra rules. A candidate needs at
	/// least 8 field tiles. Below the required count, it is kept only if the field search reports
	/// a limit reason.
	/// </summary>
	public bool TryAllocateBuilding() {
		// NOTE: The main reason that I don't calculate the pasture building locations ahead of time and save them is because we would need 
		//  to constantly recalculate do to the possibility of other buildings being built in their locations and ruining the pasture
		//  completely.
		BuildingID buildingTypeId = BuildingID.Wheat_Farm;
		Age age = Age.LEVEL_1;
		BuildingInfo buildingInfo = buildingTypeId.ToInfo();
		StructureInfo fieldStructureInfo = StructureID.Wheat_Field.ToInfo();
		// The required field count is the first structure allowance of the building at level 1.
		int requiredFieldsCount = buildingInfo.GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;

		// Set once a kept candidate reaches the required count. It stops all three loops.
		bool isSearchComplete = false;
		const int offsetRange = 1;
		// Tries the 3x3 block of entrance coordinates around baseCoord, each with every direction.
		for( int xi = -offsetRange; xi <= offsetRange && !isSearchComplete; ++xi ) {
			for( int yi = -offsetRange; yi <= offsetRange && !isSearchComplete; ++yi ) {
				for(int di = 0; di < FloorIntVector2.directions.Length && !isSearchComplete; ++di) {
					FloorIntVector2 currEntranceCoord = new FloorIntVector2(this.baseCoord.x + xi, this.baseCoord.y + yi);

					FloorTileLayer entranceLayer = Game.instance.floorData.GetLandLayer(currEntranceCoord);
					if(entranceLayer == null) {
						continue;
					}

					FloorIntVector2 currRotation = FloorIntVector2.directions[di];
					if(!Game.instance.IsValidBuildingPosition(this.player, entranceLayer, buildingTypeId, age, currRotation,
						false, 0, TerritoryOwnershipRequirementType.PlayerOwned, true, ref ReusableData.tempValidityResult, null, null, false, null, null)) {
						continue;
					}
						
					this.tempBuildingCoordsHash.Clear();
					foreach(BuildingBaseOffset currOffset in buildingInfo.baseOffsets) {
						// Each base offset is shifted by (0,1) before rotating. For example,
						// offset (1,0) becomes (1,1), is rotated, then added to the entrance
						// coordinate.
						FloorIntVector2 floorRelativeCoord = FloorIntVector2.Rotate(currOffset.coord + new FloorIntVector2(0, 1), currRotation);
						FloorIntVector2 worldCoord = currEntranceCoord + floorRelativeCoord;
						this.tempBuildingCoordsHash.Add(worldCoord);
					}

					// A candidate with no path out from its entrance is skipped.
					List<FloorTileLayer> pathLayers = FloorTileLayerPathfinder.CalculateNearestAvailablePath(this.player, this.player.ai2, entranceLayer, 8, this.tempBuildingCoordsHash);
					if(pathLayers.Count <= 0) {
						continue;
					}
					// NOTE: Remove the starting location. The AI doesn't actually require any passible space to build this.
					pathLayers.RemoveAt(pathLayers.Count-1);

					this.tempPathCoordsHash.Clear();
					foreach(FloorTileLayer pathLayer in pathLayers) {
						this.tempPathCoordsHash.Add(pathLayer.coord);
					}

					// These scratch collections are shared across candidates and calls, so they
					// must be emptied before each search.
					this.tempResultMainLayers.Clear();
					this.tempFieldLayerHash.Clear();
					this.tempResultMainLayerHash.Clear();
					this.tempResultAllLayers.Clear();

					AI2BuildingPlacementSpec.LimitedReason fieldCalcLimitedReason = LimitedReason._Unset;
					// Fills tempFieldLayerHash with all tiles, plus the main-layer list and set
					// and the all-layer list. It can also report why the result was limited.
					FloorTileLayerPathfinder.CalculatePotentialWheatFieldLayers(this.player, this.player.ai2, fieldStructureInfo, entranceLayer, 
						requiredFieldsCount, 14, this.tempBuildingCoordsHash, this.tempPathCoordsHash, 
                        this.tempFieldLayerHash, this.tempResultMainLayers, this.tempResultMainLayerHash, this.tempResultAllLayers, 
                        -1, ref fieldCalcLimitedReason );
					this.lastProcessTick = Game.instance.gameTick;

                    // Example: with 10 held tiles, a candidate with 12 is considered but one with
                    // 10 is not.
                    if( this.tempFieldLayerHash.Count > this.fieldAllLayers.Count ) {
						bool shouldKeep = true;
						// Example with a required count of 12: 7 tiles are rejected; 10 tiles with
						// no limit reason are rejected; 10 tiles with a limit reason are kept.
						if(this.tempFieldLayerHash.Count < 8) {
							shouldKeep = false;
						} else if(this.tempFieldLayerHash.Count < requiredFieldsCount && fieldCalcLimitedReason == LimitedReason._Unset) {
							shouldKeep = false;
						}

                        if(shouldKeep){
							// Results are copied out because the scratch collections are reused by
							// the next candidate.
							this.buildingEntranceLayer = entranceLayer;
							this.limitedReason = fieldCalcLimitedReason;

							this.buildingCoordHash.Clear();
							foreach(FloorIntVector2 coord in this.tempBuildingCoordsHash) {
								this.buildingCoordHash.Add(coord);
							}

							this.pathCoordHash.Clear();
							foreach(FloorIntVector2 coord in this.tempPathCoordsHash){
								this.pathCoordHash.Add(coord);
							}

							this.fieldMainLayers.Clear();
							foreach(FloorTileLayer floorLayer in this.tempResultMainLayers) {
								this.fieldMainLayers.Add(floorLayer);
							}
							this.fieldsCount = this.fieldMainLayers.Count;

							this.fieldAllLayers.Clear();
							foreach(FloorTileLayer floorLayer in this.tempResultAllLayers) {
								this.fieldAllLayers.Add(floorLayer);
							}

							this.entranceCoord = currEntranceCoord;
							this.rotation = currRotation;
							this.isFlipped = false;

							// A kept candidate below the required count leaves the search running
							// in case a larger one turns up.
							if( this.fieldsCount >= requiredFieldsCount ) {
								isSearchComplete = true;
							}
                        }
					}
				}
			}
		}

		// A kept partial candidate still returns false, but its fields stay stored. Values kept in
		// earlier calls also count here.
		if( this.fieldsCount >= requiredFieldsCount ) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Per-call scratch space for TryAllocateBuilding, meaningful only during that call.
	/// </summary>
	private HashSet<FloorTileLayer> tempFieldLayerHash = new HashSet<FloorTileLayer>();
	private HashSet<FloorIntVector2> tempBuildingCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private HashSet<FloorIntVector2> tempPathCheckCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private HashSet<FloorIntVector2> tempPathCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private List<FloorTileLayer> tempResultMainLayers = new List<FloorTileLayer>();
	private HashSet<FloorTileLayer> tempResultMainLayerHash = new HashSet<FloorTileLayer>();
	private List<FloorTileLayer> tempResultAllLayers = new List<FloorTileLayer>();
	
	public void VerifyAsKeeping() {
	}

	public void Deactivate() {
	}

	public override string ToString() {
		return string.Format("AIPotentialOrchardLocation, P:{0}, entranceCoord:{1}, layersHash:{2}",
			this.player.gameId, this.entranceCoord.ToString(), this.fieldMainLayers.PrintCoordList());
	}

	/// <summary>
	/// The write order must match Deserialise exactly, because each step reads from the offset the
	/// previous one returned.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(this.baseCoord, buffer, offset);
		offset = DataEncoder.Encode(this.fieldMainLayers, buffer, offset);
		offset = DataEncoder.Encode(this.fieldAllLayers, buffer, offset);
		offset = DataEncoder.Encode(this.buildingCoordHash, buffer, offset);
		offset = DataEncoder.Encode(this.pathCoordHash, buffer, offset);
		// The entrance is stored as a layer reference, not a layer.
		offset = DataEncoder.EncodeObj(this.buildingEntranceLayer.GetRef(), buffer, offset);
		offset = DataEncoder.Encode(this.lastProcessTick, buffer, offset);
		offset = DataEncoder.Encode(this.limitedReason, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out this.baseCoord, buffer, offset);

		// Field lists are decoded as references here and resolved later in OnPostDeserialise.
		offset = DataEncoder.Decode(out this.ppFieldMainLayerRefs, buffer, offset);

		offset = DataEncoder.Decode(out this.ppFieldAllLayerRefs, buffer, offset);

		offset = DataEncoder.Decode(out this.buildingCoordHash, buffer, offset);
		offset = DataEncoder.Decode(out this.pathCoordHash, buffer, offset);
		offset = DataEncoder.DecodeObj(out this.ppBuildingEntranceLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out this.lastProcessTick, buffer, offset);
		offset = DataEncoder.Decode(out this.limitedReason, buffer, offset);
		// Base data comes last in both Serialise and Deserialise, keeping the two in step.
		return base.Deserialise(buffer, offset);
	}
}
