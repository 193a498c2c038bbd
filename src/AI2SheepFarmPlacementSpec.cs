using System;
using System.Collections.Generic;

/// <summary>
/// Placement plan for one sheep farm: the building footprint, the access path from its entrance,
/// and the pasture field tiles. It is rebuilt from baseCoord whenever allocation runs.
/// </summary>
public class AI2SheepFarmPlacementSpec : AI2BuildingPlacementSpec {

	/* PUBLIC MEMEBERS */
	public FloorIntVector2 baseCoord;
	public List<FloorTileLayer> fieldLayers = new List<FloorTileLayer>();
	public int fieldCount;
	public FloorTileLayer buildingEntranceLayer;
	public FloorTileLayer buildingInitialFieldLayer;
	public HashSet<FloorIntVector2> buildingCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	public HashSet<FloorIntVector2> pathCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	public int lastProcessTick;
	public AI2BuildingPlacementSpec.LimitedReason limitedReason = AI2BuildingPlacementSpec.LimitedReason._Unset;
	
	private Player player;
	private FloorTileLayerRef ppBuildingEntranceLayerRef;
	private FloorTileLayerRef ppBuildingInitialFieldLayerRef;
    private List<FloorTileLayerRef> fieldLayerRefs = new List<FloorTileLayerRef>();

    public override byte byteTypeId { get { return (byte)AI2BuildingPlacementSpec.Type.Sheep_Farm; } set { } }


	/* FUNCTIONS */
	public void OnCreation(Player player, FloorIntVector2 coord){
		// The entrance starts at the base coordinate until TryAllocateBuilding picks a real
		// candidate.
		this.player = player;
		this.entranceCoord = this.baseCoord = coord;
	}

	/// <summary>
	/// Turns the layer refs read in Deserialise back into live layers. A ref whose layer no longer
	/// resolves is dropped, so fieldLayers can end up shorter than the saved fieldCount.
	/// </summary>
	public override void OnPostDeserialise(AI2LogicData logicData) {
		base.OnPostDeserialise(logicData);

		this.player = logicData.player;

		foreach(FloorTileLayerRef ppFieldLayer in this.fieldLayerRefs) {
			FloorTileLayer fieldLayer = ppFieldLayer.GetLayer();
			if( fieldLayer != null ) {
				this.fieldLayers.Add(fieldLayer);
			}
		}
		// The refs are used up here, so calling this a second time adds no duplicate field layers.
		this.fieldLayerRefs.Clear();

		this.buildingEntranceLayer = this.ppBuildingEntranceLayerRef.GetLayer();
		this.buildingInitialFieldLayer = this.ppBuildingInitialFieldLayerRef.GetLayer();
	}


	/// <summary>
	/// Reserves field tiles from index 1 onward, marking each so road paths avoid it. Each entry is
	/// also recorded on this spec through AddEntry.
	/// </summary>
	public override void Reserve(AI2LogicData logicData, Entity entity = null) {
		base.Reserve(logicData, entity);
		for( int i = 1; i < this.fieldLayers.Count; ++i ) {
			FloorTileLayer floorLayer = this.fieldLayers[i];

			AI2CoordReservationEntry entry = logicData.GetCoordReservationEntry();
			entry.type = AI2CoordReservationEntry.Type.Sheep_Farm;
			entry.entity = entity;
			entry.isRoadPathBlocked = true;

			logicData.ReserveCoord(floorLayer.coord, entry);
			this.AddEntry(entry, floorLayer.coord);
		}
	}

