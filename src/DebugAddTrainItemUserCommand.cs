/// <summary>
/// Debug command that creates an item owned by a train's owner and tries to load it onto the train.
/// A fully loaded train is rejected before any item is created. If TryAutoAddItem still refuses the
/// item, the item is destroyed again so none is left behind, and Process returns false.
/// </summary>
public class DebugAddTrainItemUserCommand : UserCommand {
    private int trainUId;
    private ItemID itemTypeId;

    public override byte byteTypeId { get { return 208; } set { } }

    public DebugAddTrainItemUserCommand() { }
    public DebugAddTrainItemUserCommand(Train train, ItemID itemTypeId) {
        this.trainUId = train.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
        Train train = Game.instance.GetEntityByUId<Train>(trainUId);
        if(train == null) {
            return false;
        }
        // Checked first, so a full train never gets an item created for it.
        if(train.IsFullyLoaded()) {
            return false;
        }
        var item = Game.instance.CreateItem(this.itemTypeId, train.ownerData.owner, null, null);
        if(train.TryAutoAddItem(item)) {
            return true;
        }
        Game.instance.DestroyItem(train.ownerData.owner, item, true);
        return false;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Train>(trainUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - trainUId: {1}", base.ToString(), trainUId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out trainUId, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}
}
