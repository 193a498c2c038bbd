/// <summary>
/// Records which player owns an entity and persists it as one byte, with 254 meaning no owner.
/// Serialise writes the owner's gameId, or 254 when owner is null; Deserialise stores that byte in
/// ppPlayerGameId, and OnPostDeserialise later turns it into a Player, using Player.noone for 254.
/// </summary>
public class EntityOwnerData : EntityDataComponent {
	private byte ppPlayerGameId = 254;
	public  Player owner;

	public EntityOwnerData() {
		typeId = TypeID.Owner;
	}

	public void OnCustomCreation(Player owner) {
		this.owner = owner;
	}

	public override void OnPostDeserialise(Entity entity) {
		base.OnPostDeserialise(entity);

		if (this.ppPlayerGameId != 254) {
			this.owner = Game.instance.playerManager.GetPlayerByGameId(this.ppPlayerGameId);
		} else {
			this.owner = Player.noone;
		}
	}

	public override void OnDestroy() {
		base.OnDestroy();
	}

	public void ChangeOwner(Player newOwner) {
		// Only buildings take the new owner; for any other entity type the owner stays as it was.
		switch (entity.type) {
		case EntityInfo.Type.BUILDING:

			UnityEngine.Debug.Log("---newOwner:" + newOwner);
			owner = newOwner;
			break;
		}
	}

	public void RemoveOwner() {
		owner = Player.noone;
		switch (entity.type) {
		case EntityInfo.Type.BUILDING:
			Game.instance.AddUnownedBuilding(entity as Building);
			break;
		case EntityInfo.Type.STRUCTURE:
			Game.instance.AddUnownedStructure(entity as Structure);
			break;
		}
	}
    public override string ToString() {
		return base.ToString() + "__OwnerData[" + (owner != null ? owner.name : "<No-one>") + "]";
	}

	public override int Serialise(byte[] buffer, int offset) {
		// A null owner is written as 254, so it reloads as Player.noone.
		offset = DataEncoder.Encode(this.owner != null ? this.owner.gameId : (byte)254, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out this.ppPlayerGameId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
