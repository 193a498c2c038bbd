/*
 * Places one structure, or one per listed floor tile layer, inside a parent building, in two
 * phases: a preview and a final placement. Prepare creates temporary structures on each target
 * layer, marks those layers as claimed by this command and records the structures under
 * preparedCommandUId in the game's prepared-entity dictionary. Unprepare reads that same
 * dictionary entry to release the layers and hide the previews. Process later checks the building
 * and each position again and creates the real structures. Each constructor sets at most one of
 * the single layer field and the layer list, and both are serialised.
 */
using System.Collections.Generic;

public class CreateStructureUserCommand : UserCommand
{
	/// <summary>
	/// Cast to a byte to pick the object type that PrepareLayer generates for the preview.
	/// </summary>
	public StructureID structureTypeId;
	/// <summary>
	/// Rotates each footprint offset in PrepareLayer and is turned into a vector by
	/// FloorIntVector2.CreateFromRotationInt in Process. It is serialised as a single byte, so only
	/// values 0 to 255 come back unchanged from Deserialise.
	/// </summary>
	public int rotation;
	/// <summary>
	/// Target layer for the single-structure form. When non-null it takes priority over
	/// floorTileLayerRefs in both Prepare and Process.
	/// </summary>
	public FloorTileLayerRef floorTileLayerRef;
	/// <summary>
	/// Target layers for the multi-structure form, read only when floorTileLayerRef is null.
	/// </summary>
	public List<FloorTileLayerRef> floorTileLayerRefs;
	/// <summary>
	/// The building is held by uid and resolved again in each of Prepare, Unprepare and Process,
	/// rather than kept as a Building object.
	/// </summary>
	public int parentBuildingUId;

    public override byte byteTypeId { get { return 1; } set { } }

    /// <summary>
    /// Leaves both layer fields null until Deserialise fills them.
    /// </summary>
    public CreateStructureUserCommand() { }
	public CreateStructureUserCommand(Building parentBuilding, StructureID structureTypeId, int rotation, FloorTileLayer layer) {
		this.parentBuildingUId = parentBuilding.uid;
        this.structureTypeId = structureTypeId;
        this.rotation = rotation;
        // Only the reference is kept, so the layer is looked up again with GetLayer when the
        // command runs.
        this.floorTileLayerRef = layer.GetRef();
	}
	public CreateStructureUserCommand(Building parentBuilding, StructureID structureTypeId, int rotation, List<FloorTileLayer> layers) {
		this.parentBuildingUId = parentBuilding.uid;
        this.structureTypeId = structureTypeId;
        this.rotation = rotation;
        // Builds a new list of references in the same order as the layers. An empty input gives an
        // empty list, and Process then returns false.
        this.floorTileLayerRefs = new List<FloorTileLayerRef>();
        foreach(var layer in layers) {
            this.floorTileLayerRefs.Add( layer.GetRef() );
        }
	}
	public CreateStructureUserCommand(Building parentBuilding, StructureID structureTypeId, int rotation, List<FloorTileLayerRef> layersRef) {
		this.parentBuildingUId = parentBuilding.uid;
        this.structureTypeId = structureTypeId;
        this.rotation = rotation;
        // The caller's list itself is stored, not a copy, so later changes to that list change
        // what this command places.
        this.floorTileLayerRefs = layersRef;
	}
	public override void Prepare()
	{
		base.Prepare();
		
		// If the building no longer exists, nothing is registered and no preview is made.
		Building parentBuilding = Game.instance.GetEntityByUId<Building>(parentBuildingUId);
		if (parentBuilding == null) {
			return;
		}

		// Registers this command with the building's structure data before any preview exists;
		// Unprepare removes it again.
		parentBuilding.structuresData.AddAdditionStructurePreparedCommands(this);

		// Only one branch runs, and the single layer wins if both fields are set.
		if(floorTileLayerRef != null) {
			PrepareLayer(parentBuilding, floorTileLayerRef.GetLayer());
		}
		else if (floorTileLayerRefs != null)
		{
			foreach(var layerRef in floorTileLayerRefs) {
				PrepareLayer(parentBuilding, layerRef.GetLayer());
			}
		}
	}

