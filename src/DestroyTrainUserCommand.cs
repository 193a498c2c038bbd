/// <summary>
/// Removes a train (engine and hoppers) found by uid.
/// </summary>
public class DestroyTrainUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Train; } set { } }

    /// <summary>
    /// The uid, not the train, is stored, so lookups in Process and GetFocusLayer find nothing once
    /// the train is removed.
    /// </summary>
    public int trainUId;

    public DestroyTrainUserCommand() { }

    public DestroyTrainUserCommand(Train train)
    {
        this.trainUId = train.uid;
    }

    public override bool Process()
    {
        Train train = Game.instance.GetEntityByUId<Train>(this.trainUId);
        if (train == null)
        {
            // A uid with no train behind it makes Process fail without changes.
            return false;
        }

        // Passes the whole train to DestroyTrain; Process then reports success without checking
        // any result.
        Game.instance.DestroyTrain(train);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Train>(this.trainUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - trainUId: {1}", base.ToString(), this.trainUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Decodes trainUId first, matching Serialise, then lets the base read its fields and return
    /// the final offset.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