	/// <summary>
	/// Tries the 3x3 block of entrances around baseCoord against every direction. A candidate
	/// replaces the kept plan only when it yields more fields than the current plan and at least
	/// the required count. Returns true if any fields are held afterwards.
	/// </summary>
	public bool TryAllocateBuilding() {
		// NOTE: The main reason that I don't calculate the pasture building locations ahead of time and save them is because we would need 
		//  to constantly recalculate do to the possibility of other buildings being built in their locations and ruining the pasture
		//  completely.

		BuildingInfo buildingInfo = BuildingID.Sheep_Farm.ToInfo();
		// The required field count comes from the first structure allowance of the level 1 farm.
		int requiredFieldsCount = buildingInfo.GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;

		this.limitedReason = LimitedReason._Unset;

		bool isSearchComplete = false;
		const int offsetRange = 1;
		// With offsetRange 1 this checks 9 entrance tiles times the number of directions. The
		// search stops as soon as a full set of fields is found.
		for( int xi = -offsetRange; xi <= offsetRange && !isSearchComplete; ++xi ) {
			for( int yi = -offsetRange; yi <= offsetRange && !isSearchComplete; ++yi ) {
				for(int di = 0; di < FloorIntVector2.directions.Length && !isSearchComplete; ++di) {
					FloorIntVector2 currEntranceCoord = new FloorIntVector2(this.baseCoord.x + xi, this.baseCoord.y + yi);

					FloorTileLayer entranceLayer = Game.instance.floorData.GetLandLayer(currEntranceCoord);
					if(entranceLayer == null) {
						continue;
					}

					FloorIntVector2 currRotation = FloorIntVector2.directions[di];
					if(!Game.instance.IsValidBuildingPosition(this.player, entranceLayer, BuildingID.Sheep_Farm, Age.LEVEL_1, currRotation,
						false, 0, TerritoryOwnershipRequirementType.PlayerOwned, true, ref ReusableData.tempValidityResult, null, null, false, null, null)) {
						continue;
					}
						
					this.tempBuildingCoordsHash.Clear();
					foreach(BuildingBaseOffset currOffset in buildingInfo.baseOffsets) {
						// Each footprint offset is pushed one tile forward before rotating, so the
						// footprint lies past the entrance tile and not on it.
						FloorIntVector2 floorRelativeCoord = FloorIntVector2.Rotate(currOffset.coord + new FloorIntVector2(0, 1), currRotation);
						FloorIntVector2 worldCoord = currEntranceCoord + floorRelativeCoord;
						this.tempBuildingCoordsHash.Add(worldCoord);
					}

					// Searches up to 8 steps from the entrance while avoiding the footprint tiles.
					// An empty result means there is no route, so this candidate is skipped.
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

					// NOTE:
					//  You would think that the 'CalculatePotentialSheepFieldLayers' function would use the building entrance layer as the starting point,
					//   but no. It has to use the first field layer as the starting point since it doesn't have a connection to the pathing system originally.
					//   This is why I have to do this next bit.
					FloorIntVector2 firstFieldRelativeCoord = new FloorIntVector2(0, 4);
					// The first field sits 4 tiles ahead of the entrance in the chosen rotation.
					// For a rotation pointing down y, the offset (0,4) becomes (0,-4).
					firstFieldRelativeCoord = FloorIntVector2.Rotate(firstFieldRelativeCoord, currRotation);
					FloorTileLayer currInitialFieldLayer = Game.instance.floorData.GetLandLayer(entranceLayer.coord + firstFieldRelativeCoord);

					// NOTE: Add the first field layer to the 'tempFieldLayerHash' so that the 'CalculatePotentialSheepFieldLayers' function 
					//   starts calculating from there.
					this.tempFieldLayerHash.Clear();
					this.tempFieldLayerHash.Add(currInitialFieldLayer);

					this.tempResultLayers.Clear();

					StructureInfo sheepFieldInfo = StructureID.Sheep_Field.ToInfo();

					this.tempTerrainCategoryHash.Clear();
					Requirement terrainCategoryRequirement = 
						sheepFieldInfo.baseOffsets[0].requirements.Find((Requirement _req) => { return _req.type == Requirement.Type.IsTerrainCategory; });
					if(terrainCategoryRequirement != null) {
						foreach(int terrainCategoryInt in terrainCategoryRequirement.matchIdHash) {
							this.tempTerrainCategoryHash.Add((TerrainCategory)terrainCategoryInt);
						}
					}

                    AI2BuildingPlacementSpec.LimitedReason fieldCalcLimitedReason = LimitedReason._Unset;
                    FloorTileLayerPathfinder.CalculatePotentialSheepFieldLayers(this.player, this.player.ai2, currInitialFieldLayer, this.tempTerrainCategoryHash, 
                        requiredFieldsCount, 28, this.tempBuildingCoordsHash, this.tempPathCoordsHash, 
                        this.tempFieldLayerHash, this.tempResultLayers, -1, ref fieldCalcLimitedReason);
					this.lastProcessTick = Game.instance.gameTick;

                    // Only a strictly larger field set can replace the kept one. On a tie, the
                    // earlier candidate stays.
                    if( this.tempFieldLayerHash.Count > this.fieldLayers.Count ) {
						bool shouldKeep = true;
						// A short set is discarded. Only the first non-unset limit reason is kept,
						// so the caller can see why fields ran short.
						if(this.tempFieldLayerHash.Count < requiredFieldsCount) {
							if( this.limitedReason == LimitedReason._Unset && fieldCalcLimitedReason != LimitedReason._Unset ) {
								this.limitedReason = fieldCalcLimitedReason;
							}

							shouldKeep = false;
						}

                        if(shouldKeep){
							this.buildingEntranceLayer = entranceLayer;
							this.buildingInitialFieldLayer = currInitialFieldLayer;
							this.limitedReason = fieldCalcLimitedReason;

							this.buildingCoordHash.Clear();
							foreach(FloorIntVector2 coord in this.tempBuildingCoordsHash) {
								this.buildingCoordHash.Add(coord);
							}

							this.pathCoordHash.Clear();
							foreach(FloorIntVector2 coord in this.tempPathCoordsHash) {
								this.pathCoordHash.Add(coord);
							}

							this.fieldLayers.Clear();
							foreach(FloorTileLayer floorLayer in this.tempFieldLayerHash) {
								this.fieldLayers.Add(floorLayer);
							}
							// fieldCount mirrors fieldLayers here, and it is what gets saved.
							this.fieldCount = this.fieldLayers.Count;

							this.entranceCoord = currEntranceCoord;
							this.rotation = currRotation;
							this.isFlipped = false;

							if( this.fieldCount >= requiredFieldsCount ) {
								isSearchComplete = true;
							}
                        }
					}
				}
			}
		}

		// Zero fields means no candidate was ever kept. In that case a generic reason is set if
		// none was recorded.
		if(this.fieldCount <= 0) {
			if(this.limitedReason == LimitedReason._Unset) {
				this.limitedReason = LimitedReason._AnythingElse;
			}

			return false;
		} else {
			return true;
		}
	}