	/// <summary>
	/// Builds one preview structure on a layer. It generates the object, gives it a temporary uid,
	/// collects the land layers its footprint occupies, claims them, and records the structure so
	/// Unprepare can find it.
	/// </summary>
	private void PrepareLayer(Building parentBuilding, FloorTileLayer layer) {
        var structure = Entity.GenerateObject<Structure>((byte)structureTypeId);
        structure.SetParentBuilding(parentBuilding);
        // The temporary uid is preparedEntityUIdOffset plus the counter's value before the
        // increment. With the counter at 0 and two layers, the previews get offset+0 and offset+1.
        structure.OnTempCreation(preparedEntityUIdOffset + preparedEntityUIdCounter++);
        List<FloorTileLayer> additionalLayers = new List<FloorTileLayer>();
        var structureInfo = structure.GetInfo<StructureInfo>();
        var baseOffsetsCount = structureInfo.baseOffsets.Count;
        // Each footprint offset is rotated by the command's rotation and added to the main layer's
        // coord to find a land layer. The layer is fetched for every offset but kept only when the
        // offset is flagged isOccupy.
        for(int i = 0 ; i < baseOffsetsCount ; i++){
            var baseOffset = structureInfo.baseOffsets[i];
	        var rotatedBaseOffset = FloorIntVector2.Rotate(baseOffset.coord, rotation);
            var additionalLayer = Game.instance.floorData.GetLandLayer(layer.coord + rotatedBaseOffset);
            if(baseOffset.isOccupy) {
                additionalLayers.Add(additionalLayer);
            }
        }
        // Main and additional layers are stored on the preview's temporary occupier data;
        // Unprepare reads them back from there to release each layer.
        structure.tempOccupierData.mainBaseLayer = layer;
        structure.tempOccupierData.additionalBaseLayers = additionalLayers;
        layer.AddPreparedOccupationCommandUId(uid); // BEWARE: done after the occupier creation so that the isPreparedButHidden flag is not stuck true
        // Claims the additional layers from last to first: the counter runs from Count-1 down to
        // 0, and the loop does nothing when the list is empty.
        var additionalLayersCount = additionalLayers.Count;
        while(additionalLayersCount-- > 0) {
            additionalLayers[additionalLayersCount].AddPreparedOccupationCommandUId(uid); // BEWARE: done after the occupier creation so that the isPreparedButHidden flag is not stuck true
        }
        // Only the main layer gets the preview as prepared occupier and has its terrain offsets
        // set, but Unprepare clears both on the additional layers too.
        layer.SetPreparedOccupier(structure);
        layer.SetTerrainOffsets(new FloorIntVector2(0, 0), 0, false, true, structure);

        structure.RefreshNeighbours(false, true);

        // Finds or creates the list of previews for this preparedCommandUId. Several layers in one
        // command therefore share one entry, which Unprepare removes in one step.
        List<Entity> trackedEntities;
        if (!Game.instance.preparedCommandUIdPreparedEntityDict.TryGetValue(preparedCommandUId, out trackedEntities))
        {
            trackedEntities = Game.instance.preparedCommandUIdPreparedEntityDict[preparedCommandUId] = new List<Entity>();
        }
        trackedEntities.Add(structure);

        // Rendering is created last, after the layers, neighbours and tracking are all in place.
        structure.CreateRender();
	}
	
	/// <summary>
	/// Undoes Prepare. It deregisters from the building if it still exists, then for each tracked
	/// preview releases the claim, prepared occupier and terrain offsets on its main and additional
	/// layers, and queues the preview to be hidden.
	/// </summary>
	public override void Unprepare()
	{
		base.Unprepare();

		Building parentBuilding = Game.instance.GetEntityByUId<Building>(parentBuildingUId);
		// When the building is gone only the deregistration is skipped; the tracked previews are
		// still cleaned up below.
		if (parentBuilding != null) {
			parentBuilding.structuresData.RemoveAdditionStructurePreparedCommands(this);
		}

        List<Entity> trackedEntities;
        if (Game.instance.preparedCommandUIdPreparedEntityDict.TryGetValue(preparedCommandUId, out trackedEntities))
        {
            foreach (var entity in trackedEntities)
            {
                var structure = entity as Structure;
                structure.tempOccupierData.mainBaseLayer.RemovePreparedOccupationCommandUId();
                structure.tempOccupierData.mainBaseLayer.UnsetPreparedOccupier();
                structure.tempOccupierData.mainBaseLayer.ClearTerrainOffsets(false);
                foreach(var additionalLayer in structure.tempOccupierData.additionalBaseLayers) {
                    additionalLayer.RemovePreparedOccupationCommandUId();
                    additionalLayer.UnsetPreparedOccupier();
                    additionalLayer.ClearTerrainOffsets(false);
                }
                GameRender.instance.QueueEntityRenderHide(structure);
            }
            // Removing the entry means a second Unprepare finds nothing left to release.
            Game.instance.preparedCommandUIdPreparedEntityDict.Remove(preparedCommandUId);
        }
	}

