/// <summary>
/// Adds items of one type to a building's temporary storage when the game is a sandbox with free
/// resource creation. Process finds the building by uid and fails if it is gone. Outside that mode
/// it does nothing but still returns true.
/// </summary>
public class CreateResourceUserCommand : UserCommand {

	int buildingUId;
	ItemID itemTypeId;
	int amount;

	public override byte byteTypeId { get { return (byte)UserCommandType.CREATE_RESOURCE; } set { } }

	public CreateResourceUserCommand() { }

	public CreateResourceUserCommand(
		Building building, ItemID itemTypeId, int amount)
	{

		this.buildingUId = building.uid;

		this.itemTypeId = itemTypeId;

		this.amount = amount;
	}

	public override bool Process() {

		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null) {
			return false;
		}

		if (Game.instance.isSandbox && Game.instance.isFreeResourceCreation) {

			bool isItemAdded = false;
			// An amount of -1 means fill to capacity. Each step adds one item only while storage
			// has room, so fewer may be added than asked: amount 5 with 3 free slots adds 3.
			for (int i = amount == -1 ? building.temporaryStorageData.capacity : amount; i-- > 0;) {
				if (building.temporaryStorageData != null && building.temporaryStorageData.HasRoom()) {
					Item item = Game.instance.CreateItem(itemTypeId, building.ownerData.owner, building);
					building.temporaryStorageData.AutoAddItem(item);
					item.CreateRender();

					isItemAdded = true;
				}
			}

			// The item count change is forced once after the loop, and only if at least one item
			// went in.
			if (isItemAdded) {
				building.temporaryStorageData.ForceItemCountChange(itemTypeId);
			}

		}

		return true;
	}

	public override FloorTileLayer GetFocusLayer() {
		// Null when the building no longer exists.
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString() {
		return ReusableData.FormatString("{0} - buildingUId: {1}, itemTypeId:  {2}, amount: {3}",
			base.ToString(),
			buildingUId,
			itemTypeId,
			amount);
	}
	
	//######################//
	/// BUFFER SERIALISATION //
	//######################//

	public override int Serialise(byte[] buffer, int offset) {

		offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
		offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.amount, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {

		offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.amount, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
