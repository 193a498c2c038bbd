/// <summary>
/// Debug command that creates an item of a chosen type for the issuing player and adds it to a
/// boat's storage with AutoAddItem. Process returns false when the boat no longer exists or has no
/// storage data. GetFocusLayer returns null when the boat is gone.
/// </summary>
public class DebugAddBoatItemUserCommand : UserCommand {
    private int boatUId;
    private ItemID itemTypeId;

    public override byte byteTypeId { get { return 207; } set { } }

    public DebugAddBoatItemUserCommand() { }
	public DebugAddBoatItemUserCommand(Boat boat, ItemID itemTypeId) {
        this.boatUId = boat.uid;
        this.itemTypeId = itemTypeId;
    }

    public override bool Process()
    {
		Boat boat = Game.instance.GetEntityByUId<Boat>(boatUId);
		if(boat == null) {
			return false;
        }

		var item = Game.instance.CreateItem(itemTypeId, GetPlayer(), null, null);
        // Success depends only on the boat having storage data; AutoAddItem's outcome is not
        // inspected here.
        if(boat.storageData != null) {
            boat.storageData.AutoAddItem(item);
            return true;
        }
        return false;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Boat>(boatUId)?.occupierData.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - boatUId: {1}, itemTypeId: {2}", base.ToString(), boatUId, itemTypeId);
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(boatUId, buffer, offset);
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out boatUId, buffer, offset);
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}

}
