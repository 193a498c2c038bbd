/// <summary>
/// Models an animal entity that belongs to a building, with a small state value, a scattered spawn
/// position and binary save and load. OnCustomCreation links the animal to its owner building and
/// parent structure, takes its player owner from that building, builds a locomotor and offsets the
/// start position before base creation runs. Serialise writes uids in place of references.
/// Deserialise reads those uids into the pp fields, and OnPostDeserialise turns them back into
/// entities once entities can be looked up by uid.
/// </summary>
public class Animal : Entity {
    public enum State {
        IDLE,
        GOING_TO_FIELD,
        GRAZING,
    }

    public Animal.State state {
        get;
        protected set;
    }

    /// <summary>
    /// Saved and loaded with the other fields; it starts at -1, and within this class only
    /// Deserialise assigns it.
    /// </summary>
    private int nextMovementTimestamp = -1;
    /// <summary>
    /// Uids filled by Deserialise and resolved into ownerBuilding and parentStructure in
    /// OnPostDeserialise.
    /// </summary>
    private int ppOwnerBuildingUId;
    private int ppStructureUId;
    public Building ownerBuilding {
        get;
        private set;
    }

    public Structure parentStructure {
        get;
        private set;
    }

    public AnimalID typeId;
    public override byte byteTypeId {
        get {
            return (byte)this.typeId;
        }
        set {
            this.typeId = (AnimalID)value;
        }
    }

    /// <summary>
    /// ownerBuilding must be non-null, because its owner becomes the animal's owner. The locomotor
    /// has to exist before pos2 is offset, and base.OnCreation runs last so it sees the final
    /// scattered position.
    /// </summary>
    public void OnCustomCreation(Building ownerBuilding, Structure parentStructure, FloorTileLayer layer) {
        this.ownerBuilding = ownerBuilding;
        this.parentStructure = parentStructure;
        this.SetOwner(ownerBuilding.ownerData.owner);
        this.CreateLocomotor(layer, FloorIntVector2.DEFAULT_ROTATION);
        int scatterRange;
        if(this.typeId == AnimalID.COW) {
            scatterRange = 25;
            // Each axis moves by GetRandomRange(-25, 25) / 100 of WORLD_SCALE. A roll of 20 shifts
            // x by 0.2 × WORLD_SCALE. Other animal types use a range of 40. The third argument
            // differs per axis (uid + 10 and uid + 20).
            this.locomotorData.pos2.x += ownerBuilding.ownerData.owner.GetRandomRange(-scatterRange, scatterRange, this.uid + 10) / 100f * FloorVector2.WORLD_SCALE;
            this.locomotorData.pos2.y += ownerBuilding.ownerData.owner.GetRandomRange(-scatterRange, scatterRange, this.uid + 20) / 100f * FloorVector2.WORLD_SCALE;
        } else {
            scatterRange = 40;
            this.locomotorData.pos2.x += ownerBuilding.ownerData.owner.GetRandomRange(-scatterRange, scatterRange, this.uid + 10) / 100f * FloorVector2.WORLD_SCALE;
            this.locomotorData.pos2.y += ownerBuilding.ownerData.owner.GetRandomRange(-scatterRange, scatterRange, this.uid + 20) / 100f * FloorVector2.WORLD_SCALE;

        }
        base.OnCreation();
	}

	public override void OnPostDeserialise() {
		base.OnPostDeserialise();
        this.ownerBuilding = Game.instance.GetEntityByUId<Building>(this.ppOwnerBuildingUId);
        // The structure is looked up only when the stored uid is above -1.
        if(this.ppStructureUId > -1) {
            this.parentStructure = Game.instance.GetEntityByUId<Structure>(this.ppStructureUId);
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }

    public void SetState(Animal.State newState) {
        this.state = newState;
    }

    public void AssignField(AnimalField animalField) {
    }

	public void HeadToField() {
    }

    public override void ReachDestination() {
        if (this.state == Animal.State.GOING_TO_FIELD) {
            this.SetState(Animal.State.IDLE);
        } else {
            this.state = Animal.State.IDLE;
        }
    }

    public override string ToString() {
        return "[Animal(" + this.uid.ToString() + ") state:" + this.state.ToString() + "]";
    }

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode((byte)this.state, buffer, offset);
        // A missing reference is written as -1. The order of fields here must match the order of
        // reads in Deserialise.
        offset = DataEncoder.Encode(this.ownerBuilding != null ? this.ownerBuilding.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.parentStructure != null ? this.parentStructure.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.nextMovementTimestamp, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        byte stateByte;
        offset = DataEncoder.Decode(out stateByte, buffer, offset);
        this.state = (Animal.State)stateByte;
        offset = DataEncoder.Decode(out this.ppOwnerBuildingUId, buffer, offset);
        // The structure uid is read only from bundles at version 52 or later; for older bundles
        // ppStructureUId keeps its prior value.
        if(Game.instance.currentBundleVersion >= 52) {
            offset = DataEncoder.Decode(out this.ppStructureUId, buffer, offset);
        }

        offset = DataEncoder.Decode(out this.nextMovementTimestamp, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