    /// <summary>
    /// Returns false without creating anything if the building is missing, cannot take structures
    /// or is at its structure limit. Otherwise it creates structures only on positions that pass
    /// IsValidStructurePosition.
    /// </summary>
    public override bool Process() {
        Building parentBuilding = Game.instance.GetEntityByUId<Building>(parentBuildingUId);
        if(parentBuilding == null) {
            return false;
        }

        if(!parentBuilding.structuresData.CanPlaceStructure()) {
            return false;
        }

        if (parentBuilding.structuresData.IsAtStructureLimit()) {
            return false;
        }

        var player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
        Structure structure = null;
        if(floorTileLayerRef != null) {
            // The position check below also receives whether the building has no structures yet.
            var layer = floorTileLayerRef.GetLayer();
            // The position is checked before creating the structure.
            if (!Game.instance.IsValidStructurePosition(player, structureTypeId, parentBuilding, layer, FloorIntVector2.CreateFromRotationInt(rotation), parentBuilding.structuresData.structures.Count == 0, ref ReusableData.tempValidityResult)) {
                return false;
            }

            structure = Game.instance.CreateStructure(structureTypeId, layer, FloorIntVector2.CreateFromRotationInt(rotation), player, parentBuilding);
        }
        else if(floorTileLayerRefs != null)
        {
            // In the list path, the result reflects only the last structure created. An empty list leaves
            // structure null, so Process returns false.
            foreach(var layerRef in floorTileLayerRefs) {
                // The limit is checked again before each layer, so the loop stops as soon as the
                // building reports it has reached it.
                if (parentBuilding.structuresData.IsAtStructureLimit()) {
                    break;
                }
                var layer = layerRef.GetLayer();
                // An invalid position skips only that layer and the remaining layers are still
                // tried. The no-structures-yet flag is recomputed each time from the current
                // count.
                if (!Game.instance.IsValidStructurePosition(player, structureTypeId, parentBuilding, layer, FloorIntVector2.CreateFromRotationInt(rotation), parentBuilding.structuresData.structures.Count == 0, ref ReusableData.tempValidityResult)) {
                    continue;
                }
                structure = Game.instance.CreateStructure(structureTypeId, layer, FloorIntVector2.CreateFromRotationInt(rotation), player, parentBuilding);
            }
        }

        return structure != null;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - structureTypeId: {1}, floorTileLayerRef: {2}, rotation: {3}, parentBuildingUId: {4}", base.ToString(), structureTypeId, floorTileLayerRef, rotation, parentBuildingUId);
    }

	/// <summary>
	/// Writes the structure type, the rotation as one byte, the single layer reference, the
	/// building uid and the nullable list, then the base fields. Deserialise must read them in this
	/// same order.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(structureTypeId, buffer, offset);
        offset = DataEncoder.Encode((byte)rotation, buffer, offset);
        offset = DataEncoder.EncodeObj(floorTileLayerRef, buffer, offset);
        offset = DataEncoder.Encode(parentBuildingUId, buffer, offset);
        offset = DataEncoder.EncodeNullableList(floorTileLayerRefs, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out structureTypeId, buffer, offset);
        byte _rotation;
        offset = DataEncoder.Decode(out _rotation, buffer, offset);
        rotation = _rotation;
	    // From bundle version 1345 the reference is read with DecodeObj. Below that a new
	    // reference is always constructed and read with its own Deserialise, so floorTileLayerRef
	    // is non-null after such a read.
	    if (CoreManager.instance.currentDeserialiseBundleVersion >= 1345) {
            offset = DataEncoder.DecodeObj<FloorTileLayerRef>(out floorTileLayerRef, buffer, offset);
	    }
        else {
            floorTileLayerRef = new FloorTileLayerRef();
            offset = floorTileLayerRef.Deserialise(buffer, offset);
        }
        offset = DataEncoder.Decode(out parentBuildingUId, buffer, offset);
	    // The layer list is read only from bundles at version 1345 or above; otherwise this method
	    // does not set floorTileLayerRefs.
	    if (CoreManager.instance.currentDeserialiseBundleVersion >= 1345) {
            offset = DataEncoder.DecodeNullableList<FloorTileLayerRef>(out floorTileLayerRefs, buffer, offset);
	    }
	    return base.Deserialise(buffer, offset);
	}

}