	private HashSet<FloorTileLayer> tempFieldLayerHash = new HashSet<FloorTileLayer>();
	private HashSet<FloorIntVector2> tempBuildingCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private HashSet<FloorIntVector2> tempPathCheckCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
	private HashSet<FloorIntVector2> tempPathCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    private List<FloorTileLayer> tempResultLayers = new List<FloorTileLayer>();
    private HashSet<TerrainCategory> tempTerrainCategoryHash = new HashSet<TerrainCategory>( TerrainCategoryComparer.instance );

	/// <summary>
	/// Reruns the field search from the saved initial field, using the stored footprint and path.
	/// The limit passed here is 30, where TryAllocateBuilding passes 28. limitedReason is reset
	/// first so it reflects only this run.
	/// </summary>
	public bool ReprocessFields() {
		// NOTE:
		//  We have to do this even though we don't need to do most of the old check because we need the terrain actually around us doesn't ruin our
		//  calculations. In some cases terrain will unexplore, becoming invalid. In those cases we don't want to give up on the whole field system we
		//  have constructed, we'd like to keep as much as possible and move forward with what we have.
		this.lastProcessTick = Game.instance.gameTick;

		int requiredFieldsCount = BuildingID.Sheep_Farm.ToInfo().GetAgeCompInfo<BuildingStructuresDataInfo>(Age.LEVEL_1).structureAllowances[0].amount;

		this.tempFieldLayerHash.Clear();
        this.tempResultLayers.Clear();

        this.tempTerrainCategoryHash.Clear();
        Requirement terrainCategoryRequirement =
            StructureID.Sheep_Field.ToInfo().baseOffsets[0].requirements.Find((Requirement _req) => { return _req.type == Requirement.Type.IsTerrainCategory; });
        if(terrainCategoryRequirement != null) {
            foreach(int terrainCategoryInt in terrainCategoryRequirement.matchIdHash) {
                this.tempTerrainCategoryHash.Add((TerrainCategory)terrainCategoryInt);
            }
        }

        // NOTE: It's important that we run this limitIndex stuff or else sheep will stay in pastures that they should be removed from when the pasture
        //   field calculation fails for whatever reason. It's a critical function.
        this.limitedReason = LimitedReason._Unset;
        FloorTileLayerPathfinder.CalculatePotentialSheepFieldLayers( this.player, this.player.ai2, this.buildingInitialFieldLayer, this.tempTerrainCategoryHash,
            requiredFieldsCount, 30, this.buildingCoordHash, this.pathCoordHash, this.tempFieldLayerHash, this.tempResultLayers, 
            -1, ref this.limitedReason);
        
        // Found layers replace the existing list. This only happens when
        // the new set is larger than the list held now.
        if( this.tempFieldLayerHash.Count > this.fieldLayers.Count ) {
            this.fieldLayers.Clear();
            foreach( FloorTileLayer fieldLayer in tempFieldLayerHash ) {
                this.fieldLayers.Add( fieldLayer );
            }
			this.fieldCount = this.fieldLayers.Count;

			this.VerifyAsKeeping();

			return true;
		} else {
			return false;
		}
	}

