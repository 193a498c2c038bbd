/// <summary>
/// Asks the game to create a train of a given type at a platform index of a building, on behalf of
/// the issuing player. The result is kept in createdTrain. GetFocusLayer reads the engine's current
/// layer from it, so it needs Process to have produced a train first.
/// </summary>
public class CreateTrainUserCommand : UserCommand
{
	private int buildingUId;
	private int platformIndex;
	private TrainID trainTypeId;

    // properties
    public Train createdTrain;
    
    public override byte byteTypeId { get { return 21; } set { } }

    public CreateTrainUserCommand() { }
	public CreateTrainUserCommand(Building building, int platformIndex, TrainID trainTypeId) {
        this.buildingUId = building.uid;
		this.platformIndex = platformIndex;
		this.trainTypeId = trainTypeId;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        
        if(building == null) {
			return false;
		}
        // GetPlayer supplies the issuing player, and success is simply whether a train object came
        // back.
        this.createdTrain = Game.instance.CreateTrain(GetPlayer(), building, platformIndex, trainTypeId);
		return (this.createdTrain != null);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return this.createdTrain.engine.locomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}", base.ToString(), this.buildingUId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(platformIndex, buffer, offset);
        offset = DataEncoder.Encode(trainTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        // Bundles below version 1062 hold only the building uid; platformIndex and trainTypeId are
        // not read from them.
        if(CoreManager.instance.currentDeserialiseBundleVersion >= 1062) {
            offset = DataEncoder.Decode(out platformIndex, buffer, offset);
            offset = DataEncoder.Decode(out trainTypeId, buffer, offset);
        }
	    return base.Deserialise(buffer, offset);
	}
}
