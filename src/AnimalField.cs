/*
 * Places a field that can host one animal for its parent building, marks the tile that acts as the
 * building's entry, and keeps the neighbour shapes of its tiles up to date. OnCreation marks the
 * entry tile, refreshes shapes and spawns the animal unless the building is still under
 * construction; in that case OnConstructionComplete spawns it. The animal is saved by uid, turned
 * back into a reference in OnPostDeserialise, and destroyed with the field.
 */
using System.Collections.Generic;

public class AnimalField : Structure {

    /// <summary>
    /// Stays null when the info names no animal type or no spawn layer is found; it is saved as uid
    /// -1 then.
    /// </summary>
    protected Animal animal = null;

    public bool isEntryField = false;
	public FloorIntVector2 entryFieldCoord;
    /// <summary>
    /// Animal uid read by Deserialise and kept until OnPostDeserialise can look the entity up; -1
    /// means no animal.
    /// </summary>
    int ppAnimalUId = -1;

    public override void OnCreation(Player owner, Building parentBuilding, FloorTileLayer mainBaseLayer, FloorIntVector2 rotation) {
        base.OnCreation(owner, parentBuilding, mainBaseLayer, rotation);

        for(int i=0;i< occupierData.additionalBaseLayers.Count;i++) {

            FloorTileLayer layer = occupierData.additionalBaseLayers[i];
            // parentBuilding is used here without a null check, so an AnimalField must be created
            // with a parent. A tile is the entry when its offset from the building's main tile
            // equals the building's first structure allowance, rotated by the building's rotation.
            FloorIntVector2 offset = layer.coord - parentBuilding.occupierData.mainBaseLayer.coord;
            FloorIntVector2 structAllowance0 = FloorIntVector2.Rotate(parentBuilding.structuresData.GetInfo().structureAllowances[0].baseCoord, parentBuilding.occupierData.rotation);
            if(offset == structAllowance0) {
                SetIsEntryField(true, layer.coord);
                parentBuilding.structuresData.SetEntryStructure(this);
            }
        }
        
        // shouldMatchFieldId false lets tiles of other same-type fields in this building join the
        // shape, not just this field's own tiles.
        RefreshNeighbours(false, true);
        
        if(!parentBuilding.IsUnderConstruction()) {
            CreateAnimal();
        }
    }

    public override void OnPostDeserialise() {
        if(ppAnimalUId > -1) {
            animal = Game.instance.GetEntityByUId<Animal>(ppAnimalUId);
        }

        base.OnPostDeserialise();

        RefreshNeighbours(false, true);
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // Neighbouring AnimalFields are refreshed after the base teardown so each one recomputes
        // its tile shapes.
        for(int i=0;i< occupierData.additionalBaseLayers.Count;i++) {
            List<FloorTileLayer> neighbours = occupierData.additionalBaseLayers[i].GetNeighbours();
            for(int j=0;j< neighbours.Count;j++) {
                AnimalField field;
                if(neighbours[j].HasOccupier(out field)) {
                    field.RefreshNeighbours(false, true);
                }
            }
        }

        if(animal != null) {
            Game.instance.DestroyAnimal(animal);
        }
    }

    /// <summary>
    /// Spawns the animal that OnCreation held back while the building was under construction.
    /// </summary>
    public override void OnConstructionComplete() {
        base.OnConstructionComplete();
        CreateAnimal();
    }

    public void SetIsEntryField(bool isEntryField, FloorIntVector2 entryFieldOffset) {
        this.isEntryField = isEntryField;
        this.entryFieldCoord = entryFieldOffset;
    }

    public override bool CanRemove(out ValidityResultType resultType) {
        resultType = ValidityResultType.None;

        // The entry tile can never be removed, and resultType is left as None in that case.
        if(this.isEntryField == true) {
            return false;
        }

        return base.CanRemove(out resultType);
    }

    protected virtual void CreateAnimal() {
        // The animal spawns on a random additional tile, picked through the owner's random source
        // keyed by this uid. A field with no additional tiles uses its main tile instead.
        if(GetInfo<AnimalFieldInfo>().animalTypeId != AnimalID._NONE) {

            FloorTileLayer layer = null;
            if(occupierData.additionalBaseLayers.Count > 0) {
                layer = occupierData.additionalBaseLayers[ownerData.owner.GetRandomRange(0, occupierData.additionalBaseLayers.Count, uid)];
            } else {
                layer = occupierData.mainBaseLayer;
            }
            if(layer != null) {
                animal = Game.instance.CreateAnimal(GetInfo<AnimalFieldInfo>().animalTypeId, layer, parentBuilding, this);
            }
        }
    }

    public override int Serialise(byte[] buffer, int offset) {
        // Field order here must match Deserialise, and this class writes its own fields before the
        // base class writes its fields.
        offset = DataEncoder.Encode((animal != null ? animal.uid : -1), buffer, offset);
        offset = DataEncoder.Encode(isEntryField, buffer, offset);
		offset = DataEncoder.EncodeObj(entryFieldCoord, buffer, offset);
		return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out ppAnimalUId, buffer, offset);
        offset = DataEncoder.Decode(out isEntryField, buffer, offset);
        offset = DataEncoder.DecodeObj<FloorIntVector2>(out entryFieldCoord, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