	public void VerifyAsKeeping() {
	}

	public void Deactivate() {
	}

	public override string ToString() {
		return string.Format("AIPotentialSheepFarmLocation, P:{0}, baseCoord:{1}, layersHash:{2}", 
			this.player.gameId, this.baseCoord.ToString(), this.fieldLayers.PrintCoordList());
	}

	/// <summary>
	/// The write order must match Deserialise exactly. The base class data comes last.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(this.baseCoord, buffer, offset);
		offset = DataEncoder.Encode(this.fieldLayers, buffer, offset);
		offset = DataEncoder.Encode(this.fieldCount, buffer, offset);
		offset = DataEncoder.Encode(this.buildingCoordHash, buffer, offset);
		offset = DataEncoder.Encode(this.pathCoordHash, buffer, offset);
		offset = DataEncoder.EncodeObj(this.buildingEntranceLayer.GetRef(), buffer, offset);
		offset = DataEncoder.EncodeObj(this.buildingInitialFieldLayer.GetRef(), buffer, offset);
		offset = DataEncoder.Encode(this.lastProcessTick, buffer, offset);
		offset = DataEncoder.Encode(this.limitedReason, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Field and entrance layers are read as refs here and resolved later in OnPostDeserialise.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out this.baseCoord, buffer, offset);

		offset = DataEncoder.Decode(out this.fieldLayerRefs, buffer, offset);

		offset = DataEncoder.Decode(out this.fieldCount, buffer, offset);
		offset = DataEncoder.Decode(out this.buildingCoordHash, buffer, offset);
		offset = DataEncoder.Decode(out this.pathCoordHash, buffer, offset);
		offset = DataEncoder.DecodeObj(out this.ppBuildingEntranceLayerRef, buffer, offset);
		offset = DataEncoder.DecodeObj(out this.ppBuildingInitialFieldLayerRef, buffer, offset);
		offset = DataEncoder.Decode(out this.lastProcessTick, buffer, offset);
        offset = DataEncoder.Decode(out this.limitedReason, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
